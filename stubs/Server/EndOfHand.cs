// The stand-in game server (part): the end of a hand: a knock or gin (a:5), the layoffs and the score by Gin Rummy's rules,
// the player updates with XP, level and money, then the next round or game over; the bot's knock; a hand whose stock runs down is dealt again.
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using gin.model;
using gin.table;
using velleza;

namespace StandIn
{
    public partial class Table
    {
        public int[] Scores = new int[2];
        public System.Threading.Timer Updates;
    }

    // a knock or gin: the knocker's discard, both hands' melds and deadwood, the defender's layoffs (card -> index of the knocker's meld), fn and the winner's points
    public class HandEnd
    {
        public int Discard, End, Points;
        public HandEvaluator.Result Knocker, Defender;
        public readonly Dynamic Layoffs = new Dynamic();

        public bool KnockerWins { get { return End != (int)EndGameModel.EndStatus.Undercut; } }
    }

    public partial class StandInServer
    {
        public int ScoreLimit = 100;    // tsc: the score that ends a game
        public int NextRoundTime = 20000;   // ms after a hand before the next one is dealt when not everyone is ready
        public int FinishTime = 2500;   // ms the client's knock animation takes before the summary opens; the player updates follow it
        public bool BotKnocks;          // the bot knocks or gins when it can (the start turns it on)
        public const int GinBonus = 25, UndercutBonus = 25, XpPerHand = 10, LevelGift = 1000;

        static int Deadwood(List<int> cards)
        {
            return cards.Sum(HandEvaluator.GetCardScore);
        }

        // a card extends a set of its rank (up to four cards) or a run of its suit at either end
        public static bool Extends(List<int> meld, int card)
        {
            if (meld[0] % 13 == meld[1] % 13) return meld.Count < 4 && card % 13 == meld[0] % 13;
            return card / 13 == meld[0] / 13 && (card == meld.Min() - 1 || card == meld.Max() + 1);
        }

        // the knocker's eleven cards and the defender's ten; null when no discard leaves the knocker's deadwood within the limit.
        // The card the knocker just took from the discard pile is discarded only when no other card leaves the deadwood within the limit
        public static HandEnd EndHand(List<int> knocker, List<int> defender, int limit, int taken)
        {
            var best = knocker.Select(c => new { Discard = c, Hand = HandEvaluator.SeperatePers(knocker.Where(k => k != c).ToList()) })
                .OrderBy(x => Deadwood(x.Hand.deadWood) > limit).ThenBy(x => x.Discard == taken)
                .ThenBy(x => Deadwood(x.Hand.deadWood)).ThenByDescending(x => HandEvaluator.GetCardScore(x.Discard)).First();
            int knock = Deadwood(best.Hand.deadWood);
            if (knock > limit) return null;
            var end = new HandEnd { Discard = best.Discard, Knocker = best.Hand, Defender = HandEvaluator.SeperatePers(defender) };
            var left = new List<int>(end.Defender.deadWood);
            var melds = end.Knocker.pers.ConvertAll(m => new List<int>(m));
            for (bool laid = knock > 0; laid; )
            {
                laid = false;
                foreach (int card in left.ToList())
                {
                    int i = melds.FindIndex(m => Extends(m, card));
                    if (i < 0) continue;
                    melds[i].Add(card);
                    left.Remove(card);
                    end.Layoffs[card.ToString()] = i;
                    laid = true;
                }
            }
            int deadwood = Deadwood(left);
            if (knock == 0)
            {
                end.End = (int)EndGameModel.EndStatus.Gin;
                end.Points = deadwood + GinBonus;
            }
            else if (deadwood <= knock)
            {
                end.End = (int)EndGameModel.EndStatus.Undercut;
                end.Points = knock - deadwood + UndercutBonus;
            }
            else
            {
                end.End = (int)EndGameModel.EndStatus.Knock;
                end.Points = deadwood - knock;
            }
            return end;
        }

        // the player knocks or gins with its eleven cards; false when its hand doesn't allow it
        bool Knock(Table table, Player player)
        {
            Player other = table.Seat(1 - player.Pos);
            HandEnd end = EndHand(player.Hand, other.Hand, (table.Flags & 1) != 0 ? 0 : 10, player.Taken);
            if (end == null) return false;
            player.Hand.Remove(end.Discard);
            Player winner = end.KnockerWins ? player : other, loser = end.KnockerWins ? other : player;
            List<int> old = table.Scores.ToList();
            table.Scores[winner.Pos] += end.Points;
            bool over = table.Scores[winner.Pos] >= ScoreLimit;
            table.State = TableModel.STATE_WAITING_TIMER_START;
            table.Turn = -1;
            Arm(table, NextRoundTime, Deal);

            Dynamic packet = Move(GinTableModel.ACTION_FINISH, player);
            packet["fn"] = end.End;
            packet["kn"] = player.Pos;
            packet["ws"] = winner.Pos;
            packet["wi"] = winner.Id;
            packet["s"] = end.Discard;
            packet["per" + player.Pos] = end.Knocker.pers;
            packet["dw" + player.Pos] = end.Knocker.deadWood;
            packet["per" + other.Pos] = end.Defender.pers;
            packet["dw" + other.Pos] = end.Defender.deadWood;
            packet["mv"] = end.Layoffs;
            packet["scs"] = table.Scores.ToList();
            packet["osc"] = old;
            packet["rem"] = table.Rem;
            packet["state"] = table.State;
            long money = Math.Min(table.Bet, loser.Money);
            if (over)
            {
                packet["mny"] = money;
                packet["jcp"] = 0;
                table.Scores = new int[2];
            }
            SendOthers(table, null, packet);

            if (end.End == (int)EndGameModel.EndStatus.Gin) player.Gins++; else player.Knocks++;
            if (!end.KnockerWins) other.Undercuts++;
            var updates = new List<(Player, Dynamic)>();
            foreach (Player p in table.Players)
            {
                int level = p.Level;
                int gained = XpPerHand + (p == winner ? end.Points : 0);
                p.Xp += gained;
                long gift = LevelGift * (p.Level - level);
                Dynamic update = PlayerPacket(p, "xpup");
                update.ToDynamic("player")["gndxp"] = gained;
                update.ToDynamic("player")["gift"] = gift;
                updates.Add((p, update));
                if (gift == 0) continue;
                p.Money += gift;
                updates.Add((p, PlayerPacket(p, "LevelUp")));
            }
            if (over)
            {
                loser.Money -= money;
                winner.Money += money;
                winner.Won++;
                loser.Lost++;
                table.Players.ForEach(p => { p.Played++; updates.Add((p, PlayerPacket(p, "game"))); });
            }
            table.Updates = new System.Threading.Timer(_ => { lock (Sync) updates.ForEach(u => u.Item1.Client?.Send(u.Item2)); }, null, FinishTime, System.Threading.Timeout.Infinite);
            table.Players.FindAll(p => p.IsBot).ForEach(Ready);
            return true;
        }

        // the stock is down to two cards and nobody knocked: the hand is void and the same dealer deals again
        void StockRunDown(Table table)
        {
            table.Dealer = 1 - table.Dealer;
            Deal(table);
        }
    }
}
