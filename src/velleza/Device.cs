/*
 * Android-specific static helpers: screen size read from the game view, zero safe-area insets, a
 * keep-screen-on switch and clipboard access. They also launch the store, URLs, app settings or a
 * music player, give a short vibration and run a heuristic emulator check. Most platform calls are
 * wrapped so that their exceptions are swallowed and the call quietly does nothing.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace velleza
{
	public static class Device
	{
		public static int screenWidth {
			get {return Velleza.GameView.ScreenWidth;}
		}
		public static int screenHeight {
			get {return Velleza.GameView.ScreenHeight;}
		}
        /// <summary>
        /// Every safe-area inset is fixed at 0 here.
        /// </summary>
        public static int screenSafeLeft {
            get {return 0;}
        }
        public static int screenSafeRight {
            get {return 0;}
        }
        public static int screenSafeTop {
            get {return 0;}
        }
        public static int screenSafeBottom {
            get {return 0;}
        }

		private static bool _keepScreenOn = false;

		/// <summary>
		/// Only a real change is forwarded, and the view is updated on the UI thread because
		/// Android views may only be touched there.
		/// </summary>
		public static bool KeepScreenOn {
			get {return _keepScreenOn;}
			set {
				if (value != _keepScreenOn) {
					_keepScreenOn = value;
					Velleza.GameActivity.I.RunOnUiThread( () =>{ Velleza.GameActivity.I.GameView.KeepScreenOn = value; } );
				}
			}
		}

		/// <summary>
		/// Both accessors use the legacy text ClipboardManager below SDK level 11 and the content
		/// ClipboardManager otherwise; any exception is ignored.
		/// </summary>
		public static string Clipboard {
			get { 
				string text = null;
				try {
#pragma warning disable CS0618 // Type or member is obsolete
					var sdkVersion = (int)Build.VERSION.SdkInt;
#pragma warning restore CS0618 // Type or member is obsolete
					if (sdkVersion < 11) {
						var _clipboard = (global::Android.Text.ClipboardManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ClipboardService);
						text = _clipboard.Text;
					} else {
						var _clipboard = (global::Android.Content.ClipboardManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ClipboardService);
						text = _clipboard.Text;
					}
				}
				catch (Exception) {
				}
				// Reading yields an empty string, never null, when there is no text or the lookup
				// fails.
				return text ?? string.Empty;
			}
			set { 
				try {
#pragma warning disable CS0618 // Type or member is obsolete
					var sdkVersion = (int)Build.VERSION.SdkInt;
#pragma warning restore CS0618 // Type or member is obsolete
					if (sdkVersion < 11) {
						var _clipboard = (global::Android.Text.ClipboardManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ClipboardService);
						_clipboard.Text = value;
					} else {
						var _clipboard = (global::Android.Content.ClipboardManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ClipboardService);
						// Writes a plain-text clip with an empty label.
						_clipboard.PrimaryClip = global::Android.Content.ClipData.NewPlainText(string.Empty, value);
					}
				}
				catch (Exception) {
				}
			}
		}

	    public static Task<bool> OpenStoreUrl(string appId)
	    {
	        string scheme = "market";
	        // Builds a market-scheme details URI for the given app id and opens it.
	        return OpenUrl(scheme + "://details?id=" + appId);
	    }
	    public static Task<bool> OpenRateUrl(string appId)
	    {
	        // Opens the same target as OpenStoreUrl.
	        return OpenStoreUrl( appId );
	    }
	    public static Task<bool> OpenMusicPlayer()
	    {
	        // No URI is given, so the intent carries only the music-player action.
	        return OpenUrl(null, "android.intent.action.MUSIC_PLAYER");
	    }

	    public static void OpenAppSettings()
	    {
	    	var intent = new global::Android.Content.Intent();
	    	try {
		        // Above SDK 25, the notification settings screen takes the package through the
		        // platform extra. From 21 to 25 it takes package and uid extras. Older systems
		        // open the app details page through a package URI instead.
		        if ((int)Build.VERSION.SdkInt > 25){
		            intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
		            intent.PutExtra("android.provider.extra.APP_PACKAGE", global::Android.App.Application.Context.PackageName);
		        }
		        else if ((int)Build.VERSION.SdkInt >= 21)
		        {
		            intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
		            intent.PutExtra("app_package", global::Android.App.Application.Context.PackageName);
		            intent.PutExtra("app_uid", global::Android.App.Application.Context.ApplicationInfo.Uid);
		        }
		        else
		        {
		            intent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
		            intent.AddCategory("android.intent.category.DEFAULT");
		            intent.SetData(global::Android.Net.Uri.Parse("package:" + global::Android.App.Application.Context.PackageName));
		        }
		        Velleza.GameActivity.I.StartActivity(intent);
		    } catch (Exception ) {
			}	        
	    }

	    public static Task<bool> OpenUrl(string url, string action="android.intent.action.VIEW")
	    {
	        Boolean success;
	        try
	        {
	        	var intent = url != null ? new Intent(action, global::Android.Net.Uri.Parse(url)) :  new Intent(action);
	            Velleza.GameActivity.I.StartActivity(intent);
	            success = true;
	        }
	        catch (global::Android.Content.ActivityNotFoundException)
	        {
	            success = false;
	        }
	        // Always an already completed task, false only when no activity can handle the intent;
	        // other exceptions propagate to the caller.
	        return Task.FromResult<Boolean>(success);
	    }

	    public static void Vibrate()
	    {
	        // Runs as a thread-pool task and vibrates for 100 ms; any failure is ignored.
	        Task.Run( ()=> 
	        {
	            try
	            {
	                var vibrator = (global::Android.OS.Vibrator)Velleza.GameActivity.I.GetSystemService(global::Android.Content.Context.VibratorService);
	                vibrator.Vibrate(100);
	            }
	            catch (Exception)
	            {
	            }
	        });
	    }

		public static bool IsVirtual {
			get {
				// True if any build field matches a known emulator pattern; the generic brand test
				// also requires a generic device.
				return (Build.Fingerprint.StartsWith("generic", StringComparison.InvariantCultureIgnoreCase)
				         || Build.Fingerprint.StartsWith("unknown", StringComparison.InvariantCultureIgnoreCase)
				         || Build.Model.Contains("google_sdk")
				         || Build.Model.Contains("Emulator")
				         || Build.Model.Contains("Android SDK built for x86")
				         || Build.Manufacturer.Contains("Genymotion")
				         || Build.Manufacturer.Contains("VS Emulator")
				         || (Build.Brand.StartsWith("generic", StringComparison.InvariantCultureIgnoreCase) 
				             && Build.Device.StartsWith("generic", StringComparison.InvariantCultureIgnoreCase))
				         || Build.Product.Equals("google_sdk", StringComparison.InvariantCultureIgnoreCase));
			}
		}
	}
}
