using System.Threading.Tasks;
using Android.Content;
using Velleza.Core.platform.ShareAbstracts;

namespace Velleza.Core.platform
{
	public static class Share
	{
		public static Task<bool> ShareText(ShareMessage message)
		{
			try
			{
				var intent = new Intent("android.intent.action.SEND");
				intent.SetType("text/plain");
				intent.PutExtra("android.intent.extra.SUBJECT", message.Title);
				intent.PutExtra("android.intent.extra.TEXT", message.Text + " " + message.Url);
				Velleza.GameActivity.I.StartActivity(intent);
				return Task.FromResult(true);
			}
			catch (ActivityNotFoundException)
			{
				return Task.FromResult(false);
			}
		}
	}
}

namespace Velleza.Core.platform.ShareAbstracts
{
	public class ShareMessage
	{
		public string Title;
		public string Text;
		public string Url;
	}
}
