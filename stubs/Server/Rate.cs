// The stand-in game server (part): rate me (HTTP social/ask2rate, social/mobilerate and its reward).
using velleza;

namespace StandIn
{
    public partial class Player
    {
        public bool Rated;
    }

    public partial class StandInServer
    {
        public long RateReward = 1000;

        [Api("social/ask2rate")]
        object Ask2Rate(Player player, Dynamic args)
        {
            return new Dynamic { { "isRated", player != null && player.Rated } };
        }

        // back from the store's rating page: once a player, the reward
        [Api("social/mobilerate")]
        object MobileRate(Player player, Dynamic args)
        {
            if (player == null || player.Rated) return Success(false);
            player.Rated = true;
            Credit(player, RateReward, "rate");
            return Success(true);
        }
    }
}
