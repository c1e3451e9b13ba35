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

        static bool Between(Message m, long a, long b)
        {
            return m.From == a && m.To == b || m.From == b && m.To == a;
        }

        public int UnreadFrom(Player player, long from)
        {
            return Messages.Count(m => m.To == player.Id && m.From == from && m.Unread);
        }

        [Api("msg")]
        object Msg(Player player, Dynamic args)
        {
            long target = args.ToLong("t");
            if (player == null || player.Id != args.ToLong("p")) return Success(false);
            switch (args.ToString("a"))
            {
                case MessageModel.ACTION_FETCH:
                    var thread = Messages.FindAll(m => Between(m, player.Id, target));
                    var rows = thread.Select(m => new Dynamic {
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
                    Player friend = Players.GetValueOrDefault(target);
                    if (string.IsNullOrEmpty(text) || friend == null || Relation(player, friend) != SocialModel.REL_FRIEND) return Success(false);
                    Messages.Add(new Message { Id = nextMessageId++, From = player.Id, To = target, Text = text, Time = DateTime.UtcNow });
                    return Success(true);
                case MessageModel.ACTION_DELETE:
                    Messages.RemoveAll(m => Between(m, player.Id, target));
                    return Success(true);
                case MessageModel.ACTION_UNREAD:
                    return Messages.Count(m => m.To == player.Id && m.Unread);
            }
            return Success(false);
        }

        // {s:"f/<friend>", p:{unreadcount}}: the friend hears it on the sender's channel
        [Packet(SocialNetwork.CMD_TARGET_PROPERTY)]
        void TargetProperty(Client client, Dynamic msg)
        {
            Dynamic props = msg.ToDynamic("p");
            string s = msg.ToString("s") ?? "";
            Player friend = s.StartsWith("f/") ? Players.GetValueOrDefault(s.Substring(2).ToLong()) : null;
            if (props == null || friend?.Client == null || Relation(client.Player, friend) != SocialModel.REL_FRIEND) return;
            props["online"] = client.Player.Online;
            friend.Client.Send(FriendChannel(client.Player, props));
        }
    }
}
