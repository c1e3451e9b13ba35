/*
 * Keeps a table seat's player binding and animation state in step with the table model, or with
 * the end-game snapshot while the melding dialog is open. A SeatTimerBehaviour added in Init
 * drives the seat's turn timer.
 */
using System;
using calrario.model;
using velleza;
using velleza.binding;
using velleza.layout;
using gin.dialogs;
using gin.model;

namespace gin.table
{
	public class Seat : Group2D, IBindingContext
	{
		public Sprite2D TIMEREDGE;
		public Action<Sprite2D> OnTurn;
		public Action<Sprite2D> OnMyTurn;
		public int Index;
		public int DataPos;
		public int VisualPos;
		private int _state;
		public bool ReadyClicked;

		public Binding Timer = new Binding(false);
		public Binding TimerPhase = new Binding(1);
		public Binding Player = new Binding();
		public Binding TimerWidth = new Binding(0);

		private StateManager<string> _seatStateManager = new StateManager<string>();
		private readonly GinTableModel _tableModel = GlobalModel.tableModel as GinTableModel;

		public override void Init()
		{
			base.Init();
			AddBehaviour(new SeatTimerBehaviour());
		}

		/// <summary>
		/// forcing is -1 from the melding finish on game over, 0 from MoveSeats and 2 after score
		/// collection. -1 forces the starting state, and a positive value copies the EndGameModel
		/// scores into the player data.
		/// </summary>
		public void Refresh(int forcing = 0)
		{
			bool isMe = DataPos == _tableModel.mySeat;
			Dynamic player = new Dynamic();
			Melding2 melding = Dialog.find<Melding2>();
			int tableState = _tableModel.getState();
			_seatStateManager.Begin();

			if (melding != null && _tableModel.mySeat != -1)
			{
				// While melding, only a finished table with forcing other than -1 shows the
				// playing state, and a clicked ready button always shows starting.
				_state = (forcing == -1 || tableState != GinTableModel.STATE_FINISH) ? 1 : 2;
				_state = ReadyClicked ? 1 : _state;
				// The snapshot is picked from mySeat and its other seat according to isMe, not
				// from DataPos.
				Dynamic snapshot = (Dynamic)EndGameModel.SeatsSnap[isMe ? _tableModel.mySeat : (_tableModel.mySeat + 1) % 2];
				if (TypeExtensions.ToString(snapshot, "name") != null)
				{
					Player.Value = snapshot;
				}
				if (forcing > 0)
				{
					Dynamic current = (Dynamic)Player.Value;
					current["score"] = isMe ? EndGameModel.MyScore : EndGameModel.OpponentScore;
					Player.Value = current;
				}
			}
			else
			{
				if (DataPos == -1 || _tableModel.isSeatEmpty(DataPos))
				{
					ReadyClicked = false;
					_state = 0;
				}
				else
				{
					// isMe and the scores are written straight into the table model's seat object.
					player = _tableModel.seats[DataPos] as Dynamic;
					player["isMe"] = isMe;
					player["score"] = _tableModel.GetScoreBySeat(DataPos);
					player["totalScore"] = _tableModel.GetTableScoreLimit();
					// Before playing and at finish the seat shows the starting state; any other
					// table state shows playing.
					_state = tableState < TableModel.STATE_PLAYING ? 1 : (tableState == GinTableModel.STATE_FINISH ? 1 : 2);
					if (tableState == TableModel.STATE_WAITING_PLAYERS || tableState == TableModel.STATE_PLAYING)
					{
						ReadyClicked = false;
					}
				}
				Player.Value = player;
			}

			// _state persists between calls and picks the animation states queued for the seat.
			if (_state == 1)
			{
				_seatStateManager.Add("Seat:Starting");
				if (ReadyClicked)
				{
					_seatStateManager.Add("Seat:Ready");
				}
			}
			else if (_state == 2)
			{
				_seatStateManager.Add("Seat:Playing");
			}
			else
			{
				_seatStateManager.Add("Seat:Null");
			}
			QueueAnimation = _seatStateManager.End();
		}
	}
}
