/*
 * Holds the profile selections in static bindings shared by every instance and by
 * AvatarShowModule. EditProfile resets them from GlobalModel and must run before ChangeAvatar,
 * since it creates the Changes record. Avatar and nick changes are sent to the server as player
 * UPDATE messages.
 */
using System;
using calrario;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class EditProfileModule : ListModule
    {
        public static Binding SelectedAvatarId = new Binding(GlobalModel.myAvatarId);
        public static Binding SelectedAvatarLevel = new Binding(GlobalModel.myLevelId);
        public static Binding TotalPrice = new Binding(0);
        public static Binding SelectedNick=new Binding(GlobalModel.myNick);
        /// <summary>
        /// Stays null until EditProfile runs; Init and ChangeAvatar's revert branch create it.
        /// </summary>
        public static Dynamic Changes;
        public override void Init()
        {
            SetupListBinding();
            EditProfile();
        }

        /// <summary>
        /// Picking an avatar other than the current one records it with its price. Picking the
        /// current avatar resets every selection back to the saved profile.
        /// </summary>
        public static void ChangeAvatar(int sAvatarId, long price)
        {
            if (GlobalModel.myAvatarId != sAvatarId)
            {
                SelectedAvatarId.Value = sAvatarId;
                int a=(int)SelectedAvatarId.Value;
                Changes["avatarId"] = SelectedAvatarId.Value = sAvatarId;
                TotalPrice.Value = price;
            }
            else
            {
                EditProfile();
            }
        }

        /// <summary>
        /// Sends an update only when the avatar differs from the current one. The chip value is
        /// passed through unchanged.
        /// </summary>
        public void SaveProfile(long avatarId, int chip)
        {
            if (GlobalModel.myAvatarId != avatarId)
            {
                GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic {{"t", GameNetwork.TARGET_PLAYER},
                    {"avatar", avatarId},
                    {"chip", chip}
                });
                SelectedAvatarId.Value = avatarId;
            }
        }

        public static void EditProfile()
        {
            TotalPrice.Value = 0;
            Changes = new Dynamic { { "nick", GlobalModel.myNick }, { "avatarId", GlobalModel.myAvatarId } };
            SelectedAvatarId.Value = GlobalModel.myAvatarId;
            SelectedNick.Value = GlobalModel.myNick;
            // Makes AvatarShowModule share this binding instance, so both modules see the same
            // selected avatar.
            AvatarShowModule.mySelectedAvatarId = SelectedAvatarId;
        }

        /// <summary>
        /// Opens the shared keyboard with the current nick. The rename is sent only when the
        /// entered text is non-empty and differs from the current nick.
        /// </summary>
        public void ChangeNick()
        {
            var nick = GlobalModel.myNick;
            GetInput(nick, () =>
            {
                nick = Keyboard.Text;
                if (!string.IsNullOrEmpty(nick) && !nick.Equals(GlobalModel.myNick))
                {
                    GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic {{"t", GameNetwork.TARGET_PLAYER}, {"name", nick}});
                }
            });
        }
        private static void GetInput(string value, Action action)
        {
            Keyboard.Type = KeyboardType.Normal;
            Keyboard.Text = value;
            Keyboard.Show(action);
        }
    }
}
