// Stands in for Mono.Android's Android.App and Android.Support.V4.App: activities and their lifecycle, dialogs, pending intents, alarms and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute { }

	public enum Result { Canceled = 0, Ok = -1 }

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	public class Activity : Context
	{
		static readonly List<Activity> task = new List<Activity>();
		static Activity resumed;
		bool finished;

		public Intent Intent { get; set; }
		public Window Window { get; } = new Window();
		public Android.Media.Stream VolumeControlStream { get; set; }

		internal static void Start(Intent intent)
		{
			if (intent.Component == null) throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
			Activity activity;
			lock (task) activity = task.FirstOrDefault(a => a.GetType() == intent.Component);
			resumed?.Pause();
			if (activity != null && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode > LaunchMode.Multiple)
			{
				activity.OnNewIntent(intent);
			}
			else
			{
				activity = (Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				lock (task) task.Add(activity);
				activity.OnCreate(null);
			}
			resumed = activity;
			activity.OnResume();
			activity.OnWindowFocusChanged(true);
		}

		void Pause()
		{
			resumed = null;
			OnPause();
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnWindowFocusChanged(bool hasFocus) { }

		public void Finish()
		{
			if (finished) return;
			finished = true;
			if (resumed == this) Pause();
			lock (task) task.Remove(this);
			OnDestroy();
		}

		public bool MoveTaskToBack(bool nonRoot)
		{
			if (resumed == this) Pause();
			return true;
		}

		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		public void SetContentView(int layoutResID) { }
		public void SetContentView(View view) => Window.DecorView.AddView(view);
		public void RunOnUiThread(Action action) => action();

		public void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, ActivityFlags flagsMask, ActivityFlags flagsValues, int extraFlags) =>
			OnActivityResult(requestCode, intent.Pending.Result, intent.Pending.Intent);

		internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public class ActivityManager : Java.Lang.Object
	{
		public ConfigurationInfo DeviceConfigurationInfo { get; } = new ConfigurationInfo();
	}

	public class Dialog : Java.Lang.Object
	{
		bool showing;
		public Dialog(Context context) { }
		public Window Window { get; } = new Window();
		public event EventHandler DismissEvent;

		public void SetContentView(View view) => Window.DecorView.AddView(view);
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		public void Show()
		{
			if (showing) return;
			showing = true;
			Window.DecorView.DispatchWindowFocusChanged(true);
		}

		public void Dismiss()
		{
			if (!showing) return;
			showing = false;
			Window.DecorView.DispatchWindowFocusChanged(false);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000 }

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context context;
		readonly bool broadcast;
		internal Intent Intent;
		internal Result Result;

		internal PendingIntent(Context context, Intent intent, bool broadcast, Result result = Result.Ok)
		{
			this.context = context;
			Intent = intent;
			this.broadcast = broadcast;
			Result = result;
		}

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, false);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, true);
		public IntentSender IntentSender => new IntentSender { Pending = this };

		public void Send()
		{
			if (broadcast) context.SendBroadcast(Intent); else context.StartActivity(Intent);
		}
	}

	public enum AlarmType { ElapsedRealtime = 3 }

	public class AlarmManager : Java.Lang.Object
	{
		readonly List<Timer> alarms = new List<Timer>();

		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			lock (alarms) alarms.Add(new Timer(_ => operation.Send(), null, Math.Max(0, triggerAtMillis - SystemClock.ElapsedRealtime()), Timeout.Infinite));
		}
	}

	public class Notification : Java.Lang.Object { }

	public enum NotificationImportance { Default = 3 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void CreateNotificationChannel(NotificationChannel channel) { }
	}
}

namespace Android.Support.V4.App
{
	using Android.App;

	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			public Builder(Context context, string channelId) { }
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetContentIntent(PendingIntent intent) => this;
			public Builder SetContentTitle(string title) => this;
			public Builder SetContentText(string text) => this;
			public Builder SetNumber(int number) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Notification Build() => new Notification();
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		// the system's switch for the app's notifications, which the user (the host) turns off and on in Android's settings
		public static bool Enabled = true;

		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
		public bool AreNotificationsEnabled() => Enabled;
		public void Notify(int id, Notification notification) { }
	}
}
