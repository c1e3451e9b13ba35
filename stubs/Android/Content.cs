// Stands in for Mono.Android's Android.Content (with .PM and .Res): contexts, intents, services, broadcasts, the app's assets, manifest and preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.OS;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity", AudioService = "audio", ClipboardService = "clipboard", InputMethodService = "input_method",
			NotificationService = "notification", VibratorService = "vibrator", WifiService = "wifi";
		internal static readonly string DataDir = Environment.GetEnvironmentVariable("ANDROID_APP_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data");
		static readonly Dictionary<string, object> systemServices = new Dictionary<string, object>();
		static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		internal static readonly Dictionary<string, Func<IBinder>> Services = new Dictionary<string, Func<IBinder>>
		{
			["com.android.vending.billing.InAppBillingService.BIND"] = () => new Com.Android.Vending.Billing.IInAppBillingServiceStub(),
		};

		public Context ApplicationContext => Android.App.Application.Context;
		public string PackageName => PackageManager.Manifest.Attribute("package").Value;
		public PackageManager PackageManager { get; } = new PackageManager();
		public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();
		public AssetManager Assets { get; } = new AssetManager();
		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public object GetSystemService(string name)
		{
			lock (systemServices)
			{
				if (!systemServices.TryGetValue(name, out var service))
				{
					systemServices[name] = service = name switch
					{
						ActivityService => new Android.App.ActivityManager(),
						"alarm" => new Android.App.AlarmManager(),
						AudioService => new Android.Media.AudioManager(),
						ClipboardService => new ClipboardManager(),
						InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
						NotificationService => new Android.App.NotificationManager(),
						VibratorService => new Vibrator(),
						WifiService => new Android.Net.Wifi.WifiManager(),
						_ => null,
					};
				}
				return service;
			}
		}

		public void StartActivity(Intent intent) => Android.App.Activity.Start(intent);

		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			if (service.Action == null || !Services.TryGetValue(service.Action, out var create)) return false;
			Task.Delay(10).ContinueWith(_ => conn.OnServiceConnected(new ComponentName(service.Package, service.Action), create()));
			return true;
		}

		public void UnbindService(IServiceConnection conn) { }

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers) receivers.Add((receiver, filter));
			return null;
		}

		public void SendBroadcast(Intent intent)
		{
			if (intent.Component != null) ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(this, intent);
			List<BroadcastReceiver> matching;
			lock (receivers) matching = receivers.Where(r => r.filter.Action == intent.Action).Select(r => r.receiver).ToList();
			foreach (var receiver in matching) receiver.OnReceive(this, intent);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".xml"));

		static readonly object kept = new object();

		// a value the app's data folder keeps under the name, made the first time it is asked for
		internal static string Kept(string name, Func<string> make)
		{
			lock (kept)
			{
				var path = Path.Combine(DataDir, name);
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(DataDir);
					File.WriteAllText(path, make());
				}
				return File.ReadAllText(path);
			}
		}
	}

	public enum Bind { AutoCreate = 1 }

	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags { None = 0 }

	public class ContentResolver : Java.Lang.Object { }

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { }
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryDefault = "android.intent.category.DEFAULT";
		readonly Bundle extras = new Bundle();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string Package { get; private set; }
		internal Type Component { get; }

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetType(string type) => this;
		public Intent AddCategory(string category) => this;
		public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
		public Intent PutExtra(string name, int value) { extras.PutInt(name, value); return this; }
		public string GetStringExtra(string name) => extras.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => extras.Get(name) is Java.Lang.Number n ? n.IntValue() : defaultValue;
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action) { Action = action; }
		internal string Action { get; }
	}

	public class IntentSender : Java.Lang.Object
	{
		internal Android.App.PendingIntent Pending;
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class ClipData : Java.Lang.Object
	{
		internal string Text;
		public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
	}

	public class ClipboardManager : Android.Text.ClipboardManager
	{
		public ClipData PrimaryClip { set => Text = value?.Text; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
	}

	class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
	{
		static readonly object sync = new object();
		readonly string path;
		readonly Dictionary<string, string> changes = new Dictionary<string, string>();

		internal SharedPreferences(string path) { this.path = path; }

		Dictionary<string, string> Read() => File.Exists(path)
			? XDocument.Load(path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
			: new Dictionary<string, string>();

		public string GetString(string key, string defValue)
		{
			lock (sync) return Read().TryGetValue(key, out var v) ? v : defValue;
		}

		public ISharedPreferencesEditor Edit() => this;
		public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
		public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }

		public bool Commit()
		{
			lock (sync)
			{
				var map = Read();
				foreach (var c in changes)
					if (c.Value == null) map.Remove(c.Key); else map[c.Key] = c.Value;
				changes.Clear();
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				new XElement("map", map.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value))).Save(path);
				return true;
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ConfigChanges { Orientation = 0x80, Keyboard = 0x10, KeyboardHidden = 0x20, ScreenSize = 0x400 }

	public enum LaunchMode { Multiple = 0, SingleTask = 2 }

	public enum ScreenOrientation { SensorLandscape = 6 }

	[Flags]
	public enum PackageInfoFlags { MetaData = 0x80 }

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
		static XElement manifest;
		internal static XElement Manifest => manifest ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo
		{
			VersionCode = (int)Manifest.Attribute(Android + "versionCode"),
			VersionName = (string)Manifest.Attribute(Android + "versionName"),
		};

		public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags) =>
			intent.Action != null && Context.Services.ContainsKey(intent.Action) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
	}

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode;
		public string VersionName;
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public int Uid => 10000;
		public string LoadLabel(PackageManager pm) => (string)PackageManager.Manifest.Element("application").Attribute(PackageManager.Android + "label");
	}

	public class ResolveInfo : Java.Lang.Object { }

	public class ConfigurationInfo : Java.Lang.Object
	{
		public int ReqGlEsVersion => 0x20000;
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		static readonly string root = Path.Combine(AppContext.BaseDirectory, "Assets");

		public Stream Open(string fileName) => File.OpenRead(Path.Combine(root, fileName));

		public AssetFileDescriptor OpenFd(string fileName)
		{
			var path = Path.Combine(root, fileName);
			return new AssetFileDescriptor { FileDescriptor = new Java.IO.FileDescriptor(), Length = new FileInfo(path).Length };
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		public Java.IO.FileDescriptor FileDescriptor { get; internal set; }
		public long StartOffset => 0;
		public long Length { get; internal set; }
	}
}
