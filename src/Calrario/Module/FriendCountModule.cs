/*
 * Keeps friend counts in bindings and refreshes them each time the friend list is dispatched under
 * the shared FriendListModule tag. The initial values are read from GlobalModel when the instance
 * is constructed. After that, Refresh re-reads them on each dispatch and raises OnChange only when
 * the online plus requested total has changed.
 */
using calrario.model;
using velleza;
using velleza.binding;
using System;

namespace Calrario.Module
{
    public class FriendCountModule : UISprite, IBindingContext
    {
        #region Bindings

        public Binding FriendList = new Binding(null, "FriendListModule:FriendList");

        public Binding OnlineFriendCount = new Binding(GlobalModel.OnlineFriendCount);
        public Binding RequestedFriendCount = new Binding(GlobalModel.RequestedFriendCount);
        /// <summary>
        /// Offline is derived as all friends minus the online count, not read directly.
        /// </summary>
        public Binding OfflineFriendCount = new Binding(GlobalModel.socialModel.friends.Count - GlobalModel.OnlineFriendCount);
        public Binding FriendCount = new Binding(GlobalModel.socialModel.friends.Count);
        public Binding LastPlayedCount = new Binding(GlobalModel.socialModel.lastPlayed.Count);
        #endregion
        public Action<Sprite2D> OnChange;
        public Action<Sprite2D> OnRefresh;

        public override void Init()
        {
            base.Init();

            FriendList.OnChange += delegate (Sprite2D sender, dynamic val, dynamic old)
            {
                Refresh();
                return true;
            };
        }

        private void Refresh()
        {
            // The previous total is taken from the bindings before they are overwritten, so it can
            // be compared afterwards.
            int lastOnlineFriend = OnlineFriendCount.Value.ToInt() + RequestedFriendCount.Value.ToInt();

            OnlineFriendCount.Value = GlobalModel.OnlineFriendCount;
            RequestedFriendCount.Value = GlobalModel.RequestedFriendCount;
            OfflineFriendCount.Value = GlobalModel.socialModel.friends.Count - GlobalModel.OnlineFriendCount;

            FriendCount.Value = GlobalModel.socialModel.friends.Count;
            LastPlayedCount.Value = GlobalModel.socialModel.lastPlayed.Count;

            // Fires only when the total changed and is still above zero. For example, going from 2
            // online plus 1 requested to 2 plus 2 fires OnChange, but dropping to 0 does not.
            if (lastOnlineFriend != GlobalModel.OnlineFriendCount + GlobalModel.RequestedFriendCount
                && GlobalModel.RequestedFriendCount + GlobalModel.OnlineFriendCount > 0)
                OnChange?.Invoke(this);
            
            // OnRefresh is raised on every dispatch, whether or not the counts changed.
            OnRefresh?.Invoke(this);
        }
    }
}
