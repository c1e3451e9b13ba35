/*
 * Init sets up the inherited list binding and then starts an asynchronous avatar fetch that fills
 * it once the API answers. The static selected-avatar binding is replaced by
 * EditProfileModule.EditProfile, so both modules then share one binding.
 */
using System;
using System.Collections.Generic;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class AvatarShowModule : ListModule
    {
        public ListBinding AvatarList;

        public override void Init()
        {
            SetupListBinding();
            GetAvatars();
        }

        /// <summary>
        /// Starts from GlobalModel.myAvatarId when the type is first used, and is reassigned by
        /// EditProfileModule.EditProfile.
        /// </summary>
        public static Binding mySelectedAvatarId = new Binding(GlobalModel.myAvatarId);
        public Binding MyLevel = new Binding(GlobalModel.myLevelId);

        public async void GetAvatars()
        {
            this.AvatarList = new ListBinding();
            List<AvatarModel> avatars = await Api.Avatar();

            this.ListBinding.Value = avatars;
        }
    }
}
