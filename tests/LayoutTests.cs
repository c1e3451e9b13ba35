using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Calrario.Module;
using gin.dialogs;
using GinRummyExtra.Example;
using velleza;
using velleza.binding;
using Xunit;

namespace GinRummyExtra.Tests
{
	// Layouts built by XmlLoader with the game's own classes: bound labels, list rows, buttons, dialogs.
	[Collection("app")]
	public class LayoutTests
	{
		const string Row = "tests/bonus.row.xml";
		const string Layout = @"<ClaimableBonusModule Tag='Tests:Bonuses' Xml='" + Row + @"'>
			<Label Name='Status' Face='regular' Size='30' Text='{ClaimBonusBinding}'/>
			<Group2D Name='Container' Y='100'/>
			<Label Name='ClaimButton' Face='regular' Size='40' Text='Claim' Position='600,600'>
				<ButtonBehaviour Click=""{call('velleza.binding.Binding', 'DispatchByTag', 'ClaimableBonus:Claim', 'Claimed')}""/>
			</Label>
		</ClaimableBonusModule>";

		static void Pointer(int action, float x, float y) => Host.OnGame(() => Input.dispatchPointer(action, x, y));

		[Fact]
		public void ALayoutBindsItsLabelFillsItsListAndRunsItsButton()
		{
			var module = Host.OnGame(() =>
			{
				XmlLoader.XMLCACHE[Row] = Xml.Parse("<Label Face='regular' Size='30' Text='{$}'/>", false);
				var m = (ClaimableBonusModule)XmlLoader.loadFromString(Layout);
				Scene2D.currentScene.AddChild(m);
				return m;
			});
			try
			{
				Host.OnGame(() =>
				{
					var status = module.GetChildByName<Label>("Status");
					Binding.DispatchByTag(ClaimableBonusModule.ClaimTag, "Ready");
					Assert.Equal("Ready", status.Text);
					module.ClaimBonusBinding.Value = "Set";
					Assert.Equal("Set", status.Text);

					Assert.Same(module.GetChildByName("Container"), module.Container);
					Binding.DispatchByTag("Tests:Bonuses", new List<long> { 100, 250, 500 });
					var rows = new List<string>();
					for (var row = module.Container.FirstChild; row != null; row = row.Next)
						rows.Add(((Label)row).Text);
					Assert.Equal(new[] { "100", "250", "500" }, rows);
					module.ListBinding.Value = new List<long>();
					Assert.Equal(0, module.Container.NumChildren);
				});
				Pointer(Input.PointerDown, 600, 600);
				Pointer(Input.PointerUp, 600, 600);
				Assert.Equal("Claimed", Host.OnGame(() => module.GetChildByName<Label>("Status").Text));
			}
			finally
			{
				Host.OnGame(() =>
				{
					module.RemoveSelf();
					XmlLoader.XMLCACHE.Remove(Row);
				});
			}
		}

		[Fact]
		public void APromptOpensWithItsMessageAndClosesByItsAnimation()
		{
			var prompt = Host.OnGame(() =>
			{
				Prompt.Open(PromptMessage.NotYourTurn);
				return Stage2D.I.GetChild<Prompt>();
			});
			Assert.NotNull(prompt);
			Assert.Equal("It is not your turn", Host.OnGame(() => ((Label)prompt.Message).Text));
			Assert.Contains("Label \"Message\"", Host.Screen());
			Host.OnGame(() => Prompt.Close());
			Assert.True(Host.WaitFor(() => Stage2D.I.GetChild<Prompt>() == null, 3000));
		}

		[Theory]
		[InlineData("{A - 1}", "4")]
		[InlineData("{'Login error ' + A}", "Login error 5")]
		[InlineData("{M|'money'}", "$1,234,567")]
		[InlineData("{switch(T, 1, 'one', 2, 'two', 'other')}", "two")]
		[InlineData("{switch(T, 1, 'one', 'other')}", "other")]
		[InlineData("{A > 3 ? 'big' : 'small'}", "big")]
		[InlineData("{A ?? 'shown'}", "shown")]
		[InlineData("{B ?? 'shown'}", null)]
		[InlineData("{(A + 1) * 2 == 12 and !B}", "True")]
		[InlineData("{Items.Count}", "2")]
		public void ScriptsComputeWhatTheLayoutsWrite(string code, string expected)
		{
			var ctx = new Dynamic { ["A"] = 5, ["B"] = 0, ["M"] = 1234567, ["T"] = 2, ["Items"] = new List<object> { 1, 2 } };
			Assert.Equal(expected, Host.OnGame(() => Script.compile(code).eval(ctx, null, null)?.ToString()));
		}

		[Fact]
		public void TheLoaderConvertsColoursEnumsPositionsAndHandlers()
		{
			Host.OnGame(() =>
			{
				var label = (Label)XmlLoader.loadFromString("<Label Color='#f00' Snap='BottomRight' Position='10,-20' Visible='false' Depth='5' Alpha='0.5' HAlign='1'/>");
				Assert.Equal((0xffff0000u, UISprite.SnapEnum.BottomRight, 10f, -20f, false, 5, 0.5f, 1),
					(label.Color, label.Snap, label.X, label.Y, label.Visible, label.Depth, label.Alpha, label.HAlign));
				Assert.Equal(0x80ff0000u, ((Label)XmlLoader.loadFromString("<Label Color='#80ff0000'/>")).Color);
				var group = (velleza.layout.Group2D)XmlLoader.loadFromString("<Group2D Align='Center' Pivot='0,1' OnClick=\"{@sender.Name = 'clicked'}\"/>");
				Assert.Equal((UISprite.AlignEnum.Center, 0f, 1f), (group.Align, group.PivotX, group.PivotY));
				group.OnClick(group);
				Assert.Equal("clicked", group.Name);
			});
		}

		[Fact]
		public void ListRowsSeeTheirIndexKeyAndCount()
		{
			Host.OnGame(() =>
			{
				XmlLoader.XMLCACHE[Row] = Xml.Parse("<Label Text=\"{@index + ' ' + @key + '=' + $ + ' of ' + @count + (@first ? ' first' : '') + (@last ? ' last' : '')}\"/>", false);
				try
				{
					var rows = new UISprite();
					var list = new ListBinding { Container = rows, XmlPath = Row, Value = new Map<string, object> { ["a"] = 1, ["b"] = 2 } };
					Assert.Equal(new[] { "0 a=1 of 2 first", "1 b=2 of 2 last" }, Texts(rows));
					var items = new List<object> { "x" };
					list.Value = items;
					items.Add("y");
					list.Value = items;
					Assert.Equal(new[] { "0 =x of 2 first", "1 =y of 2 last" }, Texts(rows));
				}
				finally { XmlLoader.XMLCACHE.Remove(Row); }
			});
		}

		static string[] Texts(Sprite2D rows)
		{
			var texts = new List<string>();
			for (var row = rows.FirstChild; row != null; row = row.Next)
				texts.Add(((Label)row).Text);
			return texts.ToArray();
		}

		[Fact]
		public void TagsAndStaticBindingsDoNotKeepWhatTheyServeAlive()
		{
			var (binding, label) = Host.OnGame(() => Unreferenced());
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Assert.False(binding.IsAlive);
			Assert.False(label.IsAlive);
			Host.OnGame(() =>
			{
				Binding.DispatchByTag("Tests:Weak", 1);
				Prompt.PlayerNick.Value = null;
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static (WeakReference, WeakReference) Unreferenced()
		{
			var binding = new Binding(null, "Tests:Weak");
			var prompt = XmlLoader.loadFromString("<Prompt><Label Text='{PlayerNick}'/></Prompt>");
			Prompt.PlayerNick.Value = "Nick";
			Assert.Equal("Nick", ((Label)prompt.FirstChild).Text);
			return (new WeakReference(binding), new WeakReference(prompt.FirstChild));
		}

		[Fact]
		public void AGroupLaysOutAndStretchesOnlyTheChildrenAfterItsBackground()
		{
			Host.OnGame(() =>
			{
				foreach (var vertical in new[] { false, true })
				{
					velleza.layout.Group2D group = vertical
						? new velleza.layout.VGroup { HasBackground = true, StretchZero = true, Height = 300 }
						: new velleza.layout.HGroup { HasBackground = true, StretchZero = true, Width = 300 };
					group.AddChild(new UISprite());
					group.InvalidateContentIfRequired();
					var size = new UISprite { Width = 100, Height = 100 };
					var zero = new UISprite();
					foreach (var child in new[] { new UISprite { Width = 100, Height = 100, Hidden = true }, size, zero })
						group.AddChild(child);
					group.InvalidateContentIfRequired();
					Assert.Equal((0f, 100f, 200f), vertical ? (size.Top, zero.Top, zero.Height) : (size.Left, zero.Left, zero.Width));
				}
			});
		}

		[Fact]
		public void A3DGroupComposesItsRotationWithoutAParentAndUnderATransformParent()
		{
			Host.OnGame(() =>
			{
				var matrix = typeof(velleza.layout.Group3D).GetField("Matrix", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				foreach (var group in new[] { new velleza.layout.Group3D { RotationY = 30 }, new velleza.layout.Group3D { RotationY = 30, TransformParent = Stage2D.I } })
				{
					Assert.Same(group.GetWorldMatrix(), group.GetWorldMatrix());
					Assert.NotEqual(new velleza.geom.Matrix3D().raw, ((velleza.geom.Matrix3D)matrix.GetValue(group)).raw);
				}
			});
		}

		// a minus takes one operand; and/or leave their right side unrun once the left decides; a block may end in ';';
		// a script or list row that fails leaves no key or sender behind for the next script
		[Fact]
		public void ScriptsNegateShortCircuitEndBlocksAndCleanUpAfterAFailure()
		{
			Host.OnGame(() =>
			{
				var ctx = new Dynamic { ["A"] = 2, ["B"] = new Binding(0), ["Zero"] = 0 };
				Assert.Equal(1f, Script.compile("{-A + 3}").eval(ctx, null, null));
				Assert.Equal(false, Script.compile("{false and (B = 1)}").eval(ctx, null, null));
				Assert.Equal(true, Script.compile("{true or (B = 2)}").eval(ctx, null, null));
				Assert.Equal(0, ((Binding)ctx["B"]).Value);
				Assert.Equal(4f, Script.compile("{B = 3; B + 1;}").eval(ctx, null, null));
				Assert.ThrowsAny<Exception>(() => Script.compile("{1 % Zero}").eval(ctx, "k", new Sprite2D()));
				XmlLoader.XMLCACHE[Row] = Xml.Parse("<Label Text='{1 % $}'/>", false);
				try
				{
					Assert.ThrowsAny<Exception>(() => new ListBinding { Container = new UISprite(), XmlPath = Row, Value = new Map<string, object> { ["a"] = 0 } });
				}
				finally { XmlLoader.XMLCACHE.Remove(Row); }
				Assert.Equal((null, null), (Script.compile("{@key}").eval(ctx, null, null), Script.compile("{@sender}").eval(ctx, null, null)));
			});
		}

		class Rows : UISprite, IBindingContext
		{
			public string Title = "Friends";
			public Label First;
		}

		// a row with no item of its own reads the list's context, and a named row goes into its field
		[Fact]
		public void ARowIsBuiltUnderItsListSoItsBindingsAndNameReachTheListsContext()
		{
			Host.OnGame(() =>
			{
				XmlLoader.XMLCACHE[Row] = Xml.Parse("<Label Name='First' Text='{Title}'/>", false);
				try
				{
					var rows = new Rows();
					new ListBinding { Container = rows, XmlPath = Row, Value = new List<object> { null } };
					Assert.Equal("Friends", ((Label)rows.FirstChild).Text);
					Assert.Same(rows.FirstChild, rows.First);
				}
				finally { XmlLoader.XMLCACHE.Remove(Row); }
			});
		}
	}
}
