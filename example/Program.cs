// The start: the Android host's part. Options: --size WxH (1440x960), --api <url> (the stored __api_url__ setting).
// Standard input: tap x y | drag x1 y1 x2 y2 | back | pause | resume | type text | push key value | link url |
// notifications on|off | screen | quit
using System;
using System.Globalization;
using System.Linq;

namespace GinRummyExtra.Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int width = 1440, height = 960;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--size")
				{
					var size = args[++i].Split('x');
					width = int.Parse(size[0]);
					height = int.Parse(size[1]);
				}
				else if (args[i] == "--api") velleza.Storage.Save("__api_url__", args[++i]);
			}
			Host.Launch(width, height);
			Console.WriteLine("started at " + width + "x" + height);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (word.Length == 0) continue;
				switch (word[0])
				{
					case "type":
						if (!Host.Type(line.Trim().Length > 4 ? line.Trim().Substring(5) : "")) Console.WriteLine("no text field is open");
						continue;
					case "push" when word.Length >= 3: Host.Push(word[1], word[2]); continue;
					case "link" when word.Length >= 2: Host.Link(word[1]); continue;
					case "notifications" when word.Length >= 2: Host.Notifications(word[1] == "on"); continue;
				}
				// a word where a number goes leaves no numbers, so the command prints the usage line
				var n = word.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
				if (n.Any(float.IsNaN)) n = new float[0];
				switch (word[0])
				{
					case "tap" when n.Length >= 2: Host.Tap(n[0], n[1]); break;
					case "drag" when n.Length >= 4: Host.Drag(n[0], n[1], n[2], n[3]); break;
					case "back": Host.Back(); break;
					case "pause": Host.Pause(); break;
					case "resume": Host.Resume(); break;
					case "screen": Console.Write(Host.Screen()); break;
					case "quit": return;
					default: Console.WriteLine("tap x y | drag x1 y1 x2 y2 | back | pause | resume | type text | push key value | link url | notifications on|off | screen | quit"); break;
				}
			}
		}
	}
}
