// The stand-in game server (part): private messages between friends (HTTP msg: mb thread, nm send, dc delete, uc unread count) and the unread notice (c=237).
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public class Message
    {
        public long Id, From, To;
        public string Text;
        public DateTime Time;
        public bool Unread = true;
    }

    public partial class StandInServer
    {
        public readonly List<Message> Messages = new List<Message>();
        long nextMessageId = 1;

        IEnumerable<Message> Thread(long a, long b)
        {
            return Messages.Where(m => m.From == a && m.To == b || m.From == b && m.To == a);
        }

        public int UnreadFrom(Player player, long from)
        {
            return Messages.Count(m => m.To == player.Id && m.From == from && m.Unread);
        }

        [Api("msg")]
        object Msg(Player player, Dynamic args)
        {
            long target = args.ToLong("t");
            Player friend;
            if (player == null || player.Id != args.ToLong("p")) return new Dynamic { { "success", false } };
            switch (args.ToString("a"))
            {
                case MessageModel.ACTION_FETCH:
                    var thread = Thread(player.Id, target).ToList();
                    var rows = thread.Select(m => (object)new Dynamic {
                        { "mid", m.Id },
                        { "sender", new Dynamic { { "id", m.From } } },
                        { "text", m.Text },
                        { "date", m.Time.ToString("dd.MM.yyyy") },
                        { "utcdate", m.Time.ToString("o") },
                        { "unread", m.Unread && m.To == player.Id ? 1 : 0 },
                    }).ToList();
                    thread.ForEach(m => { if (m.To == player.Id) m.Unread = false; });
                    return rows;
                case MessageModel.ACTION_SEND:
                    string text = args.ToString("m")?.Trim();
                    if (string.IsNullOrEmpty(text) || !Players.TryGetValue(target, out friend) || Relation(player, friend) != SocialModel.REL_FRIEND)
                        return new Dynamic { { "success", false } };
                    Messages.Add(new Message { Id = nextMessageId++, From = player.Id, To = target, Text = text, Time = DateTime.UtcNow });
                    return new Dynamic { { "success", true } };
                case MessageModel.ACTION_DELETE:
                    Messages.RemoveAll(m => m.From == player.Id && m.To == target || m.From == target && m.To == player.Id);
                    return new Dynamic { { "success", true } };
                case MessageModel.ACTION_UNREAD:
                    return Messages.Count(m => m.To == player.Id && m.Unread);
            }
            return new Dynamic { { "success", false } };
        }

        // {s:"f/<friend>", p:{unreadcount}}: the friend hears it on the sender's channel
        [Packet(SocialNetwork.CMD_TARGET_PROPERTY)]
        void TargetProperty(Client client, Dynamic msg)
        {
            Dynamic props = msg.ToDynamic("p");
            string s = msg.ToString("s") ?? "";
            Player friend;
            if (props == null || !s.StartsWith("f/") || !Players.TryGetValue(s.Substring(2).ToLong(), out friend)) return;
            if (Relation(client.Player, friend) != SocialModel.REL_FRIEND || friend.Client == null) return;
            props["online"] = client.Player.Online;
            friend.Client.Send(new Dynamic { { "c", SocialNetwork.CMD_CHANNEL_PROPERTY }, { "s", "f/" + client.Player.Id }, { "p", props } });
        }
    }
}
