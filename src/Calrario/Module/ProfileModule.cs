/*
 * Shows a player's profile, including achievements, and relays profile actions such as nick,
 * avatar, report and friendship changes. Load fetches the profile, merges the static achievement
 * catalogue into it and stores it in ProfileData. Updates to the player's own data arrive through
 * the "ME" tag and are copied into ProfileData when the ids match. Relation changes are sent to
 * SocialNetwork and mirrored into ProfileData at once.
 */
using System;
using System.Collections.Generic;
using calrario;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class ProfileModule : UISprite, IBindingContext
    {
        #region Bindings

        public Binding Me = new Binding(GlobalModel.ME, "ME");

        public ListBinding AchievementList = new ListBinding();

        public Binding ProfileData = new Binding();
        #endregion
        
        /// <summary>
        /// Static catalogue shared by all instances; MergeAchs overwrites its Completed flags for
        /// each profile loaded.
        /// </summary>
        public static List<Calrario.model.AchievementListModel> Achs = new List<Calrario.model.AchievementListModel>();
        public Sprite2D AchsContainer;
        public Action<Sprite2D> OnLoading;
        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnReportSent;
        public Action<Sprite2D> OnProductError;
        public string AchsXml { get; set; }

        public override void Init()
        {
            base.Init( );
            Me.OnChange = delegate(Sprite2D sprite, object newValue, object oldValue)
            {
                var profileData = ProfileData.Value as ProfileModel;
                // Ignores updates until a profile is loaded, and updates for any player other than
                // the one shown.
                if (newValue == null || profileData == null)
                    return true;
                if (profileData.PlayerId == newValue.ToInt("id"))
                {
                    profileData.AvatarId = newValue.ToLong("avatar");
                    profileData.Nick = newValue.ToString("name");
                    profileData.Money = newValue.ToLong("money");
                    ProfileData.Value = profileData;
                }

                return true;
            };

            Load(Script.Arg(0).ToInt());
        }

        public async void Load(int playerId)
        {
            OnLoading?.Invoke(this);
            // Player id 0 skips the request and leads straight to OnError.
            ProfileModel model = playerId == 0 ? null : await Api.Profile<ProfileModel>(playerId);
            if (model != null && model.Success)
            {
                // Achievements are merged only when the catalogue is already filled; otherwise the
                // list binding is left unchanged.
                if (model.Achs != null && Achs.Count != 0)
                    MergeAchs(model.Achs, Achs);

                if(playerId == GlobalModel.myId)
                {
                    // For the player's own profile, local money and level replace the server
                    // values; MaxMoney is raised to at least the local money.
                    model.Money = GlobalModel.myMoney;
                    model.LevelId = GlobalModel.myLevelId;

                    if (model.Money > model.MaxMoney)
                        model.MaxMoney = model.Money;
                    if(model.NickStatus != null)
                    {
                        // A nick status without a product raises OnProductError, but the profile
                        // still loads.
                        if (model.NickStatus.Product == null)
                        {
                            OnProductError?.Invoke(this);
                        }
                            
                    }
                }
                
                model.IsMyProfile = playerId == GlobalModel.myId;
                
                ProfileData.Value = model;
                OnLoaded?.Invoke(this);
            }
            else
            {
                OnError?.Invoke(this);
            }
        }

        public void ChangeNick(string value)
        {
            value = value.Trim();
            // The trimmed nick is sent only if it is non-empty and differs from the current one.
            if (!string.IsNullOrEmpty(value) && !value.Equals(GlobalModel.myNick))
            {
                GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic {["t"] = GameNetwork.TARGET_PLAYER, ["name"] = value});
            }
        }

        /// <summary>
        /// Unlike AvatarListModule.ChangeAvatar, this does not check avatar price or money.
        /// </summary>
        public void ChangeAvatar(long avatarId, string animation = null)
        {
            if (GlobalModel.myAvatarId != avatarId)
            {
                GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic {["t"] = GameNetwork.TARGET_PLAYER, ["avatar"] = avatarId});
            }

            if (animation != null) Stage2D.I.Animation = animation;
        }

        public void ReportPlayer(string reportMessage)
        {
            if (!string.IsNullOrEmpty(reportMessage))
                Api.ReportPlayer(GlobalModel.myId, (ProfileData.Value as calrario.model.ProfileModel).PlayerId, null, reportMessage);
        }

        public void ConnectingPlayers(int OpCode, int targetId)
        {
                SocialNetwork.ConnectingPlayers(OpCode, targetId);
                // The local relation is set right after the request is sent, without waiting for a
                // reply; unknown op codes only send.
                switch (OpCode)
                {
                    case SocialType.REQUEST_FRIENDSHIP:

                        SetProfileDialogRelation(ProfileModel.RelationType.Requested);
                        break;

                    case SocialType.CANCEL_FRIENDSHIP:
                        SetProfileDialogRelation(ProfileModel.RelationType.Nothing);
                        break;

                    case SocialType.APPROVE_FRIENDSHIP:
                        SetProfileDialogRelation(ProfileModel.RelationType.Friend);
                        break;

                    case SocialType.DECLINE_FRIENDSHIP:
                        SetProfileDialogRelation(ProfileModel.RelationType.Nothing);
                        break;

                    case SocialType.BLOCK_PLAYER:
                        // Block and unblock also update the local BlockManager id set.
                        BlockManager.AddId(targetId);
                        SetProfileDialogRelation(ProfileModel.RelationType.Blocked);
                        break;

                    case SocialType.UNBLOCK_PLAYER:
                        BlockManager.RemoveId(targetId);
                        SetProfileDialogRelation(ProfileModel.RelationType.Nothing);
                        break;
                }
        }

        public void SetProfileDialogRelation(ProfileModel.RelationType relationType)
        {
            // Raises OnError when no profile is loaded.
            var profileModel = ProfileData.Value as calrario.model.ProfileModel;
            if (profileModel == null)
            {
                OnError?.Invoke(this);
                return;
            }

            profileModel.RelationTypeId = relationType;
            // The same object is assigned back to push the changed relation through the binding.
            ProfileData.Value = profileModel;
        }
        /// <summary>
        /// Marks each catalogue entry Completed when its id appears in the player's achievements,
        /// checking every pair, so cost is catalogue size times player list size. The
        /// AchievementList binding is rebuilt only when both its container and template are set.
        /// </summary>
        public void MergeAchs(List<Calrario.model.AchievementModel> achs, List<Calrario.model.AchievementListModel> allAchs)
        {
            if (AchsContainer != null && AchsXml != null)
            {
                AchievementList = new ListBinding
                {
                    Container = AchsContainer,
                    XmlPath = AchsXml
                };
            }
            for (int i = 0; i < allAchs.Count; i++)
            {
                // Reset first, so flags left over from a profile loaded earlier do not carry over.
                allAchs[i].Completed = false;
                for (int j = 0; j < achs.Count; j++)
                {
                    if(allAchs[i].id == achs[j].id)
                    {
                        allAchs[i].Completed = true;
                    }
                }
            }
            AchievementList.Value = allAchs;
        }
    }
}
