using GinRummyExtra.Example;
using velleza;
using Velleza;
using Xunit;

namespace GinRummyExtra.Tests
{
	[Collection("app")]
	public class StartTests
	{
		[Fact]
		public void TheLauncherStartsTheGameToTheLoginScene()
		{
			Assert.IsType<gin.LoginScene>(Host.OnGame(() => Scene2D.currentScene));
			Assert.Contains("Label \"GuestButton\"", Host.Screen());
		}

		[Fact]
		public void BackOnTheLoginSceneIsLeftToTheActivity()
		{
			Assert.False(Host.OnGame(() => GameActivity.Game.BackPressed()));
		}
	}
}
