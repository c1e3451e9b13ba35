// The stand-in game server (part): tables: play now, create, join by location, a bot opponent, leaving; the table packets (t=2).
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public Table Table;
        public int Pos;
        public bool Ready;
        public List<int> Hand = new List<int>();
        public int Taken = -1;     // the card just taken from the discard pile, not to be discarded this turn
    }

    public partial class Table
    {
        public int State;          // TableModel.STATE_*: 0 waiting for players, 2 starting, 3 playing
        public int Flags;          // tf: 1 straight gin, 2 challenge
        public int Turn = -1;
        public int Dealer = 1;
        public int PassFlags;      // pf: 1 << seat passed, 4 a discard taken
        public readonly List<int> Stock = new List<int>();   // the top card is the last
        public readonly List<int> Thrown = new List<int>();
        public long TimerEndsAt;
        public int Stamp;
        public System.Threading.Timer Timer;

        public Player Seat(int pos)
        {
            return Players.Find(p => p.Pos == pos);
        }

        public int Rem
        {
            get { return (int)Math.Max(0, TimerEndsAt - Environment.TickCount64); }
        }
    }

    public partial class StandInServer
    {
        public int Bots = 3;            // the bots that are players from the start
        public int BotDelay = 1000;     // ms before a bot takes the empty seat
        public int StartTime = 10000;   // ms before the game starts when not everyone is ready
        public int DealTime = 9000;     // ms the client's deal animation takes, added to the first turn
        public int TurnTime = 20000;
        public int BotTime = 1500;
        int nextTableId = 1;

        static Dynamic TablePacket()
        {
            return new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_TABLE } };
        }

        static Dynamic SeatRow(Player player)
        {
            return new Dynamic {
                { "id", player.Id },
                { "name", player.Name },
                { "avatar", player.Avatar },
                { "money", player.Money },
                { "level", player.Level },
                { "pos", player.Pos },
            };
        }

        Dynamic TableOf(Table table)
        {
            var seats = new List<object>();
            for (int pos = 0; pos < 2; pos++)
            {
                Player p = table.Seat(pos);
                seats.Add(p == null ? new Dynamic() : SeatRow(p));
            }
            var game = new Dynamic { { "tf", table.Flags } };
            if (table.State == TableModel.STATE_PLAYING)
            {
                game["pf"] = table.PassFlags;
                game["ns"] = table.Stock.Count > 0 ? table.Stock[table.Stock.Count - 1] : -1;
                game["sc"] = table.Stock.Count;
                game["thrown"] = new List<object>(table.Thrown.Cast<object>());
            }
            game["scs"] = table.Scores.ToList();
            game["tsc"] = ScoreLimit;
            return new Dynamic {
                { "id", table.Id },
                { "lobby", new Dynamic { { "id", table.Lobby.Id }, { "params", table.Lobby.Params() } } },
                { "seats", seats },
                { "turn", table.Turn },
                { "rem", table.Rem },
                { "state", table.State },
                { "op", 0 },
                { "params", new Dynamic { { "bet", table.Bet } } },
                { "game", game },
            };
        }

        void SendTable(Player player)
        {
            Dynamic packet = TablePacket();
            packet["table"] = TableOf(player.Table);
            packet["board"] = player.Table.State == TableModel.STATE_PLAYING ? new Dynamic { { "cards", new List<int>(player.Hand) } } : null;
            player.Client?.Send(packet);
        }

        void SendOthers(Table table, Player actor, Dynamic packet)
        {
            foreach (Player p in table.Players)
            {
                if (p != actor) p.Client?.Send(packet);
            }
        }

        // runs step on the table after ms, unless something else was armed since
        void Arm(Table table, int ms, Action<Table> step)
        {
            int stamp = ++table.Stamp;
            table.TimerEndsAt = Environment.TickCount64 + ms;
            table.Timer?.Dispose();
            table.Timer = new System.Threading.Timer(_ =>
            {
                lock (Sync)
                {
                    if (table.Stamp != stamp) return;
                    try { step(table); }
                    catch (Exception e) { (Log ?? Console.Error.WriteLine)(e.ToString()); }
                }
            }, null, ms, System.Threading.Timeout.Infinite);
        }

        void Disarm(Table table)
        {
            table.Stamp++;
            table.TimerEndsAt = 0;
            table.Timer?.Dispose();
            table.Timer = null;
        }

        Table NewTable(Lobby lobby, long bet, int flags)
        {
            var table = new Table { Id = nextTableId++, Lobby = lobby, Bet = Math.Max(lobby.MinBet, Math.Min(lobby.MaxBet, bet)), Flags = flags };
            lobby.Tables.Add(table);
            return table;
        }

        void Sit(Player player, Table table, int pos)
        {
            LeaveTable(player);
            player.Table = table;
            player.Pos = pos;
            player.Ready = false;
            player.Hand.Clear();
            table.Players.Add(player);
            if (table.Players.Count == 2)
            {
                table.Scores = new int[2];
                table.State = 2;
                Arm(table, StartTime, Deal);
            }
            else
            {
                Arm(table, BotDelay, AddBot);
            }
            SendTable(player);
            Dynamic packet = TablePacket();
            packet["seat"] = SeatRow(player);
            packet["state"] = table.State;
            packet["rem"] = table.Rem;
            SendOthers(table, player, packet);
            SendTableLists(table.Lobby);
            if (player.IsBot) Ready(player);
        }

        Player NewBot()
        {
            Player bot = NewPlayer("Bot");
            bot.IsBot = true;
            return bot;
        }

        // a bot of the server's that sits nowhere, else a new one
        void AddBot(Table table)
        {
            Player bot = Players.Values.FirstOrDefault(p => p.IsBot && p.Table == null) ?? NewBot();
            bot.Lobby = table.Lobby;
            Sit(bot, table, table.Seat(0) == null ? 0 : 1);
        }

        public void LeaveTable(Player player)
        {
            Table table = player.Table;
            if (table == null) return;
            player.Table = null;
            table.Players.Remove(player);
            if (!table.Players.Any(p => !p.IsBot))
            {
                Disarm(table);
                table.Players.ForEach(p => p.Table = null);
                table.Lobby.Tables.Remove(table);
                SendTableLists(table.Lobby);
                return;
            }
            table.State = 0;
            table.Turn = -1;
            Arm(table, BotDelay, AddBot);
            Dynamic packet = TablePacket();
            packet["seat"] = player.Pos;
            packet["state"] = table.State;
            SendOthers(table, player, packet);
            SendTableLists(table.Lobby);
        }

        [Packet(GameNetwork.GET, "*")]
        void PlayNow(Client client, Dynamic msg)
        {
            Lobby lobby = DefaultLobby(client.Player);
            if (client.Player.Money < lobby.MinBet)
                client.Send(Error(GameNetwork.ERR_LESSBET));
            else
                Sit(client.Player, NewTable(lobby, lobby.MinBet, 0), 0);
        }

        [Packet(GameNetwork.GET, "^[^/]+/create$")]
        void CreateTable(Client client, Dynamic msg)
        {
            Lobby lobby = Lobbies.Find(l => l.Id + "/create" == msg.ToString("target"));
            Dynamic args = msg.ToDynamic("params") ?? new Dynamic();
            if (lobby == null)
                client.Send(Error(GameNetwork.ERR_NO_TABLE_FOUND));
            else if (client.Player.Money < lobby.Entry || client.Player.Money < args.ToLong("bet"))
                client.Send(Error(GameNetwork.ERR_LESSBET));
            else
                Sit(client.Player, NewTable(lobby, args.ToLong("bet"), args.ToInt("fl")), 0);
        }

        [Packet(GameNetwork.GET, "^[^/]+/\\d+/\\d+$")]
        void JoinTable(Client client, Dynamic msg)
        {
            string[] loc = msg.ToString("target").Split('/');
            Lobby lobby = Lobbies.Find(l => l.Id == loc[0]);
            Table table = lobby?.Tables.Find(t => t.Id.ToString() == loc[1]);
            int pos = int.Parse(loc[2]) % 2;
            if (table == null)
                client.Send(Error(GameNetwork.ERR_NO_TABLE_FOUND));
            else if (table.Players.Contains(client.Player))
                SendTable(client.Player);
            else if (table.Players.Count == 2 && !BotGivesWay(table))
                client.Send(Error(GameNetwork.ERR_TABLE_FULL));
            else if (client.Player.Money < lobby.Entry || client.Player.Money < table.Bet)
                client.Send(Error(GameNetwork.ERR_LESSBET));
            else
                Sit(client.Player, table, table.Seat(pos) == null ? pos : 1 - pos);
        }
    }
}
