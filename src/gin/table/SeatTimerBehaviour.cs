/*
 * Updates a seat's turn timer each frame. The seat whose VisualPos matches the turn is lit: 0 on
 * the local player's turn, 1 otherwise. OnTurn, and OnMyTurn on the local player's turn, fire once
 * when the seat gains the turn, and the time left sets a phase, a bar width and an edge position.
 */
using calrario.model;
using velleza;
using velleza.behaviour;
using gin.model;
using gin.table;

namespace gin.table
{
	public class SeatTimerBehaviour : Behaviour
	{
		private int _previousState = -1;
		private Seat _seat;

		private float _totalDuration = 0;
		private GinTableModel _model;

		private TableScene _scene;


		public override void init()
		{
			_seat = parent as Seat;
			_model = GlobalModel.tableModel as GinTableModel;
			_scene = Scene2D.currentScene as TableScene;

		}
		public override bool update(float time)
		{

			// The reset runs once per idle spell, guarded by _previousState.
			if (_model.currentTurn < 0 || _scene.CardLayer.DealingCards || !_model.isPlaying())
			{
				if (_previousState != -1)
				{
					_previousState = -1;
					this._seat.Timer.Value = false;
					_totalDuration = 0;
				}
				return true;
			}
			int Turn = _model.isMyTurn ? 0 : 1;
			int currentState = _seat.VisualPos == Turn ? 1 : 0;
			if (currentState != _previousState)
			{
				this._seat.Timer.Value = currentState == 1;
				_previousState = currentState;
				_totalDuration = 0;
				if (currentState == 1)
				{
					this._seat.OnTurn?.Invoke(_seat);
					if (_model.isMyTurn)
					{
						this._seat.OnMyTurn?.Invoke(_seat);
					}

				}
			}
			if (currentState == 1)
			{
				long remaining = _model.currentTimerEndsAt - Platform.GetActualTimer();
				if (remaining > 0)
				{
					// The first positive remaining time after a turn change becomes the full
					// duration, so the ratio starts at 1.
					if (_totalDuration == 0)
					{
						_totalDuration = remaining;
					}
					float ratio = (float)remaining / _totalDuration;
					if (ratio > 0.5)
					{
						_seat.TimerPhase.Value = 1;
					}
					else if (ratio > 0.25)
					{
						_seat.TimerPhase.Value = 2;
					}
					else
					{
						_seat.TimerPhase.Value = 3;
					}

					// The bar is 228 wide at full time. The edge X is 214 × (ratio − 0.5) − 10,
					// e.g. 97 at ratio 1 and −10 at 0.5, and is pinned at −95 below 0.1.
					_seat.TimerWidth.Value = (remaining / _totalDuration) * 228f;
					(_seat.TIMEREDGE as UISprite).X = ratio >= 0.1f ? 214f * (ratio - 0.5f) - 10f : -95f;
				}
			}
			return true;
		}
	}
}
