using System;
using System.IO;
using System.Runtime.CompilerServices;
using GinRummyExtra.Example;
using StandIn;
using velleza;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GinRummyExtra.Tests
{
	// The program as the host starts it: the stand-in server on loopback, the stored __api_url__ pointing at it,
	// then the MainLauncher activity at 1440x960. One app per test run, shared by the "app" collection.
	public sealed class App
	{
		public static readonly StandInServer Server = new StandInServer();

		[ModuleInitializer]
		internal static void DataFolder()
		{
			var data = Path.Combine(Path.GetTempPath(), "gre-tests-" + Environment.ProcessId);
			if (Directory.Exists(data)) Directory.Delete(data, true);
			Environment.SetEnvironmentVariable("ANDROID_APP_DATA", data);
		}

		public App()
		{
			Server.Start(0, 0);
			Storage.Save("__api_url__", Server.ApiUrl);
			Host.Launch(1440, 960);
			Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LoginScene, 20000), "the login scene did not show");
		}
	}

	[CollectionDefinition("app")]
	public class AppCollection : ICollectionFixture<App> { }
}
