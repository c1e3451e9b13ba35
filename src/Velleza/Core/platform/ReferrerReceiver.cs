using System;
using Android.App;
using Android.Content;
using calrario.model;

namespace Velleza.Core.platform
{
	public class ReferrerReceiver : BroadcastReceiver
	{
		public static void Init()
		{
			Application.Context.RegisterReceiver(new ReferrerReceiver(), new IntentFilter("com.android.vending.INSTALL_REFERRER"));
		}

		public override void OnReceive(Context context, Intent intent)
		{
			SaveInstallSource(intent.GetStringExtra("referrer"), false);
		}

		public static void SaveInstallSource(String source, bool overwrite)
		{
			if (source != null && (overwrite || UserPreferences.InstallSource == null))
			{
				UserPreferences.InstallSource = source;
			}
		}
	}
}
