using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GinRummyExtra.Example;
using gin;
using velleza;
using velleza.geom;
using Velleza;
using Xunit;

namespace GinRummyExtra.Tests
{
	// The engine's display part: touches, text, scrolling, the 3D table, as the running app does them.
	[Collection("app")]
	public class DisplayTests
	{
		// a container on the current scene for a test's own sprites; the test removes it afterwards
		static UISprite Box() => Host.OnGame(() =>
		{
			var box = new UISprite();
			Scene2D.currentScene.AddChild(box);
			return box;
		});

		static void Remove(Sprite2D box) => Host.OnGame(() => box.RemoveSelf());

		static void Pointer(int action, float x, float y) => Host.OnGame(() => Input.dispatchPointer(action, x, y));

		// a 400x300 scroller at 300,300 in the box over a 400x1000 content
		static Scroller TallScroller(Sprite2D box) => Host.OnGame(() =>
		{
			var s = new Scroller { X = 300, Y = 300, Width = 400, Height = 300 };
			s.AddChild(new UISprite { Width = 400, Height = 1000, PivotX = 0, PivotY = 0 });
			box.AddChild(s);
			return s;
		});

		[Fact]
		public void ATapReachesTheSpriteOnTopAndNotTheOneBehind()
		{
			var box = Box();
			var seen = new List<string>();
			Host.OnGame(() =>
			{
				foreach (var name in new[] { "back", "front" })
				{
					var s = new UISprite { Name = name, Width = 200, Height = 200, X = name == "back" ? 200 : 300, Y = name == "back" ? 200 : 300 };
					s.OnPointerDown = _ => seen.Add(name + " down");
					s.OnPointerUp = _ => seen.Add(name + " up");
					s.OnClick = _ => seen.Add(name + " click");
					box.AddChild(s);
				}
			});
			try
			{
				Pointer(Input.PointerDown, 250, 250);
				Pointer(Input.PointerUp, 250, 250);
				Assert.Equal(new[] { "front down", "front up", "front click" }, Host.OnGame(() => seen.ToArray()));
				seen.Clear();
				Pointer(Input.PointerDown, 150, 150);
				Pointer(Input.PointerUp, 150, 150);
				Assert.Equal(new[] { "back down", "back up", "back click" }, Host.OnGame(() => seen.ToArray()));
				seen.Clear();
				Pointer(Input.PointerDown, 250, 250);
				Pointer(Input.PointerUp, 330, 250);
				Assert.Equal(new[] { "front down", "front up" }, Host.OnGame(() => seen.ToArray()));
			}
			finally { Remove(box); }
		}

		[Fact]
		public void ALongLabelWrapsAndEllipsizesToItsMeasuredSize()
		{
			var box = Box();
			try
			{
				Host.OnGame(() =>
				{
					var font = Font.getBest("regular", 40);
					Assert.IsType<TruetypeFont>(font);
					float two = font.measureText("Meld Meld", 0, 9, 0), cut = font.measureText("Meld Meld...", 0, 12, 0);
					Assert.True(two < cut && cut < font.measureText("Meld Meld M", 0, 11, 0));
					string text = string.Join(" ", Enumerable.Repeat("Meld", 10));
					var wrapped = new Label { Face = "regular", Size = 40, Multiline = true, MaxWidth = cut, Text = text };
					var cutOff = new Label { Face = "regular", Size = 40, Multiline = true, MaxWidth = cut, Height = font.lineHeight + font.lineStep, Ellipsis = "...", Text = text };
					box.AddChild(wrapped);
					box.AddChild(cutOff);
					Assert.Equal(two, wrapped.TextWidth);
					Assert.Equal(font.lineHeight + 4 * font.lineStep, wrapped.TextHeight);
					Assert.Equal(cut, cutOff.TextWidth);
					Assert.Equal(font.lineHeight + font.lineStep, cutOff.TextHeight);
				});
			}
			finally { Remove(box); }
		}

		[Fact]
		public void AScrollerDraggedPastItsEndComesBackInsideItsBounds()
		{
			var box = Box();
			var scroller = TallScroller(box);
			try
			{
				Assert.True(Host.WaitFor(() => { scroller.ScrollY = 700; return scroller.ScrollY == 700; }));
				Pointer(Input.PointerDown, 300, 300);
				for (int y = 280; y >= 100; y -= 20)
				{
					Pointer(Input.PointerMove, 300, y);
					Thread.Sleep(20);
				}
				Assert.True(Host.WaitFor(() => scroller.ScrollY > 800));
				Pointer(Input.PointerUp, 300, 100);
				Assert.True(Host.WaitFor(() => scroller.ScrollY == 700, 3000));
			}
			finally { Remove(box); }
		}

		[Fact]
		public void Table3DMovesItsCameraWithItsState()
		{
			var table = Host.OnGame(() => Table3D.Singleton);
			var was = Host.OnGame(() => new { table.State, table.Visible, table.Depth, table.cameraX, table.cameraY, table.cameraZ, table.lookAtX, table.lookAtY, table.lookAtZ });
			var images = Host.OnGame(() => new[] { "Background", "TableShadow" }.Select(n => Stage2D.I.GetChildByName(n)).ToArray());
			var shown = Host.OnGame(() => images.Select(i => (i.Visible, i.Alpha)).ToArray());
			try
			{
				Host.OnGame(() => table.State = Table3DState.Playing);
				Assert.True(Host.WaitFor(() => table.cameraY == 5 && table.cameraZ == 6 && table.Visible, 3000));
				Host.OnGame(() => table.State = Table3DState.Melding);
				Assert.True(Host.WaitFor(() => table.cameraY == 6 && table.cameraZ == 0.1f, 3000));
				Host.OnGame(() => table.State = Table3DState.Hidden);
				Assert.True(Host.WaitFor(() => table.cameraY == 2 && table.cameraZ == 10 && !table.Visible, 3000));
			}
			finally
			{
				Thread.Sleep(700);
				Host.OnGame(() =>
				{
					table.To(was.State, false);
					table.MoveCamera(was.cameraX, was.cameraY, was.cameraZ, was.lookAtX, was.lookAtY, was.lookAtZ, 0, false, was.Visible);
					table.Depth = was.Depth;
					for (int i = 0; i < images.Length; i++)
						(images[i].Visible, images[i].Alpha) = shown[i];
				});
			}
		}

		[Fact]
		public void TheStageLetterboxesTheDesignOnAWiderScreenAndMapsTapsBack()
		{
			var box = Box();
			var clicks = new List<Sprite2D>();
			var target = Host.OnGame(() =>
			{
				var s = new UISprite { Width = 100, Height = 100, X = 100, Y = 100 };
				s.OnClick = clicks.Add;
				box.AddChild(s);
				return s;
			});
			try
			{
				GameActivity.I.GameView.SurfaceChanged(1920, 1080);
				Assert.True(Host.WaitFor(() => Stage2D.I.scaleFactor == 1.125f));
				Assert.Equal((150f, 0f, 1.125f), Host.OnGame(() => (Stage2D.I.X, Stage2D.I.Y, Stage2D.I.ScaleY)));
				Pointer(Input.PointerDown, 150 + 140 * 1.125f, 140 * 1.125f);
				Pointer(Input.PointerUp, 150 + 140 * 1.125f, 140 * 1.125f);
				Pointer(Input.PointerDown, 150 + 160 * 1.125f, 160 * 1.125f);
				Pointer(Input.PointerUp, 150 + 160 * 1.125f, 160 * 1.125f);
				Assert.Equal(new[] { target }, Host.OnGame(() => clicks.ToArray()));
			}
			finally
			{
				GameActivity.I.GameView.SurfaceChanged(1440, 960);
				Assert.True(Host.WaitFor(() => Stage2D.I.scaleFactor == 1 && Stage2D.I.X == 0));
				Remove(box);
			}
		}

		[Fact]
		public void GlyphLayoutPutsEachLineLeftCentredOrRightInItsWidth()
		{
			Host.OnGame(() =>
			{
				var font = Font.getBest("regular", 40);
				var layout = new GlyphLayout();
				layout.Build("Gin\nRummy Extra", font, 0, 1000, 0, -1, true, null);
				Assert.Equal(font.measureText("Rummy Extra", 0, 11, 0), layout.Width);
				Assert.Equal(font.lineHeight + font.lineStep, layout.Height);
				var quads = new Quad[0];
				int count = 0;
				foreach (var align in new[] { 0, 1, 2 })
				{
					layout.BuildQuads(ref quads, ref count, font, 0, -1, align, 400, 0, 0);
					Assert.Equal(13, count);
					foreach (var line in new[] { quads.Take(3), quads.Skip(3).Take(10) })
					{
						var edges = line.Select(q => { q.UpdateCache(new Matrix2D()); return (left: q.P1.X, right: q.P3.X); }).ToArray();
						float left = edges.Min(e => e.left), right = edges.Max(e => e.right);
						float at = align == 0 ? left : align == 1 ? (left + right) / 2 : right;
						Assert.InRange(at, new[] { 0f, 200f, 400f }[align] - 2, new[] { 0f, 200f, 400f }[align] + 2);
					}
				}
			});
		}

		[Fact]
		public void ABitmapFontLabelScalesTheGoldfontMetricsToItsSize()
		{
			var box = Box();
			try
			{
				Host.OnGame(() =>
				{
					var native = new Label { Face = "goldfont", Size = 32, Text = "$1,234" };
					var twice = new Label { Face = "goldfont", Size = 64, Text = "$1,234" };
					box.AddChild(native);
					box.AddChild(twice);
					Assert.IsNotType<TruetypeFont>(Font.getBest("goldfont", 32));
					Assert.Equal(40, native.TextHeight);
					Assert.Equal(22 * 5 + 10, native.TextWidth);
					Assert.Equal(2 * native.TextWidth, twice.TextWidth);
					Assert.Equal(80, twice.TextHeight);
				});
			}
			finally { Remove(box); }
		}

		[Fact]
		public void AScrollViewScrollsByCallAndByDragWithinItsContent()
		{
			var box = Box();
			var view = Host.OnGame(() =>
			{
				var v = new ScrollView { Width = 400, Height = 300, X = 700, Y = 300, colCount = 1 };
				for (int i = 0; i < 10; i++)
					v.AddChild(new UISprite { Width = 400, Height = 100 });
				box.AddChild(v);
				return v;
			});
			try
			{
				Assert.True(Host.WaitFor(() => view.contentSize.y == 1000));
				Host.OnGame(() => view.scrollTo(0, 5000));
				Assert.True(Host.WaitFor(() => view.GetChildOffsetY() == 700, 3000));
				Host.OnGame(() => view.scrollTo(0, 300));
				Assert.True(Host.WaitFor(() => view.GetChildOffsetY() == 300, 3000));
				Pointer(Input.PointerDown, 700, 300);
				Thread.Sleep(800);
				Pointer(Input.PointerMove, 700, 150);
				Assert.True(Host.WaitFor(() => view.GetChildOffsetY() == 450));
				Pointer(Input.PointerMove, 700, -600);
				Assert.True(Host.WaitFor(() => view.GetChildOffsetY() == 700));
				Pointer(Input.PointerUp, 700, -600);
			}
			finally { Remove(box); }
		}

		[Fact]
		public void TheCardThrowDustParticlesBurstFadeAndRetire()
		{
			var box = Box();
			try
			{
				var dust = Host.OnGame(() =>
				{
					var p = new ParticleSprite { System = "particle/CardThrowDust.xml", X = 700, Y = 400 };
					box.AddChild(p);
					return p;
				});
				Assert.True(Host.WaitFor(() => dust.Systems.Count == 1 && dust.Systems[0].Emitters.ParticleCount >= 12, 1000));
				Assert.True(Host.OnGame(() => dust.Systems[0].Emitters.Textures.Length == 1));
				Assert.True(Host.WaitFor(() => dust.Systems.Count == 0, 3000));
			}
			finally { Remove(box); }
		}

		[Fact]
		public void ALabelWhoseShadowIsTakenAwayDrawsWithoutIt()
		{
			Host.OnGame(() =>
			{
				var label = new Label { Face = "regular", Size = 40, Shadow = "#000000 2 2", Text = "Gin" };
				label.InvalidateContentIfRequired();
				label.Draw();
				label.Shadow = "";
				label.InvalidateContentIfRequired();
				label.Draw();
			});
		}

		[Fact]
		public void AScrollViewsAnimatedAutoScrollEndsShortOfAnUnreachableBottomAndGoesToTheTop()
		{
			var box = Box();
			var (shortList, longList) = Host.OnGame(() =>
			{
				var s = new ScrollView { Width = 400, Height = 300, colCount = 1, autoScrollY = ScrollView.AUTOSCROLL_BOTTOMANIMATED };
				var l = new ScrollView { Width = 400, Height = 300, X = 500, colCount = 1, autoScrollY = ScrollView.AUTOSCROLL_TOPANIMATED };
				s.AddChild(new UISprite { Width = 400, Height = 100 });
				for (int i = 0; i < 10; i++)
					l.AddChild(new UISprite { Width = 400, Height = 100 });
				box.AddChild(s);
				box.AddChild(l);
				return (s, l);
			});
			try
			{
				Assert.True(Host.WaitFor(() => shortList.contentSize.y == 100 && longList.contentSize.y == 1000));
				Assert.True(Host.WaitFor(() => !shortList.isScrolling(), 3000));
				Host.OnGame(() => longList.scrollTo(0, 5000));
				Assert.True(Host.WaitFor(() => longList.GetChildOffsetY() == 700, 3000));
				Host.OnGame(() => longList.AddChild(new UISprite { Width = 400, Height = 100 }));
				Assert.True(Host.WaitFor(() => longList.GetChildOffsetY() == 0, 3000));
			}
			finally { Remove(box); }
		}

		// a sprite moved to another parent or disposed while it has one keeps or gives back its own matrices;
		// a root's world matrix is its local one however often it is asked; LookAt faces the point; invert undoes a rotation
		[Fact]
		public void ASpriteMovedOrDisposedKeepsItsOwnMatricesAndFacesWhatItLooksAt()
		{
			var box = Box();
			try
			{
				Host.OnGame(() =>
				{
					UISprite from = new UISprite(), to = new UISprite(), moved = new UISprite { X = 100 };
					box.AddChild(from);
					box.AddChild(to);
					from.AddChild(moved);
					moved.AddChild(new UISprite());
					to.AddChild(moved);
					Assert.False(moved.IsDisposed);
					Assert.Equal((to, 0, 1), (moved.Parent, from.NumChildren, moved.NumChildren));

					var gone = new UISprite();
					box.AddChild(gone);
					gone.GetViewMatrix();
					gone.Dispose();
					Assert.NotSame(new UISprite().GetLocalMatrix(), new UISprite().GetLocalMatrix());

					var root = new UISprite { X = 100 };
					root.GetWorldMatrix();
					Assert.Equal(100, root.GetWorldMatrix().m02);

					root.LookAt(300, 0);
					Assert.Equal(0, root.Rotation, 3);
					root.LookAt(100, 200);
					Assert.Equal(90, root.Rotation, 3);

					var m = new Matrix2D();
					m.updateRotAndSkew(30, 0, 0);
					m.compose(50, 20, 2, 1, 0, 0);
					var inverse = m.clone();
					Assert.True(inverse.invert());
					var p = m.transform(7, 9, new Point2D());
					p = inverse.transform(p.x, p.y, new Point2D());
					Assert.Equal((7f, 9f), ((float)Math.Round(p.x, 3), (float)Math.Round(p.y, 3)));
				});
			}
			finally { Remove(box); }
		}

		class Counted : GameObject
		{
			public int Updates;
			public override void update() => Updates++;
		}

		// a 3D child follows its own moves and a new parent; an object added after the last one died is still updated;
		// AppendRotation rotates what the matrix already holds
		[Fact]
		public void A3DObjectFollowsItsOwnMovesAndOneAddedAfterTheLastDiedIsUpdated()
		{
			Host.OnGame(() =>
			{
				GameObject parent = new GameObject { x = 1 }, other = new GameObject { x = 10 }, child = new GameObject { parent = parent };
				Assert.Equal(1, child.getWorldMatrix().raw[Matrix3D.M03]);
				child.x = 2;
				Assert.Equal(3, child.getWorldMatrix().raw[Matrix3D.M03]);
				other.getWorldMatrix();
				child.parent = other;
				Assert.Equal(12, child.getWorldMatrix().raw[Matrix3D.M03]);

				var container = new Container3D();
				Counted first = new Counted(), last = new Counted(), added = new Counted();
				container.addGameObject(first);
				container.addGameObject(last);
				last.dispose();
				container.Draw();
				container.addGameObject(added);
				container.Draw();
				Assert.Equal((2, 0, 1), (first.Updates, last.Updates, added.Updates));

				var matrix = new Matrix3D();
				matrix.prependTranslation(10, 0, 0);
				matrix.AppendRotation(0, 0, 1, MathF.PI / 2);
				Assert.Equal((0f, 10f), ((float)Math.Round(matrix.raw[Matrix3D.M03], 3), (float)Math.Round(matrix.raw[Matrix3D.M13], 3)));
			});
		}

		// triangles past the batch's index room go to the next batch; a second blended material gets its own blend;
		// a scroller's camera follows its scale
		[Fact]
		public void TheBatchesFlushWhenFullEachMaterialBlendsItsWayAndTheCameraFollowsItsScale()
		{
			var box = Box();
			var scroller = TallScroller(box);
			try
			{
				Assert.True(Host.WaitFor(() => { scroller.ScrollY = 100; return scroller.ScrollY == 100; }));
				Host.OnGame(() =>
				{
					var all = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
					Render2D.setModelMatrix(new Matrix2D(), false);
					var triangle = new float[] { 0, 0, 10, 0, 0, 10 };
					var indices = Enumerable.Repeat(new short[] { 0, 1, 2 }, 341).SelectMany(t => t).ToArray();
					Render2D.DrawTriangles(triangle, 6, indices, indices.Length);
					Render2D.DrawTriangles(triangle, 6, indices, 3);
					Assert.Equal(3, typeof(Render2D).GetField("IndexCount", all).GetValue(null));
					Render2D.prepare();

					GLState.clear();
					GLState.setMaterial(new Material { blending = true, blendSrc = Render2D.ONE, blendDst = Render2D.ONE_MINUS_SOURCE_ALPHA });
					GLState.setMaterial(new Material { blending = true, blendSrc = Render2D.SOURCE_ALPHA, blendDst = Render2D.ONE });
					Assert.Equal((Render2D.SOURCE_ALPHA, Render2D.ONE), ((int)typeof(GLState).GetField("blendSrc", all).GetValue(null), (int)typeof(GLState).GetField("blendDst", all).GetValue(null)));

					var camera = typeof(Scroller).GetField("camera", all).GetValue(scroller);
					var getMatrix = camera.GetType().GetMethod("getMatrix");
					Assert.Equal(-100, ((Matrix2D)getMatrix.Invoke(camera, new object[] { 1f, 1f })).m12);
					Assert.Equal(-200, ((Matrix2D)getMatrix.Invoke(camera, new object[] { 1f, 2f })).m12);
				});
			}
			finally { Remove(box); }
		}

		[Fact]
		public void AScrollersStickyChildWithATopLeftPivotPinsItsBottomEdgeToTheView()
		{
			var box = Box();
			var pin = Host.OnGame(() =>
			{
				var s = new Scroller { Width = 400, Height = 300, Direction = UISprite.DirectionEnum.Vertical };
				var p = new UISprite { Name = "Pin", Width = 400, Height = 50, PivotX = 0, PivotY = 0, Y = 500 };
				s.AddChild(new UISprite { Width = 400, Height = 1000, PivotX = 0, PivotY = 0 });
				s.AddChild(p);
				s.StickyName = "Pin";
				box.AddChild(s);
				return p;
			});
			try { Assert.True(Host.WaitFor(() => pin.AnimY == -250, 3000)); }
			finally { Remove(box); }
		}

		[Fact]
		public void AnImageKeepsItsCropAndIgnoresTheLateLoadOfASourceItNoLongerShows()
		{
			string gone = App.Server.ApiUrl + "/none.png";
			var (cropped, changed, waiting) = Host.OnGame(() =>
			{
				var c = new Image { Src = "bg0", CropRect = "0,0,16,8" };
				c.InvalidateContentIfRequired();
				c.MarkContentInvalid();
				c.InvalidateContentIfRequired();
				var i = new Image { Src = gone };
				i.Src = "bg0";
				return (c, i, new Image { Src = gone });
			});
			Assert.Equal(16f, Host.OnGame(() => cropped.GetNaturalWidth()));
			Assert.True(Host.WaitFor(() => waiting.RemoteImageLoaded, 3000));
			Assert.NotNull(Host.OnGame(() => changed.texture));
		}

		class Running : velleza.behaviour.Behaviour
		{
			public override bool update(float time) => true;
		}

		[Fact]
		public void AColourAnimationEndsOnItsLastColourAndASequenceDetachesItsRunningBehaviour()
		{
			var box = Box();
			var running = new Running();
			var (sprite, sequence) = Host.OnGame(() =>
			{
				var s = new UISprite();
				box.AddChild(s);
				new Animation().Color().Key2(0, 0xff00, 0).Key2(50, 0xffff, 0xffff).End().Play(s);
				var type = typeof(velleza.behaviour.Behaviour).Assembly.GetType("velleza.behaviour.BehaviourGroup");
				var group = (velleza.behaviour.Behaviour)Activator.CreateInstance(type, new object[] { false });
				type.GetMethod("addBehaviour").Invoke(group, new object[] { running });
				box.AddBehaviour(group);
				return (s, group);
			});
			try
			{
				Assert.True(Host.WaitFor(() => !Animation.IsAnimating(sprite) && running.isRunning(), 3000));
				Assert.Equal(0xffffffffu, Host.OnGame(() => sprite.Color));
				Host.OnGame(() => box.RemoveBehaviour(sequence));
				Assert.True(Host.WaitFor(() => !running.isRunning(), 3000));
			}
			finally { Remove(box); }
		}

		// an asset texture tells its handler it has loaded; a wide atlas places glyphs only inside its height
		[Fact]
		public void AnAssetTextureReportsItsLoadAndAWideAtlasKeepsInsideItsHeight()
		{
			Host.OnGame(() =>
			{
				Texture loaded = null;
				new AssetTexture().load("img/bg0.png", t => loaded = t);
				Assert.True(loaded != null && loaded.Valid);

				var atlas = new DynamicTextureAtlas(256, 64);
				var places = new List<int[]>();
				for (int[] at; (at = atlas.allocate(30, 30)) != null; )
					places.Add(at);
				Assert.NotEmpty(places);
				Assert.All(places, at => Assert.InRange(at[1] + 30, 30, 64));
			});
		}
	}
}
