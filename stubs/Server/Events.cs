// The stand-in game server (part): the daily missions (event list t=4, HTTP getEvents, ClaimEvent).
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public long MissionDay = -1;
        public readonly Dictionary<int, int> MissionStart = new Dictionary<int, int>();   // each mission's count when the day began
        public readonly HashSet<int> MissionsClaimed = new HashSet<int>();
    }

    // a mission: the count to reach today (of a counter since the day began, or a count of today), and its reward
    public class Mission
    {
        public int Id;
        public bool OfToday;
        public string Name;
        public string Desc;
        public int Total;
        public long Money;
        public Func<Player, int> Count;
    }

    public partial class StandInServer
    {
        public readonly List<Mission> Missions = new List<Mission> {
            new Mission { Id = 1, Name = "Welcome", Desc = "Log in today", Total = 1, Money = 500, OfToday = true, Count = p => 1 },
            new Mission { Id = 2, Name = "Player", Desc = "Play 3 games", Total = 3, Money = 1000, Count = p => p.Played },
            new Mission { Id = 3, Name = "Winner", Desc = "Win 2 games", Total = 2, Money = 2000, Count = p => p.Won },
            new Mission { Id = 4, Name = "Gin", Desc = "Win a hand with gin", Total = 1, Money = 2500, Count = p => p.Gins },
        };

        int MissionProgress(Player player, Mission mission)
        {
            if (player.MissionDay != Today())
            {
                player.MissionDay = Today();
                player.MissionsClaimed.Clear();
                foreach (Mission m in Missions) player.MissionStart[m.Id] = m.OfToday ? 0 : m.Count(player);
            }
            return Math.Min(mission.Total, mission.Count(player) - player.MissionStart[mission.Id]);
        }

        // the missions' state: s 0 under way, 1 done, 2 claimed; t (end) and start in minutes
        public void SendEvents(Player player)
        {
            if (player.Client == null) return;
            var list = Missions.Select(m =>
            {
                int progress = MissionProgress(player, m);
                int status = player.MissionsClaimed.Contains(m.Id) ? 2 : progress >= m.Total ? 1 : 0;
                return new Dynamic { { "i", m.Id }, { "m", m.Money }, { "t", (Today() + 1) * 1440 - 1 }, { "s", status }, { "p", progress }, { "c", m.Total } };
            }).ToList();
            var packet = UpdatePacket(GameNetwork.TARGET_EVENT, "event", list);
            packet["start"] = Now() / 60;
            player.Client.Send(packet);
        }

        [Api("getEvents")]
        object GetEvents(Player player, Dynamic args)
        {
            return Missions.Select(m => new Dynamic { { "name", m.Name }, { "id", m.Id }, { "desc", m.Desc } }).ToList();
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_EVENT, "ClaimEvent")]
        void ClaimEvent(Client client, Dynamic msg)
        {
            Player player = client.Player;
            Mission mission = Missions.Find(m => m.Id == msg.ToInt("p1"));
            if (mission != null && !player.MissionsClaimed.Contains(mission.Id) && MissionProgress(player, mission) >= mission.Total)
            {
                player.MissionsClaimed.Add(mission.Id);
                Credit(player, mission.Money, "ClaimBonus");
            }
            SendEvents(player);
        }
    }
}
