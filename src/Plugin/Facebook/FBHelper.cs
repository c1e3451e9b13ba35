using System;
using System.Threading.Tasks;
using System.Linq;
using Velleza;

using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Android.OS;
using Xamarin.Facebook.Internal;
using Android.Content;
using Android.App;
using Android.Runtime;
using Org.Json;
using Xamarin.Facebook.AppLinks;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook.Share.Model;
using velleza;

/// <summary>
/// Helper might be a strong word to describe this class. This class does not have any main idea it just abstracts API calls to the Facebook loin SDK that wraps all of the API calls. 
/// </summary>
namespace Plugin.Facebook 
{
    public static class FbHelper
    {
        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <value>The token.</value>
        public static string Token { get; internal set; }
        public enum ResponseType
        {
            Success = 1,
            Cancel = 0,
            Error = -1
        }

        // Used to handle the callbacks to the login calls. 
        static FacebookCallback<LoginResult> loginCallback;
        static ICallbackManager callbackManager;
        static TaskCompletionSource<ResponseType> _loginTaskSource;
        static bool _initalized;
        private static string friendlist { get; set; }

        static Activity Context
        {
            get
            {
                if (GameActivity.I == null)
                    throw new NullReferenceException("Current Context/Activity is null, ensure that the Main.Android.cs file is setting the CurrentActivity in your source code so the FbHelper can use it.");
                return GameActivity.I;
            }
        }

        static void _Initialize()
        {
            // Ensures that we only initialize once. 
            if (_initalized)
            {
                return;
            }
            FacebookSdk.SdkInitialize(Context.ApplicationContext);
            callbackManager = CallbackManagerFactory.Create();

            // Set up the login callback. 
            loginCallback = new FacebookCallback<LoginResult>
            {
                HandleSuccess = loginResult =>
                {
                    if (_loginTaskSource != null)
                    {
                        Token = AccessToken.CurrentAccessToken.Token;
                        if (Token != null)
                            _loginTaskSource.TrySetResult(ResponseType.Success);
                        else
                            _loginTaskSource.TrySetResult(ResponseType.Error);
                    }
                },

                HandleCancel = () =>
                {
                    if (_loginTaskSource != null)
                        _loginTaskSource.TrySetResult(ResponseType.Cancel);
                },

                HandleError = loginError =>
                {
                    if (_loginTaskSource != null)
                        _loginTaskSource.TrySetResult(ResponseType.Error);
                }
            };

            // Register the current activities OnActivityResult to handle the Facebook delegation of the handling of the login.  
            GameActivity.ActivityResultEvent += HandleActivityResult;
            LoginManager.Instance.RegisterCallback(callbackManager, loginCallback);

            _initalized = true;

        }

        /// <summary>
        /// Triggers the login to the app and returns a reslut contining a sucess/fail 
        /// </summary>
        /// <param name="permissions">Array of support permissions.</param>
        public static Task<ResponseType> Login(string[] permissions)
        {
            _loginTaskSource = new TaskCompletionSource<ResponseType>();

            Context.RunOnUiThread(() =>
            {

                _Initialize();

                // We already have a session, return it
                if (AccessToken.CurrentAccessToken != null && AccessToken.IsCurrentAccessTokenActive)
                {
                    Token = AccessToken.CurrentAccessToken.Token;
                    _loginTaskSource.TrySetResult(Token != null ? ResponseType.Success : ResponseType.Error);
                    return;
                }
                LoginManager.Instance.LogInWithReadPermissions(GameActivity.I, permissions);
            });

            return _loginTaskSource.Task;
        }

        /// <summary>
        /// We need certain activities to be passed to the right facebook helper page. 
        /// </summary>
        /// <param name="requestCode">Request code.</param>
        /// <param name="resultCode">Result code.</param>
        /// <param name="data">Data.</param>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }

        /// <summary>
        /// Logs out of the Facebook Sesion.
        /// </summary>
        public static Task<ResponseType> LogOut()
        {
            TaskCompletionSource<ResponseType> signOutTask = new TaskCompletionSource<ResponseType>();
            if (_initalized)
                LoginManager.Instance.LogOut();
            signOutTask.TrySetResult(ResponseType.Success);
            return signOutTask.Task;
        }

        /// <summary>
        /// Checks to see if the logged in user has the given permissions.
        /// </summary>
        /// <returns><c>true</c>, if the user has the given permission, <c>false</c> otherwise.</returns>
        /// <param name="permission">The permission to check.</param>
        public static bool HasAccessTo(string permission)
        {
            var token = AccessToken.CurrentAccessToken;
            return token != null && token.Permissions != null && token.Permissions.Contains(permission);
        }

        class GraphRequestCallback : Java.Lang.Object, GraphRequest.ICallback
        {
            readonly TaskCompletionSource<string> _taskSource;

            public GraphRequestCallback(TaskCompletionSource<string> taskSource)
            {
                _taskSource = taskSource;
            }

            public void OnCompleted(GraphResponse response)
            {
                if (response == null || response.JSONObject == null)
                {
                    friendlist = null;
                    _taskSource?.TrySetResult(friendlist);
                    return;
                }
                JSONArray data = response.JSONObject.GetJSONArray("data");
                friendlist = data.ToString();
                _taskSource?.TrySetResult(friendlist);
            }
        }

        public static void SendGameInvite(string[] ids,string title,string message)
        {
            Velleza.GameActivity.I.RunOnUiThread(()=>
            { 
                var content = new GameRequestContent.Builder().SetMessage(message).SetTitle(title).SetRecipients(ids).Build();
                var gameRequestDialog = new GameRequestDialog(GameActivity.I);
                gameRequestDialog.Show(content);

            });
        }

        /// <summary>
        /// Requests the graph API for the friends list.
        /// </summary>
        public static Task<string> GetFriendList()
        {
            var taskSrc = new TaskCompletionSource<string>();
            GraphRequest request = new GraphRequest(AccessToken.CurrentAccessToken, "/"+AccessToken.CurrentAccessToken.UserId + "/friends", null, HttpMethod.Get, new GraphRequestCallback(taskSrc));
            request.ExecuteAsync();
            return taskSrc.Task;
        }

        public async static void GetFbDeepLink()
        {
            _Initialize();
            AppLinkData.FetchDeferredAppLinkData(Context, new FacebookApplinkDataReceiver());
        }
    }

    //This class is called when a succesfull response is given from facebook API call. 
    class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback
        where TResult : Java.Lang.Object
    {
        /// <summary>
        /// Calls the HandleCancel when invoked. 
        /// </summary>
        /// <value>The handle cancel.</value>
        public Action HandleCancel { get; set; }

        /// <summary>
        /// Calls the HandleError when invoked. 
        /// </summary>
        /// <value>The handle error.</value>
        public Action<FacebookException> HandleError { get; set; }

        /// <summary>
        /// Calls the HandleSuccess when invoked. 
        /// </summary>
        /// <value>The handle success.</value>
        public Action<TResult> HandleSuccess { get; set; }

        /// <summary>
        /// Called on cancel.
        /// </summary>
        public void OnCancel()
        {
            HandleCancel?.Invoke();
        }

        /// <summary>
        /// Called on error.
        /// </summary>
        /// <param name="error">Error.</param>
        public void OnError(FacebookException error)
        {
            HandleError?.Invoke(error);
        }

        /// <summary>
        /// Called on success.
        /// </summary>
        /// <param name="result">Result.</param>
        public void OnSuccess(Java.Lang.Object result)
        {
            HandleSuccess?.Invoke(result.JavaCast<TResult>());
        }


    }
    public class FacebookApplinkDataReceiver:Java.Lang.Object,AppLinkData.ICompletionHandler
    {
        public void OnDeferredAppLinkDataFetched(AppLinkData appLinkData)
        {
            if (appLinkData != null && appLinkData.TargetUri != null)
            {
                Velleza.Core.platform.ReferrerReceiver.SaveInstallSource(appLinkData.TargetUri.ToString(), true);
            }
        }
    }
}
