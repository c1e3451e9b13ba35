// The stand-in game server (part): the fixed lobby list (t=0), sent again when its totals change, joining a lobby (t=1)
// and its table list sent again when its tables change (t=1 pl).
using System.Collections.Generic;
using System.Linq;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public readonly List<Lobby> Lobbies = new List<Lobby> {
            new Lobby { Id = "1", Name = "Novice", MinBet = 100, MaxBet = 2500, FreeChat = true },
            new Lobby { Id = "2", Name = "Pro", Entry = 25000, MinBet = 1000, MaxBet = 25000 },
            new Lobby { Id = "3", Name = "Master", Entry = 250000, MinBet = 10000, MaxBet = 250000, MinXp = 1000 },
        };

        public static Dynamic Error(int code, int message = 0)
        {
            return new Dynamic { { "c", GameNetwork.ERROR }, { "n", code }, { "m", message } };
        }

        Dynamic LobbyRow(Lobby lobby)
        {
            return new Dynamic {
                { "id", lobby.Id },
                { "name", lobby.Name },
                { "total", Total(lobby) },
                { "xp", lobby.MinXp },
                { "params", lobby.Params() },
            };
        }

        int Total(Lobby lobby)
        {
            return Players.Values.Count(p => p.Online && p.Lobby == lobby);
        }

        void SendLobbyList(Client client)
        {
            client.Send(new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_LOBBIES }, { "list", Lobbies.ConvertAll(LobbyRow) }, { "status", true } });
        }

        string totals = "";

        // the lobby list again to everyone online when the players online in a lobby have changed in number
        void SendLobbyTotals()
        {
            string now = string.Join(",", Lobbies.Select(Total));
            if (now == totals) return;
            totals = now;
            foreach (Player p in Players.Values) if (p.Online) SendLobbyList(p.Client);
        }

        // the lobby's table list (t=1 pl) to its players away from the tables, when its tables have changed
        void SendTableLists(Lobby lobby)
        {
            var packet = new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_LOBBY }, { "pl", lobby.Tables.ConvertAll(t => t.Row()) } };
            foreach (Player p in Players.Values) if (p.Online && p.Lobby == lobby && p.Table == null) p.Client.Send(packet);
        }

        Lobby DefaultLobby(Player player)
        {
            return player.Lobby != null && player.Money >= player.Lobby.Entry ? player.Lobby : Lobbies[0];
        }

        void JoinLobby(Client client, Lobby lobby)
        {
            LeaveTable(client.Player);
            client.Player.Lobby = lobby;
            client.Send(new Dynamic {
                { "c", GameNetwork.UPDATE },
                { "t", GameNetwork.TARGET_LOBBY },
                { "id", lobby.Id },
                { "name", lobby.Name },
                { "params", lobby.Params() },
                { "l", lobby.Tables.ConvertAll(t => t.Row()) },
            });
            SendLobbyTotals();
        }

        [Packet(GameNetwork.GET, "lobby-list")]
        void GetLobbyList(Client client, Dynamic msg)
        {
            SendLobbyList(client);
        }

        [Packet(GameNetwork.GET, "table-list")]
        void GetTableList(Client client, Dynamic msg)
        {
            JoinLobby(client, DefaultLobby(client.Player));
        }

        [Packet(GameNetwork.GET, "^[^/*]+$")]
        void GetLobby(Client client, Dynamic msg)
        {
            Lobby lobby = Lobbies.Find(l => l.Id == msg.ToString("target"));
            if (lobby == null)
                client.Send(Error(GameNetwork.ERR_NO_TABLE_FOUND));
            else if (client.Player.Money < lobby.Entry)
                client.Send(Error(GameNetwork.ERR_LESSLOBBYENTRY));
            else
                JoinLobby(client, lobby);
        }
    }
}
