using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calrario.model;
using calrario.net;
using gin.table;
using GinRummyExtra.Example;
using StandIn;
using velleza;
using Xunit;
using static GinRummyExtra.Tests.App;

namespace GinRummyExtra.Tests
{
	// The lobby's table list: a lobby row's tap shows that lobby's tables, Sit and Create take the player to a table,
	// and a list longer than its room scrolls by dragging. Each logs in and ends back at the login scene.
	[Collection("app")]
	public class LobbyTests
	{
		static Player Server(long id) => OnServer(() => App.Server.Players[id]);

		// on the game thread: the bets of the table list's rows
		static List<string> Bets()
		{
			var bets = new List<string>();
			for (var row = Named("TableList").GetChildByName("Container").FirstChild; row != null; row = row.Next)
				bets.Add(((Label)row.FirstChild).Text);
			return bets;
		}

		static void TapLobby(string name) => Tap(() =>
		{
			var lobbies = Scene2D.currentScene.FirstChild;
			while (!(lobbies is Calrario.Module.LobbyListModule)) lobbies = lobbies.Next;
			for (var row = lobbies.GetChildByName("Container").FirstChild; row != null; row = row.Next)
				if (((Label)row).Text.StartsWith(name + "  ")) return row;
			return null;
		});

		// the Sit button of the row whose bet is the text
		static void TapSit(string bet) => Tap(() =>
		{
			for (var row = Named("TableList").GetChildByName("Container").FirstChild; row != null; row = row.Next)
				if (((Label)row.FirstChild).Text == bet) return row.GetChildByName("SitButton");
			return null;
		});

		[Fact]
		public void ALobbyRowShowsItsTablesAndSitSeatsThePlayerBesideTheTablesCreator()
		{
			long id = App.LoginAsGuest();
			long money = OnServer(() => Server(id).Money);
			try
			{
				using (var peer = new Peer("lobby-sit"))
				{
					OnServer(() => { Server(id).Money = 20000; App.Server.SendPlayer(Server(id), "test"); });
					Assert.True(Host.WaitFor(() => GlobalModel.myMoney == 20000), "the money did not change");
					TapLobby("Pro");   // its entry is $25,000
					Assert.True(Host.WaitFor(() => Shown("TableNoMoney")), "no notice of too little money");
					Assert.Equal("1", OnServer(() => Server(id).Lobby.Id));
					OnServer(() => { Server(id).Money = Server(peer.Id).Money = 30000; App.Server.SendPlayer(Server(id), "test"); });
					Assert.True(Host.WaitFor(() => GlobalModel.myMoney == 30000), "the money did not change");
					TapLobby("Pro");
					Assert.True(Host.WaitFor(() => Label("TableListTitle") == "Pro tables"), "the Pro lobby did not show");
					Assert.Equal("2", OnServer(() => Server(id).Lobby.Id));

					peer.Send(new Dynamic { { "c", GameNetwork.GET }, { "target", "2/create" }, { "params", new Dynamic { { "bet", 5000 }, { "fl", 0 } } } });
					int table = peer.WaitFor(p => p.ToInt("t") == GameNetwork.TARGET_TABLE && p.ContainsKey("table")).ToDynamic("table").ToInt("id");
					Assert.True(Host.WaitFor(() => Bets().Contains("$5,000")), "the peer's table is not listed");

					TapSit("$5,000");
					Assert.True(Host.WaitFor(() => Scene != null && GlobalModel.tableModel.id == table && GlobalModel.tableModel.playerCount == 2), "not seated at the peer's table");
					Assert.Equal(new[] { id, peer.Id }.OrderBy(p => p), OnServer(() => Server(id).Table.Players.Select(p => p.Id).OrderBy(p => p).ToList()));
					Assert.Equal((int)PlayType.TableListSitDown, TableScene.PlayType);
				}
			}
			finally
			{
				TableTests.Finish();
				OnServer(() => { Server(id).Money = money; Server(id).Lobby = App.Server.Lobbies[0]; });
			}
		}

		[Fact]
		public void CreateMakesATableAtTheLastBetThatASecondDeviceSeesInItsListAndJoins()
		{
			long id = App.LoginAsGuest();
			try
			{
				Host.OnGame(() => UserPreferences.LastTablePercent = 0.5f);
				TapLobby("Novice");
				Assert.True(Host.WaitFor(() => Label("TableListTitle") == "Novice tables"), "the Novice lobby did not show");
				Tap("CreateTableButton");
				Assert.True(Host.WaitFor(() => Scene != null && GlobalModel.tableModel.id != 0), "no table");
				Table table = OnServer(() => Server(id).Table);
				Assert.Equal(1300, table.Bet);   // halfway from the Novice lobby's least bet, 100, to its most, 2500
				Assert.Equal((int)PlayType.CreateTable, TableScene.PlayType);

				using (var peer = new Peer("lobby-create"))
				{
					peer.Send(new Dynamic { { "c", GameNetwork.GET }, { "target", "1/" + table.Id + "/1" }, { "params", new Dynamic() } });
					Assert.True(Host.WaitFor(() => GlobalModel.tableModel.playerCount == 2 && GlobalModel.tableModel.getSeatNoByPlayerId(peer.Id) >= 0), "the peer did not join");
				}
			}
			finally
			{
				Host.OnGame(() => UserPreferences.LastTablePercent = 0);
				TableTests.Finish();
			}
		}

		[Fact]
		public void ATableListLongerThanItsRoomScrollsByDragging()
		{
			long id = App.LoginAsGuest();
			Lobby novice = OnServer(() => App.Server.Lobbies[0]);
			var tables = Enumerable.Range(0, 20).Select(i => new Table { Id = 9000 + i, Lobby = novice, Bet = 100 + i }).ToList();
			try
			{
				OnServer(() => novice.Tables.AddRange(tables));
				TapLobby("Novice");
				Assert.True(Host.WaitFor(() => Bets().Count == 20), "the tables are not listed");
				var bets = Host.OnGame(Bets);
				string first = "\"" + bets.First() + "\"", last = "\"" + bets.Last() + "\"";
				string screen = Host.Screen();
				Assert.Contains(first, screen);
				Assert.DoesNotContain(last, screen);

				var (x, top, bottom) = Host.OnGame(() =>
				{
					var list = Named("TableList").GetChildByName("Container");
					var a = list.LocalToGlobal(0, 0);
					(float left, float top) = (a.x, a.y);
					return (left + 20, top, list.LocalToGlobal(0, list.GetNaturalHeight()).y);
				});
				Host.Drag(x, bottom - 20, x, top + 20);
				Assert.True(SpinWait.SpinUntil(() => Host.Screen().Contains(last), 10000), "the last table did not scroll into view");
				screen = Host.Screen();
				Assert.DoesNotContain(first, screen);
				// the last row is shown where the drag put it, inside the list
				var line = screen.Split('\n').First(l => l.Contains(last));
				float y = float.Parse(line.Substring(line.IndexOf('[')).Split(',', ' ')[1]);
				Assert.InRange(y, top, bottom);
			}
			finally
			{
				OnServer(() => tables.ForEach(t => novice.Tables.Remove(t)));
				App.Logout();
			}
		}

		[Fact]
		public void SeventeenLobbiesSomeOfOneEntryAreListedByEntryWithTheFreeChatLobbyLast()
		{
			var added = Enumerable.Range(1, 14).Select(i => new Lobby { Id = "pro" + i, Name = "Pro" + i, Entry = 25000, MinBet = 1000, MaxBet = 25000 }).ToList();
			OnServer(() => App.Server.Lobbies.AddRange(added));
			try
			{
				App.LoginAsGuest();
				Assert.True(Host.WaitFor(() => GlobalModel.lobbyList?.Count == 17), "no lobby list");
				var names = Host.OnGame(() => GlobalModel.lobbyList.Select(l => l.ToString("name")).ToList());
				Assert.Equal(new[] { "Master", "Novice" }, names.Skip(15));
				Assert.Equal(added.Select(l => l.Name).Append("Pro").OrderBy(n => n), names.Take(15).OrderBy(n => n));
				App.Logout();
			}
			finally { OnServer(() => App.Server.Lobbies.RemoveAll(added.Contains)); }
		}
	}
}
