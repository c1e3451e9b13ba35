/*
 * Declares the landscape, single-task game activity, which also receives view intents for its
 * custom scheme as deep links. Its constructor starts AppCenter and OneSignal and creates the
 * GinGame before any lifecycle call, so GameActivity's code finds Game already set.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using calrario;
using velleza;
using Firebase.Analytics;
using gin;
// Analytics services
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Facebook;


namespace Velleza
{
    [Activity(Label = "Gin Rummy Extra", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard, ScreenOrientation = ScreenOrientation.SensorLandscape, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault }, DataScheme = "ginrummyextra")]
    public class GinRummyExtraActivity : GameActivity
    {
        public GinRummyExtraActivity()
        {
            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));
            Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(true);
            // Notifications that arrive while the app is in focus are shown as system
            // notifications; opened ones go to PromotionManager.HandleNotificationOpened.
            OneSignal
                .Current
                .StartInit("ONESIGNAL_APP_ID")
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .HandleNotificationOpened(PromotionManager.HandleNotificationOpened)
                .EndInit();
            Game = new GinGame();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Base setup runs first; the user-id step that follows may fail without stopping the
            // rest.
            base.OnCreate(savedInstanceState);
            try
            {
	            System.String localUserId = Key.Value;
	            AppCenter.SetUserId(localUserId);
	            FirebaseAnalytics.GetInstance(this).SetUserId(localUserId);
            }
            catch (System.Exception ignored)
            {
            }
            
            // The name must match this class inside the Velleza namespace, because
            // NotificationReceiver rebuilds the type as "Velleza." plus this string.
            NotificationReceiver.Register("GinRummyExtraActivity", 2131099783);
            FbHelper.GetFbDeepLink();
        }
    }
}
