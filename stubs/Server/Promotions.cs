// The stand-in game server (part): promotions, coins for a push notification opened (notifyClick) or a page post's link followed (pagePostClick).
using System.Collections.Generic;
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public readonly HashSet<string> PromotionsUsed = new HashSet<string>();
    }

    public partial class StandInServer
    {
        // code → coins; a push carries its code as a key of its additional data, a page post's link as pagePost=<code>
        public readonly Dictionary<string, long> PushPromotions = new Dictionary<string, long> { { "weekend", 2500 }, { "comeback", 5000 } };
        public readonly Dictionary<string, long> PagePosts = new Dictionary<string, long> { { "launch", 1000 }, { "spring", 2000 } };

        [Api("notifyClick")]
        object NotifyClick(Player player, Dynamic args)
        {
            return Promote(player, PushPromotions, args.ToString("code"), "pushnotification");
        }

        [Api("pagePostClick")]
        object PagePostClick(Player player, Dynamic args)
        {
            return Promote(player, PagePosts, args.ToString("code"), "pagepost");
        }

        object Promote(Player player, Dictionary<string, long> promotions, string code, string reason)
        {
            long coins = 0;
            bool credited = player != null && code != null && promotions.TryGetValue(code, out coins) && player.PromotionsUsed.Add(reason + "/" + code);
            if (credited) Credit(player, coins, reason);
            return Success(credited);
        }
    }
}
