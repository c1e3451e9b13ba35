using System;
using Android.App;
using Android.Webkit;
using Velleza;

namespace velleza
{
	public static class WebView
	{
		public enum ActionType
		{
			ShouldLoad,
			Closed
		}

		private static Dialog _dialog;

		public static void Navigate(string url, Func<ActionType, string, bool> callback)
		{
			GameActivity.I.RunOnUiThread(() =>
			{
				Close();
				var view = new Android.Webkit.WebView(GameActivity.I);
				view.Settings.JavaScriptEnabled = true;
				view.SetWebViewClient(new Client(callback));
				var dialog = _dialog = new Dialog(GameActivity.I);
				dialog.SetContentView(view);
				dialog.DismissEvent += (sender, e) =>
				{
					if (_dialog != dialog)
						return;
					_dialog = null;
					callback(ActionType.Closed, null);
				};
				dialog.Show();
				view.LoadUrl(url);
			});
		}

		public static void Close()
		{
			GameActivity.I.RunOnUiThread(() =>
			{
				var dialog = _dialog;
				_dialog = null;
				if (dialog != null)
					dialog.Dismiss();
			});
		}

		public static void ClearCookies(string[] domains)
		{
			var cookies = CookieManager.Instance;
			foreach (var domain in domains)
			{
				var cookie = cookies.GetCookie(domain);
				if (cookie == null)
					continue;
				foreach (var pair in cookie.Split(';'))
					cookies.SetCookie(domain, pair.Split('=')[0].Trim() + "=; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
			}
		}

		private class Client : WebViewClient
		{
			private Func<ActionType, string, bool> _callback;

			public Client(Func<ActionType, string, bool> callback)
			{
				_callback = callback;
			}

			public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
			{
				return !_callback(ActionType.ShouldLoad, url);
			}
		}
	}
}
