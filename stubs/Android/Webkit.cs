// Stands in for Mono.Android's Android.Webkit: a web view that loads no page and a cookie store that holds no cookies.
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
	public class WebView : View
	{
		public WebView(Context context) : base(context) { }
		public WebSettings Settings { get; } = new WebSettings();
		public void SetWebViewClient(WebViewClient client) { }
		public void LoadUrl(string url) { }
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	public class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get; } = new CookieManager();
		public string GetCookie(string url) => null;
		public void SetCookie(string url, string value) { }
	}
}
