/*
 * Holds a player profile read from a response. The profile has identity, currency and XP, game
 * statistics, the viewer's relation to the player, achievements and a nested nick-change status.
 * Derived properties turn the raw counts into percentages. They also turn the relation and channel
 * into the yes/no answers that decide which friend action applies. Deserialize fills every field
 * from its key, and the properties only read those fields afterward.
 */
using System.Collections.Generic;

using velleza;

namespace calrario.model
{
    public class ProfileModel : JsonModel
	{
        /// <summary>
        /// The numeric values are the ones read from the "Relation" key, so they must stay aligned
        /// with the wire codes (for example, 4 is Nothing and 3 is Pending).
        /// </summary>
        public enum RelationType
        {
            Requested = 0, Friend = 1, Blocked = 2, Pending = 3, Nothing = 4, Invitable = 5
        }

        public bool Success;
        public string ErrorMessage;
        public int ErrorCode;

        public long PlayerId;
        public long FacebookId;
        public string Nick; // name
        public long AvatarId;  // avatar
        public int AvatarCount; // available avatar count
        public long Money;
        public long XP;
        public int LevelId; // level
        public int Rank;

        public long MaxMoney;

        public long MaxWonBonus;
        public int MinXP;
        public int MaxXP;
        public long MaxWonBet;

        public int PlayedCount;
        public int WinCount;
        public int LostCount;
        public int QuitCount;

        public int LastLogin;
        public int Registered;

        public RelationType RelationTypeId;
        public ChannelType ChannelId;

        public List<Calrario.model.AchievementModel> Achs;

        public bool IsBot;
        public NickChangeModel NickStatus;
        public string Country;

        public int TotalPlayCount 
        {
            // Only wins and losses count here, and QuitCount and PlayedCount are left out. Every
            // ratio below divides by this sum.
            get { return WinCount + LostCount; }
        }

        public int WinRatio
        {
            get
            {
                // The float multiply keeps the division from truncating to zero before scaling.
                // For example, 3 wins and 1 loss gives (300.0 / 4) = 75. With no wins or losses
                // the result is 0 rather than a divide-by-zero.
                if (TotalPlayCount > 0)
                    return (int)((WinCount * 100.0f) / TotalPlayCount);
                else
                    return 0;
            }
        }

        public int LostRatio
        {
            get
            {
                if (TotalPlayCount > 0)
                    return (int)((LostCount * 100.0f) / TotalPlayCount);
                else
                    return 0;
            }
        }

        public int QuitRatio
        {
            get
            {
                // The quit percentage is taken against wins plus losses, not against the played
                // count. For example, 2 quits with 3 wins and 1 loss gives (200.0 / 4) = 50.
                if (TotalPlayCount > 0)
                    return (int)((QuitCount * 100.0f) / TotalPlayCount);
                else
                    return 0;
            }
        }

        public bool IsRemoveFriend
        {
            get
            {
                // Removal is offered only for a Friend relation whose channel is not Facebook. A
                // Facebook-channel friend returns false even though the relation is Friend.
                if (RelationTypeId != RelationType.Friend)
                    return false;
                if (ChannelId == ChannelType.Facebook)
                    return false;
                else
                    return true;
            }
        }
        public bool IsAddFriend
        {
            get
            {
                // Adding is offered only when there is no relation at all (Nothing). Requested,
                // Pending, Blocked and Invitable all return false.
                if (RelationTypeId != RelationType.Nothing)
                    return false;
                else
                    return true;
            }
        }
        public bool IsAcceptFriend
        {
            get
            {
                // Pending, not Requested, is the state in which this player can accept. IsPending
                // below maps to Requested instead, so the two names cross over the enum values.
                if (RelationTypeId != RelationType.Pending)
                    return false;
                else
                    return true;
            }
        }
        public bool IsPending
        {
            get
            {
                if (RelationTypeId != RelationType.Requested)
                    return false;
                else
                    return true;
            }
        }
        public bool IsBlocked
        {
            get
            {
                if (RelationTypeId != RelationType.Blocked)
                    return false;
                else
                    return true;
            }
        }
        public bool IsMyProfile;
		/// <summary>
		/// Returns early on null, which leaves fields unchanged. Otherwise it runs the base
		/// deserialization and then reads each key. The key names mix casing ("Success" next to
		/// "msg" and "maxWonBonus"), and each must match the response exactly.
		/// </summary>
		public override void Deserialize (object json)
		{
            if (json == null)
                return;

            base.Deserialize (json);

            Success = json.ToBool("Success");
            ErrorMessage = json.ToString("msg");
            ErrorCode = json.ToInt("code");

            PlayerId = json.ToLong("PlayerID");
            FacebookId = json.ToLong("FaceID");
            Nick = json.ToString("Nick");
            AvatarId = json.ToLong("Avatar");
            AvatarCount = json.ToInt("AvatarCount");
            Money = json.ToLong("Money");
            XP = json.ToLong("XP");
            LevelId = json.ToInt("LevelNum");
            Rank = json.ToInt("Rank");

            MaxMoney = json.ToLong("MaxMoney");

            MaxWonBonus = json.ToLong("maxWonBonus");
            MinXP = json.ToInt("MinXP");
            MaxXP = json.ToInt("MaxXP");
            MaxWonBet =  json.ToLong("maxWonBet");

            PlayedCount = json.ToInt("PlayedCount");
            WinCount = json.ToInt("WinCount");
            LostCount = json.ToInt("LostCount");
            QuitCount = json.ToInt("QuitCount");

            LastLogin =  json.ToInt("LastLogin");
            Registered =  json.ToInt("Registered");

            // The relation and channel enums, the achievement list and the nick status are built
            // through the generic Deserialize, not through the scalar readers.
            RelationTypeId = Deserialize<RelationType>(json.ToObject("Relation")); 
            ChannelId  = Deserialize<ChannelType>(json.ToObject("Channel"));

            Achs = Deserialize<List<Calrario.model.AchievementModel>>(json.ToObject("Achs"));
           
            IsBot = json.ToBool("IsBt");
            NickStatus = Deserialize<NickChangeModel>(json.ToObject("NickChangeStatus"));
            Country = json.ToString("Country");
        }
	}
}
