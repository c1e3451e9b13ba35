using System.Text.RegularExpressions;
using calrario;
using calrario.model;
using gin.dialogs;
using GinRummyExtra.Example;
using velleza;
using Xunit;

namespace GinRummyExtra.Tests
{
	[Collection("app")]
	public class LoginTests
	{
		static int? Dialog() => Host.OnGame(() => Stage2D.I.GetChild<Connection>()?.Type.Value.ToInt());

		[Fact]
		public void GuestLoginReachesTheLobbyShowingThePlayersNameAndMoney()
		{
			long id = App.LoginAsGuest();
			string name;
			long money;
			lock (App.Server.Sync)
			{
				name = App.Server.Players[id].Name;
				money = App.Server.Players[id].Money;
			}
			string screen = Host.Screen();
			Assert.Matches("Label \"Nick\" .* \"" + name + "\"", screen);
			Assert.Matches("Label \"Money\" .* \"" + Regex.Escape(Host.OnGame(() => velleza.util.Format.moneyFormat(money))) + "\"", screen);
			App.Logout();
		}

		[Fact]
		public void ABannedLoginShowsItsErrorCode()
		{
			string device = Host.OnGame(() => Key.Value);
			lock (App.Server.Sync) App.Server.BannedDevices.Add(device);
			try
			{
				Host.OnGame(() => ((Calrario.Module.AuthModule)Stage2D.I.GetChildByNameRecursive("AuthModule")).GuestLogin());
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Connection>() != null), "no dialog");
				Assert.Equal((int)LoginError.Banned, Dialog());
				Assert.Contains("\"Login error -3\"", Host.Screen());
				Assert.IsType<gin.LoginScene>(Host.OnGame(() => Scene2D.currentScene));
			}
			finally
			{
				lock (App.Server.Sync) App.Server.BannedDevices.Remove(device);
				Host.OnGame(() => Connection.Close());
				Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Connection>() == null), "the dialog did not close");
			}
		}

		[Fact]
		public void ADroppedConnectionOpensTheConnectionDialogAndReconnects()
		{
			long id = App.LoginAsGuest();
			App.Server.Drop(id);
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Connection>() != null), "no dialog");
			Assert.Equal((int)LoginError.GameserverDc, Dialog());
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Connection>() == null && App.Online(id), 15000), "no reconnect");
			Assert.IsType<gin.LobbyScene>(Host.OnGame(() => Scene2D.currentScene));
			App.Logout();
		}

		// from the login scene, the Facebook login as its button does, until the lobby shows; the player's id
		static long FacebookLogin()
		{
			Host.OnGame(() => ((Calrario.Module.AuthModule)Stage2D.I.GetChildByNameRecursive("AuthModule")).FacebookLogin());
			Assert.True(Host.WaitFor(() => Scene2D.currentScene is gin.LobbyScene && GlobalModel.myNick != null, 20000), "the lobby did not show");
			return Host.OnGame(() => GlobalModel.myId);
		}

		[Fact]
		public void AFacebookPlayerKilledByTheServerReconnectsWithoutANewToken()
		{
			long id = FacebookLogin();
			App.Server.Kill(id);
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Connection>()?.Type.Value.ToInt() == (int)LoginError.NetworkKilled), "no dialog");
			// a button takes no touch while it animates in
			Assert.True(Host.WaitFor(() => App.Shown("ReconnectButton") && !Animation.IsAnimating(App.Named("ReconnectButton"))), "no reconnect button");
			App.Tap("ReconnectButton");
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Connection>() == null && App.Online(id), 15000), "no reconnect: " + Dialog());
			Assert.Equal(id, Host.OnGame(() => GlobalModel.myId));
			App.Logout();
		}

		// the login asks public_profile and user_friends: a permission never asked is no access
		[Fact]
		public void AFacebookLoginHasAccessToTheAskedPermissionsOnly()
		{
			FacebookLogin();
			Assert.True(Host.OnGame(() => Plugin.Facebook.FbHelper.HasAccessTo("user_friends")));
			Assert.False(Host.OnGame(() => Plugin.Facebook.FbHelper.HasAccessTo("user_photos")));
			App.Logout();
		}

		[Fact]
		public void APingTheServerLeavesUnansweredMarksTheNetworkSlow()
		{
			App.LoginAsGuest();
			try
			{
				Assert.False(Host.OnGame(() => calrario.net.GameNetwork.I.isNetworkSlow));
				App.Server.Lag = 17000;
				Assert.True(Host.WaitFor(() => calrario.net.GameNetwork.I.isNetworkSlow, 35000), "not marked slow");
			}
			finally
			{
				App.Server.Lag = 0;
				App.Logout();
			}
		}
	}
}
