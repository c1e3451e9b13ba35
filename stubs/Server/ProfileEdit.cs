// The stand-in game server (part): profile edits (c=1 t=3 name or avatar), the avatar list with prices (HTTP listavatar) and reports (HTTP complain).
using System.Collections.Generic;
using System.Linq;
using calrario.net;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public int MinNick = 3, MaxNick = 16;
        public int FreeAvatars = 8;
        public long AvatarStep = 1000;
        public readonly List<Dynamic> Complaints = new List<Dynamic>();

        public long AvatarPrice(long id)
        {
            return id <= FreeAvatars ? 0 : (id - FreeAvatars) * AvatarStep;
        }

        [Api("listavatar")]
        object ListAvatar(Player player, Dynamic args)
        {
            return Enumerable.Range(1, AvatarCount - 1).Select(id => new Dynamic {
                { "id", id },
                { "path", "avatar/" + args.ToString("size") + "/" + id },
                { "chip", AvatarPrice(id) },
                { "gender", id % 2 },
                { "minlevel", 0 },
            }).ToList();
        }

        // a new name, or an avatar paid at the server's price; refused (no update) when invalid or dearer than the player's money
        [Packet(GameNetwork.UPDATE, GameNetwork.TARGET_PLAYER)]
        void EditProfile(Client client, Dynamic msg)
        {
            Player player = client.Player;
            if (msg.ContainsKey("name"))
            {
                string name = msg.ToString("name")?.Trim() ?? "";
                if (name.Length < MinNick || name.Length > MaxNick || name == player.Name) return;
                player.Name = name;
            }
            if (msg.ContainsKey("avatar"))
            {
                long avatar = msg.ToLong("avatar"), price = AvatarPrice(avatar);
                if (avatar < 1 || avatar >= AvatarCount || avatar == player.Avatar || price > player.Money) return;
                player.Money -= price;
                player.Avatar = avatar;
            }
            SendPlayer(player, "buynickoravatar");
        }

        [Api("complain")]
        object Complain(Player player, Dynamic args)
        {
            if (player == null || !Players.ContainsKey(args.ToLong("target"))) return Success(false);
            Complaints.Add(new Dynamic { { "player", player.Id }, { "target", args.ToLong("target") }, { "table", args.ToString("table") }, { "message", args.ToString("message") } });
            return Success(true);
        }
    }
}
