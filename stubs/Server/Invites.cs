// The stand-in game server (part): table invites: the players one may invite (c=0 invite-list, answered t=5 list) and an invite to one's table (t=5 player, the guest gets t=5 from).
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        // online players in the same lobby, not at a table, who have not blocked the player
        [Packet(GameNetwork.GET, "invite-list")]
        void InviteList(Client client, Dynamic msg)
        {
            Player me = client.Player;
            var list = Players.Values
                .Where(p => p != me && p.Online && p.Table == null && p.Lobby == me.Lobby && Relation(p, me) != SocialModel.REL_BLOCKED)
                .Select(p => FriendRow(p, Relation(me, p))).ToList();
            client.Send(UpdatePacket(GameNetwork.TARGET_INVITE, "list", list));
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_INVITE)]
        void InvitePlayer(Client client, Dynamic msg)
        {
            Invite(client.Player, msg.ToLong("player"));
        }

        // from a table, to an online player who has not blocked the inviter
        public void Invite(Player player, long guestId)
        {
            Player guest = Players.GetValueOrDefault(guestId);
            Table table = player.Table;
            if (table == null || guest?.Client == null || Relation(guest, player) == SocialModel.REL_BLOCKED) return;
            guest.Client.Send(UpdatePacket(GameNetwork.TARGET_INVITE, "from", new Dynamic {
                { "name", player.Name },
                { "avatar", player.Avatar },
                { "bet", table.Bet },
                { "loc", table.Lobby.Id + "/" + table.Id },
            }));
        }
    }
}
