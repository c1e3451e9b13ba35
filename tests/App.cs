using System;
using System.IO;
using System.Runtime.CompilerServices;
using Calrario.Module;
using calrario.model;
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

		// from the login scene, the guest login as its button does, until the lobby shows with ME filled; the player's id
		public static long LoginAsGuest()
		{
			Host.OnGame(() => ((AuthModule)Stage2D.I.GetChildByNameRecursive("AuthModule")).GuestLogin());
			Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene && GlobalModel.myNick != null, 20000), "the lobby did not show");
			return Host.OnGame(() => GlobalModel.myId);
		}

		// back to the login scene as the logout button does, until the server has let the connection go
		public static void Logout()
		{
			long id = Host.OnGame(() => GlobalModel.myId);
			Host.OnGame(() => new AuthModule().Logout());
			Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LoginScene && !Online(id)), "the login scene did not show");
		}

		public static bool Online(long player)
		{
			lock (Server.Sync) return Server.Players[player].Online;
		}

		// on the server's state, under its lock
		public static T OnServer<T>(Func<T> read)
		{
			lock (Server.Sync) return read();
		}

		public static void OnServer(Action work)
		{
			lock (Server.Sync) work();
		}

		// on the game thread (in Host.OnGame or Host.WaitFor): the named sprite, the text of the named label,
		// and whether the named sprite and all above it are visible
		public static Sprite2D Named(string name) => Stage2D.I.GetChildByNameRecursive(name);
		public static string Label(string name) => (Named(name) as Label)?.Text;
		public static bool Shown(string name)
		{
			for (var s = Named(name); s != null; s = s.Parent) if (!s.Visible) return false;
			return Named(name) != null;
		}

		// the table scene when it is the current one, and the table's model
		public static gin.table.TableScene Scene => Scene2D.currentScene as gin.table.TableScene;
		public static gin.model.GinTableModel Model => (gin.model.GinTableModel)GlobalModel.tableModel;

		// from the test, not the game thread (Host.OnGame there waits on itself): the text of the named label
		public static string Text(string name) => Host.OnGame(() => Label(name));

		// from the test: a touch down and up at the middle of the sprite, found on the game thread
		public static void Tap(Func<Sprite2D> find)
		{
			var (x, y) = Host.OnGame(() =>
			{
				var b = find();
				Assert.True(b != null, "nothing to tap");
				var p = b.LocalToGlobal(b.GetNaturalWidth() / 2, b.GetNaturalHeight() / 2);
				return (p.x, p.y);
			});
			Host.Tap(x, y);
		}

		public static void Tap(string name) => Tap(() => Named(name));
	}

	[CollectionDefinition("app")]
	public class AppCollection : ICollectionFixture<App> { }
}
