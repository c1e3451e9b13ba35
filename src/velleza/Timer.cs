using System;
using System.Collections.Generic;

namespace velleza
{
	public class Timer
	{
		private static List<Timer> _timers = new List<Timer>();

		public Action run;
		private int _interval;
		private bool _repeat;
		private bool _stopped;
		private long _next;

		public Timer(int ms, bool repeat = true)
		{
			_interval = ms;
			_repeat = repeat;
			_next = Platform.GetActualTimer() + ms;
			lock (_timers) _timers.Add(this);
		}

		public void stop()
		{
			_stopped = true;
			lock (_timers) _timers.Remove(this);
		}

		public static Timer delay(Action f, int ms)
		{
			return new Timer(ms, false) { run = f };
		}

		public static void ProcessTimers()
		{
			long now = Platform.GetActualTimer();
			List<Timer> due;
			lock (_timers) due = _timers.FindAll(t => now >= t._next);
			foreach (var t in due) {
				if (t._stopped) continue;
				if (t._repeat) t._next = now + Math.Max(1, t._interval); else t.stop();
				if (t.run != null) t.run();
			}
		}
	}
}
