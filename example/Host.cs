// The Android host's part, for the start and the tests: it launches the MainLauncher activity as Android does,
// gives the GL surface its size, passes touches, the back button, pause and resume, and shows what the screen holds
// (the rows of a scrolled list where the scroll put them, without those it scrolled out of view).
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using velleza;
using Velleza;

namespace GinRummyExtra.Example
{
	public static class Host
	{
		public static void Launch(int width, int height)
		{
			var main = typeof(gin.GinGame).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			Application.Context.StartActivity(new Intent(Application.Context, main));
			while (GameActivity.I?.GameView == null) Thread.Sleep(10);
			GameActivity.I.GameView.SurfaceChanged(width, height);
		}

		public static T OnGame<T>(Func<T> work)
		{
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Threading.RunOnGameThread(() =>
				{
					try { result = work(); }
					catch (Exception e) { error = e; }
					done.Set();
				});
				if (!done.Wait(30000)) throw new TimeoutException("the game thread did not run");
			}
			if (error != null) throw new Exception("on the game thread", error);
			return result;
		}

		public static void OnGame(Action work) => OnGame(() => { work(); return true; });

		public static bool WaitFor(Func<bool> condition, int millis = 10000)
		{
			var until = DateTime.UtcNow.AddMilliseconds(millis);
			while (!OnGame(condition))
			{
				if (DateTime.UtcNow > until) return false;
				Thread.Sleep(20);
			}
			return true;
		}

		static void Touch(MotionEventActions action, float x, float y) =>
			GameActivity.I.GameView.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, 0));

		public static void Tap(float x, float y)
		{
			Touch(MotionEventActions.Down, x, y);
			OnGame(() => { });
			Touch(MotionEventActions.Up, x, y);
			OnGame(() => { });
		}

		public static void Drag(float x1, float y1, float x2, float y2)
		{
			Touch(MotionEventActions.Down, x1, y1);
			for (int i = 1; i <= 10; i++)
			{
				Thread.Sleep(20);
				Touch(MotionEventActions.Move, x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10);
			}
			Thread.Sleep(20);
			Touch(MotionEventActions.Up, x2, y2);
			OnGame(() => { });
		}

		public static void Back() => GameActivity.I.OnBackPressed();

		public static void Pause() => GameActivity.I.MoveTaskToBack(true);

		public static void Resume() => Application.Context.StartActivity(new Intent(Application.Context, GameActivity.I.GetType()));

		public static bool Type(string text) => OnGame(() =>
		{
			var manager = (Android.Views.InputMethods.InputMethodManager)Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
			var edit = (Android.Widget.TextView)manager.ServedView;
			if (edit == null) return false;
			edit.Text = text;
			edit.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
			return true;
		});

		public static void Push(string key, string value) =>
			Com.OneSignal.OneSignal.Current.Open(new System.Collections.Generic.Dictionary<string, object> { { key, value } });

		public static void Link(string url) =>
			Application.Context.StartActivity(new Intent(Application.Context, GameActivity.I.GetType()).SetData(Android.Net.Uri.Parse(url)));

		// the user turns the app's notifications on or off in Android's settings
		public static void Notifications(bool on) => Android.Support.V4.App.NotificationManagerCompat.Enabled = on;

		public static string Screen() => OnGame(() =>
		{
			var text = new StringBuilder();
			Show(Stage2D.I, 0, text);
			return text.ToString();
		});

		static void Show(Sprite2D sprite, int depth, StringBuilder text)
		{
			if (!sprite.Visible || sprite.Parent is ScrollView list && !InView(list, sprite)) return;
			// a scrolled list's view matrix holds its scroll for its rows; its own box is where it sits
			float ox = sprite.GetChildOffsetX(), oy = sprite.GetChildOffsetY();
			var a = sprite.LocalToGlobal(ox, oy);
			float x = a.x, y = a.y;
			var b = sprite.LocalToGlobal(ox + sprite.GetNaturalWidth(), oy + sprite.GetNaturalHeight());
			text.Append(' ', depth * 2).Append(sprite.GetType().Name);
			if (sprite.Name != null) text.Append(" \"").Append(sprite.Name).Append('"');
			text.AppendFormat(" [{0:0},{1:0} {2:0}x{3:0}]", Math.Min(x, b.x), Math.Min(y, b.y), Math.Abs(b.x - x), Math.Abs(b.y - y));
			if (sprite is Label label && !string.IsNullOrEmpty(label.Text)) text.Append(" \"").Append(label.Text).Append('"');
			text.AppendLine();
			for (var child = sprite.FirstChild; child != null; child = child.Next) Show(child, depth + 1, text);
		}

		// a list's row shows when it meets the list's box as the list draws it (ScrollView.DrawChildren)
		static bool InView(ScrollView list, Sprite2D row)
		{
			float x = list.GetChildOffsetX(), y = list.GetChildOffsetY();
			return row.Left + row.GetNaturalWidth() >= x && row.Top + row.GetNaturalHeight() >= y &&
				row.Left < x + list.GetNaturalWidth() && row.Top < y + list.GetNaturalHeight();
		}
	}
}
