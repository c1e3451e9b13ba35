// The stand-in game server (part): the leaderboard (HTTP leaderboard): general by money, daily by money with today's players first, xp by experience.
using System.Collections.Generic;
using System.Linq;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public int LeaderboardSize = 10;

        List<Dynamic> Leaders(IEnumerable<Player> players)
        {
            return players.Take(LeaderboardSize).Select((p, i) => new Dynamic {
                { "rank", i + 1 },
                { "id", p.Id },
                { "nick", p.Name },
                { "avatar", p.Avatar },
                { "money", p.Money },
                { "level", p.Level },
                { "xp", p.Xp },
            }).ToList();
        }

        [Api("leaderboard")]
        object Leaderboard(Player player, Dynamic args)
        {
            var byMoney = Players.Values.OrderByDescending(p => p.Money).ThenBy(p => p.Id).ToList();
            return new Dynamic {
                { "general", Leaders(byMoney) },
                { "daily", Leaders(byMoney.OrderByDescending(p => p.Online || p.LastLogin >= Today() * 86400)) },
                { "xp", Leaders(Players.Values.OrderByDescending(p => p.Xp).ThenBy(p => p.Id)) },
            };
        }
    }
}
