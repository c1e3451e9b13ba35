// The stand-in game server (part): a hand of gin at a table: ready, the deal, the pass phase, draw, take the discard, discard,
// hand order, the turn timers with the server's timeout discard, and the bot's turns.
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using calrario.net;
using gin.model;
using gin.table;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public List<int> NextDeck;      // the deck of the next deal (the first 20 cards dealt, then the upcard, the stock's top last); shuffled when null
        readonly Random shuffler = new Random();

        static Dynamic Move(int action, Player actor)
        {
            Dynamic packet = TablePacket();
            packet["action"] = action;
            packet["played"] = actor.Pos;
            return packet;
        }

        static bool PassPhase(Table table)
        {
            return (table.PassFlags & 4) == 0 && (table.PassFlags & 3) != 3;
        }

        // the turn goes to pos; a bot plays after BotTime, anyone else has TurnTime (plus extra) before the server plays for them
        void GiveTurn(Table table, int pos, int extra = 0)
        {
            table.Turn = pos;
            bool bot = table.Seat(pos).IsBot;
            Arm(table, (bot ? BotTime : TurnTime) + extra, bot ? BotPlay : TimedOut);
            table.TimerEndsAt = Environment.TickCount64 + TurnTime + extra;
        }

        void Deal(Table table)
        {
            if (table.Players.Count < 2) return;
            List<int> deck = NextDeck ?? Enumerable.Range(0, 52).OrderBy(_ => shuffler.Next()).ToList();
            NextDeck = null;
            table.State = TableModel.STATE_PLAYING;
            table.Dealer = 1 - table.Dealer;
            table.PassFlags = 0;
            foreach (Player p in table.Players)
            {
                p.Hand = deck.GetRange(p.Pos * 10, 10);
                p.Ready = false;
                p.Taken = -1;
            }
            table.Thrown.Clear();
            table.Thrown.Add(deck[20]);
            table.Stock.Clear();
            table.Stock.AddRange(deck.Skip(21));
            GiveTurn(table, 1 - table.Dealer, DealTime);
            foreach (Player p in table.Players)
            {
                p.Client?.Send(Move(GinTableModel.ACTION_NEWGAME, p));
                SendTable(p);
            }
        }

        void Ready(Player player)
        {
            Table table = player.Table;
            if (table.State == TableModel.STATE_PLAYING || player.Ready) return;
            player.Ready = true;
            SendOthers(table, player, Move(GinTableModel.ACTION_READY, player));
            if (table.Players.Count == 2 && table.Players.All(p => p.Ready)) Deal(table);
        }

        void Pass(Table table, Player player)
        {
            table.PassFlags |= 1 << player.Pos;
            GiveTurn(table, 1 - player.Pos);
            Dynamic packet = Move(GinTableModel.ACTION_PASS, player);
            packet["turn"] = table.Turn;
            packet["rem"] = table.Rem;
            SendOthers(table, null, packet);
        }

        int Draw(Table table, Player player)
        {
            int card = table.Stock[table.Stock.Count - 1];
            table.Stock.RemoveAt(table.Stock.Count - 1);
            player.Hand.Add(card);
            player.Taken = -1;
            Dynamic packet = Move(GinTableModel.ACTION_PICKFROMBOARD, player);
            packet["ns"] = table.Stock.Count > 0 ? table.Stock[table.Stock.Count - 1] : -1;
            packet["sc"] = table.Stock.Count;
            SendOthers(table, null, packet);
            return card;
        }

        // the actor took the card itself and pops the pile on its own, so it gets no echo
        void TakeDiscard(Table table, Player player)
        {
            int card = table.Thrown[table.Thrown.Count - 1];
            table.Thrown.RemoveAt(table.Thrown.Count - 1);
            player.Hand.Add(card);
            player.Taken = card;
            table.PassFlags |= 4;
            Dynamic packet = Move(GinTableModel.ACTION_PICKFROMPLAYER, player);
            packet["card"] = card;
            SendOthers(table, player, packet);
        }

        // the actor pushed its own discard already, so its echo says card -1, unless the server discarded for it
        void Discard(Table table, Player player, int card, bool timeout)
        {
            player.Hand.Remove(card);
            player.Taken = -1;
            table.Thrown.Add(card);
            GiveTurn(table, 1 - player.Pos);
            Dynamic packet = Move(GinTableModel.ACTION_THROWCARD, player);
            packet["card"] = card;
            packet["timeout"] = timeout;
            packet["turn"] = table.Turn;
            packet["rem"] = table.Rem;
            SendOthers(table, player, packet);
            if (!timeout) packet["card"] = -1;
            player.Client?.Send(packet);
            if (table.Stock.Count <= 2) StockRunDown(table);
        }

        static int HighestDeadwood(Player player)
        {
            List<int> pool = HandEvaluator.SeperatePers(player.Hand).deadWood.FindAll(c => c != player.Taken);
            if (pool.Count == 0) pool = player.Hand.FindAll(c => c != player.Taken);
            return pool.OrderByDescending(HandEvaluator.GetCardScore).ThenByDescending(c => c % 13).First();
        }

        void BotPlay(Table table)
        {
            Player bot = table.Seat(table.Turn);
            if (PassPhase(table))
            {
                Pass(table, bot);
                return;
            }
            if (bot.Hand.Count == 10)
            {
                if (table.Stock.Count == 0) return;
                Draw(table, bot);
            }
            if (BotKnocks && Knock(table, bot)) return;
            Discard(table, bot, HighestDeadwood(bot), false);
        }

        void TimedOut(Table table)
        {
            Player player = table.Seat(table.Turn);
            if (!player.Online)
            {
                LeaveTable(player);
                return;
            }
            player.Client.Send(Error(GameNetwork.ERR_TIMEOUT));
            if (PassPhase(table))
                Pass(table, player);
            else if (player.Hand.Count == 11)
                Discard(table, player, HighestDeadwood(player), true);
            else if (table.Stock.Count > 0)
                Discard(table, player, Draw(table, player), true);
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_TABLE)]
        void TableAction(Client client, Dynamic msg)
        {
            Player player = client.Player;
            Table table = player.Table;
            if (table == null) return;
            if (msg.ContainsKey("chat") || msg.ContainsKey("gift"))
            {
                TableMessage(table, player, msg);
                return;
            }
            int action = msg.ToInt("a");
            if (action == GinTableModel.ACTION_READY)
            {
                Ready(player);
                return;
            }
            if (action == GinTableModel.ACTION_CARDORDER)
            {
                List<int> order = msg.ToIntList("vc");
                if (order != null && order.OrderBy(c => c).SequenceEqual(player.Hand.OrderBy(c => c))) player.Hand = order;
                return;
            }
            if (table.State != TableModel.STATE_PLAYING || table.Turn != player.Pos) return;
            int count = player.Hand.Count;
            switch (action)
            {
                case GinTableModel.ACTION_PASS:
                    if (PassPhase(table)) Pass(table, player);
                    break;
                case GinTableModel.ACTION_PICKFROMBOARD:
                    if (count == 10 && !PassPhase(table) && table.Stock.Count > 0) Draw(table, player);
                    break;
                case GinTableModel.ACTION_PICKFROMPLAYER:
                    if (count == 10 && table.Thrown.Count > ((table.PassFlags & 3) == 3 ? 1 : 0)) TakeDiscard(table, player);
                    break;
                case GinTableModel.ACTION_THROWCARD:
                    int card = msg.ToInt("s");
                    if (count == 11 && player.Hand.Contains(card) && card != player.Taken) Discard(table, player, card, false);
                    break;
                case GinTableModel.ACTION_FINISH:
                    if (count == 11) Knock(table, player);
                    break;
            }
        }
    }
}
