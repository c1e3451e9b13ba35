// The stand-in game server (part): the table's extras: chat (t=2 chat, relayed to the table), gifts (listgift; t=2 receiver/gift, paid by the sender),
// and the bot giving its seat to a player who joins before the game starts (an invited friend).
using System.Collections.Generic;
using calrario.model;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public readonly List<Dynamic> Gifts = new List<Dynamic> {
            Gift(8, "Tea", "Tee", 100),
            Gift(13, "Red rose", "Rote Rose", 500),
            Gift(17, "Cake", "Kuchen", 1000),
            Gift(4, "King", "König", 5000),
        };

        static Dynamic Gift(int id, string en, string de, long chip)
        {
            return new Dynamic { { "id", id }, { "desc", en }, { "desc_en", en }, { "desc_de", de }, { "minlevel", 1 }, { "path", "" }, { "chip", chip } };
        }

        static Dynamic Sender(Player player)
        {
            return new Dynamic { { "id", player.Id }, { "name", player.Name } };
        }

        [Api("listgift")]
        object ListGift(Player player, Dynamic args)
        {
            return Gifts;
        }

        // {t:2, chat} or {t:2, receiver, gift} from a player at a table
        void TableMessage(Table table, Player player, Dynamic msg)
        {
            Dynamic packet = TablePacket();
            if (msg.ContainsKey("chat"))
            {
                packet["chat"] = new Dynamic { { "sender", Sender(player) }, { "text", msg.ToString("chat") } };
                SendOthers(table, null, packet);
                return;
            }
            Dynamic gift = Gifts.Find(g => g.ToInt("id") == msg.ToInt("gift"));
            Player receiver = table.Players.Find(p => p.Id == msg.ToLong("receiver"));
            if (gift == null || receiver == null || player.Money < gift.ToLong("chip")) return;
            player.Money -= gift.ToLong("chip");
            SendPlayer(player, "gift");
            packet["gift"] = new Dynamic { { "id", gift["id"] }, { "name", gift["desc_en"] }, { "sender", Sender(player) }, { "receiver", receiver.Id } };
            SendOthers(table, null, packet);
        }

        // a full table before its game starts: the bot stands up for the player
        bool BotGivesWay(Table table)
        {
            Player bot = table.Players.Find(p => p.IsBot);
            if (bot == null || table.State == TableModel.STATE_PLAYING) return false;
            LeaveTable(bot);
            return true;
        }
    }
}
