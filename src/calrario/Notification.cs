/*
 * Holds a replaceable global notification handler and builds parameter sets for invite and friend
 * events. Setup installs the instance that Singleton returns, and subclasses can override the
 * virtual Show methods. The base versions only store their result in the static
 * NotificationParams, which all instances share.
 */
using System;
using System.Collections.Generic;
using Velleza;
using Microsoft.AppCenter.Crashes;
using calrario.model;
using velleza;

namespace calrario
{
    public class Notification
    {
        public static Notification Singleton { get; private set; }

        /// <summary>
        /// Each Show call overwrites this, whichever instance makes the call.
        /// </summary>
        protected static Dynamic NotificationParams;

        public static void Setup(Notification singleton)
        {
            Singleton = singleton;
        }

        public virtual void ShowCustom(int logCode)
        {
        }

        public virtual void ShowCustom(Dynamic props, int logCode)
        {
        }

        public virtual void ShowError(Dynamic props)
        {
            NotificationParams = props;
        }
        
        public virtual void ShowInvite(object obj)
        {
            NotificationParams = new Dynamic
            {
                {"Nick", obj.ToString("name")},
                {"AvatarId", obj.ToLong("avatar")},
                {"Bet", obj.ToLong("bet")},
                {"Type", -100},
                {"Loc", obj.ToString("loc")}
            };
        }

        public virtual void ShowFriend(Dynamic props, object obj)
        {
            // Any object that is not a FriendModel, including null, clears the stored params and
            // stops here.
            var player = obj as FriendModel;

            if (player == null) {
                NotificationParams = null;
                return;
            }

            try {
                var param = new Dynamic
                {
                    {"Nick", player.Nick},
                    {"AvatarId", player.AvatarId},
                    {"PlayerId", player.PlayerId}
                };

                // Cases are tried in order. An online player whose loc contains a slash gets Type
                // "-4" plus Loc. Otherwise a rel of 0 or 1 maps REL_REQUESTED to -1 and REL_FRIEND
                // to -2. Otherwise no rel, an online flag and no loc give -5 when unreadcount
                // exists, else -2 online or -3 offline. E.g. rel null, online false, loc null and
                // no unreadcount give -3.
                if (props["loc"] != null && props["loc"].ToString().Contains("/") && (bool) props["online"]) {
                    param["Type"] = "-4";
                    param["Loc"] = props.ToString("loc");
                } else if (props["rel"] != null && (int) props["rel"] <= 1) {
                    if ((int) props["rel"] == SocialModel.REL_REQUESTED)
                        param["Type"] = -1;
                    else if ((int) props["rel"] == SocialModel.REL_FRIEND)
                        param["Type"] = -2;
                } else if (props["rel"] == null && props["online"] != null && props["loc"] == null) {
                    if (props["unreadcount"] != null) {
                        param["Type"] = -5;
                    } else {
                        param["Type"] = (bool) props["online"] ? -2 : -3;
                    }
                } else
                    param = null;

                NotificationParams = param;
            } catch (Exception ex) {
                // A failed cast, such as a missing online value, lands here: the params are
                // cleared and the props and player are sent as JSON with the error report.
                NotificationParams = null;

                Crashes.TrackError(ex, new Dictionary<string, string>
            {
                {"Props", Json.stringify(props) ?? ""},
                {"Player", Json.stringify(player) ?? ""},
            });

            }


        }
    }
}
