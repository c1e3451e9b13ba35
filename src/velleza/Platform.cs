using System;
using System.Diagnostics;

namespace velleza
{
	public static class Platform
	{
		private static Stopwatch _clock = Stopwatch.StartNew();

		public static float GameTime;
		public static bool Paused;
		public static long ResumedAt;

		public static long RealTime { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

		public static int GetTimer() { return (int)_clock.ElapsedMilliseconds; }

		public static long GetActualTimer() { return _clock.ElapsedMilliseconds; }

		public static void Pause(Game game)
		{
			Paused = true;
			game.Pause();
		}

		public static void Resume(Game game)
		{
			Paused = false;
			ResumedAt = RealTime;
			game.Resume();
		}

		public static void Tick(Game game, bool render)
		{
			GameTime = GetTimer();
			game.Update();
			if (render) game.Render();
			Velleza.GameActivity.I.GameView.RequestRender();
		}
	}
}
