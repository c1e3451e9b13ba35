// The stand-in game server (part): weekly leagues (HTTP getLeaguePlayer and leagueInfo under the league API): groups, scores, seasons.
using System;
using System.Collections.Generic;
using System.Linq;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public int League;              // 1 the lowest league; 0 not joined yet
        public int LeagueWonAtStart;    // games won when the season began for this player
        public int PrevRank, PrevLeague;
        public long PrevEnd;
    }

    public partial class StandInServer
    {
        public bool LeagueOpen = true;
        public int LeagueCount = 5;
        public int LeagueGroupSize = 20;
        public int LeaguePromote = 3;           // the top of each group goes up a league when the season ends
        public int LeagueMinGames;              // games to play before joining
        public int LeaguePointsPerWin = 100;
        public long LeagueEnd = (Today() / 7 + 1) * 7 * 86400;
        public int LeagueRestart = 3600;        // seconds after the end until the next season starts

        public long LeagueScore(Player player)
        {
            return (player.Won - player.LeagueWonAtStart) * LeaguePointsPerWin;
        }

        // the groups of a league: its players in the order they joined, LeagueGroupSize a group; each ranked by score
        List<List<Player>> LeagueGroups(int league)
        {
            var players = Players.Values.Where(p => p.League == league).OrderBy(p => p.Id).ToList();
            var groups = new List<List<Player>>();
            for (int i = 0; i < players.Count; i += LeagueGroupSize)
            {
                groups.Add(players.Skip(i).Take(LeagueGroupSize).OrderByDescending(LeagueScore).ThenBy(p => p.Id).ToList());
            }
            return groups;
        }

        void EndLeagueSeasons()
        {
            while (Now() >= LeagueEnd + LeagueRestart)
            {
                var groups = Enumerable.Range(1, LeagueCount).SelectMany(LeagueGroups).ToList();
                foreach (List<Player> group in groups)
                {
                    for (int rank = 1; rank <= group.Count; rank++)
                    {
                        Player p = group[rank - 1];
                        p.PrevRank = rank;
                        p.PrevLeague = p.League;
                        p.PrevEnd = LeagueEnd;
                        if (rank <= LeaguePromote && p.League < LeagueCount) p.League++;
                        p.LeagueWonAtStart = p.Won;
                    }
                }
                LeagueEnd += 7 * 86400;
            }
        }

        [Api("getLeaguePlayer")]
        object GetLeaguePlayer(Player player, Dynamic args)
        {
            if (player == null) return Success(false);
            EndLeagueSeasons();
            var reply = new Dynamic {
                { "success", true },
                { "leagueStatus", LeagueOpen },
                { "listVersion", 1 },
                { "remainingPlayCount", Math.Max(0, LeagueMinGames - player.Played) },
            };
            if (!LeagueOpen) return reply;
            if (player.Played < LeagueMinGames)
            {
                reply["state"] = 0;
                return reply;
            }
            if (player.League == 0)
            {
                player.League = 1;
                player.LeagueWonAtStart = player.Won;
            }
            bool restarting = Now() >= LeagueEnd;
            reply["state"] = restarting ? 2 : 1;
            reply["leagueInfo"] = new Dynamic { { "leagueId", player.League }, { "endDate", restarting ? LeagueEnd + LeagueRestart : LeagueEnd } };
            reply["groupList"] = LeagueGroups(player.League).First(g => g.Contains(player)).Select(p => new Dynamic {
                { "nick", p.Name }, { "score", LeagueScore(p) }, { "avatar", p.Avatar }, { "playerid", p.Id },
            }).ToList();
            if (player.PrevLeague > 0)
            {
                reply["prevRank"] = player.PrevRank;
                reply["prevLeagueInfo"] = new Dynamic { { "leagueId", player.PrevLeague }, { "endDate", player.PrevEnd } };
            }
            return reply;
        }

        // the leagues, lowest first; the player's own lists its groups (divisions)
        [Api("leagueInfo")]
        object LeagueInfo(Player player, Dynamic args)
        {
            return Enumerable.Range(1, LeagueCount).Select(league =>
            {
                var info = new Dynamic();
                if (player != null && player.League == league)
                {
                    info["divisions"] = LeagueGroups(league).Select((g, i) => new Dynamic { { "group", i + 1 }, { "players", g.Count } }).ToList();
                }
                return info;
            }).ToList();
        }
    }
}
