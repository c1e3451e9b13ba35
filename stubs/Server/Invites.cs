// The stand-in game server (part): table invites: the players one may invite (c=0 invite-list, answered t=5 list) and an invite to one's table (t=5 player, the guest gets t=5 from).
using System.Linq;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        static Dynamic InvitePacket(string key, object value)
        {
            return new Dynamic { { "c", GameNetwork.UPDATE }, { "t", GameNetwork.TARGET_INVITE }, { key, value } };
        }

        // online players in the same lobby, not at a table, who have not blocked the player
        [Packet(GameNetwork.GET, "invite-list")]
        void InviteList(Client client, Dynamic msg)
        {
            Player me = client.Player;
            var list = Players.Values
                .Where(p => p != me && p.Online && p.Table == null && p.Lobby == me.Lobby && Relation(p, me) != SocialModel.REL_BLOCKED)
                .Select(p => (object)new Dynamic {
                    { "id", p.Id },
                    { "name", p.Name },
                    { "avatar", p.Avatar },
                    { "money", p.Money },
                    { "level", p.Level },
                    { "isGinner", true },
                }).ToList();
            client.Send(InvitePacket("list", list));
        }

        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_INVITE)]
        void InvitePlayer(Client client, Dynamic msg)
        {
            Invite(client.Player, msg.ToLong("player"));
        }

        // from a table, to an online player who has not blocked the inviter
        public void Invite(Player player, long guestId)
        {
            Player guest;
            Table table = player.Table;
            if (table == null || !Players.TryGetValue(guestId, out guest) || guest.Client == null || Relation(guest, player) == SocialModel.REL_BLOCKED) return;
            guest.Client.Send(InvitePacket("from", new Dynamic {
                { "name", player.Name },
                { "avatar", player.Avatar },
                { "bet", table.Bet },
                { "loc", table.Lobby.Id + "/" + table.Id },
            }));
        }
    }
}
