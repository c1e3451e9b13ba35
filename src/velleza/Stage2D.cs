/*
 * Acts as the single root sprite that scales a fixed design resolution onto the device screen and
 * centres it. It turns raw pointer events into down, up and click callbacks that bubble from the
 * hit sprite through its ancestors. OnUpdate counts frames per second, runs pending content
 * invalidation, drains a deferred-action queue and updates behaviours. Render walks the sprite
 * tree once and draws sprites marked StayOnTop in a second pass after the rest. Pointer position,
 * background colour and the screen matrix are static, so they are shared by the whole process.
 */
using System;
using OpenTK;
using velleza.geom;

namespace velleza
{
	public class Stage2D : Sprite2D
	{
		public const String ON_POP_DIALOG = "onVellezaStage2DpopDialog";
		public const String ON_PUSH_DIALOG = "onVellezaStage2DpushDialog";

		/// <summary>
		/// Singleton instance, created only by Setup; the coordinate helpers read scaleFactor
		/// through it rather than through this.
		/// </summary>
		public static Stage2D I;
		public Point2D designSize;
		public float scaleFactor;
		public Type blockingSpriteClass;
		private Sprite2D _interactiveSprite;
		/// <summary>
		/// Only the first call has an effect; later calls with a different design size are ignored.
		/// </summary>
		public static void Setup(Point2D designSize)
		{
			if (Stage2D.I == null)
				Stage2D.I = new Stage2D(designSize);
		}

		public float FPS {
			get { return _LastFPS; }
		}

		private static float _pointerX;
		private static float _pointerY;
		private static int _bgColor;
		public int BackgroundColor { 
			get { return _bgColor; }
			set {
				if (value != _bgColor)
				{
					_bgColor = value;
					velleza.Render2D.SetBGColor(value);
				}
			}
		}
		public bool isPointerDown;
		static private Matrix2D screenMatrix = new Matrix2D();

		/// <summary>
		/// Layout is computed right away from the current Device size, so the device dimensions
		/// must be known before Setup runs.
		/// </summary>
		private Stage2D(Point2D designSize) {
			this.designSize = designSize;
			this.setFlags(INTERACTIVE | INTERACTIVE_CHILD | IN_STAGE);
			OnResize ();
			Input.addPointerListener (_PointerListener);
		}

		/// <summary>
		/// Fits the design size inside the screen while keeping its aspect ratio, then centres it.
		/// Example: design 1000x500 on a 1920x1080 screen gives scaleFactor 1.92, a 1920x960 area
		/// and Y = 60; on a 1920x800 screen it gives scaleFactor 1.6, a 1600x800 area and X = 160.
		/// </summary>
		public void OnResize () {
			var offs_x = 0;
			var offs_y = 0;
			var sw = designSize.x;
			var sh = designSize.y;
			var ratio = sh / sw;

			var dw = (float)Device.screenWidth;
			float dh = (int)(dw * ratio);
			// The 2-pixel tolerance keeps width-fitting when rounding makes the scaled height only
			// slightly taller than the screen.
			if (dh-2 > Device.screenHeight) {
				dh = Device.screenHeight;
				dw = (int)(dh / ratio);
				scaleFactor = 1.0f * Device.screenHeight / designSize.y;
			} else
				scaleFactor = 1.0f * Device.screenWidth / designSize.x;
			
			// The final size always comes from scaleFactor, so ScaleX and ScaleY below both equal
			// scaleFactor.
			dw = scaleFactor * designSize.x;
			dh = scaleFactor * designSize.y;

			ScaleX = dw / sw;
			ScaleY = dh / sh;
			X = offs_x + (Device.screenWidth - dw) / 2;
			Y = offs_y + (Device.screenHeight - dh) / 2;
			PivotX = PivotY = 0;
		}

		public Point2D toScreenCoordinate(float x, float y)
		{
			var p = new Point2D(0, 0);
			// Scales the point by scaleFactor first, then maps it back through the inverse of this
			// stage's view matrix.
			this.GetViewMatrix ().inverseTransform (x * I.scaleFactor, y * I.scaleFactor, p);
			return p;
		}

		/// <summary>
		/// Divides by scaleFactor, so with scaleFactor 2 a size of 100x40 becomes 50x20.
		/// </summary>
		public Point2D toScreenSize(float width, float height)
		{
			var p = new Point2D(0, 0);
			p.x = width / I.scaleFactor;
			p.y = height / I.scaleFactor;
			return p;
		}

		private void _PointerListener(int type, float x, float y) {
			// Event codes from Input: 0 is down, 1 is move, 2 is up; any other code is ignored.
			switch (type) {
			case 0:
				_HandlePointerDown (x, y);
				break;
			case 1:
				_HandlePointerMove (x, y);
				break;
			case 2:
				_HandlePointerUp (x, y);
				break;
			}
		}

		private float _clickX, _clickY, _clickTime;
		/// <summary>
		/// isPointerDown is set even when the stage is not interactive, but hit-testing and
		/// dispatch happen only when it is.
		/// </summary>
		private void _HandlePointerDown (float pX, float pY) {
			isPointerDown = true;
			if (Interactive) {
				_pointerX = pX;
				_pointerY = pY;
				var sp = HitTest(pX, pY);
				// A down on the sprite that is already tracked sends nothing again. A different
				// sprite makes the previous one get its own OnPointerUp only, without bubbling to
				// its parents.
				if (_interactiveSprite != sp) {
					if (_interactiveSprite != null && _interactiveSprite.OnPointerUp != null && !_interactiveSprite.IsDisposed)
						_interactiveSprite.OnPointerUp (_interactiveSprite);
					if (sp != null) {
						// Bubbles from the hit sprite to the root and passes the hit sprite to
						// every handler. Ancestors that are neither interactive nor have
						// interactive children are skipped, but the walk goes on past them.
						for (var d = sp; d != null; d = d.Parent) {
							if (d.Interactive || d.InteractiveChildren) {
								if (!d.IsDisposed)
								{
									d.OnPointerDown?.Invoke(sp);
									if (d.StopPropagation)
										break;
								}
							}
						}
						_interactiveSprite = sp;
						_clickX = pX;
						_clickY = pY;
						_clickTime = Platform.GameTime;
					} else
						_interactiveSprite = null;
				}
			}
		}

		/// <summary>
		/// Up is sent to the sprite tracked since the last down, not to whatever is under the
		/// pointer now, and tracking ends afterwards.
		/// </summary>
		private void _HandlePointerUp (float pX, float pY) {
			_pointerX = pX;
			_pointerY = pY;
			isPointerDown = false;
			if (_interactiveSprite != null) {
				// A click needs less than 32 units of movement on each axis: a down at (100,100)
				// and an up at (120,90) is a click, while an up at (140,100) is not.
				bool isClick = Mathf.Abs(pX - _clickX) < 32.0f && Mathf.Abs(pY - _clickY) < 32.0f;
				for (var d = _interactiveSprite; d != null; d = d.Parent) {
					if (d.Interactive || d.InteractiveChildren) {
						if (!d.IsDisposed)
						{
							d.OnPointerUp?.Invoke(_interactiveSprite);
							if (isClick)
								d.OnClick?.Invoke(_interactiveSprite);
							if (d.StopPropagation)
								break;
						}
					}
				}
				_interactiveSprite = null;
			}
		}

		public Sprite2D currentInteractiveSprite {
			get { return _interactiveSprite; }
		}

		/// <summary>
		/// Re-applies the last known pointer position.
		/// </summary>
		public void updatePointerMove () {
			_HandlePointerMove(_pointerX, _pointerY);
		}

		private void _HandlePointerMove (float pX, float pY) {
			_pointerX = pX;
			_pointerY = pY;
		}

		private void InvalidateSprite(Sprite2D sprite) {
			sprite.InvalidateContentIfRequired ();
			for (var c = sprite.FirstChild; c != null; c = c.Next)
				InvalidateSprite (c);
		}

		private int _invokeLaterCount;
		private Action[] _invokeLaterList = new Action[16];
		/// <summary>
		/// Stores actions in a growable array that starts at 16 slots and doubles when full; null
		/// actions are dropped. They run in queue order during the next OnUpdate.
		/// </summary>
		public void InvokeLater(Action action) {
			if (action != null) {
				if (_invokeLaterCount == _invokeLaterList.Length) {
					var ol = new Action[_invokeLaterList.Length * 2];
					Array.Copy (_invokeLaterList, ol, _invokeLaterList.Length);
					_invokeLaterList = ol;
				}
				_invokeLaterList[_invokeLaterCount++] = action;
			}
		}


		public void OnUpdate() {
			var n = DateTime.Now.Ticks;
			// DateTime ticks are 100 ns, so 10,000,000 ticks is one second. The frame that crosses
			// the boundary starts the new count at zero instead of being counted.
			if (n - _FPSTimer > 10 * 1000 * 1000) { //1 second
				_LastFPS = _FPS;
				_FPS = 0;
				_FPSTimer = n;
				// Counts consecutive seconds below 50 FPS while no XML is loading; RenderSprite
				// uses this counter to hide HideLowFPS sprites.
				if (XmlLoader.Loading <= 0 && _LastFPS < 50)
					_LowFPSCounter++;
				else
					_LowFPSCounter = 0;
			} else
				_FPS++;

			ClearBackground = true;
			var restarted = false;
			// A second walk runs only when the first walk raised the counter again; changes made
			// during that second walk wait for the next update.
			if (Sprite2D.InvalidationCounter != 0) {
				Sprite2D.InvalidationCounter = 0;
				InvalidateSprite (this);
				if (Sprite2D.InvalidationCounter != 0) //more reps
					InvalidateSprite (this);
				restarted = true;
			}
			if (_invokeLaterCount > 0) { 
				// The bound is read on every pass, so actions queued by a running action also run
				// in this same update.
				for (var i = 0; i < _invokeLaterCount; i++) {
					_invokeLaterList[i]();
					_invokeLaterList[i] = null;
				}
				_invokeLaterCount = 0;
			}

			var tm = Platform.GetTimer ();
			UpdateBehaviours (tm, true);
			
			if (Sprite2D.InvalidationCounter != 0) { 
				Sprite2D.InvalidationCounter = 0;
				InvalidateSprite (this);
				if (Sprite2D.InvalidationCounter != 0) //more reps
					InvalidateSprite (this);
				restarted = true;
			}
			// InitCompleted fires once per scene, on the first update in which any invalidation
			// walk happened.
			if (restarted && Scene2D.currentScene != null && !Scene2D.currentScene._invalidationCalled) {
				Scene2D.currentScene._invalidationCalled = true;
				Scene2D.currentScene.InitCompleted ();
			}
		}

		public float pointerX { get {
				return _pointerX;
			}
		}
		public float pointerY { get {
				return _pointerY;
			}
		}

		/// <summary>
		/// Raw pointer coordinates divided by scaleFactor; with scaleFactor 1.6, a screen x of 800
		/// gives 500.
		/// </summary>
		public float ScaledPointerX { get {
				return _pointerX / scaleFactor;
			}
		}
		public float ScaledPointerY { get {
				return _pointerY / scaleFactor;
			}
		}

		public override float GetNaturalWidth()
		{
			return designSize.x;
		}

		public override float GetNaturalHeight()
		{
			return designSize.y;
		}

		/// <summary>
		/// As the root, the stage's world matrix is its local matrix, with no parent to combine.
		/// </summary>
		public override Matrix2D GetWorldMatrix()
		{
			return this.GetLocalMatrix ();
		}

		internal float _FPS;
		internal long _FPSTimer;
		internal bool ClearBackground;
		private bool _drawStayOnTop;

		internal int _LowFPSCounter;
		private bool _LowFPSChecked;
		public int HideSceneCount;
		private int HideSceneCountCurrent;

        internal float _LastFPS = 60;
		private Sprite2D _stayOnTopSprites;		
		/// <summary>
		/// Draws one sprite, and its children when drawChildren is set, under its world matrix,
		/// alpha, clip and colour matrix. The colour matrix is put back afterwards so siblings are
		/// not tinted.
		/// </summary>
		public void RenderSprite(Sprite2D sprite, bool drawChildren = true) {
			if (sprite.hasFlags(RENDERABLE) && sprite._worldAlpha > 0)
			{
				// During the main pass, StayOnTop sprites are pushed onto a list linked through
				// BatchNext and skipped along with their whole subtree; Render draws them later.
				if (sprite.StayOnTop && !_drawStayOnTop) {
					sprite.BatchNext = _stayOnTopSprites;
					_stayOnTopSprites = sprite;
					return;
				}

				// On the first draw the show animation starts once. If it is not visible on show,
				// the sprite is hidden and skipped for this frame.
				if (drawChildren && sprite.ShowAnimation != null && sprite.AnimationState == 0) 
				{
					sprite.ShowAnimation.Play(sprite, null, 1, false);
					sprite.AnimationState = 1;
					if (!sprite.ShowAnimation.VisibleOnShow)
					{
						sprite.Visible = false;
						return;
					}
				}

				if (sprite.HideScene)
					HideSceneCountCurrent += 1;
				var matrix = sprite.GetWorldMatrix ();

				Render2D.setGlobalAlpha (sprite._worldAlpha);
				Render2D.setModelMatrix (matrix, sprite.PixelSnapping);

				var needRestoreClip = sprite.Clipping;
				var outerColorTransform = Render2D.GetColorMatrix ();

				if (sprite.Clipping) {
					if (sprite._ClipExtend != null)
					{
						var ext = sprite._ClipExtend;
						Render2D.setClipRect (0 + ext.x, 0 + ext.y, sprite.GetNaturalWidth () + ext.width, sprite.GetNaturalHeight () + ext.height);
					}
					else
						Render2D.setClipRect (0, 0, sprite.GetNaturalWidth (), sprite.GetNaturalHeight ());
				}
					
				// After three consecutive low-FPS seconds, at most one HideLowFPS sprite per frame
				// is marked DONT_DRAW; its children still draw.
				if (!_LowFPSChecked &&  sprite.HideLowFPS && _LowFPSCounter >= 3 && ((sprite._flags & DONT_DRAW) == 0))
				{
					sprite._flags |= DONT_DRAW;
					_LowFPSChecked = true;
				}
					
				if (sprite.ColorTransform != null)
				{
					Render2D.SetColorMatrix (sprite.ColorTransform);
				}

				if ((sprite._flags & DONT_DRAW) == 0)
					sprite.Draw ();

				if (drawChildren && sprite.FirstChild != null)
					sprite.DrawChildren();

				if (sprite.ColorTransform != null)
				{
					Render2D.SetColorMatrix (outerColorTransform);
				}

				if (needRestoreClip)
					Render2D.clearClipRect ();
			}
		}

		public void Render() {
			// Per-frame state is reset here; this also clears the one-per-frame limit on low-FPS
			// hiding.
			_stayOnTopSprites = null;
			_drawStayOnTop = _LowFPSChecked = false;
			Render2D.prepare (ClearBackground, true);
			Sprite2D._globalFrameVersion++;
			// HideSceneCount exposes the number of HideScene sprites that were counted while
			// rendering the previous frame.
			HideSceneCount = HideSceneCountCurrent;
			HideSceneCountCurrent = 0;

			TruetypeFont.Step ();
			RenderSprite (this ,true);
			// The list is last-in-first-out, so deferred sprites are drawn in reverse order of
			// discovery. While _drawStayOnTop is set, StayOnTop sprites nested inside them draw
			// inline.
			if (_stayOnTopSprites != null) {
				_drawStayOnTop = true;
				var n = _stayOnTopSprites;
				_stayOnTopSprites = null;
				while (n != null) {
					RenderSprite(n ,true);
					var nx = n.BatchNext;
					n.BatchNext = null;
					n = nx;
				}
			}

			Render2D.Flush ();
		}

		/// <summary>
		/// Walks down to the first UISprite on each branch and lets its PlayAnimation handle that
		/// subtree. Returns the longest duration that was started.
		/// </summary>
		public float SetAnimation(Sprite2D sprite, string[] name) {
			float dl = 0;
			if (sprite is UISprite)
				dl = Mathf.Max((sprite as UISprite).PlayAnimation (name), dl);
			else {
				for (var c = sprite.FirstChild; c != null; c = c.Next)
					dl = Mathf.Max(SetAnimation(c, name), dl);
			}
			return dl;
		}

		/// <summary>
		/// The setter splits a comma-separated list of names; the getter always returns an empty
		/// string.
		/// </summary>
		public string Animation { get => ""; set => SetAnimation(this, value.Split(",")); }

	}
}
