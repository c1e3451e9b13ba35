using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Calrario.Module;
using calrario.model;
using calrario.net;
using gin.dialogs;
using gin.model;
using gin.table;
using GinRummyExtra.Example;
using StandIn;
using Velleza.Net;
using velleza;
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// The table's extras: invites to the table, emoji and quick chat, gifts and the server's errors. Each starts at the login scene,
	// sits at a table by Play Now, and ends back at the login scene. The other seat is a Peer: a guest with its own game connection.
	[Collection("app")]
	public class TableExtrasTests
	{
		static IEnumerable<Label> Labels(Sprite2D root)
		{
			for (var c = root?.FirstChild; c != null; c = c.Next)
			{
				if (c is Label l && l.Visible) yield return l;
				foreach (var d in Labels(c)) yield return d;
			}
		}

		static bool HasLabel(string root, string text) => Labels(Named(root)).Any(l => l.Text != null && l.Text.StartsWith(text));

		static void TapLabel(string root, string text)
		{
			Assert.True(Host.WaitFor(() => HasLabel(root, text)), "no " + text + " in " + root);
			Tap(() => Labels(Named(root)).First(l => l.Text != null && l.Text.StartsWith(text)));
		}

		// login, Play Now in the lobby, until the bot has sat
		static Player Sit()
		{
			long id = App.LoginAsGuest();
			Tap("PlayNowButton");
			Assert.True(Host.WaitFor(() => Scene != null && Model.playerCount == 2), "no opponent");
			return OnServer(() => App.Server.Players[id]);
		}

		// the table's other seat as the app shows it
		static string Opponent() => Scene.SEATOPP.Player.Value.ToString("name");

		static void Finish()
		{
			Host.OnGame(() =>
			{
				foreach (string root in new[] { "TableInvite", "TableGift", "Profile" }) Named(root)?.RemoveSelf();
				Stage2D.I.GetChild<NotificationModule>()?.RemoveSelf();
				Stage2D.I.GetChild<Prompt>()?.RemoveSelf();
			});
			if (Host.OnGame(() => Scene != null))
			{
				Host.OnGame(() => { G.LeaveTable(); Scene.Leave(); });
				Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene), "the lobby did not show");
			}
			if (Host.OnGame(() => Scene2D.currentScene is gin.LobbyScene)) App.Logout();
		}

		[Fact]
		public void AnInviteToTheTableReachesThePlayerWhoAcceptsAndTakesTheBotsSeat()
		{
			try
			{
				using (var peer = new Peer("p8-invited"))
				{
					Player me = Sit();
					Tap("InviteButton");
					TapLabel("TableInvite", peer.Name + "  ");
					Dynamic invite = peer.WaitFor(p => p.ToInt("t") == GameNetwork.TARGET_INVITE && p.ContainsKey("from")).ToDynamic("from");
					Assert.Equal((me.Name, me.Table.Lobby.Id + "/" + me.Table.Id, me.Table.Bet), (invite.ToString("name"), invite.ToString("loc"), invite.ToLong("bet")));

					// accepting: the location and a seat, as G.Join sends it
					peer.Send(new Dynamic { { "c", GameNetwork.GET }, { "target", invite.ToString("loc") + "/1" } });
					Assert.True(Host.WaitFor(() => Opponent() == peer.Name && Model.playerCount == 2), "the peer is not at the table");
					Assert.Equal(new[] { me.Id, peer.Id }, OnServer(() => me.Table.Players.Select(p => p.Id).OrderBy(i => i).ToArray()));
					Assert.Equal(me.Table.Id, peer.WaitFor(p => p.ContainsKey("table")).ToDynamic("table").ToInt("id"));
				}
			}
			finally { Finish(); }
		}

		[Fact]
		public void NoInviteIsShownWithInvitesOffAndAcceptingOneSeatsMeAtTheInvitersTable()
		{
			try
			{
				using (var peer = new Peer("p8-inviter"))
				{
					long me = App.LoginAsGuest();
					peer.Send(new Dynamic { { "c", GameNetwork.GET }, { "target", "*" } });
					Assert.True(SpinWait.SpinUntil(() => OnServer(() => App.Server.Players[peer.Id].Table?.Players.Count == 2), 5000), "the peer's bot did not sit");
					var invite = new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_INVITE }, { "player", me } };
					// with invites off in the settings none is shown
					Host.OnGame(() => UserPreferences.GameInvite = false);
					peer.Send(invite);
					Thread.Sleep(500);
					Assert.Null(Host.OnGame(() => Stage2D.I.GetChild<NotificationModule>()));
					Host.OnGame(() => UserPreferences.GameInvite = true);
					peer.Send(invite);
					Assert.True(Host.WaitFor(() => Label("NotificationText")?.StartsWith(peer.Name + " invites you") == true), "no invite shown");
					Tap("NotificationJoinButton");
					Assert.True(Host.WaitFor(() => Scene != null && Opponent() == peer.Name), "not at the peer's table");
					Assert.Same(OnServer(() => App.Server.Players[peer.Id].Table), OnServer(() => App.Server.Players[me].Table));
					Assert.Equal(2, OnServer(() => App.Server.Players[me].Table.Players.Count(p => !p.IsBot)));
				}
			}
			finally { Host.OnGame(() => UserPreferences.GameInvite = true); Finish(); }
		}

		[Fact]
		public void AnEmojiAndAQuickMessageReachTheOtherSeatTheNewestLineShowsAndTheEmojiFloodIsLimited()
		{
			try
			{
				using (var peer = new Peer("p8-chat"))
				{
					Player me = Sit();
					peer.Send(new Dynamic { { "c", GameNetwork.GET }, { "target", me.Table.Lobby.Id + "/" + me.Table.Id + "/1" } });
					Assert.True(Host.WaitFor(() => Opponent() == peer.Name), "the peer did not sit");

					Tap(() => Named("ChatEmojiContainer").FirstChild);
					Dynamic chat = peer.WaitFor(p => p.ContainsKey("chat")).ToDynamic("chat");
					Assert.Equal((me.Id, me.Name, "emoji-1"), (chat.ToDynamic("sender").ToLong("id"), chat.ToDynamic("sender").ToString("name"), chat.ToString("text")));
					Assert.True(Host.WaitFor(() => Named("MyEmoji").Visible && ((Image)Named("MyEmoji")).Src == "emoji-1"), "my emoji did not show");

					Tap("QuickMessage0");
					Assert.True(SpinWait.SpinUntil(() => peer.Table("chat").Any(p => p.ToDynamic("chat").ToString("text") == "Hurry Up"), 5000), "the quick message did not reach the peer");
					Assert.True(Host.WaitFor(() => HasLabel("TableChat", me.Name + ": Hurry Up")), "my message is not in the chat");

					peer.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_TABLE }, { "chat", "Thanks" } });
					Assert.True(Host.WaitFor(() => HasLabel("TableChat", peer.Name + ": Thanks")), "the peer's message is not in the chat");
					// the list, three lines high, keeps its newest line in view
					for (int i = 3; i <= 5; i++) peer.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_TABLE }, { "chat", "line " + i } });
					Assert.True(Host.WaitFor(() => Labels(Named("TableChat")).Any(l => l.Text == peer.Name + ": line 5" && l.Top > 0)), "the fifth line is not laid out");
					Assert.Contains("\"" + peer.Name + ": line 5\"", Host.Screen());
					peer.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_TABLE }, { "chat", "emoji-2" } });
					Assert.True(Host.WaitFor(() => Named("OpponentEmoji").Visible && ((Image)Named("OpponentEmoji")).Src == "emoji-2"), "the peer's emoji did not show");

					// three more within 1.5 s each: the third is held back with the prompt
					for (int i = 0; i < 3; i++) Tap(() => Named("ChatEmojiContainer").FirstChild);
					Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt() == (int)PromptMessage.ChatLimit), "no chat limit");
					Thread.Sleep(500);
					Assert.Equal(3, peer.Table("chat").Count(p => p.ToDynamic("chat").ToString("text") == "emoji-1"));
				}
			}
			finally { Finish(); }
		}

		[Fact]
		public void TypedChatShowsInTheChatListAndAnEmojiInItsSlotEachOnlyThere()
		{
			try
			{
				Player me = Sit();
				Tap("ChatWrite");
				Assert.True(Host.WaitFor(() => Keyboard.Visible), "no keyboard");
				Host.Type("gg");
				Assert.True(Host.WaitFor(() => HasLabel("TableChat", me.Name + ": gg")), "gg is not in the chat");
				Thread.Sleep(300);
				Assert.False(Host.OnGame(() => Named("MyEmoji").Visible || ((Image)Named("MyEmoji")).Src == "gg"), "gg shows as an emoji");

				Tap(() => Named("ChatEmojiContainer").FirstChild);
				Assert.True(Host.WaitFor(() => Named("MyEmoji").Visible && ((Image)Named("MyEmoji")).Src == "emoji-1"), "the emoji did not show");
				Assert.False(Host.OnGame(() => HasLabel("TableChat", me.Name + ": emoji-1")), "the emoji shows as text in the chat");
			}
			finally { Finish(); }
		}

		[Fact]
		public void TappingTheBotsSeatOpensItsProfile()
		{
			try
			{
				Player me = Sit();
				Player bot = OnServer(() => me.Table.Players.Find(p => p.IsBot));
				Assert.True(Host.WaitFor(() => Label("SeatOppName") == bot.Name), "the seat shows no bot");
				Tap("SeatOppName");
				Assert.True(Host.WaitFor(() => Label("ProfileNick") == bot.Name && Shown("ProfileAddButton")), "no profile of the bot");
			}
			finally { Finish(); }
		}

		[Fact]
		public void AGiftIsSentAndShownAtTheTableAndRefusedWhenTheMoneyIsShort()
		{
			try
			{
				Player me = Sit();
				Player bot = OnServer(() => me.Table.Players.Find(p => p.IsBot));
				long money = OnServer(() => me.Money);
				Tap("GiftButton");
				TapLabel("TableGift", "Tea  ");
				Assert.True(Host.WaitFor(() => Label("SeatOppGift") == me.Name + " sent Tea"), "the gift is not shown");
				Assert.Equal(money - 100, OnServer(() => me.Money));
				Assert.True(Host.WaitFor(() => GlobalModel.myMoney == money - 100), "the money did not change");

				lock (App.Server.Sync)
				{
					me.Money = 50;
					App.Server.SendPlayer(me, "update");
				}
				Assert.True(Host.WaitFor(() => GlobalModel.myMoney == 50), "no money update");
				TapLabel("TableGift", "Tea  ");
				Assert.True(Host.WaitFor(() => Named("GiftNoMoney").Visible), "no refusal");
				Thread.Sleep(300);
				Assert.Equal(50, OnServer(() => me.Money));
				lock (App.Server.Sync) me.Money = money;
			}
			finally { Finish(); }
		}

		[Fact]
		public void TheServersErrorsAtTheTableAreShownAsTheirCodesSay()
		{
			try
			{
				Player me = Sit();
				foreach (var (code, text) in new[] {
					(GameNetwork.ERR_NO_TABLE_FOUND, "There is no table for you now"),
					(GameNetwork.ERR_NOSAMEIP, "You cannot play with a player from your IP"),
					(GameNetwork.ERR_TABLE_FULL, "There is no table for you now"),
					(GameNetwork.ERR_MONTHLYLIMIT, "You have reached your monthly limit") })
				{
					Host.OnGame(() => Stage2D.I.GetChild<NotificationModule>()?.RemoveSelf());
					App.Server.Send(me.Id, StandInServer.Error(code));
					Assert.True(Host.WaitFor(() => Label("NotificationText") == text), "error " + code + " shows " + Text("NotificationText"));
				}
				App.Server.Send(me.Id, StandInServer.Error(GameNetwork.ERR_TIMEOUT));
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt() == (int)PromptMessage.TimeoutTurn), "no timeout prompt");
				Assert.NotNull(Host.OnGame(() => Scene));
			}
			finally { Finish(); }
		}

		[Fact]
		public void AnOpponentWhoLeavesTheSeatIsKeptAsAGuestOfTheTable()
		{
			try
			{
				Player me = Sit();
				Player opponent = OnServer(() => me.Table.Players.First(p => p != me));
				OnServer(() => App.Server.LeaveTable(opponent));
				Assert.True(Host.WaitFor(() => Model.raw.ToList<object>("guests")?.Count > 0), "no guest");
				Assert.Equal(new[] { opponent.Id }, Host.OnGame(() => Model.raw.ToList<object>("guests").Select(g => g.ToLong("id")).ToArray()));
			}
			finally { Finish(); }
		}
	}
}
