// The stand-in game server (part): the timed bonus (bonusinfo, BonusClaim, BonusCheck) and the daily bonus (bonus list, ClaimDailyBonus).
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public readonly Dictionary<string, TimedBonus> Bonuses = new Dictionary<string, TimedBonus>();
        public long DailyClaimedDay = -1;   // days since 1970 (UTC) of the last daily bonus claimed
        public int DailyStreak;             // daily bonuses claimed on days in a row
    }

    // a timed bonus: its steps, each ready some seconds after the one before; they start again every day
    public class BonusDefinition
    {
        public string Id;
        public (int Seconds, long Money)[] Steps;
    }

    // a player's place on a timed bonus
    public class TimedBonus
    {
        public int Step;
        public long ReadyAt;
        public long Day;
    }

    public partial class StandInServer
    {
        public readonly List<BonusDefinition> TimedBonuses = new List<BonusDefinition> {
            new BonusDefinition { Id = "hourly", Steps = new[] { (30, 500L), (300, 1000L), (3600, 2500L) } },
        };
        public long[] DailyBonuses = { 1000, 1500, 2000, 3000, 4000, 5000, 7500 };

        // at LoginSuccess: the timed bonuses, the daily bonus when it is there to claim, the missions
        void SendRewards(Client client)
        {
            foreach (BonusDefinition bonus in TimedBonuses) client.Send(BonusInfo(client.Player, bonus, null));
            SendDailyBonus(client);
            SendEvents(client.Player);
        }

        TimedBonus BonusState(Player player, BonusDefinition bonus)
        {
            TimedBonus state;
            if (!player.Bonuses.TryGetValue(bonus.Id, out state) || state.Day != Today())
            {
                state = player.Bonuses[bonus.Id] = new TimedBonus { Day = Today(), ReadyAt = System.Math.Max(Today() * 86400, player.Registered) + bonus.Steps[0].Seconds };
            }
            return state;
        }

        Dynamic BonusInfo(Player player, BonusDefinition bonus, Dynamic claim)
        {
            TimedBonus state = BonusState(player, bonus);
            var info = new Dynamic {
                { "d", new Dynamic { { "t", (int)BonusType.Time }, { "l", bonus.Steps.Select(s => new Dynamic { { "d", s.Seconds }, { "m", s.Money } }).ToList() } } },
                { "c", state.Step },
                { "r", System.Math.Max(0, state.ReadyAt - Now()) },
                { "w", false },
                { "n", (Today() + 1) * 86400 - Now() },
                { "o", 0 },
            };
            if (claim != null) info["m"] = claim;
            return UpdatePacket(GameNetwork.TARGET_EVENT, "bonusinfo", new Dynamic { { bonus.Id, info } });
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_EVENT, "BonusClaim")]
        void BonusClaim(Client client, Dynamic msg)
        {
            ClaimTimedBonus(client, msg.ToString("p1"), 1);
        }

        // the claim after a rewarded video: twice the money
        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_EVENT, "BonusClaimVideo")]
        void BonusClaimVideo(Client client, Dynamic msg)
        {
            ClaimTimedBonus(client, msg.ToString("p1"), 2);
        }

        void ClaimTimedBonus(Client client, string id, int times)
        {
            BonusDefinition bonus = TimedBonuses.Find(b => b.Id == id);
            if (bonus == null) return;
            Player player = client.Player;
            TimedBonus state = BonusState(player, bonus);
            Dynamic claim = null;
            if (state.ReadyAt <= Now())
            {
                long money = bonus.Steps[state.Step].Money * times;
                claim = new Dynamic { { "c", state.Step }, { "m", money } };
                state.Step = (state.Step + 1) % bonus.Steps.Length;
                state.ReadyAt = Now() + bonus.Steps[state.Step].Seconds;
                Credit(player, money, "ClaimBonus");
            }
            client.Send(BonusInfo(player, bonus, claim));
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_EVENT, "BonusCheck")]
        void BonusCheck(Client client, Dynamic msg)
        {
            BonusDefinition bonus = TimedBonuses.Find(b => b.Id == msg.ToString("p1"));
            if (bonus != null) client.Send(BonusInfo(client.Player, bonus, null));
        }

        int DailyIndex(Player player)
        {
            if (player.DailyClaimedDay < Today() - 1) player.DailyStreak = 0;
            return player.DailyStreak % DailyBonuses.Length;
        }

        void SendDailyBonus(Client client)
        {
            if (client.Player.DailyClaimedDay == Today()) return;
            var packet = UpdatePacket(GameNetwork.TARGET_EVENT, "bonus", DailyBonuses);
            packet["index"] = DailyIndex(client.Player);
            client.Send(packet);
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_EVENT, "ClaimDailyBonus")]
        void ClaimDailyBonus(Client client, Dynamic msg)
        {
            Player player = client.Player;
            if (player.DailyClaimedDay == Today()) return;
            long money = DailyBonuses[DailyIndex(player)];
            player.DailyStreak++;
            player.DailyClaimedDay = Today();
            client.Send(UpdatePacket(GameNetwork.TARGET_EVENT, "TYPE", "ClaimDailyBonus"));
            Credit(player, money, "ClaimBonus");
        }
    }
}
