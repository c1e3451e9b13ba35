// The stand-in game server (part): a player's profile (HTTP profile, keys as ProfileModel and GinProfileModel read them).
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.model;
using velleza;

namespace StandIn
{
    public partial class StandInServer
    {
        public int AvatarCount = 28;

        [Api("profile")]
        object Profile(Player player, Dynamic args)
        {
            Player target = Players.GetValueOrDefault(args.ToLong("target"));
            if (target == null)
            {
                return new Dynamic { { "Success", false }, { "code", -1 }, { "msg", "no such player" } };
            }
            int level = target.Level;
            return new Dynamic {
                { "Success", true },
                { "PlayerID", target.Id },
                { "Nick", target.Name },
                { "Avatar", target.Avatar },
                { "AvatarCount", AvatarCount },
                { "Money", target.Money },
                { "XP", target.Xp },
                { "LevelNum", level },
                { "MinXP", Player.MinXpOf(level) },
                { "MaxXP", Player.MinXpOf(level + 1) },
                { "Rank", 1 + Players.Values.Count(p => p.Money > target.Money) },
                { "MaxMoney", Math.Max(target.MaxMoney, target.Money) },
                { "maxWonBonus", target.MaxWonBonus },
                { "maxWonBet", target.MaxWonBet },
                { "PlayedCount", target.Played },
                { "WinCount", target.Won },
                { "LostCount", target.Lost },
                { "QuitCount", target.Quit },
                { "LastLogin", target.LastLogin },
                { "Registered", target.Registered },
                { "Relation", player == null ? SocialModel.REL_NOTHING : Relation(player, target) },
                { "IsBt", target.IsBot },
                { "GinCount", target.Gins },
                { "KnockCount", target.Knocks },
                { "UnderCutCount", target.Undercuts },
                { "JackpotCount", target.Jackpots },
                { "HighestJackPot", target.HighestJackpot },
                { "HighestWin", target.HighestWin },
            };
        }
    }
}
