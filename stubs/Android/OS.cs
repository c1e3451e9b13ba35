// Stands in for Mono.Android's Android.OS, Android.Runtime, Android.Util, Android.Provider and Android.Net: the device's identity and small services.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Android.OS
{
	public enum BuildVersionCodes { Kitkat = 19, O = 26, Q = 29 }

	public static class Build
	{
		public static string Board => "stub";
		public static string Brand => "stub";
		public static string CpuAbi => RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
		public static string Device => "stub";
		public static string Display => Environment.OSVersion.VersionString;
		public static string Fingerprint => "stub/stub/stub:10/" + Id + "/1:" + Type + "/" + Tags;
		public static string Host => Environment.MachineName;
		public static string Id => "STUB";
		public static string Manufacturer => "stub";
		public static string Model => "Android stand-in";
		public static string Product => "stub";
		public static string Serial => "unknown";
		public static string Tags => "release-keys";
		public static string Type => "user";
		public static string User => Environment.UserName;

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		public void PutString(string key, string value) => map[key] = value;
		public void PutInt(string key, int value) => map[key] = new Java.Lang.Integer(value);
		public void PutStringArrayList(string key, IList<string> value) => map[key] = value;
		public void PutParcelable(string key, object value) => map[key] = value;
		public bool ContainsKey(string key) => map.ContainsKey(key);
		public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
		public string GetString(string key) => Get(key) as string;
		public IList<string> GetStringArrayList(string key) => Get(key) as IList<string>;
		public object GetParcelable(string key) => Get(key);
	}

	public interface IBinder { }

	public class Binder : Java.Lang.Object, IBinder { }

	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long milliseconds) { }
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime() => Environment.TickCount64;
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public static class JavaObjectExtensions
	{
		public static T JavaCast<T>(this Java.Lang.Object instance) where T : Java.Lang.Object => (T)instance;
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Verbose(string tag, string msg)
		{
			System.Diagnostics.Debug.WriteLine("V/" + tag + ": " + msg);
			return 0;
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			public static string GetString(Android.Content.ContentResolver resolver, string name) =>
				name == AndroidId ? Android.Content.Context.Kept(AndroidId, () => Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant()) : null;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		readonly System.Uri uri;
		Uri(string text) { this.text = text; System.Uri.TryCreate(text, UriKind.Absolute, out uri); }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public string Host => string.IsNullOrEmpty(uri?.Host) ? null : uri.Host;
		public string Query => string.IsNullOrEmpty(uri?.Query) ? null : System.Uri.UnescapeDataString(uri.Query.Substring(1));
		public override string ToString() => text;
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		public WifiInfo ConnectionInfo { get; } = new WifiInfo();
	}

	public class WifiInfo : Java.Lang.Object
	{
		public string MacAddress => "02:00:00:00:00:00";
	}
}
