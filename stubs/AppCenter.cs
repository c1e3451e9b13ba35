// Stands in for Microsoft.AppCenter with Analytics and Crashes: takes the calls and keeps nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static void Start(string appSecret, params Type[] services) { }
		public static void SetUserId(string userId) { }
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public class Analytics
	{
		public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public class Crashes
	{
		public static void TrackError(Exception exception, IDictionary<string, string> properties = null) { }
	}
}
