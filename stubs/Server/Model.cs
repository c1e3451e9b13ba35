// The stand-in game server (part): its players, lobbies and tables, kept in memory.
using System.Collections.Generic;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public long Id;
        public string Name;
        public long Avatar = 1;
        public long Money;
        public long Xp;
        public bool IsBot;
        public string DeviceKey;
        public string Session;
        public bool Agreed;
        public long Registered;
        public long LastLogin;
        public Lobby Lobby;
        public Client Client;
        public readonly Dynamic Presence = new Dynamic();
        public readonly Dictionary<long, int> Relations = new Dictionary<long, int>();

        public int Played, Won, Lost, Quit, Gins, Knocks, Undercuts, Jackpots;
        public long MaxMoney, MaxWonBet, MaxWonBonus, HighestJackpot, HighestWin;

        public bool Online { get { return Client != null; } }

        public int Level
        {
            get
            {
                int level = 1;
                while (MinXpOf(level + 1) <= Xp) level++;
                return level;
            }
        }

        public static long MinXpOf(int level)
        {
            return 100L * level * (level - 1) / 2;
        }

        // the player object of the player update (c=1 t=3)
        public Dynamic Update()
        {
            int level = Level;
            return new Dynamic {
                { "id", Id },
                { "name", Name },
                { "avatar", Avatar },
                { "money", Money },
                { "level", level },
                { "xp", Xp },
                { "minxp", MinXpOf(level) },
                { "maxxp", MinXpOf(level + 1) },
                { "referral", ReferralCode },
                { "rfbns", ReferralBonus },
            };
        }
    }

    public partial class Lobby
    {
        public string Id;
        public string Name;
        public long Entry;
        public long MinBet;
        public long MaxBet;
        public int MinXp;
        public bool FreeChat;
        public readonly List<Table> Tables = new List<Table>();

        public Dynamic Params()
        {
            return new Dynamic {
                { "entry", Entry },
                { "minBet", MinBet },
                { "maxBet", MaxBet },
                { "maxPlayers", 1000 },
                { "freeChat", FreeChat ? 1 : 0 },
                { "tableListBetRatio", 10 },
                { "name_en", Name },
            };
        }
    }

    public partial class Table
    {
        public int Id;
        public Lobby Lobby;
        public long Bet;
        public readonly List<Player> Players = new List<Player>();

        // a row of the lobby's table list (t=1 l)
        public Dynamic Row()
        {
            return new Dynamic {
                { "id", Id },
                { "bet", Bet },
                { "pl", Players.Count },
            };
        }
    }
}
