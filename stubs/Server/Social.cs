// The stand-in game server (part): the friend list (c=233), presence on the friends' channels (c=232) and merging Facebook friends.
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        static Dynamic FriendChannel(Player friend, Dynamic props)
        {
            return new Dynamic { { "c", SocialNetwork.CMD_CHANNEL_PROPERTY }, { "s", "f/" + friend.Id }, { "p", props } };
        }

        static Dynamic FriendRow(Player friend, int rel)
        {
            var row = friend.Online ? new Dynamic().AddAll(friend.Presence) : new Dynamic();
            row["id"] = friend.Id;
            row["name"] = friend.Name;
            row["avatar"] = friend.Avatar;
            row["money"] = friend.Money;
            row["level"] = friend.Level;
            row["rel"] = rel;
            row["online"] = friend.Online;
            row["login"] = friend.LastLogin;
            row["isGinner"] = true;
            return row;
        }

        [Packet(SocialNetwork.CMD_FRIENDLIST)]
        void GetFriendList(Client client, Dynamic msg)
        {
            var rows = client.Player.Relations
                .Where(r => r.Value != SocialModel.REL_BLOCKED && Players.ContainsKey(r.Key))
                .Select(r => FriendRow(Players[r.Key], r.Value).AddAll(new Dynamic { { "unreadcount", UnreadFrom(client.Player, r.Key) } }))
                .ToList();
            client.Send(new Dynamic { { "c", SocialNetwork.CMD_FRIENDLIST }, { "f", rows } });
        }

        // the Graph friends ({id, name} rows); the Graph stand-in answers none
        [Api("social/mergefbfriends")]
        object MergeFbFriends(Player player, Dynamic args)
        {
            var friends = Json.parse(args.ToString("list")) as List<object>;
            return new Dynamic { { "success", player != null && friends != null }, { "count", friends == null ? 0 : friends.Count } };
        }

        [Packet(SocialNetwork.CMD_CHANNEL_PROPERTY)]
        void Presence(Client client, Dynamic msg)
        {
            Dynamic props = msg.ToDynamic("p");
            if (props == null || msg.ToString("s") != "f/" + client.Player.Id) return;
            client.Player.Presence.AddAll(props);
            TellFriends(client.Player, new Dynamic().AddAll(props));
        }

        void Offline(Player player)
        {
            player.Presence.Clear();
            TellFriends(player, new Dynamic { { "login", player.LastLogin } });
        }

        void TellFriends(Player player, Dynamic props)
        {
            props["online"] = player.Online;
            Dynamic packet = FriendChannel(player, props);
            foreach (KeyValuePair<long, int> r in player.Relations)
            {
                if (r.Value == SocialModel.REL_FRIEND) Players.GetValueOrDefault(r.Key)?.Client?.Send(packet);
            }
        }
    }
}
