// The stand-in game server (part): the contact form (HTTP contact), kept with the sender's address.
using System.Collections.Generic;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public readonly List<Dynamic> ContactMessages = new List<Dynamic>();

        [Api("contact")]
        object Contact(Player player, Dynamic args)
        {
            if (player == null) return Success(false);
            ContactMessages.Add(new Dynamic { { "player", player.Id }, { "email", args.ToString("email") }, { "msg", args.ToString("msg") }, { "subject", args.ToString("s") }, { "p", args.ToInt("p") } });
            return Success(true);
        }
    }
}
