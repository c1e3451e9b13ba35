// The stand-in game server (part): friendship operations (c=234), each side told its new relation on its friends channel (c=232).
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        [Packet(SocialNetwork.CMD_UPDATEFRIENDSHIP)]
        void UpdateFriendship(Client client, Dynamic msg)
        {
            Friendship(client.Player, msg.ToLong("target"), msg.ToInt("op"));
        }

        // what player does to target: SocialNetwork.OP_* (add 1, accept 2, block 3, deny -1, remove -2, unblock -3)
        public void Friendship(Player player, long targetId, int op)
        {
            Player target = Players.GetValueOrDefault(targetId);
            if (target == null || target == player) return;
            int mine = Relation(player, target), theirs = Relation(target, player);
            switch (op)
            {
                case SocialNetwork.OP_ADD_FRIEND:
                    if (mine == SocialModel.REL_PENDING) Relate(player, target, SocialModel.REL_FRIEND, SocialModel.REL_FRIEND);
                    else if (mine == SocialModel.REL_NOTHING && theirs != SocialModel.REL_BLOCKED) Relate(player, target, SocialModel.REL_REQUESTED, SocialModel.REL_PENDING);
                    break;
                case SocialNetwork.OP_ACCEPT_FRIENDREQUEST:
                    if (mine == SocialModel.REL_PENDING) Relate(player, target, SocialModel.REL_FRIEND, SocialModel.REL_FRIEND);
                    break;
                case SocialNetwork.OP_DENY_FRIENDREQUEST:
                    if (mine == SocialModel.REL_PENDING) Relate(player, target, SocialModel.REL_NOTHING, SocialModel.REL_NOTHING);
                    break;
                case SocialNetwork.OP_REMOVE_FRIEND:
                    if (mine == SocialModel.REL_FRIEND || mine == SocialModel.REL_REQUESTED) Relate(player, target, SocialModel.REL_NOTHING, SocialModel.REL_NOTHING);
                    break;
                case SocialNetwork.OP_BLOCK_PLAYER:
                    Relate(player, target, SocialModel.REL_BLOCKED, theirs == SocialModel.REL_BLOCKED ? theirs : SocialModel.REL_NOTHING);
                    break;
                case SocialNetwork.OP_UNBLOCK_PLAYER:
                    if (mine == SocialModel.REL_BLOCKED) Relate(player, target, SocialModel.REL_NOTHING, theirs);
                    break;
            }
        }

        public static int Relation(Player player, Player other)
        {
            int rel;
            return player.Relations.TryGetValue(other.Id, out rel) ? rel : SocialModel.REL_NOTHING;
        }

        void Relate(Player a, Player b, int ab, int ba)
        {
            SetRelation(a, b, ab);
            SetRelation(b, a, ba);
        }

        // a blocked player or no relation leaves the friend list (p null); any other relation is the friend's row
        void SetRelation(Player player, Player other, int rel)
        {
            int old = Relation(player, other);
            if (rel == SocialModel.REL_NOTHING) player.Relations.Remove(other.Id); else player.Relations[other.Id] = rel;
            if (old == rel || player.Client == null) return;
            bool listed = rel != SocialModel.REL_NOTHING && rel != SocialModel.REL_BLOCKED;
            player.Client.Send(FriendChannel(other, listed ? FriendRow(other, rel) : null));
        }
    }
}
