using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Calrario.Module;
using calrario;
using calrario.model;
using calrario.net;
using gin.dialogs;
using gin.table;
using GinRummyExtra.Example;
using StandIn;
using Velleza.Net;
using velleza;
using velleza.binding;
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// The lobby's profile, social and settings jobs: each logs in, opens its module as the lobby does (its layout by load()),
	// works it by taps and the keyboard dialog, and closes it and logs out. Other players are Peers: guests with their own connection.
	[Collection("app")]
	public class LobbyModuleTests
	{
		static Player Server(long id) => OnServer(() => App.Server.Players[id]);

		static int Relation(long a, long b) => OnServer(() => StandInServer.Relation(App.Server.Players[a], App.Server.Players[b]));

		// the players start and end with no relations between them
		static void Unrelate(params long[] ids)
		{
			lock (App.Server.Sync)
				foreach (long id in ids)
					foreach (Player p in App.Server.Players.Values) { p.Relations.Remove(id); if (ids.Contains(p.Id)) p.Relations.Clear(); }
		}

		// the shown labels under a named sprite, in tree order
		static List<Label> Labels(Sprite2D root)
		{
			var labels = new List<Label>();
			void Walk(Sprite2D s)
			{
				if (!s.Visible) return;
				if (s is Label l) labels.Add(l);
				for (var c = s.FirstChild; c != null; c = c.Next) Walk(c);
			}
			if (root != null) Walk(root);
			return labels;
		}

		static List<string> Texts(string root) => Host.OnGame(() => Labels(Named(root)).Select(l => l.Text).ToList());

		// a button of a list row: the row whose first label starts with the text
		static void TapInRow(string root, string row, string button) =>
			Tap(() => Labels(Named(root)).Where(l => l.Parent.FirstChild is Label first && first.Text.StartsWith(row)).First(l => l.Text == button));

		static void TapText(string root, string text) => Tap(() => Labels(Named(root)).First(l => l.Text.StartsWith(text)));

		// what the host types into the keyboard dialog once it shows, then its Done key
		static void Type(string text)
		{
			Assert.True(Host.WaitFor(() => Keyboard.Visible), "no keyboard");
			Host.OnGame(() =>
			{
				var ime = (Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
				var edit = (Android.Widget.TextView)ime.ServedView;
				edit.Text = text;
				edit.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
			});
			Assert.True(Host.WaitFor(() => !Keyboard.Visible), "the keyboard stayed");
		}

		// a layout loaded as the lobby's buttons and list rows load it: load(url, @stage, args...)
		static void Load(string layout, params object[] args) =>
			Host.OnGame(() => Script.compile("{load('" + layout + "', @stage" + string.Concat(args.Select(a => ", " + a)) + ")}").eval(null, null, null));

		static void Close(params string[] roots) => Host.OnGame(() => { foreach (string r in roots) Named(r)?.RemoveSelf(); });

		// what a job leaves: its dialogs closed, the notice and prompt gone, logged out
		static void Leave()
		{
			Close("Avatars", "EditProfile", "Profile", "Profile", "Chat", "LeaderBoard", "Social", "Contact", "Settings", "TableInvite");
			Host.OnGame(() => { Stage2D.I.GetChild<NotificationModule>()?.RemoveSelf(); Stage2D.I.GetChild<Prompt>()?.RemoveSelf(); });
			App.Logout();
		}

		static int? PromptShown() => Host.OnGame(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt());

		static void Prompted(PromptMessage message)
		{
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>()?.Type.Value.ToInt() == (int)message), "no prompt " + message + " but " + PromptShown());
			Host.OnGame(() => Prompt.Close());
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>() == null, 3000), "the prompt stayed");
		}

		static string Money(long money) => velleza.util.Format.moneyFormat(money);

		[Fact]
		public void OwnProfileAndAnotherPlayersProfileAndAReport()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var peer = new Peer("p5-profile"))
				{
					OnServer(() => App.Server.Players[peer.Id].Won = 3);
					Tap("ProfileButton");
					Assert.True(Host.WaitFor(() => Label("ProfileNick") == GlobalModel.myNick), "no own profile");
					Assert.Equal(Money(Server(me).Money) + "  Level 1  Rank " + OnServer(() => 1 + App.Server.Players.Values.Count(p => p.Money > App.Server.Players[me].Money)) + "  Avatar " + Server(me).Avatar, Host.OnGame(() => Label("ProfileMoney")));
					Assert.True(Host.OnGame(() => Shown("ProfileNickButton") && !Shown("ProfileAddButton") && !Shown("ProfileReportButton")));
					Tap("ProfileCloseButton");
					Assert.True(Host.WaitFor(() => Named("Profile") == null));

					Load("layout/profile.xml", peer.Id);
					Assert.True(Host.WaitFor(() => Label("ProfileNick") == peer.Name), "no profile of the peer");
					Assert.StartsWith("Played 0  Won 3", Host.OnGame(() => Label("ProfileStats")));
					Assert.True(Host.OnGame(() => !Shown("ProfileNickButton") && Shown("ProfileAddButton") && Shown("ProfileBlockButton")));
					int complaints = OnServer(() => App.Server.Complaints.Count);
					Tap("ProfileReportButton");
					Type("rude at the table");
					Assert.True(Host.WaitFor(() => Shown("ProfileReported")), "no report shown");
					Assert.True(SpinWait.SpinUntil(() => OnServer(() => App.Server.Complaints.Count) == complaints + 1, 5000), "no report");
					var report = OnServer(() => App.Server.Complaints.Last());
					Assert.Equal((me, peer.Id, "rude at the table"), (report.ToLong("player"), report.ToLong("target"), report.ToString("message")));
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void ANickTooShortIsRefusedAndANewNickIsSetFromTheProfileAndFromEditProfile()
		{
			long me = App.LoginAsGuest();
			try
			{
				Tap("ProfileButton");
				Assert.True(Host.WaitFor(() => Label("ProfileNick") == GlobalModel.myNick), "no own profile");
				Tap("ProfileNickButton");
				Type("Al");
				Prompted(PromptMessage.NickChangeLengthLimit);
				Assert.NotEqual("Al", Server(me).Name);

				Tap("ProfileNickButton");
				Type("Alice" + me);
				Assert.True(Host.WaitFor(() => Label("Nick") == "Alice" + me && Label("ProfileNick") == "Alice" + me), "the nick did not change");
				Assert.Equal("Alice" + me, Server(me).Name);

				Tap("ProfileEditButton");
				Assert.True(Host.WaitFor(() => Shown("EditProfileNickButton")));
				Tap("EditProfileNickButton");
				Type("Oyuncu" + me);
				Assert.True(Host.WaitFor(() => Label("Nick") == "Oyuncu" + me && Label("ProfileNick") == "Oyuncu" + me), "the nick did not change back");
				Assert.Equal("Oyuncu" + me, Server(me).Name);
			}
			finally { Leave(); }
		}

		[Fact]
		public void AnAvatarDearerThanTheMoneyIsRefusedAndAnotherIsPaidFromTheListAndFromEditProfile()
		{
			long me = App.LoginAsGuest();
			try
			{
				long money = 10000;
				OnServer(() => { Server(me).Money = money; App.Server.SendPlayer(Server(me), null); return 0; });
				Assert.True(Host.WaitFor(() => GlobalModel.myMoney == money), "the money was not set");
				long dear = OnServer(() => Enumerable.Range(1, App.Server.AvatarCount - 1).First(a => App.Server.AvatarPrice(a) > money));
				long paid = OnServer(() => Enumerable.Range(1, App.Server.AvatarCount - 1).First(a => App.Server.AvatarPrice(a) > 0 && App.Server.AvatarPrice(a) <= money && a != Server(me).Avatar));
				long price = OnServer(() => App.Server.AvatarPrice(paid));
				Tap("ProfileButton");
				Assert.True(Host.WaitFor(() => Label("ProfileNick") == GlobalModel.myNick), "no own profile");
				Tap("ProfileAvatarButton");
				Assert.True(Host.WaitFor(() => AvatarRows("Avatars") == App.Server.AvatarCount - 1), "no avatar list");
				Assert.Contains("Avatar " + paid + "  " + Money(price), Texts("Avatars"));

				TapText("Avatars", "Avatar " + dear + " ");
				Assert.True(Host.WaitFor(() => Shown("AvatarsInvalid")), "the dear avatar was not refused");
				Assert.NotEqual(dear, Server(me).Avatar);

				TapText("Avatars", "Avatar " + paid + " ");
				Assert.True(Host.WaitFor(() => Named("Avatars") == null && Label("Money") == Money(money - price)), "the avatar was not paid");
				Assert.Equal((paid, money - price), (Server(me).Avatar, Server(me).Money));
				Assert.True(Host.WaitFor(() => Label("ProfileMoney").EndsWith("Avatar " + paid)), "the profile did not follow");

				Tap("ProfileEditButton");
				Assert.True(Host.WaitFor(() => AvatarRows("EditProfileAvatars") == App.Server.AvatarCount - 1), "no avatars to edit");
				TapText("EditProfileAvatars", "Avatar " + dear + " ");
				Assert.True(Host.WaitFor(() => Label("EditProfileSelected") == "Avatar " + dear + "  " + Money(App.Server.AvatarPrice(dear))));
				Tap("EditProfileSaveButton");
				TapText("EditProfileAvatars", "Avatar 1 ");
				Tap("EditProfileSaveButton");
				Assert.True(Host.WaitFor(() => GlobalModel.myAvatarId == 1), "the free avatar was not saved");
				Assert.Equal((1L, money - price), (Server(me).Avatar, Server(me).Money));
			}
			finally { Leave(); }
		}

		// the player's money on the server, told to the client as the server tells it
		static void SetMoney(long id, long money)
		{
			lock (App.Server.Sync)
			{
				App.Server.Players[id].Money = money;
				App.Server.SendPlayer(App.Server.Players[id], "update");
			}
			Assert.True(Host.WaitFor(() => GlobalModel.myMoney == money), "the money did not arrive");
		}

		static int AvatarRows(string root) => Labels(Named(root)).Count(l => l.Text.StartsWith("Avatar "));

		[Fact]
		public void TheAvatarListRefusesAnAvatarDearerThanTheMoneyByOneAndTakesOneAtTheMoney()
		{
			long me = App.LoginAsGuest();
			try
			{
				long money = Server(me).Money;
				int refused = 0;
				try
				{
					Load("layout/avatars.xml");
					Assert.True(Host.WaitFor(() => AvatarRows("Avatars") == App.Server.AvatarCount - 1), "no avatar list");
					long avatar = OnServer(() => Enumerable.Range(1, App.Server.AvatarCount - 1).Last(a => a != App.Server.Players[me].Avatar));
					long price = OnServer(() => App.Server.AvatarPrice(avatar));
					var module = Host.OnGame(() => (AvatarListModule)Named("Avatars"));
					Host.OnGame(() => module.OnInvalidAvatar = s => refused++);

					SetMoney(me, price - 1);
					Host.OnGame(() => module.ChangeAvatar(avatar));
					Assert.Equal(1, refused);
					SetMoney(me, price);
					Host.OnGame(() => module.ChangeAvatar(avatar));
					Assert.True(Host.WaitFor(() => GlobalModel.myAvatarId == avatar && GlobalModel.myMoney == 0), "the avatar at the money was not taken");
					Assert.Equal(1, refused);
				}
				finally { SetMoney(me, money); }
			}
			finally { Leave(); }
		}

		[Fact]
		public void TheLeaderboardShowsItsThreeTabsWithPodiumAndRowsAndOpensAProfile()
		{
			long me = App.LoginAsGuest(), money = Server(me).Money;
			// the server's bots, players from its start, are the richest; I am the richest of today's players
			Player[] bots = OnServer(() => App.Server.Players.Values.Where(p => p.IsBot).Take(3).ToArray());
			var saved = OnServer(() => bots.Select(b => (b.Money, b.Xp)).ToArray());
			try
			{
				Player p1 = bots[0], p2 = bots[1], p3 = bots[2];
				lock (App.Server.Sync)
				{
					for (int i = 0; i < 3; i++)
					{
						bots[i].Money = 30000000 - i * 10000000;
						bots[i].Xp = 100000 + i * 100000;
					}
					App.Server.Players[me].Money = 5000000;
				}
				int rows = OnServer(() => Math.Min(App.Server.Players.Count, App.Server.LeaderboardSize)) - 3;
				string Podium(Player p) => p.Name + "  " + Money(Server(p.Id).Money) + "  Level " + Server(p.Id).Level + "  XP " + Server(p.Id).Xp;
				Tap("LeaderBoardButton");
				Assert.True(Host.WaitFor(() => Label("LeaderBoardFirst")?.StartsWith("1. " + p1.Name) == true), "no leaderboard");
				Assert.Equal(new[] { "1. " + Podium(p1), "2. " + Podium(p2), "3. " + Podium(p3) }, Host.OnGame(() => new[] { Label("LeaderBoardFirst"), Label("LeaderBoardSecond"), Label("LeaderBoardThird") }));
				Assert.Equal(rows, Host.OnGame(() => Labels(Named("LeaderBoard").GetChildByNameRecursive("Container")).Count));
				Assert.StartsWith("4. ", Host.OnGame(() => Labels(Named("LeaderBoard").GetChildByNameRecursive("Container")).First().Text));

				// today's players first
				Tap("LeaderBoardDailyTab");
				Assert.True(Host.WaitFor(() => Label("LeaderBoardDailyTab") == "[Today]" && Label("LeaderBoardGeneralTab") == "General"), "no daily tab");
				Assert.Equal("1. " + Podium(Server(me)), Host.OnGame(() => Label("LeaderBoardFirst")));
				Tap("LeaderBoardXpTab");
				Assert.True(Host.WaitFor(() => Label("LeaderBoardXpTab") == "[Experience]"), "no experience tab");
				Assert.Equal(new[] { "1. " + Podium(p3), "2. " + Podium(p2), "3. " + Podium(p1) }, Host.OnGame(() => new[] { Label("LeaderBoardFirst"), Label("LeaderBoardSecond"), Label("LeaderBoardThird") }));

				Tap("LeaderBoardFirst");
				Assert.True(Host.WaitFor(() => Label("ProfileNick") == p3.Name), "no profile from the podium");
			}
			finally
			{
				OnServer(() =>
				{
					Server(me).Money = money;
					for (int i = 0; i < 3; i++) (bots[i].Money, bots[i].Xp) = saved[i];
				});
				Leave();
			}
		}

		static string FriendCount() => Host.OnGame(() => Label("SocialFriendCount"));

		static List<string> RowsOf(string list) => Labels(Named(list)).Where(l => l.Parent.FirstChild == l && l.Parent.Parent.Name == "Container").Select(l => l.Text).ToList();

		static List<string> Rows(string list) => Host.OnGame(() => RowsOf(list));

		[Fact]
		public void TheFriendListShowsTwoFriendsTheirCountsAndTheirPresence()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var p1 = new Peer("p5-friend-1")) using (var p2 = new Peer("p5-friend-2"))
				{
					try
					{
						p1.Friendship(me, SocialNetwork.OP_ADD_FRIEND);
						p2.Friendship(me, SocialNetwork.OP_ADD_FRIEND);
						Assert.True(Host.WaitFor(() => GlobalModel.socialModel.friends.Count == 2), "no friend requests");
						Tap("FriendsButton");
						Assert.True(Host.WaitFor(() => Shown("Friends") && RowsOf("Friends").Count == 2), "no friend list");
						foreach (var p in new[] { p1, p2 })
						{
							TapInRow("Friends", p.Name + "  ", "Accept");
							Assert.True(Host.WaitFor(() => GlobalModel.socialModel.findFriendById(p.Id).IsFriend), "not accepted");
						}
						Assert.True(Host.WaitFor(() => Label("SocialFriendCount") == "2 friends, 2 online, 0 requests sent"), "not two friends online but " + FriendCount());
						Assert.Equal(new[] { p1.Name + "  online", p2.Name + "  online" }, Rows("Friends").OrderBy(r => r));
						Assert.Equal((SocialModel.REL_FRIEND, SocialModel.REL_FRIEND, SocialModel.REL_FRIEND), (Relation(me, p1.Id), Relation(p1.Id, me), Relation(p2.Id, me)));

						p2.Dispose();
						Assert.True(Host.WaitFor(() => Label("SocialFriendCount") == "2 friends, 1 online, 0 requests sent"), "the friend did not go offline: " + FriendCount());
						Assert.Contains(p2.Name + "  offline", Rows("Friends"));
					}
					finally
					{
						Unrelate(me, p1.Id, p2.Id);
					}
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void FriendOperationsFromTheProfileAndTheListChangeTheRelationOnBothSides()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var peer = new Peer("p5-ops"))
				{
					void Both(int mine, int theirs) => Assert.True(SpinWait.SpinUntil(() => Relation(me, peer.Id) == mine && Relation(peer.Id, me) == theirs, 5000),
						"not " + mine + "/" + theirs + " but " + Relation(me, peer.Id) + "/" + Relation(peer.Id, me));
					void Profile(string button)
					{
						Close("Profile");
						Load("layout/profile.xml", peer.Id);
						Assert.True(Host.WaitFor(() => Label("ProfileNick") == peer.Name && Shown(button)), "no " + button);
						Tap(button);
					}
					try
					{
						Profile("ProfileAddButton");
						Both(SocialModel.REL_REQUESTED, SocialModel.REL_PENDING);
						Assert.True(Host.WaitFor(() => Label("ProfileRelation") == "Friend request sent"));
						Assert.True(Host.WaitFor(() => Label("NotificationText") == "Friend request sent to " + peer.Name), "no notice to the asker");
						Assert.True(SpinWait.SpinUntil(() => peer.Got(p => p.ToInt("c") == SocialNetwork.CMD_CHANNEL_PROPERTY && p.ToDynamic("p")?.ToInt("rel") == SocialModel.REL_PENDING), 5000), "the peer was not asked");
						Profile("ProfileCancelButton");
						Both(SocialModel.REL_NOTHING, SocialModel.REL_NOTHING);

						peer.Friendship(me, SocialNetwork.OP_ADD_FRIEND);
						Both(SocialModel.REL_PENDING, SocialModel.REL_REQUESTED);
						Close("Profile");
						Tap("FriendsButton");
						Assert.True(Host.WaitFor(() => RowsOf("Friends").Count == 1), "no request in the list");
						TapInRow("Friends", peer.Name + "  ", "Deny");
						Both(SocialModel.REL_NOTHING, SocialModel.REL_NOTHING);
						Assert.True(Host.WaitFor(() => RowsOf("Friends").Count == 0), "the denied request stayed");

						peer.Friendship(me, SocialNetwork.OP_ADD_FRIEND);
						Both(SocialModel.REL_PENDING, SocialModel.REL_REQUESTED);
						Profile("ProfileAcceptButton");
						Both(SocialModel.REL_FRIEND, SocialModel.REL_FRIEND);
						Close("Profile");
						Assert.True(Host.WaitFor(() => RowsOf("Friends").SequenceEqual(new[] { peer.Name + "  online" })), "no friend in the list");
						TapInRow("Friends", peer.Name + "  ", "Remove");
						Both(SocialModel.REL_NOTHING, SocialModel.REL_NOTHING);
						Assert.True(Host.WaitFor(() => RowsOf("Friends").Count == 0), "the removed friend stayed");

						Profile("ProfileBlockButton");
						Both(SocialModel.REL_BLOCKED, SocialModel.REL_NOTHING);
						Assert.True(Host.OnGame(() => BlockManager.IsBlocked(peer.Id)));
						peer.Friendship(me, SocialNetwork.OP_ADD_FRIEND);
						Thread.Sleep(300);
						Both(SocialModel.REL_BLOCKED, SocialModel.REL_NOTHING);
						Profile("ProfileUnblockButton");
						Both(SocialModel.REL_NOTHING, SocialModel.REL_NOTHING);
						Assert.False(Host.OnGame(() => BlockManager.IsBlocked(peer.Id)));
					}
					finally
					{
						Unrelate(me, peer.Id);
					}
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void FriendOperationsMapToTheServersOpCodes()
		{
			long me = App.LoginAsGuest();
			try
			{
				var ops = new List<int>();
				Action<string> log = App.Server.Log;
				var wire = new Regex("^tcp " + me + " \\{\"op\":(-?\\d+),.*\"c\":234");
				App.Server.Log = line => { var m = wire.Match(line); if (m.Success) ops.Add(int.Parse(m.Groups[1].Value)); log?.Invoke(line); };
				try
				{
					foreach (int op in new[] { SocialType.REQUEST_FRIENDSHIP, SocialType.CANCEL_FRIENDSHIP, SocialType.APPROVE_FRIENDSHIP, SocialType.DECLINE_FRIENDSHIP, SocialType.BLOCK_PLAYER, SocialType.UNBLOCK_PLAYER })
						Host.OnGame(() => SocialNetwork.ConnectingPlayers(op, 999999));
					Assert.True(SpinWait.SpinUntil(() => OnServer(() => ops.Count) == 6, 5000), "not six operations");
					Assert.Equal(new[] { SocialNetwork.OP_ADD_FRIEND, SocialNetwork.OP_REMOVE_FRIEND, SocialNetwork.OP_ACCEPT_FRIENDREQUEST, SocialNetwork.OP_DENY_FRIENDREQUEST, SocialNetwork.OP_BLOCK_PLAYER, SocialNetwork.OP_UNBLOCK_PLAYER }, OnServer(() => ops.ToArray()));
					Assert.Equal(new[] { 1, -2, 2, -1, 3, -3 }, OnServer(() => ops.ToArray()));
				}
				finally
				{
					App.Server.Log = log;
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void TheLastPlayedListShowsTheOpponentsOfFinishedGamesAndAddsAFriend()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var peer = new Peer("p5-lastplayed"))
				{
					try
					{
						Host.OnGame(() => GlobalModel.socialModel.addToLastPlayed(new List<object> {
							new Dynamic { { "id", me }, { "name", GlobalModel.myNick }, { "avatar", 1 } },
							new Dynamic { { "id", peer.Id }, { "name", peer.Name }, { "avatar", 2 } } }, 0, 1));
						Tap("FriendsButton");
						Assert.True(Host.WaitFor(() => Label("SocialLastPlayedCount") == "Last played 1"), "no last played");
						Assert.Equal(new[] { peer.Name + "  won 1  lost 0" }, Rows("LastPlayed"));
						TapInRow("LastPlayed", peer.Name + "  ", "Add friend");
						Assert.True(SpinWait.SpinUntil(() => Relation(me, peer.Id) == SocialModel.REL_REQUESTED, 5000), "no friend request");
					}
					finally
					{
						Unrelate(me, peer.Id);
						Host.OnGame(() => { GlobalModel.socialModel.lastPlayed.Clear(); UserPreferences.LastPlayed = GlobalModel.socialModel.lastPlayed; });
					}
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void PrivateMessagesShowTheUnreadCountTheThreadWithItsNewestInViewSendAnEmptyMessageIsNotSentAndDeleteAll()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var peer = new Peer("p5-messages"))
				{
					int Stored() => OnServer(() => App.Server.Messages.Count(m => m.From == me && m.To == peer.Id || m.From == peer.Id && m.To == me));
					try
					{
						lock (App.Server.Sync)
						{
							App.Server.Friendship(App.Server.Players[peer.Id], me, SocialNetwork.OP_ADD_FRIEND);
							App.Server.Friendship(App.Server.Players[me], peer.Id, SocialNetwork.OP_ACCEPT_FRIENDREQUEST);
						}
						Tap("FriendsButton");
						Assert.True(Host.WaitFor(() => RowsOf("Friends").SequenceEqual(new[] { peer.Name + "  online" })), "no friend");
						// more than the thread's box holds
						const int hellos = 20;
						for (int i = 0; i < hellos; i++) peer.Http("msg", "p=" + peer.Id + "&a=nm&t=" + me + "&m=Hello");
						peer.Send(new Dynamic { { "c", SocialNetwork.CMD_TARGET_PROPERTY }, { "s", "f/" + me }, { "p", new Dynamic { { "unreadcount", 1 } } } });
						Assert.True(Host.WaitFor(() => RowsOf("Friends").SequenceEqual(new[] { peer.Name + "  online  1 new" })), "no unread count");
						Assert.True(Host.WaitFor(() => Label("NotificationText") == peer.Name + " sent you a message"), "no message notice");

						TapInRow("Friends", peer.Name + "  ", "Message");
						Assert.True(Host.WaitFor(() => Labels(Named("Chat")).Any(l => l.Text.EndsWith("  Hello"))), "no thread");
						Assert.Equal("- TODAY -", Host.OnGame(() => Labels(Named("Chat").GetChildByNameRecursive("Container")).First().Text));
						Assert.True(Host.WaitFor(() => RowsOf("Friends").SequenceEqual(new[] { peer.Name + "  online" })), "still unread");
						Assert.False(OnServer(() => App.Server.Messages.Any(m => m.To == me && m.Unread)));

						Tap("ChatWriteButton");
						Type("Hi there");
						Assert.True(Host.WaitFor(() => Labels(Named("Chat")).Any(l => l.Text.EndsWith("  Hi there") && l.Top > 0)), "the message is not shown");
						Assert.Contains("  Hi there\"", Host.Screen());
						Assert.True(SpinWait.SpinUntil(() => Stored() == hellos + 1, 5000), "the message was not sent");
						Assert.True(SpinWait.SpinUntil(() => peer.Got(p => p.ToInt("c") == SocialNetwork.CMD_CHANNEL_PROPERTY && p.ToString("s") == "f/" + me && p.ToDynamic("p")?.ToInt("unreadcount") == 1), 5000), "the friend was not told");

						Tap("ChatWriteButton");
						Type("   ");
						Thread.Sleep(300);
						Assert.Equal(hellos + 1, Stored());

						Tap("ChatDeleteButton");
						Assert.True(SpinWait.SpinUntil(() => Stored() == 0, 5000), "the thread was not deleted");
						Assert.True(Host.WaitFor(() => Named("Chat").GetChildByNameRecursive("Container").FirstChild == null), "the thread is still shown");
					}
					finally
					{
						Unrelate(me, peer.Id);
					}
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void TheReferralCodeIsCopiedAndSharedAndAFriendsCodeIsRedeemedOnceButNotAWrongOneOrOnesOwn()
		{
			long me = App.LoginAsGuest();
			try
			{
				long money = Server(me).Money;
				string device = Host.OnGame(() => UserPreferences.LastDeviceKey);
				using (var peer = new Peer("p5-referral"))
				{
					string code = ((Dynamic)Json.parse(peer.Http("playerReferralCode", "player=" + peer.Id))).ToString("referralCode");
					long bonus = Player.ReferralBonus;
					try
					{
						Tap("FriendsButton");
						Tap("SocialReferralTab");
						Assert.True(Host.WaitFor(() => Label("ReferralCode") == "Your code " + App.Server.Players[me].ReferralCode && Shown("ReferralCode")), "no own code");
						string mine = Server(me).ReferralCode;
						Assert.Equal("You and your friend get " + Money(bonus), Host.OnGame(() => Label("ReferralBonus")));
						Tap("ReferralCopyButton");
						Prompted(PromptMessage.ReferralCopied);
						Assert.Equal(mine, Host.OnGame(() => Device.Clipboard));
						Tap("ReferralShareButton");
						Assert.True(Host.OnGame(() => Shown("ReferralShareButton")));

						Tap("SocialRedeemTab");
						Assert.True(Host.WaitFor(() => Shown("RedeemButton")));
						Tap("RedeemButton");
						Type("NOPE");
						Prompted(PromptMessage.ReferralInvalidCode);
						Tap("RedeemButton");
						Type(mine);
						Prompted(PromptMessage.ReferralCodeIsMine);
						Tap("RedeemButton");
						Type(code.ToLower());
						Prompted(PromptMessage.ReferralSuccess);
						Assert.True(Host.WaitFor(() => Label("Money") == Money(money + bonus)), "no bonus");
						Assert.Equal((SocialModel.REL_FRIEND, SocialModel.REL_FRIEND), (Relation(me, peer.Id), Relation(peer.Id, me)));
						Assert.True(Host.OnGame(() => GlobalModel.socialModel.isMyFriend(peer.Id)));
						Tap("RedeemButton");
						Type(code);
						Prompted(PromptMessage.ReferralUsedBefore);
					}
					finally
					{
						Unrelate(me, peer.Id);
						lock (App.Server.Sync)
						{
							App.Server.Players[me].ReferredBy = 0;
							App.Server.ReferredDevices.Remove(device);
						}
						SetMoney(me, money);
					}
				}
			}
			finally { Leave(); }
		}

		[Fact]
		public void TheInviteListInvitesAPlayerToTheTableAndAnInviteIsShownUnlessInvitesAreOff()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var peer = new Peer("p5-invite"))
				{
					try
					{
						Tap("PlayNowButton");
						Assert.True(Host.WaitFor(() => Scene2D.currentScene is TableScene && Shown("InviteButton")), "no table");
						Tap("InviteButton");
						Assert.True(Host.WaitFor(() => Labels(Named("TableInvite")).Any(l => l.Text.StartsWith(peer.Name + "  "))), "the peer is not in the list");
						TapText("TableInvite", peer.Name + "  ");
						Assert.True(Host.WaitFor(() => Labels(Named("TableInvite")).Any(l => l.Text.StartsWith(peer.Name + "  ") && l.Text.EndsWith("  invited"))), "not invited");
						Table table = OnServer(() => App.Server.Players[me].Table);
						Assert.True(SpinWait.SpinUntil(() => peer.Got(p => p.ToInt("t") == GameNetwork.TARGET_INVITE && p.ToDynamic("from")?.ToString("loc") == table.Lobby.Id + "/" + table.Id), 5000), "the peer got no invite");
						Close("TableInvite");

						peer.Send(new Dynamic { { "c", GameNetwork.GET }, { "target", "*" } });
						Assert.True(SpinWait.SpinUntil(() => OnServer(() => App.Server.Players[peer.Id].Table) != null, 5000), "the peer did not sit");
						long bet = OnServer(() => App.Server.Players[peer.Id].Table.Bet);
						peer.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_INVITE }, { "player", me } });
						Assert.True(Host.WaitFor(() => Label("NotificationText") == peer.Name + " invites you to a table of " + Money(bet) && Shown("NotificationJoinButton")), "no invite shown");
						Host.OnGame(() => Stage2D.I.GetChild<NotificationModule>()?.RemoveSelf());

						Host.OnGame(() => UserPreferences.GameInvite = false);
						peer.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_INVITE }, { "player", me } });
						Thread.Sleep(500);
						Assert.Null(Host.OnGame(() => Stage2D.I.GetChild<NotificationModule>()));
					}
					finally
					{
						Host.OnGame(() => UserPreferences.GameInvite = true);
						if (Host.OnGame(() => Scene2D.currentScene is TableScene))
						{
							Host.OnGame(() => { G.LeaveTable(); ((TableScene)Scene2D.currentScene).Leave(); });
							Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene), "the lobby did not show");
						}
					}
				}
			}
			finally { Leave(); }
		}

		static string StoredFlags()
		{
			string prefs = Path.Combine(Environment.GetEnvironmentVariable("ANDROID_APP_DATA"), "shared_prefs");
			return Directory.GetFiles(prefs).Select(File.ReadAllText).Select(t => Regex.Match(t, "__setting_flags__\\D*(\\d+)")).First(m => m.Success).Groups[1].Value;
		}

		[Fact]
		public void SettingsFlagsAreSavedWhereARestartReadsThemAndTheGameInfoIsShown()
		{
			App.LoginAsGuest();
			try
			{
				Tap("SettingsButton");
				Assert.True(Host.WaitFor(() => Shown("SettingsSound")), "no settings");
				bool sound = Host.OnGame(() => UserPreferences.SoundEffect), invites = Host.OnGame(() => UserPreferences.GameInvite);
				Assert.Equal("Sound " + (sound ? "on" : "off"), Host.OnGame(() => Label("SettingsSound")));
				Tap("SettingsSound");
				Tap("SettingsGameInvite");
				Assert.True(Host.WaitFor(() => Label("SettingsSound") == "Sound " + (sound ? "off" : "on") && Label("SettingsGameInvite") == "Game invites " + (invites ? "off" : "on")), "the flags did not change");
				int flags = Host.OnGame(() => (UserPreferences.SoundEffect ? UserPreferences.FLAG_SOUND : 0) | (UserPreferences.GameInvite ? UserPreferences.FLAG_GAME_INVITE : 0));
				Assert.Equal(flags, int.Parse(StoredFlags()) & (UserPreferences.FLAG_SOUND | UserPreferences.FLAG_GAME_INVITE));
				Assert.Equal(GameInfo.Name + " " + GameInfo.Version + " (" + GameInfo.Build + ") " + GameInfo.Package, Host.OnGame(() => Label("SettingsGameInfo")));
				Tap("SettingsSound");
				Tap("SettingsGameInvite");
				Assert.True(Host.WaitFor(() => UserPreferences.SoundEffect == sound && UserPreferences.GameInvite == invites), "the flags did not change back");
			}
			finally { Leave(); }
		}

		[Fact]
		public void ContactUsRefusesAnInvalidEmailAndSendsTheFormWithAValidOne()
		{
			long me = App.LoginAsGuest();
			try
			{
				int sent = OnServer(() => App.Server.ContactMessages.Count);
				Tap("SettingsButton");
				Tap("SettingsContactButton");
				Assert.True(Host.WaitFor(() => Shown("ContactMail")), "no contact form");
				Tap("ContactMail");
				Type("alice.example.com");
				Tap("ContactMessage");
				Type("The cards are too small");
				Assert.True(Host.WaitFor(() => Label("ContactMail") == "E-mail alice.example.com" && Label("ContactMessage") == "Message The cards are too small"));
				Tap("ContactSendButton");
				Assert.True(Host.WaitFor(() => Shown("ContactInvalid")), "the e-mail was not refused");
				Thread.Sleep(300);
				Assert.Equal(sent, OnServer(() => App.Server.ContactMessages.Count));

				Tap("ContactMail");
				Type("alice@example.com");
				Tap("ContactSendButton");
				Assert.True(Host.WaitFor(() => Shown("ContactSent")), "not sent");
				Assert.True(SpinWait.SpinUntil(() => OnServer(() => App.Server.ContactMessages.Count) == sent + 1, 5000), "the server got nothing");
				var message = OnServer(() => App.Server.ContactMessages.Last());
				Assert.Equal((me, "alice@example.com", "The cards are too small", 3), (message.ToLong("player"), message.ToString("email"), message.ToString("msg"), message.ToInt("p")));
				Assert.Equal("alice@example.com", Host.OnGame(() => UserPreferences.UserMail));
			}
			finally { Leave(); }
		}

		[Fact]
		public void TheEmailCheckTakesOneAtWithALocalPartAndADomain()
		{
			App.LoginAsGuest();
			try
			{
				Load("layout/contact.xml");
				var valid = Host.OnGame(() => new[] { "a@b", "alice@example.com", "first.last+tag@mail.example.org", "alice.example.com", "@example.com", "alice@", "al ice@example.com", "alice@-example.com", "alice@@example.com", null }
					.Select(((ContactUsModule)Named("Contact")).IsValidEmail).ToArray());
				Assert.Equal(new[] { true, true, true, false, false, false, false, false, false, false }, valid);
			}
			finally { Leave(); }
		}

		[Fact]
		public void ALeaderboardOfTwoShowsThemOnThePodiumAndNoRowsOnEachTab()
		{
			long me = App.LoginAsGuest();
			int size = OnServer(() => App.Server.LeaderboardSize);
			// the leaderboard was fetched longer ago than it is kept
			var fetched = typeof(Calrario.model.LeaderBoardModel).GetField("_lastFetchedTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			try
			{
				OnServer(() => App.Server.LeaderboardSize = 2);
				Host.OnGame(() => fetched.SetValue(null, 0L));
				Tap("LeaderBoardButton");
				foreach (string tab in new[] { "LeaderBoardGeneralTab", "LeaderBoardDailyTab", "LeaderBoardXpTab" })
				{
					Tap(tab);
					Assert.True(Host.WaitFor(() => Label(tab)?.StartsWith("[") == true && Label("LeaderBoardSecond")?.StartsWith("2. ") == true), "no " + tab);
					Assert.Empty(Host.OnGame(() => Labels(Named("LeaderBoard").GetChildByNameRecursive("Container"))));
				}
			}
			finally
			{
				OnServer(() => App.Server.LeaderboardSize = size);
				Host.OnGame(() => fetched.SetValue(null, 0L));
				Leave();
			}
		}

		[Fact]
		public void ChoosingTheOwnAvatarAgainInEditProfileDropsTheOtherChoice()
		{
			long me = App.LoginAsGuest();
			try
			{
				long own = Host.OnGame(() => GlobalModel.myAvatarId);
				long other = OnServer(() => Enumerable.Range(1, App.Server.AvatarCount - 1).First(a => a != own && App.Server.AvatarPrice(a) > 0));
				Load("layout/editprofile.xml");
				Assert.True(Host.WaitFor(() => AvatarRows("EditProfileAvatars") == App.Server.AvatarCount - 1), "no avatars to edit");
				TapText("EditProfileAvatars", "Avatar " + other + " ");
				Assert.True(Host.WaitFor(() => Label("EditProfileSelected") == "Avatar " + other + "  " + Money(App.Server.AvatarPrice(other))), "the other avatar was not chosen");
				TapText("EditProfileAvatars", "Avatar " + own + " ");
				Assert.True(Host.WaitFor(() => Label("EditProfileSelected") == "Avatar " + own + "  " + Money(0)), "the other avatar stayed chosen");
				Tap("EditProfileSaveButton");
				Assert.False(Host.WaitFor(() => Server(me).Avatar != own, 1000), "the other avatar was taken");
			}
			finally { Leave(); }
		}

		[Fact]
		public void AFriendsTableAndBetAreForgottenWhenHeGoesOfflineOrHasNoLocation()
		{
			var friend = new FriendModel { Online = true, Loc = "1/7/500" };
			Assert.Equal(("7", "500"), (friend.TableId, friend.TableBet));
			friend.Online = false;
			Assert.Null(friend.TableId);
			Assert.Null(friend.TableBet);
			friend.Loc = "1/7/500";
			friend.Online = true;
			Assert.Equal("7", friend.TableId);
			friend.Loc = null;
			Assert.Null(friend.TableId);
			Assert.Null(friend.TableBet);
		}

		[Fact]
		public void AThreadThatComesLateForTheFriendLeftIsNotShownInTheChatOfTheNextFriend()
		{
			long me = App.LoginAsGuest();
			try
			{
				using (var left = new Peer("p5-left"))
				using (var next = new Peer("p5-next"))
				{
					try
					{
						foreach (Peer p in new[] { left, next })
						{
							lock (App.Server.Sync)
							{
								App.Server.Friendship(App.Server.Players[p.Id], me, SocialNetwork.OP_ADD_FRIEND);
								App.Server.Friendship(App.Server.Players[me], p.Id, SocialNetwork.OP_ACCEPT_FRIENDREQUEST);
							}
							p.Http("msg", "p=" + p.Id + "&a=nm&t=" + me + "&m=From+" + p.Name);
						}
						Assert.True(Host.WaitFor(() => GlobalModel.socialModel.findFriendById(left.Id) != null && GlobalModel.socialModel.findFriendById(next.Id) != null), "no friends");
						// the server answers the thread of the friend left after that of the next one
						bool nextAsked = false;
						App.Server.Log = line =>
						{
							if (!line.StartsWith("http ") || !line.Contains("\"a\":\"mb\"")) return;
							if (line.Contains("\"t\":\"" + next.Id + "\"")) nextAsked = true;
							else if (line.Contains("\"t\":\"" + left.Id + "\""))
							{
								Monitor.Exit(App.Server.Sync);
								SpinWait.SpinUntil(() => nextAsked, 5000);
								Thread.Sleep(300);
								Monitor.Enter(App.Server.Sync);
							}
						};
						Load("layout/chat.xml", left.Id);
						Host.OnGame(() => ((ChatModule)Named("Chat")).FriendId = next.Id);
						Assert.True(Host.WaitFor(() => Labels(Named("Chat")).Any(l => l.Text.EndsWith("From " + next.Name))), "no thread of the next friend");
						Thread.Sleep(1000);
						Assert.DoesNotContain(Texts("Chat"), t => t.EndsWith("From " + left.Name));
						Assert.StartsWith(next.Name + "  ", Text("ChatTitle"));
					}
					finally
					{
						App.Server.Log = null;
						OnServer(() => App.Server.Messages.RemoveAll(m => m.To == me && (m.From == left.Id || m.From == next.Id)));
						Unrelate(me, left.Id, next.Id);
					}
				}
			}
			finally { Leave(); }
		}
	}
}
