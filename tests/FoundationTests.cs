using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Thread = System.Threading.Thread;
using calrario.net;
using GinRummyExtra.Example;
using velleza;
using velleza.binding;
using velleza.util;
using Timer = velleza.Timer;
using Xunit;

namespace GinRummyExtra.Tests
{
	// Script and Timer state is the game thread's: those tests run there through Host.OnGame.
	[Collection("app")]
	public class FoundationTests
	{
		class Wallet : Sprite2D, IBindingContext
		{
			public Binding Money = new Binding(1234);
		}

		static byte[] Frame(ByteArray bytes) => bytes.Buffer.Take(bytes.Length).ToArray();

		// as BaseNetwork reads a frame: the u16 length, then one value
		static object Decode(byte[] frame)
		{
			var input = new ByteArray(frame);
			Assert.Equal(frame.Length - 2, input.readShort());
			return new Codec().decode(input);
		}

		[Fact]
		public void CodecWritesThePingAndLoginPacketsToTheWireBytesAndReadsThemBack()
		{
			var codec = new Codec();
			Assert.Equal("00-05-04-01-81-63-D4", BitConverter.ToString(Frame(codec.encode(new Dynamic { { "c", 201 } }))));
			var login = Frame(codec.encode(new Dynamic { { "c", 0 }, { "player", 123456L }, { "session", "abc" }, { "mk", "K" }, { "list", -1 }, { "extra", null }, { "device", 1 } }));
			Assert.Equal("00 3D 04 07 81 63 0B 86 70 1C 11 09 15 02 00 00 01 E2 40 87 73 16 00 00 1A 1C 1D 09 02 61 62 63 82 6D 06 09 00 4B 84 6C 05 1F 18 00 FF FF FF FF 85 65 1D 11 17 04 08 86 64 01 12 0D 07 01 0C",
				BitConverter.ToString(login).Replace('-', ' '));
			Assert.Equal("{\"c\":0,\"player\":123456,\"session\":\"abc\",\"mk\":\"K\",\"list\":-1,\"extra\":null,\"device\":1}", Decode(login).ToString());
		}

		// number sizes at their limits, UTF8/UTF strings at the 255/256-byte limit, and a key met again in a nested object
		[Fact]
		public void CodecRoundTripsEveryWireTypeAtItsLimits()
		{
			var sent = new Dynamic
			{
				{ "n", 244 }, { "short", 245 }, { "int", 65535 }, { "neg", -2 }, { "long", 1L << 40 }, { "cut", 2.9 },
				{ "empty", "" }, { "utf8", "a" + new string('ş', 127) }, { "utf", new string('ş', 128) },
				{ "yes", true }, { "no", false }, { "none", null },
				{ "list", new List<object> { 1, "x", new Dynamic { { "n", 3 } } } },
			};
			var back = (Dynamic)Decode(Frame(new Codec().encode(sent)));
			sent["cut"] = 2;
			Assert.Equal(sent.ToString(), back.ToString());
			Assert.IsType<long>(back["long"]);
		}

		// the row holds no Money: the script finds it in the nearest context up the parents
		[Fact]
		public void AScriptWithAFormatterFollowsItsBinding()
		{
			var (before, after, bindings) = Host.OnGame(() =>
			{
				var wallet = new Wallet();
				var row = new Sprite2D();
				wallet.AddChild(row);
				var script = Script.compile("{Money|'money'}");
				var first = script.eval(row, null, null);
				wallet.Money.Value = 5000000;
				return (first, script.eval(row, null, null), script.bindings);
			});
			Assert.Equal(("$1,234", "$5,000,000"), (before, after));
			Assert.Equal(new[] { "Money" }, bindings);
		}

		[Fact]
		public void ADelayFiresOnceWhenItsTimeHasPassed()
		{
			int fired = 0;
			long at = 0;
			var (start, early) = Host.OnGame(() =>
			{
				long now = Platform.GetActualTimer();
				Timer.delay(() => { fired++; at = Platform.GetActualTimer(); }, 100);
				Timer.ProcessTimers();
				return (now, fired);
			});
			Assert.Equal(0, early);
			Assert.True(Host.WaitFor(() => fired == 1, 2000));
			Assert.True(at - start >= 100);
			Thread.Sleep(200);
			Assert.Equal(1, Host.OnGame(() => fired));
		}

		[Fact]
		public void ARepeatingTimerRunsUntilStoppedEvenByATimerDueInTheSamePass()
		{
			int runs = 0;
			var repeating = Host.OnGame(() => new Timer(10) { run = () => runs++ });
			Assert.True(Host.WaitFor(() => runs >= 3, 2000));
			int stoppedAt = Host.OnGame(() => { repeating.stop(); return runs; });
			Thread.Sleep(100);
			Assert.Equal(stoppedAt, Host.OnGame(() => runs));

			Assert.False(Host.OnGame(() =>
			{
				bool ran = false;
				Timer victim = null;
				Timer.delay(() => victim.stop(), 0);
				victim = new Timer(0) { run = () => ran = true };
				Timer.ProcessTimers();
				victim.stop();
				return ran;
			}));
		}

		// English groups with ',' and marks the fraction with '.'; a minus is no digit group; a comma culture changes neither
		[Fact]
		public void NumbersAreGroupedWithTheirFractionAndSignWhateverTheCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal(("1,234.5", "-123,456"), (Format.numberFormat(1234.5), Format.numberFormat(-123456)));
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		// lists of plain values and of lists come back whole; removing the last item leaves later additions reachable
		[Fact]
		public void JsonListsAndTheLinkedListKeepTheirItems()
		{
			Assert.Equal(new List<string> { "a", "b" }, JsonModel.Deserialize<List<string>>(Json.parse("[\"a\",\"b\"]")));
			Assert.Equal(new List<List<int>> { new List<int> { 1, 2 }, new List<int> { 3 } }, JsonModel.Deserialize<List<List<int>>>(Json.parse("[[1,2],[3]]")));

			var list = new SingleLinkedList<LinkedListItem>();
			LinkedListItem first = new LinkedListItem(), last = new LinkedListItem(), added = new LinkedListItem();
			list.addItem(first);
			list.addItem(last);
			list.iterateItems();
			list.nextItem();
			list.nextItem(true);
			list.addItem(added);
			Assert.Same(added, list.head.next);
		}
	}
}
