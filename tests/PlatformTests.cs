using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GinRummyExtra.Example;
using velleza;
using velleza.net;
using Xunit;

namespace GinRummyExtra.Tests
{
	[Collection("app")]
	public class PlatformTests
	{
		const string Body = "hello ş";

		// a loopback HTTP listener answering `count` requests with `status` and Body; it keeps each request line and body
		static int Listen(int status, int count, List<string> requests)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task.Run(() =>
			{
				for (int i = 0; i < count; i++)
					using (var client = listener.AcceptTcpClient())
					using (var stream = client.GetStream())
					{
						var reader = new StreamReader(stream, Encoding.ASCII);
						lock (requests) requests.Add(reader.ReadLine());
						int length = 0;
						for (string line; (line = reader.ReadLine()) != ""; )
							if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15));
						var form = new char[length];
						reader.ReadBlock(form, 0, length);
						if (length > 0) lock (requests) requests.Add(new string(form));
						var body = Encoding.UTF8.GetBytes(Body);
						var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " X\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
						stream.Write(head, 0, head.Length);
						stream.Write(body, 0, body.Length);
					}
				listener.Stop();
			});
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		// Http.load's answer and the thread its callback ran on
		static (T, int) Load<T>(string url, Dynamic args = null, bool post = false)
		{
			var done = new TaskCompletionSource<(T, int)>();
			Http.load<T>(url, r => done.SetResult((r, Environment.CurrentManagedThreadId)), args, post);
			Assert.True(done.Task.Wait(10000), "no callback");
			return done.Task.Result;
		}

		[Fact]
		public void StorageKeepsADynamicAcrossAReloadOfThePreferences()
		{
			var saved = new Dynamic { { "id", 5000000000L }, { "rate", 1.5 }, { "shown", true }, { "text", "a \"b\" <c> & d\\e\nş" }, { "days", new List<object> { 1, 2 } }, { "none", null } };
			Host.OnGame(() => { Storage.Save("p1.rate", saved); Storage.Save("p1.zero", 0); });
			Assert.Contains("p1.rate", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("ANDROID_APP_DATA"), "shared_prefs", "velleza.xml")));
			Assert.Equal(saved.ToString(), Host.OnGame(() => Storage.Load<Dynamic>("p1.rate")).ToString());
			Assert.Equal(0, Host.OnGame(() => Storage.Load("p1.zero", -1)));

			Host.OnGame(() => { Storage.Delete("p1.rate"); Storage.Delete("p1.zero"); });
			Assert.Equal(-1, Host.OnGame(() => Storage.Load("p1.zero", -1)));
			Assert.Null(Host.OnGame(() => Storage.Load<Dynamic>("p1.rate")));
		}

		// a `//host` URL, the params added to its query, a byte[] body; the callbacks come on the game thread
		[Fact]
		public void HttpLoadGetsABodyFromALoopbackListenerOnTheGameThread()
		{
			var requests = new List<string>();
			int port = Listen(200, 2, requests);
			int game = Host.OnGame(() => Environment.CurrentManagedThreadId);
			Assert.Equal((Body, game), Load<string>("//127.0.0.1:" + port + "/api/x?v=1", new Dynamic { { "a", "b c&d" }, { "none", null }, { "f", 1.5 } }));
			var (bytes, thread) = Load<byte[]>("http://127.0.0.1:" + port + "/img.png");
			Assert.Equal(Encoding.UTF8.GetBytes(Body), bytes);
			Assert.Equal(game, thread);
			Assert.Equal(new[] { "GET /api/x?v=1&a=b%20c%26d&f=1.5 HTTP/1.1", "GET /img.png HTTP/1.1" }, requests);
		}

		[Fact]
		public void HttpLoadGivesNullFromARefusedPortAndAnErrorStatus()
		{
			var closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int refused = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			int game = Host.OnGame(() => Environment.CurrentManagedThreadId);
			Assert.Equal((null, game), Load<string>("//127.0.0.1:" + refused + "/api/x"));
			Assert.Equal((null, game), Load<string>("//127.0.0.1:" + Listen(404, 1, new List<string>()) + "/api/x"));
		}

		// with the post flag the params go as a form in a POST's body, not in the URL
		[Fact]
		public void HttpLoadPostsItsParamsAsAForm()
		{
			var requests = new List<string>();
			int port = Listen(200, 1, requests);
			Assert.Equal(Body, Load<string>("//127.0.0.1:" + port + "/api/x", new Dynamic { { "a", "b c" }, { "f", 1.5 } }, true).Item1);
			Assert.Equal(new[] { "POST /api/x HTTP/1.1", "a=b%20c&f=1.5" }, requests);
		}

		// a second Show while the keyboard dialog is open: the typed text goes to the second caller;
		// Back on a number field's hidden keyboard is the field's cancel, not its success
		[Fact]
		public void TheKeyboardAnswersTheLastShowAndBackOnANumberFieldCancels()
		{
			var seen = new List<string>();
			Host.OnGame(() =>
			{
				Keyboard.Show(() => seen.Add("first"));
				Keyboard.Show(() => seen.Add(Keyboard.Canceled ? "cancel" : Keyboard.Text));
			});
			Assert.True(Host.Type("abc"));
			Assert.True(Host.WaitFor(() => seen.Count > 0 && !Keyboard.Visible), "no answer");
			var field = Host.OnGame(() =>
			{
				var f = new TextField { Type = 1, Face = "regular", Size = 40, Text = "100" };
				f.OnSuccess = _ => seen.Add("success");
				f.OnCancel = _ => seen.Add("cancel");
				Scene2D.currentScene.AddChild(f);
				return f;
			});
			try
			{
				App.Tap(() => field);
				Assert.True(Host.WaitFor(() => Keyboard.Visible), "no keyboard");
				Host.OnGame(() => ((Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService))
					.ServedView.OnKeyPreIme(Android.Views.Keycode.Back, new Android.Views.KeyEvent()));
				Assert.True(Host.WaitFor(() => seen.Count > 1 && !Keyboard.Visible), "no answer");
			}
			finally { Host.OnGame(() => field.RemoveSelf()); }
			Assert.Equal(new[] { "abc", "cancel" }, Host.OnGame(() => seen.ToArray()));
		}
	}
}
