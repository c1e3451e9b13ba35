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
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// The end of a hand against the stand-in server's bot, from stacked decks: the knock or gin, Melding2 playing out the melds, the layoffs
	// and the scores, XP, level and money, and closing the summary. Each starts at the login scene and ends back there.
	[Collection("app")]
	public class EndOfHandTests
	{
		// No = suit * 13 + rank, rank 0 the ace. Mine: A-2-3 of suit 0, three fives, 9-10-J of suit 3 and the king of suit 0
		static readonly int[] Melded = { 0, 1, 2, 4, 17, 30, 47, 48, 49, 12 };
		// the bot's: three queens; 4 of suit 0, 5 and 8, 7 of suit 3 lay off on my melds; two nines and a jack stay: 28
		static readonly int[] Queens = { 11, 24, 37, 3, 43, 46, 45, 8, 21, 23 };
		const int TwoOfHearts = 14, QueenOfDiamonds = 50, KingOfDiamonds = 51, SixOfSpades = 5;

		// the card numbers a melding row shows, laid-off cards negative
		static List<int> Row(string name) => Host.OnGame(() =>
		{
			var nos = new List<int>();
			for (var k = Named(name).FirstChild; k != null; k = k.Next) if (k.FirstChild is Card c && c.No != -999) nos.Add(c.No);
			return nos;
		});

		// my ten cards, the bot's ten, the upcard, then the stock with the given cards drawn first
		static List<int> Deck(int[] mine, int[] bot, int upcard, params int[] drawn)
		{
			var deck = mine.Concat(bot).Append(upcard).ToList();
			deck.AddRange(Enumerable.Range(0, 52).Except(deck).Except(drawn));
			deck.AddRange(drawn.Reverse());
			return deck;
		}

		// login, Play Now, Ready when the bot has sat, until the deal is over and the bot has passed on the upcard
		static Player Play(List<int> deck, Action<Player> before = null)
		{
			long id = App.LoginAsGuest();
			Player me = OnServer(() => App.Server.Players[id]);
			lock (App.Server.Sync)
			{
				player = me;
				saved = (me.Money, me.Xp, me.Played, me.Won, me.Lost, me.Gins, me.Knocks, me.Undercuts);
				App.Server.NextDeck = deck;
				before?.Invoke(me);
			}
			Tap("PlayNowButton");
			Assert.True(Host.WaitFor(() => Scene != null && Model.playerCount == 2 && Named("ReadyButton").Visible), "no opponent");
			Tap("ReadyButton");
			Assert.True(Host.WaitFor(() => Model.isPlaying() && !Scene.CardLayer.DealingCards && Model.isMyTurn && Model.IsPassState(), 25000), "no deal");
			return me;
		}

		static void TakeTheUpcard()
		{
			var (x, y) = Host.OnGame(() =>
			{
				Card c = Scene.CardLayer.CollectCardsBySource(Card.THROW).OrderBy(k => k.Depth).Last();
				var p = c.Parent.LocalToGlobal(c.X, c.Y);
				return (p.x, p.y);
			});
			Host.Drag(x, y, 720, 800);
			Assert.True(Host.WaitFor(() => Model.myCards.Count == 11), "the upcard was not taken");
		}

		// I take the upcard and gin, which ends the game, then close the summary with Play again
		static void GinAndPlayAgain()
		{
			Assert.True(Host.WaitFor(() =>
			{
				Card c = Scene.CardLayer.CollectCardsBySource(Card.THROW).OrderBy(k => k.Depth).Last();
				var at = new velleza.geom.Point2D(0, 0);
				c.GetCheckPoint(at);
				return Math.Abs(c.X - at.x) < 1;
			}), "the upcard did not come to rest");
			TakeTheUpcard();
			Assert.True(Host.WaitFor(() => Shown("GinButton")), "no gin");
			Tap("GinButton");
			Summary("MeldingPlayAgain");
			Assert.True(Host.WaitFor(() => SummaryModel.Ready), "no XP update");
			Tap("MeldingPlayAgain");
			Assert.True(Host.WaitFor(() => Dialog.find<Melding2>() == null), "the summary stayed");
		}

		// Melding2 has played out to its last state, which shows the given button
		static void Summary(string button) => Assert.True(Host.WaitFor(() => Dialog.find<Melding2>() != null && Shown(button), 20000), "the summary did not end with " + button);

		static void Setting(Action<StandInServer> set)
		{
			lock (App.Server.Sync) set(App.Server);
		}

		// the player the tests share, as it was before the hand
		static Player player;
		static (long, long, int, int, int, int, int, int) saved;

		static void Finish()
		{
			Setting(s => { s.NextRoundTime = 20000; s.ScoreLimit = 100; s.BotKnocks = false; });
			lock (App.Server.Sync) if (player != null) (player.Money, player.Xp, player.Played, player.Won, player.Lost, player.Gins, player.Knocks, player.Undercuts) = saved;
			player = null;
			Host.OnGame(() => Melding2.Close(true));
			if (Host.OnGame(() => Scene != null))
			{
				Host.OnGame(() => { G.LeaveTable(); Scene.Leave(); });
				Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene), "the lobby did not show");
			}
			if (Host.OnGame(() => Scene2D.currentScene is gin.LobbyScene)) App.Logout();
		}

		[Fact]
		public void AKnockShowsTheMeldsTheLayoffsTheScoresAndACountdownThenANewRoundAfterReady()
		{
			Setting(s => s.NextRoundTime = 60000);
			try
			{
				Player me = Play(Deck(Melded, Queens, TwoOfHearts));
				long xp = OnServer(() => me.Xp);
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Shown("KnockButton")), "no knock");
				Tap("KnockButton");
				Summary("MeldingContinue");

				Assert.True(Host.OnGame(() => EndGameModel.IsKnock && EndGameModel.AmIKnocker && EndGameModel.AmIWinner));
				Assert.Equal("Knock", Text("MeldingTitle"));
				// my melds below with the bot's cards laid off on them (each but the last turned negative), the bot's above
				Assert.Equal(new[] { 0, 1, 2, 3, 47, 48, 49, 46, 45, 4, 17, 30, 43 }.OrderBy(c => c), Row("PER1").Select(Math.Abs).OrderBy(c => c));
				Assert.Equal(3, Row("PER1").Count(c => c < 0));
				Assert.Equal(new[] { 14 }, Row("DED1"));
				Assert.Equal(new[] { 11, 24, 37 }, Row("PER0"));
				Assert.Equal(new[] { 8, 21, 23 }, Row("DED0"));
				Assert.Equal("Deadwood 28", Text("DEDSCORE0"));
				Assert.Equal("Deadwood 2", Text("DEDSCORE1"));
				Assert.False(Host.OnGame(() => Shown("MeldingGin") || Shown("MeldingUndercut") || Shown("MeldingAdd25")));
				Assert.Equal("You win 26 points.  Score 26 : 0", Text("MeldingScore"));
				// 10 for the hand and the 26 points
				Assert.Equal(xp + 36, OnServer(() => me.Xp));
				int level = OnServer(() => me.Level);
				Assert.True(Host.WaitFor(() => Label("MeldingXp") == "+36 XP  Level " + level), "no XP: " + Text("MeldingXp"));
				Assert.Equal("Score 26 of 100", Text("SeatMeScore"));
				Assert.Equal(new[] { 26, 0 }, OnServer(() => me.Table.Scores.ToArray()));
				// the seconds to the next round count down from the table's timer
				int seconds = int.Parse(Text("MeldingCountdown"));
				Assert.True(Host.WaitFor(() => int.Parse(Label("MeldingCountdown")) < seconds), "the countdown stood still");

				int hands = Host.OnGame(() => Model.HandSetVersion);
				Tap("MeldingContinue");
				Assert.True(Host.WaitFor(() => Dialog.find<Melding2>() == null && Model.isPlaying() && Model.HandSetVersion > hands && Model.myCards.Count == 10), "no new round");
				Assert.Equal(OnServer(() => me.Hand.OrderBy(c => c).ToList()), Host.OnGame(() => Model.myCards.OrderBy(c => c).ToList()));
				Assert.Equal(26, Host.OnGame(() => Model.GetScoreBySeat(Model.mySeat)));
			}
			finally { Finish(); }
		}

		[Fact]
		public void GinShowsTheBonusAndAGameOverWithMoneyXpLevelAndTheLevelUpClaimThenLeaves()
		{
			Setting(s => { s.NextRoundTime = 60000; s.ScoreLimit = 50; });
			try
			{
				Player me = Play(Deck(Melded, Queens, QueenOfDiamonds), p => p.Xp = 20);
				var (money, bet, won, gins) = OnServer(() => (me.Money, me.Table.Bet, me.Won, me.Gins));
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Shown("GinButton")), "no gin");
				Tap("GinButton");
				Summary("MeldingGameOverLeave");

				Assert.True(Host.OnGame(() => EndGameModel.IsGin && EndGameModel.GameOver && EndGameModel.AmIWinner));
				Assert.Equal("Gin", Text("MeldingTitle"));
				Assert.True(Host.OnGame(() => Shown("MeldingGin") && Shown("MeldingAdd25") && !Shown("MeldingUndercut")));
				// no layoffs on a gin: the bot's deadwood stays 52, and 25 more
				Assert.Equal("Deadwood 52", Text("DEDSCORE0"));
				Assert.Equal("You win 77 points.  Score 77 : 0", Text("MeldingScore"));
				Assert.Equal(52, Host.OnGame(() => EndGameModel.WinnerDeadwoodScore));
				Assert.Equal("Game over. You won " + velleza.util.Format.moneyFormat(bet), Text("MeldingMoney"));
				Assert.False(Host.OnGame(() => Shown("MeldingNewRound")));

				// 10 for the hand and the 77 points: level 2, whose gift waits for the claim
				Assert.True(Host.WaitFor(() => Label("MeldingXp") == "+87 XP  Level 2" && Shown("MeldingClaim")), "no level up");
				long gift = StandInServer.LevelGift;
				Assert.Equal(money + bet + gift, OnServer(() => me.Money));
				Assert.Equal(money + bet, Host.OnGame(() => GlobalModel.myMoney));
				Tap("MeldingClaim");
				Assert.True(Host.WaitFor(() => Label("CoinsAmount") == "+" + velleza.util.Format.moneyFormat(gift)), "no coins");
				Assert.Equal(money + bet + gift, Host.OnGame(() => GlobalModel.myMoney));
				Assert.Equal((2, won + 1, gins + 1, "0 0"), OnServer(() => (me.Level, me.Won, me.Gins, string.Join(" ", me.Table.Scores))));

				Tap("MeldingGameOverLeave");
				Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene && Dialog.find<Melding2>() == null), "not back in the lobby");
				Assert.Null(OnServer(() => me.Table));
			}
			finally { Finish(); }
		}

		[Fact]
		public void AWonGameWithTheRateThresholdsMetAsksForARatingAsTheSummaryCloses()
		{
			string device = Host.OnGame(() => calrario.Key.Value);
			Setting(s =>
			{
				s.NextRoundTime = 60000;
				s.ScoreLimit = 50;
				s.RateFirstDayScore = s.RateScore = 1;
				foreach (Player p in s.Players.Values) if (p.DeviceKey == device) p.Rated = false;
			});
			long id = 0;
			try
			{
				// at level 5's start: the game's XP leaves no level-up gift to claim
				Player me = Play(Deck(Melded, Queens, QueenOfDiamonds), p => p.Xp = 1000);
				id = me.Id;
				GinAndPlayAgain();
				Assert.True(Host.WaitFor(() => Shown("RateNowButton")), "no rate dialog");
			}
			finally
			{
				Setting(s => { s.RateFirstDayScore = 3; s.RateScore = 5; if (player != null) player.Rated = false; });
				Host.OnGame(() => Storage.Delete("__rateV2Status__" + id));
				Finish();
			}
		}

		[Fact]
		public void AWonGameWithNotificationsOffAsksOnceAWeekToTurnThemOn()
		{
			Setting(s => { s.NextRoundTime = 60000; s.ScoreLimit = 50; s.RateFirstDayScore = s.RateScore = 100; });
			Host.Notifications(false);
			try
			{
				Play(Deck(Melded, Queens, QueenOfDiamonds), p => p.Xp = 1000);
				Setting(s => s.NextDeck = Deck(Melded, Queens, QueenOfDiamonds));
				int hands = Host.OnGame(() => Model.HandSetVersion);
				GinAndPlayAgain();
				Assert.True(Host.WaitFor(() => Shown("NotifNoButton")), "no notification prompt");
				Tap("NotifNoButton");
				Assert.True(Host.WaitFor(() => Named("NotifPrompt") == null), "the prompt stayed");

				// the next game, won the same week: not asked again
				Assert.True(Host.WaitFor(() => Model.HandSetVersion > hands && !Scene.CardLayer.DealingCards && Model.isMyTurn && Model.IsPassState(), 25000), "no next game");
				GinAndPlayAgain();
				Assert.False(Host.WaitFor(() => Named("NotifPrompt") != null, 1000), "asked again");
			}
			finally
			{
				Host.Notifications(true);
				Host.OnGame(() => Storage.Delete("__askpushnotif__"));
				Setting(s => { s.RateFirstDayScore = 3; s.RateScore = 5; });
				Finish();
			}
		}

		[Fact]
		public void TheBotKnocksAndAnUndercutShowsItsBonusThenTheSummaryClosesBackToTheTable()
		{
			Setting(s => { s.NextRoundTime = 60000; s.BotKnocks = true; });
			try
			{
				// the bot: three sevens, three queens, 8-9-10 of suit 2 and the ten of suit 0; it draws the six of suit 0 and knocks with 6.
				// Mine: the ace of suit 1 for the king, 1 deadwood
				int[] mine = Melded.Take(9).Append(13).ToArray(), bot = { 6, 19, 32, 11, 24, 37, 33, 34, 35, 9 };
				Player me = Play(Deck(mine, bot, KingOfDiamonds, SixOfSpades));
				int undercuts = OnServer(() => me.Undercuts);
				Tap("PassButton");
				Summary("MeldingContinue");

				Assert.True(Host.OnGame(() => EndGameModel.IsUndercut && !EndGameModel.AmIKnocker && EndGameModel.AmIWinner && EndGameModel.ThrowCard == 9));
				Assert.True(Host.OnGame(() => Shown("MeldingUndercut") && Shown("MeldingAdd25") && !Shown("MeldingGin")));
				Assert.Equal("Deadwood 6", Text("DEDSCORE0"));
				Assert.Equal("Deadwood 1", Text("DEDSCORE1"));
				Assert.Equal("You win 30 points.  Score 30 : 0", Text("MeldingScore"));
				Assert.Equal(5, Host.OnGame(() => EndGameModel.WinnerDeadwoodScore));
				Assert.Equal(undercuts + 1, OnServer(() => me.Undercuts));

				Tap("MeldingContinue");
				Assert.True(Host.WaitFor(() => Dialog.find<Melding2>() == null && Scene != null && Named("SEATMEPLAYING") != null), "not back at the table");
				Assert.True(OnServer(() => me.Ready || me.Table.State == TableModel.STATE_PLAYING));
			}
			finally { Finish(); }
		}

		// the server's next deal closes a summary nobody continued; the next one still shows its own hand's XP
		[Fact]
		public void EachSummaryShowsItsOwnHandsXpAfterTheNextDealClosedTheLastOne()
		{
			Setting(s => s.NextRoundTime = 60000);
			try
			{
				Player me = Play(Deck(Melded, Queens, TwoOfHearts));
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Shown("KnockButton")), "no knock");
				Tap("KnockButton");
				Summary("MeldingContinue");
				// 10 for the hand and the 26 points
				int level = OnServer(() => me.Level);
				Assert.True(Host.WaitFor(() => Label("MeldingXp") == "+36 XP  Level " + level), "no XP: " + Text("MeldingXp"));

				// the next deal, as when NextRoundTime is over; I take the king of diamonds and knock with 10, the king of spades
				lock (App.Server.Sync)
				{
					App.Server.NextDeck = Deck(Melded, Queens, KingOfDiamonds);
					me.Table.Timer.Change(0, System.Threading.Timeout.Infinite);
				}
				Assert.True(Host.WaitFor(() => Dialog.find<Melding2>() == null && Model.isPlaying() && !Scene.CardLayer.DealingCards && Model.isMyTurn && Model.IsPassState(), 25000), "no next deal");
				// my turn comes first this time, while the upcard may still be on its way to the pile
				var pile = new velleza.geom.Point2D();
				Assert.True(Host.WaitFor(() =>
				{
					Card c = Scene.CardLayer.CollectCardsBySource(Card.THROW).OrderBy(k => k.Depth).Last();
					c.GetCheckPoint(pile);
					return Math.Abs(c.X - pile.x) < 1 && Math.Abs(c.Y - pile.y) < 1;
				}), "the upcard did not reach the pile");
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Shown("KnockButton")), "no knock");
				Tap("KnockButton");
				Summary("MeldingContinue");
				// 10 for the hand and the 18 points
				level = OnServer(() => me.Level);
				Assert.True(Host.WaitFor(() => Label("MeldingXp") == "+28 XP  Level " + level), "no XP of its own: " + Text("MeldingXp"));
			}
			finally { Finish(); }
		}

		// a level up without game over: Claim on the summary pays the gift and shows the coins while the summary stays
		[Fact]
		public void ALevelUpsClaimPaysTheGiftsHeldWithTheCoinsWhileTheSummaryShows()
		{
			Setting(s => s.NextRoundTime = 60000);
			try
			{
				Player me = Play(Deck(Melded, Queens, TwoOfHearts), p => p.Xp = 90);
				TakeTheUpcard();
				Assert.True(Host.WaitFor(() => Shown("KnockButton")), "no knock");
				Tap("KnockButton");
				Summary("MeldingContinue");
				Assert.True(Host.WaitFor(() => Shown("MeldingClaim")), "no level up");
				long money = Host.OnGame(() => GlobalModel.myMoney), gift = StandInServer.LevelGift;
				Assert.Equal(money + gift, OnServer(() => me.Money));

				// a second level-up while the first gift is held: both are held back, and the claim pays both
				OnServer(() => { me.Money += gift; me.Xp++; Server.SendPlayer(me, "LevelUp"); });
				Assert.True(Host.WaitFor(() => GlobalModel.ME.ToInt("xp") == OnServer(() => me.Xp)), "no second level-up");
				Assert.Equal(money, Host.OnGame(() => GlobalModel.myMoney));

				Tap("MeldingClaim");
				Assert.True(Host.WaitFor(() => Shown("CoinsAmount") && Label("CoinsAmount") == "+" + velleza.util.Format.moneyFormat(2 * gift), 1000), "no coins");
				Assert.Equal(money + 2 * gift, Host.OnGame(() => GlobalModel.myMoney));
				Assert.True(Host.OnGame(() => Shown("MeldingContinue")), "the summary closed");
			}
			finally { Finish(); }
		}

		[Fact]
		public void AHandWhoseStockRunsDownToTwoCardsIsDealtAgainWithoutScore()
		{
			try
			{
				Player me = Play(Deck(Melded, Queens, KingOfDiamonds));
				int hands = Host.OnGame(() => Model.HandSetVersion);
				lock (App.Server.Sync) me.Table.Stock.RemoveRange(0, me.Table.Stock.Count - 3);
				Tap("PassButton");
				// the bot draws the third last card and discards: the hand is void
				Assert.True(Host.WaitFor(() => Model.HandSetVersion > hands && Model.isPlaying() && Model.myCards.Count == 10), "no new deal");
				Assert.Equal((31, "0 0"), OnServer(() => (me.Table.Stock.Count, string.Join(" ", me.Table.Scores))));
				Assert.Equal(OnServer(() => me.Hand.OrderBy(c => c).ToList()), Host.OnGame(() => Model.myCards.OrderBy(c => c).ToList()));
				Assert.Null(Host.OnGame(() => Dialog.find<Melding2>()));
			}
			finally { Finish(); }
		}

		// Melding2's own three end-of-hand packets (gin, undercut, knock), both seats' melds as EndGameModel reads them:
		// a run or a set, as a layoff onto it goes at either end of a run or after a set
		[Fact]
		public void Melding2TellsARunFromASetInItsOwnEndOfHandPackets()
		{
			var kinds = Host.OnGame(() => Enumerable.Range(1, 3).Select(type =>
			{
				Melding2.type = type;
				var melding = new Melding2();
				Melding2.type = 0;
				return string.Join(" ", EndGameModel.GetMelds(0).Concat(EndGameModel.GetMelds(1)).Cast<List<object>>().Select(m => melding.IsPerRun(m) ? "run" : "set"));
			}).ToArray());
			Assert.Equal(new[] { "set set run set run", "run run run run run", "run set run set set" }, kinds);
		}
	}
}
