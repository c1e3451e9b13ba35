/*
 * Drives sign-in for the login screen. Login fires OnLogin, asks Auth to log in with the chosen
 * type, and handles the reply in a callback. On success it stops any running GameNetwork, may
 * raise OnNewVersion, and then either shows the privacy agreement or starts the network, which
 * raises OnAuth after a delay. On failure it stores ErrorCode and raises OnError. Each reply that
 * gets past the new-version pause is also reported to Firebase and app analytics with the login
 * type.
 */
using System;
using calrario;
using calrario.net;
using velleza;
using velleza.binding;
using calrario.model;

namespace Calrario.Module
{
    public class AuthModule : UISprite, IBindingContext
    {
        public Action<Sprite2D> OnNewVersion;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnLogin;
        public Action<Sprite2D> OnAuth;
        public Action<Sprite2D> OnLogout;
        public int ErrorCode;
        public bool PauseOnNewVersion;
        public Binding AppleLoginAvailable = new Binding(false);
        public Binding GuestAvailable = new Binding(true);
        /// <summary>
        /// Read once when the module is created: true only if the last stored login type was
        /// Facebook.
        /// </summary>
        public Binding FBConnect = new Binding(UserPreferences.LastLoginType == LoginType.Facebook);
        /// <summary>
        /// Split on commas in every Login call, whatever the login type, so it is read for guest
        /// and Apple logins too.
        /// </summary>
        public string FBPermissions { get; set; }

        public string LogoutPath = "layout/login.scene.xml";

        public async void Login(LoginType type) {
            OnLogin?.Invoke(this);

            Auth.Login(type, delegate(LoginModel response) {
                // A null reply counts as OtherProblem; otherwise the server's numeric code is cast
                // to LoginError.
                var code = response == null ? LoginError.OtherProblem : (LoginError) response.ErrorCode;
                ErrorCode = (int) code;
                var status = "";
                if (code == LoginError.Success)
                {
                    status = "Success";
                    GameNetwork.I?.kill();
                    if (GameInfo.Build < response.AvailableVersion)
                    {
                        OnNewVersion?.Invoke(this);
                        
                        // With PauseOnNewVersion set, the callback stops here, so no agreement, no
                        // network start and no analytics run for this login.
                        if (PauseOnNewVersion)
                            return;
                    }

                    // A Privacy value below 1 sends the flow through ShowAgreement, which starts
                    // the network itself only when no agreement content comes back.
                    if (response.Privacy < 1)
                    {
                        ShowAgreement();
                        return;
                    }

                    StartNetwork();
                }
                else
                {
                    status = "Fail " + code.ToString();
                    OnError?.Invoke(this);
                }
                Firebase.Analytics.FirebaseAnalytics.GetInstance(Velleza.GameActivity.I).SetUserProperty("user_login_type",
                type.ToString());
                
                // Login types other than these three are not tracked here.
                if (type == LoginType.Guest)
                    Analytics.Singleton.TrackLogin("test_Login_Guest", status);
                else if (type == LoginType.Facebook)
                    Analytics.Singleton.TrackLogin("test_Login_Facebook", status);
                else if (type == LoginType.AppleSignIn)
                    Analytics.Singleton.TrackLogin("test_Login_Apple", status);
            }, FBPermissions.Split(",", StringSplitOptions.None));
        }
        
        public void GuestLogin() {
            Login(LoginType.Guest);
        }
        
        public void FacebookLogin() {
            Login(LoginType.Facebook);
        }
        
        public void AppleLogin() {
            Login(LoginType.AppleSignIn);
        }

        public void Logout() {
            OnLogout?.Invoke(this);
            Auth.Logout(LogoutPath, true);
        }

        public void Reconnect()
        {
            // Retries with the login type saved in preferences.
            Login(UserPreferences.LastLoginType);
        }

        public void StartNetwork() {
            // GameNetwork.start and OnAuth run after a delay of 500 rather than directly inside
            // the login callback.
            Timer.delay(delegate {
                GameNetwork.start();
                OnAuth?.Invoke(this);
            }, 500);
        }

        public async void ShowAgreement()
        {
            string result = await Api.ShowAgreement();
            
            // A null reply, or one that parses to -1, skips the agreement screen and starts the
            // network directly; any other reply is loaded as scene XML.
            if (result == null || result.ToInt() == -1) {
                StartNetwork();
                return;
            }

            // This path does not call StartNetwork.
            Stage2D.I.AddChild(XmlLoader.loadFromString(result));
        }
    }
}
