/*
 * Hosts the game on Android. OnCreate fixes the culture, hides the system bars and sets a GameView
 * as content. Lifecycle callbacks update the static IsPaused flag, call Platform.Pause or Resume
 * with the shared static Game, and re-raise each callback as a static event for other code. Back
 * presses reach the game through Threading, so Game.BackPressed runs on the render thread. The
 * default back action is posted to the UI thread only when the game declines it.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using velleza;
using Velleza.Core.platform;

namespace Velleza
{
    public class GameActivity : Activity
    {
        public GameView GameView;

        public static GameActivity I { get; internal set; }
        public static Game Game;
        
        public delegate void OnCreateEvent(Bundle savedInstanceState);
        public static event OnCreateEvent CreateEvent;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forces en-US for new threads and for the current one, so number and date formatting
            // do not follow the device locale.
            CultureInfo culture = new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            
            
            I = this;
            // Window features are requested before SetContentView, which Android requires for
            // RequestWindowFeature.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
            SetImmersive();
            base.OnCreate(savedInstanceState);
            // Subscribers run before the GameView exists.
            CreateEvent?.Invoke(savedInstanceState);
            var activityManager = (ActivityManager)GetSystemService(ActivityService);
            {
                // The view is created only when the device reports a GL ES version at or above
                // this threshold; otherwise no content view is set and GameView stays null.
                if (activityManager.DeviceConfigurationInfo.ReqGlEsVersion >= 0x20000)
                {
                    GameView = new GameView(this);
                    SetContentView(GameView);
                }
            }
            ReferrerReceiver.Init();
        }

        public delegate void OnDeepLinkEvent(Intent intent);
        public static event OnDeepLinkEvent DeepLinkEvent;
        
        protected override void OnNewIntent(Intent intent)
        {
	        base.OnNewIntent(intent);
	        // Only intents whose data carries both a host and a query string are forwarded as deep
	        // links.
	        if (intent.Data == null || intent.Data.Host == null || intent.Data.Query == null)
		        return;
	        DeepLinkEvent?.Invoke(intent);
        }
        public new Intent GetIntent()
        {
	        return Intent;
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Regaining focus reapplies the immersive flags.
            if (hasFocus)
            {
                SetImmersive();
            }
        }

        public delegate void OnActivityResultEvent(int requestCode, Result resultCode, Intent data);
        public static event OnActivityResultEvent ActivityResultEvent;

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityResultEvent?.Invoke(requestCode, resultCode, data);
        }

        private void SetImmersive()
        {
            try
            {
                // The flags are applied only from KitKat on, and any exception is swallowed so the
                // activity continues with default bars.
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Kitkat)
                {
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)
                        (SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
                }
            }
            catch
            {
            }
        }

	    public static bool IsPaused { get; internal set; }
        
        public delegate void OnPauseEvent();
        public static event OnPauseEvent PauseEvent;
        
        public delegate void OnResumeEvent();
        public static event OnResumeEvent ResumeEvent;
        
        public delegate void OnDestroyEvent();
        public static event OnDestroyEvent DestroyEvent;

        protected override void OnPause()
        {
            base.OnPause();
            IsPaused = true;
            Platform.Pause(Game);
            PauseEvent?.Invoke();
        }

        protected override void OnResume()
        {
            base.OnResume();
            I = this;
            IsPaused = false;
            Platform.Resume(Game);
            ResumeEvent?.Invoke();
        }

        protected override void OnDestroy()
        {
            DestroyEvent?.Invoke();
            base.OnDestroy();
            Java.Lang.JavaSystem.Exit(0);
        }

        public static event System.Action BackPressedEvent;
        
        public override void OnBackPressed()
        {
            try
            {
                // Listeners run first and cannot stop the rest of the handling.
                if (BackPressedEvent != null && BackPressedEvent.GetInvocationList().Length > 0) BackPressedEvent();
				// Before the first frame has initialized the game, a back press does nothing
				// beyond the listeners, and the default back action never runs.
				if (Game != null && GameView.GameInitialized)
				{
					Threading.RunOnGameThread(() =>
					{
						if (!Game.BackPressed())
						{
							RunOnUiThread(()=>
							{
								try
								{
									base.OnBackPressed();
								}
								catch (System.Exception e)
								{
									// ignored
								}
							});
						}
					});
				}
            }
            catch (System.Exception e)
            {
                // ignored
            }
           
        }
    }
}
