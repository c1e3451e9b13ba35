/*
 * Runs the end-of-hand melding display for two seats. Init copies melds and deadwood lists from
 * EndGameModel into four card rows, then ProcessNextState walks a fixed chain of named steps:
 * dealing rows, laying off cards one at a time, deadwood score, gin or undercut bonus, score
 * collection, jackpot and finish. A step with zero delay schedules the next one after 10 ms;
 * otherwise the chain waits until CompletedState is set with that step's name. Laid-off cards are
 * inserted into the knocker's melds and then negated, so card numbers pass through Math.Abs.
 * Static Open and Close also move the seats and switch the 3D table state.
 */
using velleza;
using velleza.binding;
using velleza.geom;
using velleza.layout;
using gin.model;
using System;
using System.Collections.Generic;
using calrario.model;
using calrario.net;

using gin.table;
using velleza.tween;

namespace gin.dialogs
{

	public class Melding2 : Group2D, IBindingContext
	{

		public Binding ME = new Binding(null, "ME");
		public ListBinding PERS0;
		public ListBinding PERS1;
		public ListBinding DEDS0;
		public ListBinding DEDS1;
		public CardHGroup PER0;
		public CardHGroup PER1;
		public CardHGroup DED0;
		public CardHGroup DED1;
		public Binding DedScore0 = new Binding();
		public Binding DedScore1 = new Binding();
		public Binding EndGame = new Binding();
		public Binding Deds0 = new Binding();
		public Binding Deds1 = new Binding();
		public UISprite DEDSCORE0;
		public UISprite DEDSCORE1;
		public bool Opening = true;
		public bool Dealing = true;
		public Binding Layoffs = new Binding();
		public Sprite2D GUIDEHELPER;
		/// <summary>
		/// Layoffs still to animate, filled in Init from EndGameModel.Moves and consumed one per
		/// LAYOFF step.
		/// </summary>
		private List<LayoffInfo> Moves = new List<LayoffInfo>();
		public Binding Countdown = new Binding();
		public Binding LobbyId = new Binding(GlobalModel.lobbyId);
		public VGroup MAINVGROUP;
		readonly GinTableModel TableModel = GlobalModel.tableModel as GinTableModel;
		public Binding Table = new Binding(GlobalModel.tableModel as GinTableModel);
		/// <summary>
		/// Indexed by data seat, not visual side; layoffs insert into these meld lists and negate
		/// the inserted entries.
		/// </summary>
		private List<object>[] Melds;
		private List<int>[] Deadwoods;

		/// <summary>
		/// The constructor reads this, so Open sets it before the dialog is created; a value above
		/// 0 selects one of the embedded byte arrays.
		/// </summary>
		public static int type = 0;
		public Melding2()
		{
			
			ByteArray meldTestData = new ByteArray(); 
			switch (type)
			{
				case 1:

					meldTestData = new ByteArray(new byte[] { 4, 19, 132, 112, 21, 2, 65, 3, 0, 3, 3, 0, 3, 33, 34, 35, 3, 0, 3, 50, 11, 24, 3, 0, 4, 56, 57, 58, 59, 131, 115, 16, 0, 3, 0, 2, 11, 47, 129, 99, 12, 130, 107, 5, 12, 132, 112, 21, 2, 64, 3, 0, 2, 3, 0, 3, 15, 41, 54, 3, 0, 3, 14, 27, 40, 130, 102, 8, 12, 130, 109, 27, 4, 0, 130, 119, 30, 1, 4, 33, 129, 115, 17, 129, 116, 13, 131, 106, 9, 26, 13, 134, 97, 2, 21, 8, 14, 15, 16, 131, 109, 3, 20, 29, 131, 114, 23, 31, 1, 109, 96, 133, 115, 7, 18, 7, 22, 13, 130, 119, 4, 12, 131, 100, 19, 84, 3, 0, 4, 37, 25, 38, 55, 131, 111, 28, 12, 3, 0, 2, 11, 11, 131, 100, 19, 85, 3, 0, 0 }); break;
					
				case 2:
					meldTestData = new ByteArray(new byte[] { 4, 19, 132, 112, 21, 2, 65, 3, 0, 3, 3, 0, 3, 40, 41, 42, 3, 0, 3, 28, 29, 30, 3, 0, 3, 11, 12, 13, 131, 115, 16, 0, 3, 0, 2, 11, 45, 129, 99, 12, 130, 107, 5, 11, 132, 112, 21, 2, 64, 3, 0, 2, 3, 0, 3, 54, 55, 56, 3, 0, 3, 24, 25, 26, 130, 102, 8, 14, 130, 109, 27, 4, 0, 130, 119, 30, 1, 4, 33, 129, 115, 18, 129, 116, 13, 131, 106, 9, 26, 13, 134, 97, 2, 21, 8, 14, 15, 16, 131, 109, 3, 20, 29, 131, 114, 23, 31, 1, 109, 96, 133, 115, 7, 18, 7, 22, 13, 130, 119, 4, 12, 131, 100, 19, 84, 3, 0, 4, 50, 38, 39, 14, 131, 111, 28, 12, 3, 0, 2, 11, 11, 131, 100, 19, 85, 3, 0, 1, 37 }); break;
					
				case 3:
					meldTestData = new ByteArray(new byte[] { 4, 16, 132, 112, 21, 2, 65, 3, 0, 2, 3, 0, 3, 28, 15, 41, 3, 0, 3, 36, 23, 62, 131, 115, 16, 0, 3, 0, 2, 13, 11, 129, 99, 12, 130, 107, 5, 11, 132, 112, 21, 2, 64, 3, 0, 3, 3, 0, 3, 53, 54, 55, 3, 0, 3, 46, 33, 20, 3, 0, 3, 47, 48, 49, 130, 102, 8, 13, 130, 109, 27, 4, 3, 130, 52, 12, 12, 130, 52, 4, 11, 130, 52, 5, 11, 130, 119, 30, 1, 4, 33, 129, 115, 61, 129, 116, 13, 134, 97, 2, 21, 8, 14, 15, 16, 131, 114, 23, 31, 1, 78, 32, 130, 119, 4, 11, 131, 100, 19, 84, 3, 0, 1, 24, 131, 111, 28, 12, 3, 0, 2, 11, 11, 131, 100, 19, 85, 3, 0, 4, 39, 59, 51, 52 }); break;
			}			 				

			// The decoded object is passed to EndGameModel.Setup with the table's seats; with type
			// 0 nothing is decoded and the existing end-game data is used.
			if (type > 0)
			{
				object ep = new Codec().decode(meldTestData);
				

				EndGameModel.Setup((Dynamic)ep, GlobalModel.tableModel.seats);			

			}
		}
		/// <summary>
		/// Builds the card rows first, then starts the step chain 500 ms later.
		/// </summary>
		public override void Init()
		{
			ME.Value = GlobalModel.ME.Clone();
			EndGame.Value = typeof(EndGameModel);
			Melds = new List<object>[]{ EndGameModel.GetMelds(0), EndGameModel.GetMelds(1) };
			Deadwoods = new List<int>[]{ EndGameModel.GetDeadwoods(0), EndGameModel.GetDeadwoods(1) };

			PERS0 = new ListBinding() { XmlPath = "layout/melding/card.xml", Container = PER0 };
			PERS1 = new ListBinding() { XmlPath = "layout/melding/card.xml", Container = PER1 };
			DEDS0 = new ListBinding() { XmlPath = "layout/melding/card.xml", Container = DED0 };
			DEDS1 = new ListBinding() { XmlPath = "layout/melding/card.xml", Container = DED1 };

			RebuildCards();
			Timer.delay(() => {
				this.ProcessNextState("START");
			}, 500);

			// With RushTimeOut set, Moves stays empty, so the first LAYOFF step finds nothing and
			// goes straight to the deadwood score.
			if (!this.TableModel.RushTimeOut)
			{
				foreach (var p in EndGameModel.Moves)
				{
					Moves.Add(new LayoffInfo()
					{
						PerIndex = p.Value.ToInt(),
						No = p.Key.ToInt(),
					});
				}
			}
			
			this.Opening = false;
			this.Layoffs.Value = Moves.Count;
		}

		/// <summary>
		/// Reverse maps a data seat to a visual side. When mySeat is 0 the two are swapped, so the
		/// local player's seat lands on side 1 whenever mySeat is 0 or 1. Example: mySeat 0 and
		/// seat 0 give (0 + 1) % 2 = 1.
		/// </summary>
		public bool IsReverse => GlobalModel.tableModel.mySeat == 0;

		public int Reverse(int seat)
		{
			if (!IsReverse)
				return seat;
			else
				return (seat + 1) % 2;
		}

		/// <summary>
		/// Setting this with the name of a finished step advances the chain; reading it always
		/// gives an empty string.
		/// </summary>
		public string CompletedState
		{
			get => "";
			set
			{
				ProcessNextState(value);

			}
		}


		/// <summary>
		/// Example with the knocker on side 0: START, PER0, DED0, PER1 and DED1 are followed by
		/// LAYOFF, which repeats until no layoff animates, then DEADWOOD, GINORUNDERCUT, ADD25,
		/// COLLECTSCORE, JACKPOT and FINISH. With the knocker on side 1 the rows go PER1, DED1,
		/// PER0, DED0. FINISH matches no case, so next stays null and the chain stops.
		/// </summary>
		private void ProcessNextState(string finished)
		{
			float delay = 0f;
			string next = null;
			int per = Reverse(EndGameModel.Knocker);
			switch (finished)
			{
				case "START":
				{
					if (per == 0)
					{
						delay += PER0.PlayAnimation(new string[] { "Melding:Deal" }, false);
						next = "PER0";
					}
					else
					{
						delay += PER1.PlayAnimation(new string[] { "Melding:Deal" }, false);
						next = "PER1";
					}
					break;
				}
				case "PER0":
				{
					delay += DED0.PlayAnimation(new string[] { "Melding:Deal" }, false);
					next = "DED0";
					break;
				}
				case "PER1":
				{
					delay += DED1.PlayAnimation(new string[] { "Melding:Deal" }, false);
					next = "DED1";
					break;
				}
				case "DED0":
				{
					if (per == 0)
					{
						delay += PER1.PlayAnimation(new string[] { "Melding:Deal" }, false);
						next = "PER1";
					}
					else
					{
						// Dealing ends once the fourth row has been dealt.
						this.Dealing = false;
						delay += LayoffOneCard();
						next = "LAYOFF";
					}

					break;
				}
				case "DED1":
				{
					if (per == 1)
					{
						delay += PER0.PlayAnimation(new string[] { "Melding:Deal" }, false);
						next = "PER0";
					}
					else
					{
						this.Dealing = false;
						delay += LayoffOneCard();
						next = "LAYOFF";
					}
					break;
				}
				case "LAYOFF":
				{
					// LayoffOneCard returns 1 while it animates a card and 0 when Moves is empty
					// or the card is not found, which moves on to the deadwood score.
					delay += LayoffOneCard();
					if (delay > 0)
						next = "LAYOFF";
					else
					{
						delay += DeadwoodAnimation();
						next = "DEADWOOD";
					}
					// Scores are recalculated on every pass, so they follow the cards as they
					// leave the deadwood row.
					CalculateDeadwoodScores();
					break;
				}
				case "DEADWOOD":
				{
					next = "GINORUNDERCUT";
					// Undercut is checked first, so it wins when both flags are set.
					if (EndGameModel.IsUndercut)
						delay += PlayAnimation(new string[] { "Melding:Undercut" }, false);
					else if (EndGameModel.IsGin)
						delay += PlayAnimation(new string[] { "Melding:Gin" }, false);

					next = "GINORUNDERCUT";
					break;
				}
				case "GINORUNDERCUT":
				{
						// The +25 animation plays only for gin or undercut; otherwise the delay
						// stays 0 and ADD25 follows at once.
						if (EndGameModel.IsGin || EndGameModel.IsUndercut)
						{
					delay += PlayAnimation(new string[] { "Melding:Add25" }, false);
						}
					next = "ADD25";
					break;
				}
				case "ADD25":
				{
					delay += PlayAnimation(new string[] { "Melding:CollectScore" }, false);
					next = "COLLECTSCORE";
					break;
				}
				case "COLLECTSCORE":
				{
					// Without a TableScene the chain stops here. Refreshing with 2 makes
					// Seat.Refresh write the EndGameModel scores into each seat's player data.
					var table = Scene2D.currentScene as TableScene;
						if (table == null)
						{
							return;
						}
							table.SEATME.Refresh(2);
							table.SEATOPP.Refresh(2);
						next = "JACKPOT";
					if (EndGameModel.Jackpot > 0)
					{
						delay += PlayAnimation(new string[] { "Melding:Jackpot" }, false);
					}
					break;
				}
				case "JACKPOT":
				{
					delay += Finish();
					next = "FINISH";
					break;
				}
			}
			if (delay <= 0 && next != null)
			{
				Timer.delay(() => {
					this.ProcessNextState(next);

				}, 10);
			}
		}

		/// <summary>
		/// Scores and counts come from the rows as displayed, not from the deadwood lists.
		/// </summary>
		private void CalculateDeadwoodScores()
		{
			DedScore0.Value = CalculateDeadwood(DED0);
			DedScore1.Value = CalculateDeadwood(DED1);
			Deds0.Value = DED0.NumChildren;
			Deds1.Value = DED1.NumChildren;
		}
		/// <summary>
		/// Sums only visible cards, reading each row item's first child as a Card. The rank is No %
		/// 13 + 1, and ranks 10 to 13 count 10. Example: No 27 gives rank 2, worth 2; No 24 gives
		/// rank 12, worth 10.
		/// </summary>
		private int CalculateDeadwood(Sprite2D container)
		{
			
			
			int deadwood = 0;
			for(var c=container.FirstChild; c != null; c = c.Next)
			{
				if (c.Visible)
				{
					Card card = c.FirstChild as Card;
					int regular = ((card.No % 13) + 1);
					deadwood += (regular >= 10) ? 10 : regular;
				}
			}
						
			return deadwood;
		}

		/// <summary>
		/// A meld counts as a run when its first two cards fall in the same block of 13 numbers;
		/// Abs undoes the negation of laid-off cards. Example: 15 and 16 both give 1, so it is a
		/// run; 15 and 28 give 1 and 2, so it is a set. A meld with fewer than two cards counts as
		/// a set.
		/// </summary>
		public bool IsPerRun(List<object> per)
		{
			return (per.Count > 1) &&
				(Math.Abs(per[0].ToInt()) / 13 ==
				 Math.Abs(per[1].ToInt()) / 13
				 );
		}

		/// <summary>
		/// Flattens each seat's melds into one list with -999 between melds, e.g.
		/// [[1,2,3],[14,15,16]] becomes [1,2,3,-999,14,15,16]. It binds that list and the seat's
		/// deadwood list to the rows on the seat's visual side.
		/// </summary>
		public void RebuildCards()
		{
			for (var i = 0; i < 2; i++)
			{
				List<int> lst = new List<int>();
				List<object> melds = Melds[i];

				for (var j = 0; j < melds.Count; j++)
				{
					if (j > 0)
						lst.Add(-999);
					
					List<object> meld  = melds[j] as List<object>;
					for (var k = 0; k < meld.Count; k++)	
						lst.Add(meld[k].ToInt());
				}

				int seat = Reverse(i);
				if (seat == 0)
				{
					PERS0.Value = lst;
					DEDS0.Value = Deadwoods[i];
				}
				else
				{
					PERS1.Value = lst;
					DEDS1.Value = Deadwoods[i];
				}
			}
			Deds0.Value = DED0.NumChildren;
			Deds1.Value = DED1.NumChildren;

			CalculateDeadwoodScores();
		}

		/// <summary>
		/// Returns the insert position for the first move in Moves that fits one of the knocker's
		/// melds, or -1 with lay set to null. A run takes a card one below its first card at
		/// position 0, or one above its last card at the end: for run [15,16,17], No 14 gives 0 and
		/// No 18 gives 3. A set always takes the card at its end. Moves with PerIndex out of range,
		/// or that touch neither end of a run, are skipped.
		/// </summary>
		private int FindLayoff(out LayoffInfo lay)
		{
			foreach (LayoffInfo m in Moves)
			{
				List<object> melds = Melds[EndGameModel.Knocker];
				if (m.PerIndex >= 0 && m.PerIndex < melds.Count)
				{
					List<object> per = melds[m.PerIndex] as List<object>;
					int position = -1;
					if (IsPerRun(per))
					{
						int low = Math.Abs((per[0] as System.IConvertible).ToInt());
						int high = Math.Abs((per[per.Count - 1] as System.IConvertible).ToInt());

						if (Math.Abs(low - m.No) == 1)
							position = 0;
						else if (Math.Abs(m.No - high) == 1)
							position = per.Count;
					}
					else
						position = per.Count;

					if (position != -1)
					{
						lay = m;
						return position;
					}
				}
			}
			lay = null;
			return -1;
		}

		/// <summary>
		/// Moves one card from the non-knocker's deadwood into the knocker's meld, rebuilds the
		/// rows and animates the card from its old screen spot to its new one.
		/// </summary>
		private float LayoffOneCard()
		{
			this.Layoffs.Value = Moves.Count;
			if (Moves.Count == 0)
			{
				return 0f;
			}

			// The deadwood row used is the one on the side opposite the knocker; the meld row is
			// on the knocker's side.
			int k = Reverse(EndGameModel.Knocker);
			var DED = k == 0 ? DED1 : DED0;
			var PER = k == 0 ? PER0 : PER1;

			List<object> melds = Melds[EndGameModel.Knocker];
			LayoffInfo l;
			int position = FindLayoff(out l);
			List<object> per = melds[l.PerIndex] as List<object>;

			// The move is removed before any early return, so each move is processed at most once.
			Moves.Remove(l);

			int index = 0;
			for (var i = 0; i < l.PerIndex; i++)
			{
				index += (melds[i] as List<object>).Count;
				if (i > 0)
					index++;
			}
			index += position;

			// position still indexes the inserted card afterwards, and the completion callback
			// uses it to negate exactly that entry.
			per.Insert(position, l.No);
			Deadwoods[(EndGameModel.Knocker + 1) % 2].Remove(l.No);

			UISprite c = DED.GetCard(l.No);
			if (c == null)
			{
				return 0f;
			}

			// The source card's global position is captured before RebuildCards rebinds the rows.
			Point2D pt = DED.LocalToGlobal(c.X, c.Y).clone();

			CardHGroup[] aPers = new CardHGroup[] { this.DED0, this.DED1, this.PER0, this.PER1 };

			foreach (var p in aPers)
			{
				p.SavePositions();
			}

			RebuildCards();
			foreach (var p in aPers)
			{
				p.InvalidateContentIfRequired();
				p.setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
			}
			MAINVGROUP.InvalidateContent();
			Sprite2D._globalFrameVersion = 0;
			foreach (var p in aPers)
			{
				p.UpdatePositions(999999);
			}

			UISprite dstCard = PER.GetCard(l.No);
			if (dstCard != null)
			{
				// The card starts at the offset between its old place and its new layout place,
				// then eases to zero offset over 600 ms. Example: an old point of (120, 40) in
				// PER's space with the new card at (300, 40) gives a start offset of (-180, 0).
				pt = PER.GlobalToLocal(pt.x, pt.y);
				var offsetX = pt.x - dstCard.X;
				var offsetY = pt.y - dstCard.Y;
				dstCard.AnimX = offsetX;
				dstCard.AnimY = offsetY;

				Animation anim = new Animation()
												.AnimPosition()
													.Key2(0, offsetX, offsetY)
													.Key2(600, 0, 0, Ease.sineOut)
												.End();
				anim.StayOnTop = true;
				// 50 ms after the move ends, the card is tinted, its meld entry is negated to mark
				// it laid off, and setting CompletedState runs the next LAYOFF step.
				anim.Play(dstCard, () => {
					Timer.delay(() =>
					{
						var ca = dstCard.FirstChild as Card;
						if (ca != null)
						{
							ca.Color = 0xFFDDDDu;
						}
						per[position] = -per[position].ToInt();
						CompletedState = "LAYOFF";
						Stage2D.I.Animation = "Melding:Deal:PER0,Melding:Deal:PER1";
					}, 50);
					
				});
				// Returning 1 makes the LAYOFF step wait for that callback instead of the 10 ms
				// timer.
				return 1;
			}
			return 0f;
		}

		private float DeadwoodAnimation()
		{
			CalculateDeadwoodScores();
			String[] anim = { "Melding:DeadwoodScore" };
			return PlayAnimation(anim, false);
		}

		/// <summary>
		/// Countdown shows the table model's Rem value. On game over both seats refresh with -1,
		/// which makes Seat.Refresh show the starting state.
		/// </summary>
		private float Finish()
		{
			TableScene scene = Scene2D.currentScene as TableScene;
			GinTableModel tableModel = GlobalModel.tableModel as GinTableModel;

			Countdown.Value = tableModel.Rem;

			String[] anim = { EndGameModel.GameOver ? "Melding:GameOver" : "Melding:NewRound" };
			if (EndGameModel.GameOver)
			{
				scene?.SEATME.Refresh(-1);
				scene?.SEATOPP.Refresh(-1);
			}
			return PlayAnimation(anim, false);
		}
		/// <summary>
		/// Closes the dialog, refreshes the table scene and plays the seats' closing animation;
		/// unless leave is true, the 3D table returns to Playing.
		/// </summary>
		public static void Close(bool leave = false)
		{
			Dialog.close<Melding2>();
			TableScene table = Scene2D.currentScene as TableScene;
			table?.Refresh(false);
			Melding2.MoveSeats();
			if (!leave)
				Table3D.Singleton.State = Table3DState.Playing;
		}

		public class LayoffInfo 
		{
			public int PerIndex;
			public int No;
			public int TryCount;
		}
		/// <summary>
		/// type is set before Dialog.show because the constructor reads it. An already open dialog
		/// is reused, so its constructor does not run again.
		/// </summary>
		public static void Open(int t =0)
		{
			Table3D.Singleton.State = Table3DState.Melding;
			type = t;
			Melding2 dlg = Dialog.show<Melding2>("layout/melding2.xml");
			Melding2.MoveSeats(true);
			
		}

		/// <summary>
		/// SEATME at the same Y as the SEATMEPLAYING child counts as the playing layout. Opening
		/// from that layout clears the table states, plays the opening animation and refreshes both
		/// seats with 0. Whenever the two Y values differ, a closing animation plays, even when
		/// opening is true.
		/// </summary>
		public static void MoveSeats(bool opening=false)
		{
			TableScene scene = Scene2D.currentScene as TableScene;
			if (scene == null)
			{
				return;
			}
			float UsualY = scene.SEATME.Y;
			float MeldingY = scene.GetChildByNameRecursive("SEATMEPLAYING").Y;
			bool State = UsualY == MeldingY;
			if( opening & State)
			{
				scene.TableStateManager.Clear();
				Stage2D.I.Animation = "Table:Melding:Opening";
				scene.SEATME.Refresh(0);
				scene.SEATOPP.Refresh(0);
			} else
				if(!State)
			{
				Stage2D.I.Animation = EndGameModel.GameOver ? "Table:Melding:Closing:GameOver" :
					"Table:Melding:Closing:NewRound";
			}

		}
	}
}
