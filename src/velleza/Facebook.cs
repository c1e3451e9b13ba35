/*
 * Signs a user in through the OAuth implicit flow in an in-game web view, and checks each token by
 * calling the Graph API /me endpoint. Login first tries a token kept in Storage. If that check
 * fails, the stored token is deleted and Login runs again, which now reaches the web dialog. A
 * successful web sign-in saves the token and sets AccessToken. Logout undoes both and clears the
 * web view's Facebook cookies.
 */
using System;
using System.Threading.Tasks;

namespace velleza
{
	public static class Facebook
	{
		public const string PermissionGender = "user_gender";
		public const string PermissionFriends = "user_friends";
		public const string PermissionBirthday = "user_birthday";
		public const string PermissionEmail = "email";
		private const string StorageKey = "__fb_token__";

		public static string AccessToken
		{
			get;
			internal set;
		}

		public static void Login(string appId, string redirectUrl, string[] permissions, Action<bool> callback)
		{
			string token = Storage.Load<string>(StorageKey, null);
			if (token != null)
			{
				GetUser((response)=>
				{
					if (response != null)
					{
						AccessToken = token;
						if (callback != null)
							callback(true);
						return;
					}
					Storage.Delete(StorageKey);
					Login(appId, redirectUrl, permissions, callback);
				}, token);
				return;
			}

			// The handler answers ShouldLoad with false only for URLs under redirectUrl, and with
			// true for every other page.
			WebView.Navigate("https://www.facebook.com/dialog/oauth?client_id=" + appId + "&response_type=token&redirect_uri=" + redirectUrl + "&scope=" + string.Join(",", permissions), (action, url)=>
			{
				if (action == WebView.ActionType.ShouldLoad)
				{
					if (url.StartsWith(redirectUrl, StringComparison.Ordinal))
					{
						int start = url.IndexOf("access_token=", StringComparison.Ordinal);
						if (start != -1)
						{
							int end = url.IndexOf("&", start, StringComparison.Ordinal);
							if (end == -1)
								end = url.Length;
							// Skips the 13 characters of "access_token=". For
							// "…#access_token=abc&expires_in=60", start lands on "a" and end on
							// the next "&", which gives "abc".
							start += 13;
							string accessToken = url.Substring(start, end - start);
							GetUser((response)=>
							{
								bool success = false;
								if (response != null)
								{
									AccessToken = accessToken;
									Storage.Save(StorageKey, accessToken);
									success = true;
								}
								if (callback != null)
									callback(success);
							}, accessToken);
						}
						else
						{
							if (callback != null)
								callback(false);
						}
						Timer.delay(()=>
						{
							WebView.Close();
						}, 5);
						return false;
					}
				}
				else if (action == WebView.ActionType.Closed)
				{
					if (callback != null)
						callback(false);
				}
				return true;
			});
		}

		public static Task<bool> LoginAsync(string appId, string redirectUrl, string[] permissons)
		{
			TaskCompletionSource<bool> source = new TaskCompletionSource<bool>();
			// TrySetResult keeps the first result and ignores any later callback.
			Login(appId, redirectUrl, permissons, (response)=>
			{
				source.TrySetResult(response);
			});
			return source.Task;
		}

		/// <summary>
		/// Login treats a null response as a failed check. When no token is passed, the current
		/// AccessToken is used.
		/// </summary>
		public static void GetUser(Action<string> callback, string token = null)
		{
			if (token == null)
				token = AccessToken;

			net.Http.load<string>("https://graph.facebook.com/me?access_token=" + token, (response)=>
			{
				if (callback != null)
					callback(response);
			}, null, false);
		}

		public static void Logout()
		{
			Storage.Delete(StorageKey);
			AccessToken = null;
			WebView.ClearCookies(new string[] { "facebook", "facebook.com", ".facebook.com", "https://facebook.com", "https://.facebook.com" });
		}
	}
}
