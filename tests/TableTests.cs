using System;
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using gin.dialogs;
using gin.model;
using gin.table;
using GinRummyExtra.Example;
using StandIn;
using velleza;
using Velleza;
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// Each job starts at the login scene, plays now from the lobby against the stand-in server's bot, and ends back there.
	[Collection("app")]
	public class TableTests
	{
		// No = suit * 13 + rank, rank 0 the ace; suits named here 0 spades, 1 hearts, 3 diamonds. A-2-3 of spades, three fives,
		// 9-10-J of diamonds and the king of spades; the upcard is the queen of diamonds
		static readonly int[] Melded = { 0, 1, 2, 4, 17, 30, 47, 48, 49, 12 };
		const int QueenOfDiamonds = 50, KingOfSpades = 12, ThreeOfHearts = 15, NineOfDiamonds = 47;

		static List<Card> Hand() => Scene.CardLayer.CollectCardsBySource(Card.HAND).OrderBy(c => c.Order).ToList();
		// from the test, under the table scene only, unlike App.Shown
		static bool Shown(string name) => Host.OnGame(() => Scene.GetChildByNameRecursive(name).Visible);

		// the deck of the next deal: my ten cards, the bot's, the upcard, then the stock with the given cards drawn first
		static List<int> Deck(int[] mine, int upcard, params int[] drawn)
		{
			var rest = Enumerable.Range(0, 52).Except(mine).Except(drawn).Where(c => c != upcard).ToList();
			var deck = new List<int>(mine);
			deck.AddRange(rest.Take(10));
			deck.Add(upcard);
			deck.AddRange(rest.Skip(10));
			deck.AddRange(drawn.Reverse());
			return deck;
		}

		static Player Me(long id)
		{
			lock (App.Server.Sync) return App.Server.Players[id];
		}

		// login, Play Now in the lobby, Ready when the bot has sat, until the deal is over
		static long Play(List<int> deck = null)
		{
			long id = App.LoginAsGuest();
			lock (App.Server.Sync) App.Server.NextDeck = deck;
			Tap("PlayNowButton");
			Assert.True(Host.WaitFor(() => Scene != null && Model.playerCount == 2 && Scene.GetChildByNameRecursive("ReadyButton").Visible), "no opponent");
			Tap("ReadyButton");
			Assert.True(Host.WaitFor(() => Model.isPlaying() && !Scene.CardLayer.DealingCards && Hand().Count == 10 && Scene.BoardCount.Value.ToInt() == Model.getBoardCardCount(), 20000), "no deal");
			return id;
		}

		// back from the table to the lobby, then to the login scene
		internal static void Finish()
		{
			if (Host.OnGame(() => Scene != null))
			{
				Host.OnGame(() => { G.LeaveTable(); Scene.Leave(); });
				Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene), "the lobby did not show");
			}
			if (Host.OnGame(() => Scene2D.currentScene is gin.LobbyScene)) App.Logout();
		}

		static void WaitMyTurn(bool passPhase)
		{
			Assert.True(Host.WaitFor(() => Model.isMyTurn && Model.IsPassState() == passPhase && Model.myCards.Count == 10, 20000), "not my turn");
			Host.WaitFor(() => Hand().All(c => Math.Abs(c.X - Pos(c).x) < 1) && !Animating(), 1000);
		}

		// a card flying between the table and a seat
		static bool Animating()
		{
			for (var c = Scene.CardLayer.FirstChild; c != null; c = c.Next)
				if (c is Card card && card.Source == 0) return true;
			return false;
		}

		static velleza.geom.Point2D Pos(Card card)
		{
			var p = new velleza.geom.Point2D(0, 0);
			card.GetCheckPoint(p);
			return p;
		}

		// a card's centre, or for a card of the fan the left strip the cards on its right leave uncovered
		static (float x, float y) OnScreen(Func<Card> card) => Host.OnGame(() =>
		{
			Card c = card();
			var p = c.Source == Card.HAND ? c.LocalToGlobal(30, c.GetNaturalHeight() / 2) : c.Parent.LocalToGlobal(c.X, c.Y);
			return (p.x, p.y);
		});

		static (float x, float y) ThrowZone() => Host.OnGame(() =>
		{
			var t = Scene.GetThrowPosition();
			var p = Scene.CardLayer.LocalToGlobal(t.x, t.y);
			return (p.x, p.y);
		});

		static void Drag((float x, float y) from, (float x, float y) to) => Host.Drag(from.x, from.y, to.x, to.y);

		static Card TopOf(int source) => Scene.CardLayer.CollectCardsBySource(source).OrderBy(c => c.Depth).Last();

		static void TakeTheUpcard() => Drag(OnScreen(() => TopOf(Card.THROW)), (720, 800));

		static void Discard(int no) => Drag(OnScreen(() => Hand().Find(c => c.No == no)), ThrowZone());

		[Fact]
		public void PlayNowFromTheLobbyReachesTheTableWithTenCardsEachAndTheUpcard()
		{
			try
			{
				long id = Play();
				Player me = Me(id);
				var (mine, bot, thrown, stock) = OnServer(() => (new List<int>(me.Hand), me.Table.Seat(1).Hand.Count, new List<int>(me.Table.Thrown), me.Table.Stock.Count));
				Assert.Equal(mine.OrderBy(c => c), Host.OnGame(() => Model.myCards.OrderBy(c => c).ToList()));
				Assert.Equal(mine.OrderBy(c => c), Host.OnGame(() => Hand().Select(c => c.No).OrderBy(c => c).ToList()));
				Assert.Equal(10, bot);
				Assert.Equal(thrown, Host.OnGame(() => Model.GetThrownCards()));
				Assert.Equal(thrown, Host.OnGame(() => Scene.CardLayer.CollectCardsBySource(Card.THROW).Select(c => c.No).ToList()));
				Assert.Equal(31, stock);
				Assert.Equal(31, Host.OnGame(() => Scene.BoardCount.Value.ToInt()));
			}
			finally { Finish(); }
		}

		[Fact]
		public void PassOnTheUpcard()
		{
			try
			{
				long id = Play();
				WaitMyTurn(true);
				Assert.True(Shown("PassButton"));
				Tap("PassButton");
				Assert.True(Host.WaitFor(() => (Model.PassFlags & 3) == 3 && !Model.IsPassState()), "the pass did not come back");
				Assert.Equal(3, OnServer(() => Me(id).Table.PassFlags));
				Assert.False(Shown("PassButton"));
			}
			finally { Finish(); }
		}

		[Fact]
		public void DrawFromTheStockAndDiscardByDragging()
		{
			try
			{
				long id = Play();
				WaitMyTurn(true);
				Tap("PassButton");
				WaitMyTurn(false);
				int next = Host.OnGame(() => Model.getNextBoardCard());
				Drag(OnScreen(() => TopOf(Card.BOARD)), (720, 800));
				Assert.True(Host.WaitFor(() => Hand().Count == 11 && Model.getNextBoardCard() != next), "no draw");
				Assert.Contains(next, Host.OnGame(() => Model.myCards));
				Assert.Contains(next, OnServer(() => Me(id).Hand.ToList()));
				int card = Host.OnGame(() => Hand().Last().No);
				Discard(card);
				Assert.True(Host.WaitFor(() => Model.currentTurn == 1), "the turn stayed");
				Assert.Equal(card, OnServer(() => Me(id).Table.Thrown.Last()));
				Assert.Equal(OnServer(() => Me(id).Table.Thrown.ToList()), Host.OnGame(() => Model.GetThrownCards()));
				Assert.DoesNotContain(card, Host.OnGame(() => Model.myCards));
				Assert.Equal(10, Host.OnGame(() => Hand().Count));
			}
			finally { Finish(); }
		}

		[Fact]
		public void TakeTheDiscardWhichCannotBeDiscardedTheSameTurn()
		{
			try
			{
				long id = Play(Deck(Melded, QueenOfDiamonds));
				WaitMyTurn(true);
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Hand().Count == 11 && OnServer(() => Me(id).Hand.Contains(QueenOfDiamonds))), "not taken");
				Assert.Empty(Host.OnGame(() => Model.GetThrownCards()));
				Discard(QueenOfDiamonds);
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt() == (int)PromptMessage.CantThrowLastPicked), "no prompt");
				Assert.Contains(QueenOfDiamonds, Host.OnGame(() => Hand().Select(c => c.No).ToList()));
				Assert.Equal(11, OnServer(() => Me(id).Hand.Count));
			}
			finally { Finish(); }
		}

		[Fact]
		public void RearrangeTheHandByDragging()
		{
			try
			{
				Play(Deck(Melded, QueenOfDiamonds));
				WaitMyTurn(true);
				int first = Host.OnGame(() => Hand()[0].No);
				Drag(OnScreen(() => Hand()[0]), (1430, OnScreen(() => Hand()[9]).y));
				Assert.True(Host.WaitFor(() => Hand().FindIndex(c => c.No == first) == 9), "the card did not move");
				Assert.Equal(10, Host.OnGame(() => Hand().Count));
			}
			finally { Finish(); }
		}

		[Fact]
		public void SortTheHandByRunsSetsAndOptimized()
		{
			try
			{
				Play(Deck(Melded, QueenOfDiamonds));
				List<int> Order() => Hand().Select(c => c.No).ToList();
				Tap("SortRuns");
				Assert.True(Host.WaitFor(() => Order().Take(6).SequenceEqual(new[] { 0, 1, 2, 47, 48, 49 })), "runs");
				Tap("SortSets");
				Assert.True(Host.WaitFor(() => Order().Take(3).SequenceEqual(new[] { 4, 17, 30 })), "sets");
				Tap("SortBest");
				Assert.True(Host.WaitFor(() => Order().Last() == KingOfSpades && Order().Take(9).OrderBy(c => c).SequenceEqual(Melded.Take(9).OrderBy(c => c))), "optimized");
			}
			finally { Finish(); }
		}

		[Fact]
		public void MeldsAreHighlightedWithTheDeadwoodAndTheKnockValueAndTheKnockOrGinButton()
		{
			try
			{
				long id = Play(Deck(Melded, QueenOfDiamonds, 51, ThreeOfHearts));
				var hand = Host.OnGame(() => Hand().ToDictionary(c => c.No, c => (c.Per, c.Hilite)));
				Assert.False(hand[KingOfSpades].Per);
				Assert.All(Melded.Take(9), no => Assert.True(hand[no].Per));
				Assert.Equal(3, Melded.Take(9).Select(no => hand[no].Hilite).Distinct().Count());
				Assert.Equal(10, Host.OnGame(() => Scene.DeadWood.Value.ToInt()));
				Assert.Contains("\"Deadwood 10\"", Host.Screen());

				WaitMyTurn(true);
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Scene.KnockNo.Value.ToInt() == 0 && Scene.GetChildByNameRecursive("GinButton").Visible), "no gin");
				Discard(NineOfDiamonds);
				Assert.True(Host.WaitFor(() => !Model.isMyTurn), "no discard");

				WaitMyTurn(false);
				Drag(OnScreen(() => TopOf(Card.BOARD)), (720, 800));
				Assert.True(Host.WaitFor(() => Scene.KnockNo.Value.ToInt() == 3 && Scene.GetChildByNameRecursive("KnockButton").Visible), "no knock");
				Assert.Equal(13, Host.OnGame(() => Scene.DeadWood.Value.ToInt()));
				Assert.False(Shown("GinButton"));
				Assert.Contains("\"Knock value 3\"", Host.Screen());
			}
			finally { Finish(); }
		}

		[Fact]
		public void AMoveTheServerAnswersPastTheThresholdShowsTheConnectionSlowUntilTheAnswer()
		{
			try
			{
				Play();
				WaitMyTurn(true);
				Assert.False(Shown("NetworkSlow"));
				App.Server.Lag = 5000;
				Tap("PassButton");
				Assert.False(Host.WaitFor(() => Scene.GetChildByNameRecursive("NetworkSlow").Visible, 2000), "slow before the threshold");
				Assert.True(Host.WaitFor(() => Scene.GetChildByNameRecursive("NetworkSlow").Visible, 2500), "not shown slow");
				App.Server.Lag = 0;
				Assert.True(Host.WaitFor(() => !Scene.GetChildByNameRecursive("NetworkSlow").Visible && (Model.PassFlags & 1) == 1), "still slow");
			}
			finally
			{
				App.Server.Lag = 0;
				Finish();
			}
		}

		[Fact]
		public void TheTurnTimerRunsAndATimedOutTurnIsDiscardedByTheServer()
		{
			lock (App.Server.Sync) App.Server.TurnTime = 4000;
			try
			{
				long id = Play(Deck(Melded, QueenOfDiamonds));
				WaitMyTurn(true);
				float width = Host.OnGame(() => Scene.SEATME.TimerWidth.Value.ToFloat());
				Assert.True(Host.OnGame(() => Scene.SEATME.Timer.Value.ToBool()));
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Scene.SEATME.TimerWidth.Value.ToFloat() < width), "the timer stands");
				Assert.True(Host.WaitFor(() => Model.myCards.Count == 10 && !Model.isMyTurn, 8000), "no timeout");
				Assert.Equal(KingOfSpades, Host.OnGame(() => Model.GetThrownCards().Last()));
				Assert.Equal(KingOfSpades, OnServer(() => Me(id).Table.Thrown.Last()));
				Assert.DoesNotContain(KingOfSpades, Host.OnGame(() => Hand().Select(c => c.No).ToList()));
				Assert.Equal((int)PromptMessage.TimeoutTurn, Host.OnGame(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt()));
			}
			finally
			{
				lock (App.Server.Sync) App.Server.TurnTime = 20000;
				Finish();
			}
		}

		[Fact]
		public void PausingTheAppDuringAGameSchedulesTheYourTurnNotification()
		{
			try
			{
				Play();
				WaitMyTurn(true);
				Host.Pause();
				Assert.True(NotificationReceiver.isPending, "nothing scheduled");
				Host.Resume();
				Assert.True(Host.WaitFor(() => !NotificationReceiver.isPending, 5000), "the alarm did not go off");
			}
			finally { Finish(); }
		}

		[Fact]
		public void LeaveTheTableBackToTheLobby()
		{
			try
			{
				long id = Play();
				Tap("LeaveButton");
				Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene), "the lobby did not show");
				Assert.Null(OnServer(() => Me(id).Table));
				Assert.DoesNotContain(OnServer(() => Me(id).Lobby.Tables.SelectMany(t => t.Players).ToList()), p => p.Id == id);
			}
			finally { Finish(); }
		}

		[Fact]
		public void HandEvaluatorFindsRunsAndSetsWithTheLeastDeadwood()
		{
			// 2-3-4-5 of suit 2, three kings, a 7 and a 9
			var result = HandEvaluator.SeperatePers(new List<int> { 27, 28, 29, 30, 12, 25, 51, 19, 21 });
			Assert.Equal(new[] { new[] { 27, 28, 29, 30 }, new[] { 12, 25, 51 } }, result.pers.Select(p => p.OrderBy(c => c).ToArray()).OrderBy(p => p[0] % 13 == 12));
			Assert.Equal(new[] { 19, 21 }, result.deadWood);
			// 5-6-7 of suit 0 and two more 7s: the set leaves less deadwood than the run
			result = HandEvaluator.SeperatePers(new List<int> { 4, 5, 6, 19, 32 });
			Assert.Equal(new[] { 6, 19, 32 }, result.pers.Single().OrderBy(c => c));
			Assert.Equal(new[] { 4, 5 }, result.deadWood);
			// with the 8 the run 5-8 leaves less
			result = HandEvaluator.SeperatePers(new List<int> { 4, 5, 6, 7, 19, 32 });
			Assert.Equal(new[] { 4, 5, 6, 7 }, result.pers.Single().OrderBy(c => c));
			Assert.Equal(new[] { 19, 32 }, result.deadWood);
		}

		[Fact]
		public void HandEvaluatorSeesGinAndScoresAcesAsOneAndFacesAsTen()
		{
			var result = HandEvaluator.SeperatePers(Melded.Take(9).Append(QueenOfDiamonds).ToList());
			Assert.Equal(3, result.pers.Count);
			Assert.Empty(result.deadWood);
			Assert.Equal(new[] { 1, 2, 10, 10, 10, 1 }, new[] { 0, 14, 9, 10, 51, 39 }.Select(HandEvaluator.GetCardScore));
		}

		[Fact]
		public void CardSorterPutsRunsOrSetsFirstAndOptimizedMeldsBeforeDeadwood()
		{
			var nos = new List<int> { 12, 4, 47, 17, 0, 48, 30, 1, 49, 2 };
			var (runs, sets, best) = Host.OnGame(() =>
			{
				var cards = nos.ConvertAll(no => new Card { No = no });
				var sorted = nos.OrderBy(c => c).ToList();
				return (CardSorter.FindRuns(sorted, cards).Select(c => c.No).ToList(),
					CardSorter.FindSets(sorted, cards).Select(c => c.No).ToList(),
					CardSorter.Sort(cards).Select(c => c.No).ToList());
			});
			Assert.Equal(new[] { 0, 1, 2, 47, 48, 49 }, runs);
			Assert.Equal(new[] { 4, 17, 30 }, sets);
			Assert.Equal(KingOfSpades, best.Last());
			Assert.Equal(nos.Where(c => c != KingOfSpades).OrderBy(c => c), best.Take(9).OrderBy(c => c));
		}

		[Fact]
		public void MyDiscardOfTheCardTheServerDiscardsForMeAsTheTurnRunsOutIsOnThePileOnce()
		{
			lock (App.Server.Sync) App.Server.TurnTime = 4000;
			var lagEnds = DateTime.UtcNow;
			try
			{
				long id = Play(Deck(Melded, QueenOfDiamonds));
				WaitMyTurn(true);
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => OnServer(() => Me(id).Hand.Count) == 11), "not taken");
				// a slow connection: my discard of the king reaches the server after its timeout has discarded the king for me
				lagEnds = DateTime.UtcNow.AddMilliseconds(10000);
				App.Server.Lag = 10000;
				Discard(KingOfSpades);
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt() == (int)PromptMessage.TimeoutTurn), "no timeout");
				Assert.True(Host.WaitFor(() => Model.GetThrownCards().SequenceEqual(OnServer(() => Me(id).Table.Thrown.ToList())), 3000), "the piles differ");
			}
			finally
			{
				App.Server.Lag = 0;
				lock (App.Server.Sync) App.Server.TurnTime = 20000;
				System.Threading.Thread.Sleep(Math.Max(0, (int)(lagEnds - DateTime.UtcNow).TotalMilliseconds));
				Finish();
			}
		}
	}
}
