// Stands in for Xamarin.Facebook (Facebook Android SDK): login hands back an access token for the permissions asked, a new token each time, naming
// the device's one Facebook user (kept in the app's data): "<user id>.<random>"; the Graph answers no friends, events and dialogs are taken and kept nowhere.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Org.Json;
using Xamarin.Facebook.Internal;

namespace Xamarin.Facebook
{
	public static class FacebookSdk
	{
		public static void SdkInitialize(Context applicationContext) { }
	}

	public class FacebookException : Exception { }

	public interface IFacebookCallback
	{
		void OnCancel();
		void OnError(FacebookException error);
		void OnSuccess(Java.Lang.Object result);
	}

	public interface ICallbackManager
	{
		bool OnActivityResult(int requestCode, int resultCode, Intent data);
	}

	public static class CallbackManagerFactory
	{
		public static ICallbackManager Create() => new CallbackManagerImpl();
	}

	public class AccessToken : Java.Lang.Object
	{
		internal AccessToken(ICollection<string> permissions)
		{
			Permissions = new List<string>(permissions);
			UserId = Android.Content.Context.Kept("facebook_user", () => (100000000000000L + Random.Shared.NextInt64(900000000000000L)).ToString());
			Token = UserId + "." + Guid.NewGuid().ToString("N");
		}

		public static AccessToken CurrentAccessToken { get; internal set; }
		public static bool IsCurrentAccessTokenActive => CurrentAccessToken != null;
		public string Token { get; }
		public string UserId { get; }
		public ICollection<string> Permissions { get; }
	}

	public enum HttpMethod { Get }

	public class GraphResponse : Java.Lang.Object
	{
		public JSONObject JSONObject { get; internal set; }
	}

	public class GraphRequest : Java.Lang.Object
	{
		readonly string graphPath;
		readonly ICallback callback;

		public GraphRequest(AccessToken accessToken, string graphPath, Bundle parameters, HttpMethod httpMethod, ICallback callback)
		{
			this.graphPath = graphPath;
			this.callback = callback;
		}

		public void ExecuteAsync()
		{
			var response = new GraphResponse();
			if (graphPath.EndsWith("/friends")) response.JSONObject = new JSONObject("{\"data\":[]}");
			callback?.OnCompleted(response);
		}

		public interface ICallback
		{
			void OnCompleted(GraphResponse response);
		}
	}
}

namespace Xamarin.Facebook.Internal
{
	public class CallbackManagerImpl : Java.Lang.Object, ICallbackManager
	{
		internal const int LoginRequestCode = 64206;
		internal IFacebookCallback LoginCallback;

		public bool OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			if (requestCode != LoginRequestCode || LoginCallback == null) return false;
			if (resultCode == (int)Result.Ok) LoginCallback.OnSuccess(new Xamarin.Facebook.Login.LoginResult());
			else LoginCallback.OnCancel();
			return true;
		}
	}
}

namespace Xamarin.Facebook.Login
{
	public class LoginResult : Java.Lang.Object { }

	public class LoginManager : Java.Lang.Object
	{
		public static LoginManager Instance { get; } = new LoginManager();

		public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => ((CallbackManagerImpl)callbackManager).LoginCallback = callback;

		public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
		{
			AccessToken.CurrentAccessToken = new AccessToken(permissions);
			activity.DeliverResult(CallbackManagerImpl.LoginRequestCode, Result.Ok, new Intent());
		}

		public void LogOut() => AccessToken.CurrentAccessToken = null;
	}
}

namespace Xamarin.Facebook.AppLinks
{
	public class AppLinkData : Java.Lang.Object
	{
		public Android.Net.Uri TargetUri { get; }

		public static void FetchDeferredAppLinkData(Context context, ICompletionHandler completionHandler) => completionHandler.OnDeferredAppLinkDataFetched(null);

		public interface ICompletionHandler
		{
			void OnDeferredAppLinkDataFetched(AppLinkData appLinkData);
		}
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public class AppEventsLogger : Java.Lang.Object
	{
		public static AppEventsLogger NewLogger(Context context) => new AppEventsLogger();
		public void LogEvent(string eventName, Bundle parameters) { }
	}
}

namespace Xamarin.Facebook.Share.Model
{
	public class GameRequestContent : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			public Builder SetMessage(string message) => this;
			public Builder SetTitle(string title) => this;
			public Builder SetRecipients(IList<string> recipients) => this;
			public GameRequestContent Build() => new GameRequestContent();
		}
	}
}

namespace Xamarin.Facebook.Share.Widget
{
	public class GameRequestDialog : Java.Lang.Object
	{
		public GameRequestDialog(Activity activity) { }
		public void Show(Xamarin.Facebook.Share.Model.GameRequestContent content) { }
	}
}
