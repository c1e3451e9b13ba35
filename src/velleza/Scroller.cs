/*
 * Scrolls a group of child sprites by moving a private camera instead of the children. A pointer
 * press starts a drag, each frame UpdateBehaviours either follows the pointer through HandleDrag
 * or eases the camera toward TargetPos, and a pointer release turns the tracked velocity into a
 * fling target. RebuildContent measures the children to set the scroll range in topLeft and
 * bottomRight, which ClampTarget, ApplySnapping and the drag code all read. DrawChildren applies
 * the camera matrix around the base drawing, and camera movement raises OnChange and keeps an
 * optional sticky child in view.
 */
using System;
using velleza.geom;

namespace velleza
{
	public class Scroller : velleza.layout.Group2D
	{
		/// <summary>
		/// Where the current drag began; while non-null a drag is in progress and it takes priority
		/// over easing in UpdateBehaviours.
		/// </summary>
		private velleza.geom.Point2D DragPos;
		/// <summary>
		/// Pointer position at the previous drag frame, subtracted from the current pointer to get
		/// the per-frame movement.
		/// </summary>
		private velleza.geom.Point2D LastTouchPos;
		/// <summary>
		/// Timer value of the last drag sample, used to turn a movement into a speed.
		/// </summary>
		private float DragTime;
		/// <summary>
		/// Camera position to ease toward when not dragging; null means the camera is at rest.
		/// </summary>
		private velleza.geom.Point2D TargetPos;
		/// <summary>
		/// Smoothed drag speed, read on pointer up to decide whether to fling.
		/// </summary>
		private velleza.geom.Point2D Velocity;
		/// <summary>
		/// Position requested through LateScrollX, LateScrollY or LateValue, applied and cleared on
		/// the next RebuildContent so it is clamped against freshly measured content.
		/// </summary>
		private velleza.geom.Point2D LateTargetPos;
		/// <summary>
		/// Snap step along x; a value above zero makes ApplySnapping round targets to multiples of
		/// it.
		/// </summary>
		public float ItemSnapX;
		public float ItemSnapY;
		/// <summary>
		/// Makes OnScrolled fire once per arrival near the target rather than every frame.
		/// </summary>
		private bool OnScrolledTriggered;
		public System.Action<Sprite2D> OnScrolled;
		public System.Action<Sprite2D> OnChange;
		public System.Action OnDragStarted;
		/// <summary>
		/// Camera position when OnChange last fired; setting these to -1 forces the next
		/// UpdateBehaviours to fire OnChange and re-place the sticky child.
		/// </summary>
		internal float ChangeX;
		internal float ChangeY;
		/// <summary>
		/// How far past the scroll range the camera may be dragged; only used when Direction is
		/// Horizontal or Vertical.
		/// </summary>
		public float Elastic { get; set; }

		public Sprite2D _Sticky;
		public Sprite2D Sticky
		{
			get
			{
				return _Sticky;
			}
			set
			{
				_Sticky = value;
				// Forces the sticky child to be repositioned on the next frame.
				ChangeX = ChangeY = -1;
			}
		}
		private string _StickyName;
		public string StickyName
		{
			get
			{
				return _StickyName;
			}
			set
			{
				_StickyName = value;
				UpdateStickyName();
			}
		}
		/// <summary>
		/// Resolves the name against the current children, so RebuildContent calls it again to find
		/// a sticky child added later.
		/// </summary>
		private void UpdateStickyName()
		{
			if (_StickyName != null)
			{
				Sticky = GetChildByNameRecursive(_StickyName);
			}
			else
			{
				Sticky = null;
			}
		}
		private Camera2D camera = new Camera2D();
		private velleza.geom.Point2D topLeft = new velleza.geom.Point2D(0f, 0f);
		private velleza.geom.Point2D bottomRight = new velleza.geom.Point2D(0f, 0f);
		/// <summary>
		/// Horizontal or Vertical zeroes the other axis in HandleDrag and selects the axis used by
		/// Elastic, the sticky child and Value.
		/// </summary>
		public UISprite.DirectionEnum Direction = UISprite.DirectionEnum.Both;

		public Scroller()
			: base()
		{
			OnPointerDown += _onPointerDown;
			OnPointerUp += _onPointerUp;
			Interactive = InteractiveChildren = true;
		}

		/// <summary>
		/// Sets the scroll range: topLeft keeps the smallest child left and top, bottomRight the
		/// largest scroll offset per axis, both zero when content fits. Example: children spanning
		/// 0..500 in a 200-wide view give bottomRight.x 300.
		/// </summary>
		public override void RebuildContent()
		{
			var oldLeft = topLeft.x;
			var oldTop = topLeft.y;
			var oldright = bottomRight.x;
			var oldbottom = bottomRight.y;

			Sprite2D child = FirstChild;
			// Infinity seeds the minimum search; it survives only when there are no children,
			// which is handled below.
			topLeft.setTo(float.PositiveInfinity, float.PositiveInfinity);
			bottomRight.setTo(0f, 0f);
			while (child != null)
			{
				// Brings each child's layout up to date before its bounds are read.
				child.InvalidateContentIfRequired();
				topLeft.setTo(Mathf.Min(topLeft.x, child.Left), Mathf.Min(topLeft.y, child.Top));
				bottomRight.setTo(Mathf.Max(bottomRight.x, child.Right), Mathf.Max(bottomRight.y, child.Bottom));
				child = child.Next;
			}
			if (float.IsPositiveInfinity(topLeft.x))
			{
				topLeft.x = 0;
			}
			if (float.IsPositiveInfinity(topLeft.y))
			{
				topLeft.y = 0;
			}
			float width = bottomRight.x - topLeft.x;
			if (width > GetNaturalWidth())
			{
				// The maximum scroll offset is the overflow beyond the visible width.
				bottomRight.x = width - GetNaturalWidth();
			}
			else
			{
				// Content fits, so this axis cannot scroll.
				topLeft.x = 0f;
				bottomRight.x = 0f;
			}
			float height = bottomRight.y - topLeft.y;
			if (height > GetNaturalHeight())
			{
				bottomRight.y = height - GetNaturalHeight();
			}
			else
			{
				topLeft.y = 0f;
				bottomRight.y = 0f;
			}
			// Padding extends the range only on axes that already scroll.
			if (bottomRight.y > 0f)
				bottomRight.y += _paddingBottom + _paddingTop;
			if (bottomRight.x > 0f)
				bottomRight.x += _paddingRight + _paddingLeft;
			// Negative offsets shift content by the left and top padding; GetChildOffsetX/Y report
			// them back.
			camera.OffsetX = -_paddingLeft;
			camera.OffsetY = -_paddingTop;

			// A changed range abandons any drag or animation in progress, since its positions may
			// now fall outside.
			if (oldLeft != topLeft.x || oldTop != topLeft.y || oldright != bottomRight.x || oldbottom != bottomRight.y)
			{
				DragPos = LastTouchPos = TargetPos = null;
			}
			// When at rest, the current position or a pending late target is re-snapped and
			// re-clamped to the new range.
			if (DragPos == null && TargetPos == null)
			{
				TargetPos = LateTargetPos ?? new velleza.geom.Point2D(camera.x, camera.y);
				ApplySnapping();
				ClampTarget();
				// A late target is jumped to directly; otherwise TargetPos stays set and the
				// camera eases into the clamped position.
				if (LateTargetPos != null)
				{
					camera.x = TargetPos.x;
					camera.y = TargetPos.y;
					TargetPos = LateTargetPos = null;
				}
				if (OnScrolled != null)
					OnScrolled(this);
			}
			ChangeX = ChangeY = -1;
			UpdateStickyName();
		}

		private void _onPointerDown(Sprite2D sprite)
		{
			// Stage-scaled pointer coordinates, the same space HandleDrag measures movement in.
			DragPos = new velleza.geom.Point2D(Stage2D.I.ScaledPointerX, Stage2D.I.ScaledPointerY);
			LastTouchPos = new velleza.geom.Point2D(DragPos.x, DragPos.y);
			DragTime = Platform.GetTimer();
			// Cancels any easing so the drag alone moves the camera.
			TargetPos = null;
			Velocity = new velleza.geom.Point2D(0f, 0f);
			if (OnDragStarted != null)
				OnDragStarted();
			OnScrolledTriggered = false;
		}

		/// <summary>
		/// Rounds TargetPos, created from the camera if null, to the nearest multiple of each
		/// positive snap step. Example: step 100 and target 249 give count 2 with remainder 49
		/// below 50, so 200; target 250 rounds up to 300.
		/// </summary>
		private void ApplySnapping()
		{
			if (ItemSnapX > 0f || ItemSnapY > 0f)
			{
				if (TargetPos == null)
				{
					TargetPos = new velleza.geom.Point2D(camera.x, camera.y);
				}
				if (ItemSnapX > 0f)
				{
					var count = (int)(TargetPos.x / ItemSnapX);
					if ((TargetPos.x % ItemSnapX) >= (ItemSnapX / 2f))
					{
						count++;
					}
					TargetPos.x = count * ItemSnapX;
				}
				if (ItemSnapY > 0f)
				{
					var count = (int)(TargetPos.y / ItemSnapY);
					if ((TargetPos.y % ItemSnapY) >= (ItemSnapY / 2f))
					{
						count++;
					}
					TargetPos.y = count * ItemSnapY;
				}
			}
		}

		/// <summary>
		/// Keeps the target inside topLeft..bottomRight; only the camera itself may sit outside,
		/// during an elastic drag.
		/// </summary>
		private void ClampTarget()
		{
			if (TargetPos != null)
			{
				TargetPos.x = Mathf.Min(Mathf.Max(TargetPos.x, topLeft.x), bottomRight.x);
				TargetPos.y = Mathf.Min(Mathf.Max(TargetPos.y, topLeft.y), bottomRight.y);
			}
		}

		/// <summary>
		/// A speed of at least 10 on either axis flings: the target is projected 0.8 times the
		/// velocity against the drag, e.g. velocity.x 500 moves the target 400 left of the camera.
		/// Otherwise the camera settles where it is, after snapping and clamping.
		/// </summary>
		private void _onPointerUp(Sprite2D sprite)
		{
			if (Mathf.Abs(Velocity.x) >= 10f || Mathf.Abs(Velocity.y) >= 10f)
			{
				TargetPos = new velleza.geom.Point2D(camera.x - Velocity.x * 0.8f, camera.y - Velocity.y * 0.8f);
			}
			else
			{
				TargetPos = new velleza.geom.Point2D(camera.x, camera.y);
			}
			DragPos = LastTouchPos = null;
			ApplySnapping();
			ClampTarget();
		}

		/// <summary>
		/// Moves the camera opposite to the pointer's movement since the previous frame, applying
		/// axis locks and Elastic resistance, then updates the smoothed Velocity.
		/// </summary>
		private void HandleDrag()
		{
			float dx = Stage2D.I.ScaledPointerX - LastTouchPos.x;
			float dy = Stage2D.I.ScaledPointerY - LastTouchPos.y;

			// An axis with no overflow never scrolls.
			if (bottomRight.x == 0f)
				dx = 0f;
			if (bottomRight.y == 0f)
				dy = 0f;
			switch (Direction)
			{
				case UISprite.DirectionEnum.Horizontal:
					{
						dy = 0f;
						break;
					}
				case UISprite.DirectionEnum.Vertical:
					{
						dx = 0f;
						break;
					}
			}

			// The camera is first clamped to the range widened by Elastic; past an edge the
			// movement is scaled by half the remaining fraction. Example: Elastic 100 and camera.x
			// -40 give factor (100-40)/100*0.5 = 0.3; inside the range the factor stays 1.
			if (Elastic > 0)
			{
				float factor = 1f;
				switch (Direction)
				{
					case UISprite.DirectionEnum.Horizontal:
						{
							camera.x = Mathf.Clamp(camera.x, -Elastic, bottomRight.x + Elastic);
							if (camera.x < 0)
							{
								factor = Math.Abs(Elastic - Math.Abs(camera.x)) / Elastic * 0.5f;
							}
							else if (camera.x >= bottomRight.x)
							{
								factor = Math.Abs(Elastic - Math.Abs(camera.x - bottomRight.x)) / Elastic * 0.5f;
							}
							dx *= factor;
							break;
						}
					case UISprite.DirectionEnum.Vertical:
						{
							camera.y = Mathf.Clamp(camera.y, -Elastic, bottomRight.y + Elastic);
							if (camera.y < 0)
							{
								factor = Math.Abs(Elastic - Math.Abs(camera.y)) / Elastic * 0.5f;
							}
							else if (camera.y >= bottomRight.y)
							{
								factor = Math.Abs(Elastic - Math.Abs(camera.y - bottomRight.y)) / Elastic * 0.5f;
							}
							dy *= factor;
							break;
						}
				}
			}

			camera.x -= dx;
			camera.y -= dy;

			setFlags(VIEW_MATRIX_DIRTY);

			float timediff = Platform.GetTimer() - DragTime;
			DragTime = Platform.GetTimer();
			// Movement scaled by 1000 over the elapsed time; adding 1 keeps the divisor nonzero
			// when two samples share a timestamp. Example: dx 10 over 16 gives 10000/17 ≈ 588.
			var vx = (1000f * dx) / (1f + timediff);
			var vy = (1000f * dy) / (1f + timediff);
			// Exponential smoothing that weights the newest sample 0.8 and the previous velocity
			// 0.2.
			Velocity.setTo(0.8f * vx + 0.2f * Velocity.x, 0.8f * vy + 0.2f * Velocity.y);
			LastTouchPos.setTo(Stage2D.I.ScaledPointerX, Stage2D.I.ScaledPointerY);
		}

		public override void UpdateBehaviours(float time, bool isParentVisible)
		{
			base.UpdateBehaviours(time, isParentVisible);

			if (DragPos != null)
			{
				HandleDrag();
			}
			else if (TargetPos != null)
			{
				float dx = TargetPos.x - camera.x;
				float dy = TargetPos.y - camera.y;
				var adx = Mathf.Abs(dx);
				var ady = Mathf.Abs(dy);
				// Within 5 units counts as arrived for OnScrolled, which then fires once until the
				// camera moves away again.
				var isCloseToTarget = (adx < 5 && ady < 5);
				if (isCloseToTarget)
				{
					if (OnScrolledTriggered == false)
					{
						OnScrolledTriggered = true;
						if (OnScrolled != null)
							OnScrolled(this);
					}
				}
				else
				{
					OnScrolledTriggered = false;
				}
				// Under 1 unit the camera lands exactly and the animation ends; otherwise it
				// covers 10% of the remaining gap per frame, e.g. 100 becomes 90 then 81.
				if (adx < 1 && ady < 1)
				{
					camera.x = TargetPos.x;
					camera.y = TargetPos.y;
					TargetPos = null;
				}
				else
				{
					camera.x += dx * 0.1f;
					camera.y += dy * 0.1f;
				}
				setFlags(VIEW_MATRIX_DIRTY);
			}

			if (ChangeX != camera.x || ChangeY != camera.y)
			{
				ChangeX = camera.x;
				ChangeY = camera.y;
				if (OnChange != null)
					OnChange(this);

				var sticky = _Sticky;
				if (sticky != null && !sticky.IsDisposed && sticky.Parent != null)
				{
					// Base position without the current AnimX/AnimY, so the previous sticky offset
					// does not feed back into the new one.
					var x = _Sticky.X - _Sticky.AnimX;
					var y = _Sticky.Y - _Sticky.AnimY;
					// Converted into this scroller's coordinates, then expanded by pivot and
					// natural size into edges.
					var stickyPos = sticky.Parent.ToCoordinateSystem(this, x, y);
					var stickyTop = stickyPos.y - (sticky.PivotY * sticky.GetNaturalHeight());
					var stickyBottom = stickyPos.y + ((1 - sticky.PivotY) * sticky.GetNaturalHeight());
					var stickyLeft = stickyPos.x - (sticky.PivotX * sticky.GetNaturalWidth());
					var stickyRight = stickyPos.x + ((1 - sticky.PivotX) * sticky.GetNaturalWidth());

					// When the sticky child's edge passes the view's leading or trailing edge, its
					// AnimX or AnimY pushes it back to that edge, rounded to whole units, and its
					// Depth is raised to 9999.
					if (Direction == UISprite.DirectionEnum.Horizontal)
					{
						if (camera.x > stickyLeft)
						{
							sticky.AnimX = (float)Math.Round(camera.x - stickyLeft);
							sticky.Depth = 9999;
						}
						else if (camera.x + GetNaturalWidth() < stickyRight)
						{
							sticky.AnimX = (float)Math.Round((camera.x + GetNaturalWidth()) - stickyRight);
							sticky.Depth = 9999;
						}
						else
						{
							sticky.AnimX = 0;
						}
					}
					else if (Direction == UISprite.DirectionEnum.Vertical)
					{
						if (camera.y > stickyTop)
						{
							sticky.AnimY = (float)Math.Round(camera.y - stickyTop);
							sticky.Depth = 9999;
						}
						else if (camera.y + GetNaturalHeight() < stickyBottom)
						{
							sticky.AnimY = (float)Math.Round((camera.y + GetNaturalHeight()) - stickyBottom);
							sticky.Depth = 9999;
						}
						else
						{
							sticky.AnimY = 0;
						}
					}

				}
			}
		}

		public override void DrawChildren()
		{
			// The camera matrix, scaled by this group's scale, is active only while children draw
			// and is reset afterwards.
			velleza.Render2D.setCameraMatrix(camera.getMatrix(ScaleX, ScaleY));
			base.DrawChildren();
			velleza.Render2D.resetCameraMatrix();
		}

		/// <summary>
		/// Camera position plus the padding offset, matching the translation DrawChildren applies.
		/// </summary>
		public override float GetChildOffsetX()
		{
			return camera.x + camera.OffsetX;
		}

		public override float GetChildOffsetY()
		{
			return camera.y + camera.OffsetY;
		}

		public float ScrollX
		{
			get
			{
				return camera.x;
			}
			set
			{
				// Ignored during a drag. Goes through ScrollXAnimated to get a snapped, clamped
				// target, then jumps there immediately and reports OnScrolled.
				if (DragPos == null)
				{
					ScrollXAnimated = value;
					camera.x = TargetPos.x;
					camera.y = TargetPos.y;
					TargetPos = null;

					if (OnScrolled != null)
						OnScrolled(this);
				}
			}
		}

		public float ScrollXAnimated
		{
			get
			{
				return camera.x;
			}
			set
			{
				// Keeps the other axis and cancels any drag; UpdateBehaviours then eases the
				// camera there.
				TargetPos = new velleza.geom.Point2D(value, camera.y);
				DragPos = LastTouchPos = null;
				ApplySnapping();
				ClampTarget();
			}
		}

		public float ScrollY
		{
			get
			{
				return camera.y;
			}
			set
			{
				if (DragPos == null)
				{
					ScrollYAnimated = value;
					camera.x = TargetPos.x;
					camera.y = TargetPos.y;
					TargetPos = null;

					if (OnScrolled != null)
						OnScrolled(this);
				}
			}
		}

		public float ScrollYAnimated
		{
			get
			{
				return camera.y;
			}
			set
			{
				TargetPos = new velleza.geom.Point2D(camera.x, value);
				DragPos = LastTouchPos = null;
				ApplySnapping();
				ClampTarget();
			}
		}

		public float LateScrollX
		{
			set
			{
				// Only stored; the next RebuildContent applies it.
				LateTargetPos = new velleza.geom.Point2D(value, camera.y);
			}
		}

		public float LateScrollY
		{
			set
			{
				LateTargetPos = new velleza.geom.Point2D(camera.x, value);
			}
		}

		public int Value
		{
			get
			{
				// Index of the snap item nearest the current scroll on the active axis; Both uses
				// x.
				return (int)MathF.Round( Direction == UISprite.DirectionEnum.Vertical ? ScrollY / ItemSnapY : ScrollX / ItemSnapX);
			}
			set
			{
				if (Direction == UISprite.DirectionEnum.Vertical)
				{
					ScrollY = ItemSnapY * value;
				}
				else
				{
					ScrollX = ItemSnapX * value;
				}
			}
		}

		public int LateValue
		{
			get
			{
				return Value;
			}
			set
			{
				if (Direction == UISprite.DirectionEnum.Vertical)
				{
					LateScrollY = ItemSnapY * value;
				}
				else
				{
					LateScrollX = ItemSnapX * value;
				}
			}
		}

		public float RatioX
		{
			get
			{
				// A divisor of at least 1 makes an unscrollable axis report 0 instead of dividing
				// by zero.
				return ScrollX / Mathf.Max(Mathf.Abs(bottomRight.x - topLeft.x), 1);
			}
			set
			{
				// Maps 0..1 onto topLeft..bottomRight and jumps there through ScrollX.
				value = Mathf.Clamp(value, 0, 1);
				ScrollX = (value * Mathf.Abs(bottomRight.x - topLeft.x)) + topLeft.x;
			}
		}

		public float RatioY
		{
			get
			{
				return ScrollY / Mathf.Max(Mathf.Abs(bottomRight.y - topLeft.y), 1);
			}
			set
			{
				value = Mathf.Clamp(value, 0, 1);
				ScrollY = (value * Mathf.Abs(bottomRight.y - topLeft.y)) + topLeft.y;
			}
		}


		/// <summary>
		/// Animated scroll to both coordinates, snapped and clamped, which the camera eases toward
		/// in UpdateBehaviours.
		/// </summary>
		public void ScrollTo(float x, float y)
		{
			TargetPos = new velleza.geom.Point2D(x, y);
			DragPos = LastTouchPos = null;
			ApplySnapping();
			ClampTarget();
		}

		public override void MarkContentInvalid()
		{
			base.MarkContentInvalid();
		}
	}
}
