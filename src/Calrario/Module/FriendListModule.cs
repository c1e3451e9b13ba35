/*
 * Shows the sorted friend list through a ListBinding tagged FriendListTag, so dispatches under
 * that tag elsewhere refresh it. It raises OnChange when the selected index changes and forwards
 * social operations to SocialNetwork.
 */
using System;
using velleza;
using velleza.binding;
using calrario.net;

namespace Calrario.Module
{
    public class FriendListModule : ListModule
    {        
        #region Bindings
        
        public Binding Current = new Binding(0);
        public Binding SelectedIndex = new Binding();
        /// <summary>
        /// Shared tag; ChatModule, FriendCountModule and RefreshUnread all use this string to reach
        /// the friend list.
        /// </summary>
        public const string FriendListTag = "FriendListModule:FriendList";
        #endregion        
           
        public bool Polling;
        public Action<Sprite2D> OnChange;
        public Action<Sprite2D> OnLoaded;
        public override void Init()
        {
            // Passing the tag makes this list binding receive dispatches under FriendListTag.
            SetupListBinding(FriendListTag);
            
            if (ListBinding != null)
            {
                ListBinding.Value = calrario.model.GlobalModel.socialModel.SortedFriends;
                OnLoaded?.Invoke(this);

                // Assigned with = rather than +=, so any handler already on the binding is
                // replaced by this one.
                ListBinding.OnChange = (sprite, value, old) =>
                {
                    return true;
                };
            }
            
            SelectedIndex.OnChange += delegate(Sprite2D sprite, dynamic value, dynamic old)
            {
                OnChange?.Invoke(this);

                return true;
            };
        }

        /// <summary>
        /// Forwards the operation code and target unchanged, with no local state update, unlike
        /// ProfileModule.ConnectingPlayers.
        /// </summary>
        public void ConnectingPlayers(int OpCode, int targetId)
        {
            SocialNetwork.ConnectingPlayers( OpCode, targetId);
        }
    }
}
