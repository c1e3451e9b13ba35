/*
 * Schedules a single local notification through AlarmManager and shows it when the alarm broadcast
 * arrives, unless the game is in the foreground. Register must run first: it records the activity
 * name and icon used in each scheduled intent, creates the channel on Android O and later, and
 * hooks GameActivity's pause and resume events to track isActive. isPending keeps just one alarm
 * outstanding until it fires.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V4.App;

namespace Velleza
{
	[BroadcastReceiver]
	public class NotificationReceiver : BroadcastReceiver
	{
		private static readonly int NOTIFICATION_ID = 1000;
		private static readonly string CHANNEL_ID = "location_notification";

		public static Action Paused;
		public static Action Resumed;

		public static bool isPending { get; internal set; }
		public static bool isActive { get; internal set; }

		private static int _logoId;
		private static string _activityName;

		public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
		{
			// Cleared on every delivery, even when no notification is shown, so Schedule can arm a
			// new alarm.
			isPending = false;

			if (isActive) return;

			// Resolves the tap target's activity type from the Velleza namespace plus the stored
			// name.
			Intent activityIntent = new Intent(context, Type.GetType("Velleza." + intent.GetStringExtra("activity")));
			PendingIntent contentIntent = PendingIntent.GetActivity(context, 0, activityIntent, PendingIntentFlags.OneShot);

			var notification = new NotificationCompat.Builder(context, CHANNEL_ID)
				.SetAutoCancel(true) // Dismiss the notification from the notification area when the user clicks on it
				.SetContentIntent(contentIntent) // Start up this activity when the user clicks the intent
				.SetContentTitle(intent.GetStringExtra("title")) // Set the title
				.SetNumber(1) // Display the count in the Content Info
				.SetSmallIcon(intent.GetIntExtra("logo", 0)) 
				.SetContentText(intent.GetStringExtra("message"));

			NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
			// A fixed id means each new notification replaces the previous one.
			notificationManager.Notify(NOTIFICATION_ID, notification.Build());
		}
		public static bool GetApplicationNotificationSettings()
		{
			var nm = NotificationManagerCompat.From(global::Android.App.Application.Context);
			return nm.AreNotificationsEnabled();
		}

		public static void Schedule(String title, String message, int seconds)
		{
			// Later calls are ignored while an alarm is pending.
			if (isPending) return;
			isPending = true;

			var alarmIntent = new Intent(global::Android.App.Application.Context, typeof(NotificationReceiver));
			alarmIntent.PutExtra("title", title);
			alarmIntent.PutExtra("message", message);
			alarmIntent.PutExtra("activity", _activityName);
			alarmIntent.PutExtra("logo", _logoId);
			PendingIntent p = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 0, alarmIntent, PendingIntentFlags.UpdateCurrent);
			AlarmManager manager = (AlarmManager)global::Android.App.Application.Context.GetSystemService("alarm");
			// Fires after the given delay on the elapsed-time clock; for example, seconds = 60
			// gives now + 60,000 ms. Request code 0 with UpdateCurrent reuses a single
			// PendingIntent.
			manager.Set(AlarmType.ElapsedRealtime, global::Android.OS.SystemClock.ElapsedRealtime() + seconds * 1000, p);
		}

		public static void Register(String activity, int logoId)
		{
			_logoId = logoId;
			_activityName = activity;

			if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O)
			{
				var notificationChannel = new NotificationChannel(CHANNEL_ID, CHANNEL_ID, NotificationImportance.Default)
				{
					Description = CHANNEL_ID
				};
				var notificationManager = (NotificationManager)GameActivity.I.GetSystemService(Context.NotificationService);
				notificationManager.CreateNotificationChannel(notificationChannel);
			}

			// Registration happens while the activity is running, so the game starts out counted
			// as active.
			isActive = true;
			GameActivity.PauseEvent += OnPause;
			GameActivity.ResumeEvent += OnResume;
		}

		private static void OnPause()
		{
			isActive = false;
			Paused?.Invoke();
		}

		private static void OnResume()
		{
			isActive = true;
			Resumed?.Invoke();
		}
	}
}
