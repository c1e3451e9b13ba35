/*
 * Signs the player in and out. Login runs asynchronously: it optionally completes a Facebook
 * sign-in first, then calls Api.Login. On success it stores the device key and login type, points
 * both API URLs at the returned service host, sets GlobalModel's id and new-player flag, and
 * builds gameNetworkParams for the game connection. Every failure path reports an error code
 * through the callback instead of throwing.
 */
using System;
using System.Threading.Tasks;
using velleza;
using velleza.net;
using calrario.model;
using Plugin.Facebook;

namespace calrario.net
{
    public class Auth
    {
        public static bool Reconnecting = true;

        public static async void Login(calrario.model.LoginType type, Action<calrario.model.LoginModel> callback, string[] fbPermissions = null, string machineKey = null)
        {
            string accessToken = null;
            string appleAuthCode = null;

            // A supplied machineKey replaces both the current device key and the stored one that
            // is sent for matching.
            var deviceKey = machineKey ?? Key.Value;

            var storedDeviceKey = machineKey ?? calrario.model.UserPreferences.LastDeviceKey;

            // The Facebook step runs only when permissions are given; otherwise a null access
            // token is sent.
            if (type == calrario.model.LoginType.Facebook && fbPermissions != null)
            {
                var result = await FbHelper.Login(fbPermissions);

                if(FbHelper.ResponseType.Success != result)
                {
                    callback?.Invoke(new calrario.model.LoginModel { ErrorCode = (int)LoginError.CancelFbLogin });
                    return;
                }

                accessToken = FbHelper.Token;
            }

            var response = await Api.Login(type, storedDeviceKey, deviceKey, type == calrario.model.LoginType.Facebook ? accessToken : null, appleAuthCode);

            if (response != null && response.Success)
            {
                Analytics.Singleton.TrackRetention();
                UserPreferences.LastDeviceKey = Key.Value;
                UserPreferences.LastLoginType = type;

                Api.ApiUrl = response.ServiceHost;
                Api.LeagueApiUrl = response.ServiceHost;

                GlobalModel.isNewPlayer = response.IsNew;

                GlobalModel.myId = response.PlayerId.ToInt();

                // "portAlternatives" is the comma-separated port string from the response, split
                // into an array.
                GlobalModel.gameNetworkParams = new Dynamic {
                    ["host"] = response.GameHost,
                    ["port"] = response.GamePort,
                    ["session"] = response.SessionId,
                    ["player"] = response.PlayerId,
                    ["portAlternatives"] = response.GamePortAlternatives.Split(",")
                };

                callback?.Invoke(response);
            }
            else if (response != null && response.ErrorCode != 0)
            {
                callback?.Invoke(new calrario.model.LoginModel { ErrorCode = response.ErrorCode });
            }
            else
            {
                if (Api.InternetFiltered)
                {
                    callback?.Invoke(new calrario.model.LoginModel { ErrorCode = (int)LoginError.InternetFilter });
                    return;
                }

                var hasInternet = await CheckInternetConnection();

                callback?.Invoke(new calrario.model.LoginModel { ErrorCode = hasInternet ? (int)LoginError.WebserverError : (int)LoginError.NoInternet });
            }
        }

        /// <summary>
        /// Completes with true when the probe request returns any non-null response. TrySetResult
        /// keeps a second callback from throwing.
        /// </summary>
        private static Task<bool> CheckInternetConnection()
        {
            var tcs = new TaskCompletionSource<bool>();
            Http.load<string>("//www.google.com", response => tcs.TrySetResult(response != null));
            return tcs.Task;
        }

        /// <summary>
        /// A forced logout also clears the stored login type. The game connection is killed and the
        /// offer refresh time reset before the login layout loads.
        /// </summary>
        public static async void Logout(string loginXmlPath, bool forced = false)
        {
            if (calrario.model.UserPreferences.LastLoginType == calrario.model.LoginType.Facebook)
            {
                await FbHelper.LogOut();
            }
            if (forced)
            {
                calrario.model.UserPreferences.LastLoginType = calrario.model.LoginType.None;
            }

            GameNetwork.I?.kill();

            Calrario.Module.OfferModule.LastRefreshTime = 0L;

            Scene2D.GotoByLayout(loginXmlPath);
        }
    }
}
