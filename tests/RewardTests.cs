using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using calrario;
using Calrario.Module;
using calrario.model;
using calrario.net;
using GinRummyExtra.Example;
using StandIn;
using velleza;
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// The lobby's rewards and notices: each job logs in, works its module as the lobby builds it, and logs out.
	[Collection("app")]
	public class RewardTests
	{
		static long Today => StandInServer.Now() / 86400;

		// this device's player on the server, made now when it has not logged in yet
		static Player Device()
		{
			string key = Host.OnGame(() => Key.Value);
			return OnServer(() =>
			{
				Player player;
				if (!App.Server.DeviceKeys.TryGetValue(key, out player)) App.Server.DeviceKeys[key] = player = App.Server.NewPlayer("Oyuncu");
				return player;
			});
		}

		// on the game thread (in Host.WaitFor), and from the test: the sprite's own Visible only, unlike App.Shown
		static bool Shown(string name) => Stage2D.I.GetChildByNameRecursive(name)?.Visible == true;
		static bool ShownNow(string name) => Host.OnGame(() => Shown(name));
		static string Money(long money) => velleza.util.Format.moneyFormat(money);

		// the rows' texts of a list in a dialog
		static List<string> Rows(string dialog, string container) => Host.OnGame(() =>
		{
			var rows = new List<string>();
			for (var row = Stage2D.I.GetChildByNameRecursive(dialog).GetChildByNameRecursive(container).FirstChild; row != null; row = row.Next)
				rows.Add(row is Label ? ((Label)row).Text : ((Label)row.FirstChild).Text);
			return rows;
		});

		static void Notified(string text)
		{
			Assert.True(Host.WaitFor(() => Label("NotificationText") == text), "no notification " + text + " but " + Text("NotificationText"));
		}

		static void CoinsShow(long coins)
		{
			string amount = "+" + Money(coins);
			Assert.True(Host.WaitFor(() => Label("CoinsAmount") == amount), "no coins update");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<gin.ui.Coins>() == null), "the coins update stayed");
		}

		// the rewards paid back, so that the tests after find the money they had
		static void LogoutWith(Player me, long money)
		{
			App.Logout();
			OnServer(() => me.Money = money);
		}

		static void Close(string button, string root)
		{
			Tap(button);
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive(root) == null), root + " did not close");
		}

		[Fact]
		public void ATimedBonusCollectedTooEarlyIsRefusedAndWhenReadyPaysItsStepThenCountsDownTheNext()
		{
			Player me = Device();
			OnServer(() => me.Bonuses["hourly"] = new TimedBonus { Day = Today, ReadyAt = StandInServer.Now() + 5 });
			App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			var steps = OnServer(() => App.Server.TimedBonuses[0].Steps);
			Assert.StartsWith("Next bonus in 00:00:0", Text("BonusLabel"));

			Tap("BonusClaimButton");
			Assert.True(Host.WaitFor(() => Shown("BonusError")), "no refusal shown");
			Assert.Equal(money, OnServer(() => me.Money));

			Assert.True(Host.WaitFor(() => Label("BonusLabel") == "Bonus ready: " + Money(steps[0].Money), 8000), "not ready: " + Text("BonusLabel"));
			Tap("BonusClaimButton");
			Notified("You won " + velleza.util.Format.numberFormatRound(steps[0].Money));
			Assert.Equal(money + steps[0].Money, OnServer(() => me.Money));
			Assert.True(Host.WaitFor(() => Label("Money") == Money(money + steps[0].Money)));
			Assert.Equal(1, OnServer(() => me.Bonuses["hourly"].Step));
			Assert.Matches("Next bonus in 00:0(4:5\\d|5:00)", Text("BonusLabel"));
			Assert.False(ShownNow("BonusError"), Host.Screen());
			LogoutWith(me, money);
		}

		// a bonus as the server sends it (bonusinfo): type, one step, what is left (seconds or games), whether it waits first
		static Dynamic BonusInfo(BonusType type, int step, long money, int left, bool waiting)
		{
			var steps = new List<object> { new Dynamic { { "d", step }, { "m", money } } };
			return new Dynamic { { "rule", new Dynamic { { "d", new Dynamic { { "t", (int)type }, { "l", steps } } }, { "c", 0 }, { "r", left }, { "w", waiting }, { "n", 0 }, { "o", 0 } } } };
		}

		[Fact]
		public void ABonusCountsDownFromItsArrivalIsReadyAtZeroAndAPlayCountBonusCountsGamesOnceItsWaitIsOver()
		{
			App.LoginAsGuest();
			int ready = 0;
			var module = Host.OnGame(() =>
			{
				var m = (BonusModule)XmlLoader.loadFromString("<BonusModule BonusId='rule'/>");
				m.OnReady = s => ready++;
				Scene2D.currentScene.AddChild(m);
				return m;
			});
			int Remaining() => Host.OnGame(() => module.Remaining.Value.ToInt());
			try
			{
				Host.OnGame(() => BonusModel.Refresh(BonusInfo(BonusType.Time, 5, 100, 5, false)));
				Assert.True(Host.WaitFor(() => module.Remaining.Value.ToInt() == 5), "no countdown");
				Assert.Equal(0, ready);
				Host.OnGame(() => BonusModel.Get("rule").ReceiveTime -= 4000);
				Assert.True(Host.WaitFor(() => module.Remaining.Value.ToInt() == 1));
				Host.OnGame(() => BonusModel.Get("rule").ReceiveTime -= 1000);
				Assert.True(Host.WaitFor(() => ready == 1), "not ready at zero");
				Assert.Equal(100L, Host.OnGame(() => module.ClaimedMoney.Value));

				// three games to play, once a wait of 2 s is over
				Host.OnGame(() => BonusModel.Refresh(BonusInfo(BonusType.PlayCount, 3, 200, 2, true)));
				Assert.True(Host.WaitFor(() => module.Remaining.Value.ToInt() == 2), "no wait");
				Host.OnGame(() => BonusModel.UpdatePlayCount());
				Assert.Equal(2, Remaining());
				Host.OnGame(() => BonusModel.Get("rule").ReceiveTime -= 2000);
				Assert.True(Host.WaitFor(() => module.Remaining.Value.ToInt() == 3), "the count did not start");
				Host.OnGame(() => BonusModel.UpdatePlayCount());
				Host.OnGame(() => BonusModel.UpdatePlayCount());
				Assert.True(Host.WaitFor(() => module.Remaining.Value.ToInt() == 1));
				Assert.Equal(1, ready);
				Host.OnGame(() => BonusModel.UpdatePlayCount());
				Assert.True(Host.WaitFor(() => ready == 2), "not ready after the games");
				Assert.Equal(200L, Host.OnGame(() => module.ClaimedMoney.Value));
			}
			finally
			{
				Host.OnGame(() => module.RemoveSelf());
			}
			App.Logout();
		}

		[Fact]
		public void TheDailyBonusListsTheWeekAndPaysTheStreaksDayOnceADay()
		{
			Player me = Device();
			OnServer(() => { me.DailyClaimedDay = Today - 1; me.DailyStreak = 2; });
			App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			long[] week = OnServer(() => App.Server.DailyBonuses);

			Tap("DailyBonusButton");
			Assert.True(Host.WaitFor(() => Shown("DailyBonusClaimButton")), "no daily bonus");
			Assert.Equal(week.Select((m, i) => "Day " + (i + 1) + ": " + Money(m)), Rows("DailyBonus", "Container"));
			Assert.Equal("Collect " + Money(week[2]), Text("DailyBonusClaimButton"));
			Tap("DailyBonusClaimButton");
			Notified("You won " + velleza.util.Format.numberFormatRound(week[2]));
			Assert.Equal((money + week[2], Today, 3), OnServer(() => (me.Money, me.DailyClaimedDay, me.DailyStreak)));
			Close("DailyBonusCloseButton", "DailyBonus");

			// opened again the same day: the list is still there, the server pays no more
			Tap("DailyBonusButton");
			Assert.True(Host.WaitFor(() => Shown("DailyBonusClaimButton")));
			Tap("DailyBonusClaimButton");
			Assert.False(Host.WaitFor(() => OnServer(() => me.Money) != money + week[2], 1000), "paid twice");
			Close("DailyBonusCloseButton", "DailyBonus");
			LogoutWith(me, money);
		}

		[Fact]
		public void MissionsListWithTheirNamesAndADoneOneIsClaimedOnlyOnce()
		{
			Player me = Device();
			OnServer(() => me.MissionDay = -1);
			App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			var missions = OnServer(() => App.Server.Missions.ToList());
			Assert.True(Host.WaitFor(() => Label("MissionsButton") == "Missions (1)"), "no missions");

			Tap("MissionsButton");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("Events") != null));
			var rows = Rows("Events", "Container");
			Assert.Equal(missions.Count, rows.Count);
			Assert.StartsWith("Welcome: Log in today  1/1  " + Money(missions[0].Money), rows[0]);
			Assert.StartsWith("Player: Play 3 games  0/3  " + Money(missions[1].Money), rows[1]);
			Tap("EventClaimButton");
			Notified("You won " + velleza.util.Format.numberFormatRound(missions[0].Money));
			Assert.True(Host.WaitFor(() => Label("MissionsButton") == "Missions (0)"), "the count did not follow");
			Assert.Equal(money + missions[0].Money, OnServer(() => me.Money));

			// the row is as it was opened: claiming it again is refused
			Tap("EventClaimButton");
			Assert.False(Host.WaitFor(() => OnServer(() => me.Money) != money + missions[0].Money, 1000), "claimed twice");
			Close("EventsCloseButton", "Events");
			Tap("MissionsButton");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("Events") != null));
			Assert.False(ShownNow("EventClaimButton"));
			Close("EventsCloseButton", "Events");
			LogoutWith(me, money);
		}

		static string OpenLeague()
		{
			Tap("LeagueButton");
			Assert.True(Host.WaitFor(() => !string.IsNullOrEmpty(Label("LeagueState"))), "no league state");
			return Text("LeagueState");
		}

		[Fact]
		public void TheLeagueShowsMyGroupRankedByScoreAndTheLeaguesWithMine()
		{
			Player me = Device();
			Player rival = OnServer(() => App.Server.NewPlayer("Rival"));
			OnServer(() =>
			{
				me.League = rival.League = 1;
				me.LeagueWonAtStart = me.Won - 1;
				rival.Won = 3;
			});
			try
			{
				App.LoginAsGuest();
				int group = OnServer(() => App.Server.Players.Values.Count(p => p.League == 1));
				Assert.Equal("League 1: " + group + " players", OpenLeague());
				var rows = Rows("League", "GroupListContainer");
				Assert.Equal(group, rows.Count);
				Assert.Equal("1. " + rival.Name + "  300", rows[0]);
				Assert.Equal("2. " + me.Name + "  100", rows[1]);
				Assert.Matches("\\d\\d:\\d\\d:\\d\\d$", Text("LeagueRemaining"));

				Tap("LeagueInfoButton");
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("DivisionContainer")?.FirstChild != null), "no leagues");
				Assert.Equal(new[] { "League 1 (yours)", "League 2", "League 3", "League 4", "League 5" }, Rows("LeagueInfo", "LeagueContainer"));
				Assert.Equal(new[] { "Group 1: " + group + " players" }, Rows("LeagueInfo", "DivisionContainer"));
				Close("LeagueInfoCloseButton", "LeagueInfo");
				Close("LeagueCloseButton", "League");
			}
			finally
			{
				OnServer(() => App.Server.Players.Remove(rival.Id));
			}
			App.Logout();
		}

		[Fact]
		public void TheLeagueBranchesOnEligibilityTheSeasonsEndAndAClosedLeague()
		{
			Player me = Device();
			long end = OnServer(() => App.Server.LeagueEnd);
			App.LoginAsGuest();
			try
			{
				OnServer(() => App.Server.LeagueMinGames = me.Played + 2);
				Assert.Equal("Play 2 more games to join the league", OpenLeague());
				Close("LeagueCloseButton", "League");

				OnServer(() => { App.Server.LeagueMinGames = 0; App.Server.LeagueEnd = StandInServer.Now() - 10; me.League = 1; });
				Assert.Equal("The season has ended", OpenLeague());
				Assert.Matches("^00:5\\d:\\d\\d$", Text("LeagueRemaining"));
				Close("LeagueCloseButton", "League");

				// past the restart: the next season, me promoted from the top of my group
				OnServer(() => { App.Server.LeagueEnd = StandInServer.Now() - App.Server.LeagueRestart - 10; me.LeagueWonAtStart = me.Won - 50; });
				Assert.StartsWith("League 2: ", OpenLeague());
				Assert.Equal((2, 1, 1), OnServer(() => (me.League, me.PrevLeague, me.PrevRank)));
				Assert.Equal(0L, OnServer(() => App.Server.LeagueScore(me)));
				Close("LeagueCloseButton", "League");

				OnServer(() => App.Server.LeagueOpen = false);
				Assert.Equal("The league is closed", OpenLeague());
				Close("LeagueCloseButton", "League");
			}
			finally
			{
				OnServer(() => { App.Server.LeagueOpen = true; App.Server.LeagueMinGames = 0; App.Server.LeagueEnd = end; me.League = 1; });
			}
			App.Logout();
		}

		[Fact]
		public void RatingFromTheLobbyOpensTheStoreAndOnTheReturnTheServerPaysOnce()
		{
			Player me = Device();
			OnServer(() => me.Rated = false);
			long id = App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			long reward = OnServer(() => App.Server.RateReward);

			Tap("RateUsButton");
			Assert.True(Host.WaitFor(() => Shown("RateNowButton")), "no rate dialog");
			Tap("RateNowButton");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("Rate") == null), "the dialog stayed");
			Host.Pause();
			Host.Resume();
			CoinsShow(reward);
			Assert.Equal((true, money + reward), OnServer(() => (me.Rated, me.Money)));

			// a later return from the background does not rate again
			Host.Pause();
			Host.Resume();
			Assert.False(Host.WaitFor(() => OnServer(() => me.Money) != money + reward, 1000));
			LogoutWith(me, money);
		}

		[Fact]
		public void RateAsksAtTheFirstDayOrTheLaterPlayScoreButNotOnceRatedOrAfterALater()
		{
			Player me = Device();
			OnServer(() => me.Rated = true);
			long id = App.LoginAsGuest();
			string key = "__rateV2Status__" + id;
			Assert.True(Host.WaitFor(() => Storage.Load<Dynamic>(key)?.ToBool("RatedBefore") == true), "no ask2rate at the login");
			int Score() => Host.OnGame(() => Storage.Load<Dynamic>(key).ToInt("PlayScore"));
			void Setup(bool isNew, bool rated)
			{
				OnServer(() => me.Rated = rated);
				Host.OnGame(() => Storage.Save(key, new Dynamic { { "PlayScore", 0 }, { "RatedBefore", !rated } }));
				Host.OnGame(() => Rate.Singleton.Setup(3, 5, 7, id, isNew));
				Assert.True(Host.WaitFor(() => Storage.Load<Dynamic>(key).ToBool("RatedBefore") == rated), "no ask2rate");
			}
			bool Check(int score)
			{
				int more = score - Score();
				Host.OnGame(() => Rate.Singleton.IncrementPlayScore(more));
				return Host.OnGame(() => Rate.Singleton.Check());
			}
			try
			{
				Setup(true, false);
				Assert.False(Check(2));
				Assert.True(Check(3));

				Setup(false, false);
				Assert.False(Check(4));
				Assert.True(Check(5));

				Setup(false, true);
				Assert.False(Check(9));

				Setup(false, false);
				Tap("RateUsButton");
				Assert.True(Host.WaitFor(() => Shown("RateLaterButton")), "no rate dialog");
				Tap("RateLaterButton");
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("Rate") == null), "the dialog stayed");
				Assert.False(Check(9));
			}
			finally
			{
				OnServer(() => me.Rated = false);
				Host.OnGame(() => Storage.Delete(key));
			}
			App.Logout();
		}

		[Fact]
		public void APushOpenedAndAPagePostLinkFollowedPayTheirCodesOnce()
		{
			Player me = Device();
			OnServer(() => me.PromotionsUsed.Clear());
			App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			long weekend = OnServer(() => App.Server.PushPromotions["weekend"]);
			long launch = OnServer(() => App.Server.PagePosts["launch"]);
			int clicks = 0;
			App.Server.Log = line => { if (line.Contains("/api/notifyClick")) Interlocked.Increment(ref clicks); };
			try
			{
				Com.OneSignal.OneSignal.Current.Open(new Dictionary<string, object> { { "weekend", 1 } });
				CoinsShow(weekend);
				Assert.Equal(money + weekend, OnServer(() => me.Money));

				// the same push opened again pays nothing
				Com.OneSignal.OneSignal.Current.Open(new Dictionary<string, object> { { "weekend", 1 } });
				Assert.True(Host.WaitFor(() => clicks == 2), "not sent");
				Assert.Equal(money + weekend, OnServer(() => me.Money));

				Application.Context.StartActivity(new Intent(Application.Context, typeof(Velleza.GinRummyExtraActivity)).SetData(Android.Net.Uri.Parse("ginrummyextra://pagePost?pagePost=launch")));
				CoinsShow(launch);
				Assert.Equal(money + weekend + launch, OnServer(() => me.Money));
				Assert.Equal(money + weekend + launch, Host.OnGame(() => GlobalModel.myMoney));
			}
			finally
			{
				App.Server.Log = null;
			}
			LogoutWith(me, money);
		}

		[Fact]
		public void NoticesShowForAnInviteAFriendAndTheServersErrorsAndAnInvitesJoinIsAnswered()
		{
			long id = App.LoginAsGuest();
			App.Server.Send(id, new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_INVITE }, { "from", new Dynamic { { "name", "Ann" }, { "avatar", 2 }, { "bet", 500 }, { "loc", "1/999" } } } });
			Notified("Ann invites you to a table of " + Money(500));
			Assert.True(ShownNow("NotificationJoinButton"));
			// the table has gone meanwhile: the server answers that there is none
			Tap("NotificationJoinButton");
			Assert.Equal((int)PlayType.TableInvitePrompt, Host.OnGame(() => gin.table.TableScene.PlayType));
			Notified("There is no table for you now");
			Assert.False(ShownNow("NotificationJoinButton"));

			App.Server.Send(id, new Dynamic { { "c", SocialNetwork.CMD_CHANNEL_PROPERTY }, { "s", "f/9999" }, { "p", new Dynamic { { "id", 9999 }, { "name", "Bob" }, { "rel", SocialModel.REL_REQUESTED }, { "online", true } } } });
			Notified("Friend request sent to Bob");
			App.Server.Send(id, new Dynamic { { "c", SocialNetwork.CMD_CHANNEL_PROPERTY }, { "s", "f/9999" }, { "p", new Dynamic { { "online", false } } } });
			Notified("Bob is offline");
			App.Server.Send(id, new Dynamic { { "c", SocialNetwork.CMD_CHANNEL_PROPERTY }, { "s", "f/9999" }, { "p", null } });
			Assert.True(Host.WaitFor(() => GlobalModel.socialModel.friends.All(f => f.PlayerId != 9999)), "the friend stayed");

			App.Server.Send(id, StandInServer.Error(GameNetwork.ERR_NOSAMEIP));
			Notified("You cannot play with a player from your IP");
			App.Server.Send(id, StandInServer.Error(GameNetwork.ERR_MONTHLYLIMIT, 5000));
			Notified("You have reached your monthly limit");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("NotificationText") == null, 6000), "the notice stayed");
			App.Logout();
		}

		[Fact]
		public void TheLobbyCountsThePlayersOnlineInItsLobbies()
		{
			long id = App.LoginAsGuest();
			int online = OnServer(() => App.Server.Players.Values.Count(p => p.Online && p.Lobby != null));
			Assert.Equal(online + " players online", Text("OnlineCount"));
			using (new Peer("online-count"))
				Assert.True(Host.WaitFor(() => Label("OnlineCount") == online + 1 + " players online"), "the count missed a login");
			Assert.True(Host.WaitFor(() => Label("OnlineCount") == online + " players online"), "the count missed a logout");
			App.Logout();
		}

		[Fact]
		public void TheVideoButtonPaysTheReadyBonusTwice()
		{
			Player me = Device();
			OnServer(() => me.Bonuses["hourly"] = new TimedBonus { Day = Today, ReadyAt = StandInServer.Now() - 1 });
			App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			long step = OnServer(() => App.Server.TimedBonuses[0].Steps[0].Money);
			Assert.True(Host.WaitFor(() => Label("BonusLabel") == "Bonus ready: " + Money(step)), "not ready");
			Tap("BonusAdButton");
			Notified("You won " + velleza.util.Format.numberFormatRound(2 * step));
			Assert.Equal(money + 2 * step, OnServer(() => me.Money));
			LogoutWith(me, money);
		}

		[Fact]
		public void MissionsOfADayWithoutOneOfThemKeepTheirOwnNames()
		{
			Player me = Device();
			App.LoginAsGuest();
			long money = OnServer(() => me.Money);
			Mission missing = OnServer(() => App.Server.Missions[1]);
			int all = OnServer(() => App.Server.Missions.Count);
			try
			{
				// the names came with the whole list
				Assert.True(Host.WaitFor(() => EventDescModel.EventDescs.Count == all), "no names");
				OnServer(() => { App.Server.Missions.Remove(missing); App.Server.SendEvents(me); });
				var missions = OnServer(() => App.Server.Missions.ToList());
				Assert.True(Host.WaitFor(() => EventModel.GetEvents().Count == missions.Count), "no missions");
				Tap("MissionsButton");
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChildByNameRecursive("Events") != null));
				Assert.Equal(missions.Select(m => m.Name + ": " + m.Desc + "  ").OrderBy(r => r), Rows("Events", "Container").Select(r => r.Substring(0, r.IndexOf("  ") + 2)).OrderBy(r => r));
				Close("EventsCloseButton", "Events");
			}
			finally
			{
				OnServer(() => { if (!App.Server.Missions.Contains(missing)) App.Server.Missions.Insert(1, missing); });
				LogoutWith(me, money);
			}
		}
	}
}
