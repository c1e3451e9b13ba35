// The stand-in game server (part): referral codes (HTTP playerReferralCode, addRefer): both players get the bonus and the owner's friend request.
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public static long ReferralBonus = 5000;
        public string ReferralCode;
        public long ReferredBy;
    }

    public partial class StandInServer
    {
        public readonly HashSet<string> ReferredDevices = new HashSet<string>();

        [Api("playerReferralCode")]
        object PlayerReferralCode(Player player, Dynamic args)
        {
            if (player == null) return new Dynamic { { "success", false }, { "code", "1" } };
            if (player.ReferralCode == null)
            {
                player.ReferralCode = "GIN" + player.Id.ToString("D5");
                SendPlayer(player, "update");
            }
            return new Dynamic { { "success", true }, { "code", "0" }, { "playerId", player.Id }, { "referralCode", player.ReferralCode } };
        }

        // codes: 1 no such code (PromptMessage.ReferralInvalidCode - 11), 2 a code used before on this player or device, 3 one's own code
        [Api("addRefer")]
        object AddRefer(Player player, Dynamic args)
        {
            string code = (args.ToString("code") ?? "").Trim().ToUpperInvariant();
            Player owner = Players.Values.FirstOrDefault(p => p.ReferralCode == code);
            string device = args.ToString("machineKey");
            int error = owner == null || player == null ? 1 : owner == player ? 3 : player.ReferredBy != 0 || device != null && ReferredDevices.Contains(device) ? 2 : 0;
            if (error != 0) return new Dynamic { { "success", false }, { "code", error.ToString() }, { "msg", "referral refused" } };
            player.ReferredBy = owner.Id;
            if (device != null) ReferredDevices.Add(device);
            Credit(owner, Player.ReferralBonus, "referral");
            Credit(player, Player.ReferralBonus, "referral");
            if (Relation(player, owner) == SocialModel.REL_NOTHING) Relate(owner, player, SocialModel.REL_REQUESTED, SocialModel.REL_PENDING);
            return new Dynamic { { "success", true }, { "code", "0" }, { "targetId", owner.Id }, { "avatar", owner.Avatar }, { "name", owner.Name } };
        }
    }
}
