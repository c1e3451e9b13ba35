// The stand-in game server (part): the contact form (HTTP contact), kept with the sender's address when it is one.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public readonly List<Dynamic> ContactMessages = new List<Dynamic>();

        [Api("contact")]
        object Contact(Player player, Dynamic args)
        {
            string email = args.ToString("email") ?? "";
            if (player == null || !Regex.IsMatch(email, "^[^@\\s]+@[^@\\s]+$")) return Success(false);
            ContactMessages.Add(new Dynamic { { "player", player.Id }, { "email", email }, { "msg", args.ToString("msg") }, { "subject", args.ToString("s") }, { "p", args.ToInt("p") } });
            return Success(true);
        }
    }
}
