/*
 * Shows a grid of avatars and sends the player's avatar change to the game server. Init reads an
 * optional profile object and avatar count from the script arguments, then either downloads the
 * avatar list (AutoFetch) or builds a numbered list locally. Either path stores the list in
 * _avatarList, publishes it through ListBinding and marks the current avatar's index. ChangeAvatar
 * later searches that same list, so it relies on Init having filled it.
 */
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class AvatarListModule : ListModule
    {
        #region Binding

        /// <summary>
        /// Both ids start from the player's avatar id at construction time; they are not refreshed
        /// here when it changes.
        /// </summary>
        public Binding SelectedAvatarId = new Binding(GlobalModel.myAvatarId);        
        public Binding MyAvatarId = new Binding(GlobalModel.myAvatarId);
        public Binding ProfileData = new Binding();
        public Binding SelectedAvatarIndex = new Binding();
        
        #endregion
        
        private List<AvatarModel> _avatarList = new List<AvatarModel>();
        
        /// <summary>
        /// Upper bound for the locally built list; script argument 1 overrides it.
        /// </summary>
        public int AvatarCount = 28;
        public System.Action<Sprite2D> OnLoading;
        public System.Action<Sprite2D> OnLoaded;
        public System.Action<Sprite2D> OnError;
        public System.Action<Sprite2D> OnInvalidAvatar;
        public bool AutoFetch;

        public override void Init()
        {
            SetupListBinding();
            // ListBinding is null when Container or Xml is not set, and then nothing is loaded at
            // all.
            if (ListBinding == null)
            {
                return;
            }

            object data = Script.Arg(0);
            if(data != null)
                ProfileData.Value = data;

            object avatarCount = Script.Arg(1);
            if (avatarCount != null)
                AvatarCount = avatarCount.ToInt();
            
            if(AutoFetch)
                FetchAvatars();
            else
            {
                _avatarList.Clear();
                // Ids start at 1 and stop before AvatarCount, so the default of 28 yields 27
                // avatars with ids 1 to 27.
                for(int i=1;i<AvatarCount;i++)
                {
                    AvatarModel a = new AvatarModel();
                    a.AvatarId = i;
                    _avatarList.Add(a);
                }
                ListBinding.Value = _avatarList;
                // FindIndex gives -1 when the player's avatar id is not in the list, so nothing
                // appears selected.
                SelectedAvatarIndex.Value = _avatarList.FindIndex(a => a.AvatarId == GlobalModel.myAvatarId);
            }
        }
        
        /// <summary>
        /// async void, so callers cannot await it; results arrive only through OnLoaded or OnError
        /// and the bindings.
        /// </summary>
        private async void FetchAvatars()
        {
            OnLoading?.Invoke(this);

            // A null result replaces _avatarList, so after a failed fetch ChangeAvatar has no list
            // to search.
            _avatarList = await Api.Avatar();
            if (_avatarList != null)
            {
                ListBinding.Value = _avatarList;
                OnLoaded?.Invoke(this);

                SelectedAvatarIndex.Value = _avatarList.FindIndex(a => a.AvatarId == GlobalModel.myAvatarId);
            }
            else
            {
                OnError?.Invoke(this);
            }
        }

        /// <summary>
        /// Does nothing when the id is already the player's avatar.
        /// </summary>
        public void ChangeAvatar(long avatarId, string animation = null)
        {
            if (GlobalModel.myAvatarId == avatarId)
            {
                return;
            }

            var avatarModel = _avatarList.Find(a => a.AvatarId == avatarId);
            // An avatar whose Chip price exceeds the player's money raises OnInvalidAvatar and
            // sends nothing.
            if (avatarModel.Chip > GlobalModel.myMoney)
            {
                OnInvalidAvatar?.Invoke(this);
                return;
            }

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic {["t"] = GameNetwork.TARGET_PLAYER, ["avatar"] = avatarId});

            // The stage animation is set even though the avatar change itself is only requested
            // and not yet confirmed.
            if (animation != null) Stage2D.I.Animation = animation;
        }
    }
}
