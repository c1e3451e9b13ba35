/*
 * Turns a sprite into a scrollable, clipped viewport: children are laid out into content
 * coordinates, and a private Camera2D offset picks which part of that content is drawn and
 * hit-tested. Pointer handlers start and end drags, and update, called from UpdateBehaviours each
 * frame, runs pending layout, follows the pointer while it is down, and eases the camera toward
 * scrollTarget. Fling, page snapping, overscroll bounce-back and the page-changed callback all
 * work by setting scrollTarget and the scrolling flag, which update then animates. Layout is
 * deferred through needsLayout, so content changes show up on the next update rather than
 * immediately.
 */
using Math = System.MathF;
using Action = System.Action;
using velleza.geom;
using velleza.behaviour;

namespace velleza {
	/// <summary>
	/// Content size comes from the children's natural sizes, and every camera move is clamped
	/// against it by setCameraPos.
	/// </summary>
	public class ScrollView : UISprite {
		/// <summary>
		/// Values for autoScrollY: positive values go to the bottom and negative to the top; a
		/// magnitude of 1 jumps and 2 animates.
		/// </summary>
		public const int AUTOSCROLL_NO           =  0;
		public const int AUTOSCROLL_BOTTOMDIRECT =  1;
		public const int AUTOSCROLL_BOTTOMANIMATED        =  2;
		public const int AUTOSCROLL_TOPDIRECT    = -1;
		public const int AUTOSCROLL_TOPANIMATED           = -2;

		/// <summary>
		/// Only acted on in the update call that performs a pending layout, so it reapplies after
		/// every content change.
		/// </summary>
		public int autoScrollY;
		private Camera2D camera;
		public int padding;
		public bool vertical;
		/// <summary>
		/// Grid limits for autoLayout: after colCount items the row wraps, after rowCount items the
		/// column wraps; ENDLESS means no wrap on that axis.
		/// </summary>
		public int colCount;
		public int rowCount;
		public bool autoLayout;
		public float paddingTop;
		public float paddingLeft;
		public float paddingRight;
		public float paddingBottom;
		public bool noHorizontalScrolling;
		public bool noVerticalScrolling;
		/// <summary>
		/// Set by any child or sort change; cleared only once a layout produced non-zero content in
		/// both axes.
		/// </summary>
		private bool needsLayout;
		/// <summary>
		/// Layout order of children, kept separately from the drawing list, so sorting changes
		/// positions but not draw order.
		/// </summary>
		public System.Collections.Generic.List<Sprite2D> sortedChildren;
		/// <summary>
		/// Extent of laid-out content including padding; the camera may range from 0 to contentSize
		/// minus view size, plus excess.
		/// </summary>
		public Point2D contentSize;
		/// <summary>
		/// Starts at -1 so that the first settled page always triggers onPageChanged.
		/// </summary>
		private int lastNotifiedPageIndex = -1;
		/// <summary>
		/// Serves as the "no limit" grid count and as an oversize coordinate that setCameraPos
		/// clamps to the far end.
		/// </summary>
		private const int ENDLESS = 9999999;
		private Point2D pointerDownPos;
		private Point2D cameraStartPos;
		private Point2D lastPointerMovePos;
		private float pointerDownTime;
		private Point2D scrollTarget;
		private bool scrolling;
		private bool _isPointerDown;
		private bool needsMoveToBottom;
		/// <summary>
		/// Page sizes; when positive, released drags and animation ends round to whole pages.
		/// </summary>
		public float snapX;
		public float snapY;
		/// <summary>
		/// Overscroll distance the camera may go past the content end; normalizeExcess later pulls
		/// it back.
		/// </summary>
		public float excessScrollX;
		public float excessScrollY;
		public bool layoutVisibleOnly;
		/// <summary>
		/// Centres each snapped page by turning the spare view size into equal left/right or
		/// top/bottom padding.
		/// </summary>
		public bool snapCenter;
		public System.Action<int> onPageChanged;
		public System.Action<Sprite2D> onChildClicked;

		/// <summary>
		/// Both pointer hooks are installed here; dragging is then polled in update rather than
		/// driven by move events.
		/// </summary>
		public ScrollView() {
			colCount = ENDLESS;
			rowCount = ENDLESS;
			sortedChildren = new System.Collections.Generic.List<Sprite2D>();
			camera = new Camera2D();
			contentSize = new Point2D(0, 0);
			Interactive = true;
			Clipping = true;
			pointerDownPos = new Point2D(0, 0);
			cameraStartPos = new Point2D(0, 0);
			scrollTarget = new Point2D(0, 0);
			lastPointerMovePos = new Point2D(0, 0);
			autoLayout = true;
			OnPointerDown = _onPointerDown;
			OnPointerUp = _onPointerUp;
		}

		public override void Dispose() {
			base.Dispose();
		}

		/// <summary>
		/// Records where the pointer and camera started so drag and fling can be measured from
		/// them; clearing scrolling stops any running animation when the view is touched.
		/// </summary>
		private void _onPointerDown(Sprite2D sprite) {
			lastPointerMovePos.x = pointerDownPos.x = Stage2D.I.ScaledPointerX;
			lastPointerMovePos.y = pointerDownPos.y = Stage2D.I.ScaledPointerY;
			cameraStartPos.x = camera.x;
			cameraStartPos.y = camera.y;
			pointerDownTime = Platform.GetTimer();
			_isPointerDown = true;
			scrolling = false;
			// Fires on press, before it is known whether the gesture becomes a drag.
			if (sprite != this && onChildClicked != null)
				onChildClicked(sprite);
		}

		private void _onPointerUp(Sprite2D sprite) {
			_isPointerDown = false;
			scrolling = false;
			float diffTime = Platform.GetTimer() - pointerDownTime;
			float cx = camera.x;
			float cy = camera.y;
			scrollTarget.x = cx;
			scrollTarget.y = cy;
			// A quick release flings: the average drag velocity is projected 250 time units ahead,
			// e.g. a 140 move in 350 gives 0.4 per unit, so the target is 100 further on.
			if (diffTime > 0 && diffTime <= 700) {
				float diffX = cx - cameraStartPos.x;
				float diffY = cy - cameraStartPos.y;
				float vx = diffX / diffTime;
				float vy = diffY / diffTime;
				scrollTarget.x = cx + vx * 250;
				scrollTarget.y = cy + vy * 250;
				scrolling = true;
			}
			normalizeSnap();
			// The clamp happens after snapping, so a snapped target past the end is pulled back to
			// the last reachable position.
			if (scrollTarget.x > contentSize.x - Width + excessScrollX) {
				scrollTarget.x = contentSize.x - Width + excessScrollX;
			}
			if (scrollTarget.x < 0) {
				scrollTarget.x = 0;
			}
			if (scrollTarget.y > contentSize.y - Height + excessScrollY) {
				scrollTarget.y = contentSize.y - Height + excessScrollY;
			}
			if (scrollTarget.y < 0) {
				scrollTarget.y = 0;
			}
			normalizeExcess();
		}

		/// <summary>
		/// When overscroll is allowed and the camera sits beyond the real content end, the target
		/// is reset to that end so the view springs back.
		/// </summary>
		private void normalizeExcess() {
			if (excessScrollX > 0 && camera.x > contentSize.x - Width) {
				scrollTarget.x = contentSize.x - Width;
				scrolling = true;
			}
			if (excessScrollY > 0 && camera.y > contentSize.y - Height) {
				scrollTarget.y = contentSize.y - Height;
				scrolling = true;
			}
		}

		private void normalizeSnap() {
			if (snapX > 0) {
				int snapCount = (int)(scrollTarget.x / snapX);
				// Rounds to the nearest page; near the content end it always rounds up, so the
				// last page can be reached.
				if ((scrollTarget.x % snapX >= snapX / 2) || (scrollTarget.x + snapX >= contentSize.x))
					snapCount++;
				// Each page step is shortened by twice the padding, e.g. snapX 100, padding 5,
				// target 260 gives 3 pages and 270.
				scrollTarget.x = snapCount * snapX - 2 * padding * snapCount;
				scrolling = true;
			}
			if (snapY > 0) {
				int snapCount = (int)(scrollTarget.y / snapY);
				if (scrollTarget.y % snapY >= snapY / 2)
					snapCount++;
				scrollTarget.y = snapCount * snapY;
				scrolling = true;
			}
		}

		private void onPointerMove(bool finished) {
			float pointerX = Stage2D.I.ScaledPointerX;
			float pointerY = Stage2D.I.ScaledPointerY;
			if (pointerX != lastPointerMovePos.x || pointerY != lastPointerMovePos.y) {
				// Camera moves opposite to the pointer relative to the press point, so content
				// follows the finger; positions are clamped by setCameraPos.
				float newCameraX = pointerDownPos.x - pointerX + cameraStartPos.x;
				float newCameraY = pointerDownPos.y - pointerY + cameraStartPos.y;
				setCameraPos(newCameraX, newCameraY);
				scrolling = false;
				lastPointerMovePos.x = pointerX;
				lastPointerMovePos.y = pointerY;
			}
		}

		public void setCameraPos(float camX, float camY) {
			// Width以外はコンテンツを良き位置に移動したいだけであって形に影響しないのでscaleは無関係。
			float wid = GetNaturalWidth();
			float hei = GetNaturalHeight();
			// The upper bound is applied first and 0 last, so content smaller than the view gives
			// 0, e.g. content 300, view 500 yields -200 and then 0.
			if (camX > contentSize.x - wid + excessScrollX) {
				camX = contentSize.x - wid + excessScrollX;
			}
			if (camX < 0) {
				camX = 0;
			}
			if (camY > contentSize.y - hei + excessScrollY) {
				camY = contentSize.y - hei + excessScrollY;
			}
			if (camY < 0) {
				camY = 0;
			}
			camera.x = camX;
			camera.y = camY;
		}

		/// <summary>
		/// Only tracked if the base call actually made this view the parent.
		/// </summary>
		public override void AddChild(Sprite2D child) {
			base.AddChild(child);
			if (child.Parent == this) {
				sortedChildren.Add(child);
				needsLayout = true;
			}
		}

		/// <summary>
		/// Ignores children of other parents, keeping sortedChildren in step with the real child
		/// list.
		/// </summary>
		public override void RemoveChild(Sprite2D child, bool afterAnimation = false) {
			if (child != null && child.Parent == this) {
				base.RemoveChild(child, afterAnimation);
				sortedChildren.Remove(child);
				needsLayout = true;
			}
		}

		public override void RemoveChildNoDispose(Sprite2D child) {
			base.RemoveChildNoDispose(child);
			sortedChildren.Remove(child);
			needsLayout = true;
		}

		/// <summary>
		/// Positions children from sortedChildren, recomputes contentSize, and pulls the camera and
		/// any running target back inside the new bounds.
		/// </summary>
		private void updateLayout() {
			if (snapCenter) {
				if (snapX > 0)
					paddingLeft = paddingRight = (GetNaturalWidth() - snapX) / 2;
				if (snapY > 0)
					paddingTop = paddingBottom = (GetNaturalHeight() - snapY) / 2;
			}
			float startLeft = paddingLeft;
			float startTop = paddingTop;
			int cols = colCount;
			int rows = rowCount;
			contentSize.x = contentSize.y = 0;
			// Counts only children that take part in layout, so hidden ones skipped by
			// layoutVisibleOnly do not leave gaps.
			int i = 0;
			for (int n = 0; n < sortedChildren.Count; n++) {
				Sprite2D child = sortedChildren[n];
				if (layoutVisibleOnly && !child.Visible) {
					continue;
				}
				if (autoLayout) {
					child.Left = startLeft;
					child.Top = startTop;
					float width = child.GetNaturalWidth();
					float height = child.GetNaturalHeight();
					if (startLeft + width > contentSize.x)
						contentSize.x = startLeft + width;
					if (startTop + height > contentSize.y)
						contentSize.y = startTop + height;
					cols--;
					rows--;
					// With colCount 3 and rowCount ENDLESS, items 0 and 1 step right, and item 2
					// wraps to the next row; with rowCount 2 and colCount ENDLESS, items fill
					// columns of two top to bottom.
					if ((i + 1) % colCount == 0) {
						startLeft = paddingLeft;
						startTop += height + padding;
					} else if (rowCount == ENDLESS) {
						startLeft += width + padding;
					}
					if ((i + 1) % rowCount == 0) {
						startTop = paddingTop;
						startLeft += width + padding;
					} else if (colCount == ENDLESS) {
						startTop += height + padding;
					}
				} else {
					startLeft = child.Left;
					startTop = child.Top;
					float width = child.GetNaturalWidth();
					float height = child.GetNaturalHeight();
					if (startLeft + width > contentSize.x)
						contentSize.x = startLeft + width;
					if (startTop + height > contentSize.y)
						contentSize.y = startTop + height;
				}
				i++;
			}
			// Trailing padding is added once after the farthest child, not per item.
			contentSize.x += paddingRight;
			contentSize.y += paddingBottom;
			// リリース時、画面サイズが変わって小さくなったときにスクロールが正しくなるようにする。
			float cx = Math.Max(0, contentSize.x - Width);
			float cy = Math.Max(0, contentSize.y - Height);
			if (camera.x > cx) {
				camera.x = cx;
				scrolling = false;
			} else if (scrolling && scrollTarget.x > cx) {
				scrollTarget.x = cx;
			}
			if (camera.y > cy) {
				camera.y = cy;
				scrolling = false;
			} else if (scrolling && scrollTarget.y > cy) {
				scrollTarget.y = cy;
			}
			// Empty or zero-sized results keep needsLayout set, so layout is retried each frame
			// until content has size.
			if ((sortedChildren.Count > 0) && (contentSize.x != 0) && (contentSize.y != 0)) {
				needsLayout = false;
			}
			// Locking an axis makes its content exactly the view size, so only excess scroll can
			// move the camera there.
			if (noHorizontalScrolling) {
				contentSize.x = GetNaturalWidth();
				camera.x = 0;
			}
			if (noVerticalScrolling) {
				contentSize.y = GetNaturalHeight();
				camera.y = 0;
			}
		}

		/// <summary>
		/// Order matters: layout first so bounds are current, then autoscroll and drag, then
		/// animation and paging.
		/// </summary>
		protected virtual void update() {
			if (needsLayout) {
				updateLayout();
				if (autoScrollY != 0) {
					switch (autoScrollY) {
						case AUTOSCROLL_BOTTOMDIRECT: {
							camera.y = contentSize.y - GetNaturalHeight();
							scrolling = false;
							break;
						}
						case AUTOSCROLL_BOTTOMANIMATED: {
							scrollTarget.y = contentSize.y - GetNaturalHeight();
							scrolling = true;
							break;
						}
						case AUTOSCROLL_TOPDIRECT: {
							camera.y = 0;
							scrolling = false;
							break;
						}
						case AUTOSCROLL_TOPANIMATED: {
							scrollTarget.y = 0;
							scrolling = true;
							break;
						}
					}
				}
			}
			// Repeats moveToBottom after layout, because the immediate call may have clamped
			// against stale content size.
			if (needsMoveToBottom) {
				setCameraPos(0, ENDLESS);
				needsMoveToBottom = false;
			}
			if (_isPointerDown) {
				onPointerMove(false);
			}
			// Jumps straight to the target but leaves scrolling set, so the block below finishes
			// at once and still sends the page notification.
			if (setCameraToScrollTarget) {
				setCameraPos(scrollTarget.x, scrollTarget.y);
				scrolling = true;
				setCameraToScrollTarget = false;
			}
			if (scrolling) {
				float distX = scrollTarget.x - camera.x;
				float distY = scrollTarget.y - camera.y;
				// Eases toward the target: 10% of the distance per frame when more than 64 away,
				// otherwise 30%, e.g. 200 moves 20 and 50 moves 15.
				float partitions = Math.Max(Math.Abs(distX), Math.Abs(distY));
				if (partitions > 64) {
					partitions = 0.1f;
				} else {
					partitions = 0.3f;
				}
				float newCameraY = camera.y + distY * partitions;
				float newCameraX = camera.x + distX * partitions;
				setCameraPos(newCameraX, newCameraY);
				// Each axis is finished when the clamp stopped it (camera differs from the
				// requested value) or it is within 4 of the target.
				if ((camera.x != newCameraX || Math.Abs(camera.x - scrollTarget.x) <= 4) &&
					(camera.y != newCameraY || Math.Abs(camera.y - scrollTarget.y) <= 4)) {
					setCameraPos(scrollTarget.x, scrollTarget.y);
					scrolling = false;
					normalizeExcess();
				}
				// Only evaluated in the frame where the animation ends; the X page is reported
				// when snapX is set, otherwise the Y page.
				if (!scrolling && ((snapX > 0 && getPageX() != lastNotifiedPageIndex) || (snapY > 0 && getPageY() != lastNotifiedPageIndex))) {
					lastNotifiedPageIndex = snapX > 0 ? getPageX() : getPageY();
					if (onPageChanged != null)
						onPageChanged(lastNotifiedPageIndex);
				}
			}
		}

		private float viewX, viewY;

		/// <summary>
		/// Runs this view's own update before behaviours and children, and flags the view matrix
		/// only when the camera actually moved.
		/// </summary>
		public override void UpdateBehaviours(float time, bool isParentVisible) {
			update();
			if (camera.x != viewX || camera.y != viewY) {
				viewX = camera.x;
				viewY = camera.y;
				setFlags(VIEW_MATRIX_DIRTY);
			}
			var b = FirstBehaviour;
			Behaviour prevBehaviour = null;
			// Marked behaviours are unlinked from the list here; one that returns false is marked
			// and then removed on a later pass.
			while (b != null) {
				if (b.markedForRemoval) {
					if (prevBehaviour != null)
						prevBehaviour.next = b.next;
					if (b == FirstBehaviour)
						FirstBehaviour = FirstBehaviour.next;
					b.parent = null;
				} else {
					if (!b.markedForRemoval && b.parent != null) {
						if (b.update(time - b.startTime) == false) {
							b.markedForRemoval = true;
						}
					}
					prevBehaviour = b;
				}
				b = b.next;
			}
			// Children update
			Sprite2D c = FirstChild;
			bool v = isParentVisible && Visible;
			// Hidden children are not updated at all, while visible ones get the combined parent
			// visibility.
			while (c != null) {
				if (c.Visible) {
					c.UpdateBehaviours(time, v);
				}
				c = c.Next;
			}
		}

		/// <summary>
		/// Overlap test between the child's box and the viewport rectangle starting at the camera
		/// position.
		/// </summary>
		public bool isChildVisible(Sprite2D child) {
			return (child.Left + child.GetNaturalWidth() >= camera.x &&
				child.Top + child.GetNaturalHeight() >= camera.y &&
				child.X < camera.x + Width &&
				child.Y < camera.y + Height
			);
		}

		/// <summary>
		/// OnChildを呼ばなければ軽量化される。
		/// </summary>
		public virtual void onChildVisibleState(Sprite2D child, bool isVisible) {
		}

		/// <summary>
		/// Exposes the camera position as the offset for children, which is how scrolling shifts
		/// them.
		/// </summary>
		public override float GetChildOffsetX() {
			return camera.x;
		}

		public override float GetChildOffsetY() {
			return camera.y;
		}

		/// <summary>
		/// Draws under the camera matrix, scaled by this sprite's scale, and resets the matrix
		/// afterwards.
		/// </summary>
		public override void DrawChildren() {
			Render2D.setCameraMatrix(camera.getMatrix(ScaleX, ScaleY));
			Sprite2D c = FirstChild;
			float stageW = camera.x + GetNaturalWidth();
			float stageH = camera.y + GetNaturalHeight();
			while (c != null) {
				float childLeft = c.Left;
				float childTop = c.Top;
				float childWidth = c.GetNaturalWidth();
				float childHeight = c.GetNaturalHeight();
				// Culls in unscaled content coordinates, and onChildVisibleState is called only
				// for children that pass.
				if (childLeft + childWidth >= camera.x &&
					childTop + childHeight >= camera.y &&
					childLeft < stageW && childTop < stageH
				) {
					onChildVisibleState(c, true);
					Stage2D.I.RenderSprite(c, true);
				}
				c = c.Next;
			}
			Render2D.resetCameraMatrix();
		}

		/// <summary>
		/// Without autoLayout, children keep their own positions, so a sort has no effect and is
		/// skipped.
		/// </summary>
		public virtual void sortChildren(System.Func<Sprite2D, Sprite2D, int> func) {
			if (autoLayout) {
				sortedChildren.Sort((s1, s2) => func(s1, s2));
				needsLayout = true;
			}
		}

		/// <summary>
		/// The oversize y is clamped to the current bottom; needsMoveToBottom repeats it after the
		/// next layout.
		/// </summary>
		public void moveToBottom() {
			setCameraPos(0, ENDLESS);
			needsMoveToBottom = true;
		}

		public void moveToTop() {
			setCameraPos(0, -ENDLESS);
		}

		/// <summary>
		/// Camera position as a fraction of the scrollable range, e.g. camera 150, content 500,
		/// view 200 gives 0.5.
		/// </summary>
		public float scrollRatioX {
			get { return camera.x / (contentSize.x - GetNaturalWidth()); }
			set {
				float v = Math.Min(Math.Max(0, value), 1);
				// Syncing scrollTarget and clearing scrolling keeps the animation from pulling the
				// camera back.
				setCameraPos(v * (contentSize.x - GetNaturalWidth()), camera.y);
				scrollTarget.x = camera.x;
				scrollTarget.y = camera.y;
				scrolling = false;
			}
		}

		public float scrollRatioY {
			get { return camera.y / (contentSize.y - GetNaturalHeight()); }
			set {
				float v = Math.Min(Math.Max(0, value), 1);
				setCameraPos(camera.x, v * (contentSize.y - GetNaturalHeight()));
				scrollTarget.x = camera.x;
				scrollTarget.y = camera.y;
				scrolling = false;
			}
		}

		public bool needsVerticalScroll() { return contentSize.y > GetNaturalHeight(); }
		public bool needsHorizontalScroll() { return contentSize.x > GetNaturalWidth(); }

		/// <summary>
		/// Moves one snap step from the current target, not from the camera, so repeated calls
		/// accumulate.
		/// </summary>
		public void nextPage(bool onX, bool onY) {
			if (onX)
				if (snapX > 0)
					scrollTo(snapX, 0, true);
			if (onY)
				if (snapY > 0)
					scrollTo(0, snapY, true);
		}

		public void prevPage(bool onX, bool onY) {
			if (onX)
				if (snapX > 0)
					scrollTo(-snapX, 0, true);
			if (onY)
				if (snapY > 0)
					scrollTo(0, -snapY, true);
		}

		public void scrollTo(float x, float y, bool additive = false) {
			if (additive) {
				// Page steps are shortened by twice the padding, with the sign following the
				// direction, matching normalizeSnap.
				float addPaddingX = -padding * 2;
				float addPaddingY = -padding * 2;
				if (x < 0) addPaddingX = -addPaddingX;
				if (y < 0) addPaddingY = -addPaddingY;
				scrollTarget.x = Math.Min(Math.Max(scrollTarget.x + x + addPaddingX, 0), contentSize.x - GetNaturalWidth());
				scrollTarget.y = Math.Min(Math.Max(scrollTarget.y + y + addPaddingY, 0), contentSize.y - GetNaturalHeight());
			} else {
				scrollTarget.x = Math.Min(Math.Max(x, 0), contentSize.x - GetNaturalWidth());
				scrollTarget.y = Math.Min(Math.Max(y, 0), contentSize.y - GetNaturalHeight());
			}
			scrolling = true;
		}

		/// <summary>
		/// Uses the absolute range as the upper bound, so content smaller than the view still
		/// allows a positive target.
		/// </summary>
		public void scrollToAbs(float x, float y) {
			scrollTarget.x = Math.Min(Math.Max(x, 0), Math.Abs(contentSize.x - GetNaturalWidth()));
			scrollTarget.y = Math.Min(Math.Max(y, 0), Math.Abs(contentSize.y - GetNaturalHeight()));
			scrolling = true;
		}

		/// <summary>
		/// Rounds to the nearest page, e.g. camera 270 with snapX 100 gives 3; update calls it only
		/// when snapX is positive.
		/// </summary>
		public int getPageX() {
			return (int)(camera.x / snapX + 0.5f);
		}

		public int getPageY() {
			return (int)(camera.y / snapY + 0.5f);
		}

		/// <summary>
		/// snapY must be set before use.
		/// </summary>
		public void setPageY(int value, bool animate = true) {
			// Not clamped here; setCameraPos limits the camera during animation.
			scrollTarget.y = value * snapY;
			scrolling = true;
			if (!animate)
				setCameraToScrollTarget = true;
		}

		/// <summary>
		/// One-shot request for update to jump to scrollTarget instead of easing.
		/// </summary>
		private bool setCameraToScrollTarget;

		public void setPageX(int value, bool animate = true) {
			scrollTarget.x = value * snapX;
			scrolling = true;
			if (!animate)
				setCameraToScrollTarget = true;
		}

		/// <summary>
		/// True while the view is being dragged or is still animating.
		/// </summary>
		public bool isScrolling() {
			return scrolling || _isPointerDown;
		}

		/// <summary>
		/// Only schedules a layout, which happens in the next update.
		/// </summary>
		public void invalidate() {
			needsLayout = true;
		}

		public override void InvalidateContent() {
			needsLayout = true;
		}
	}
}
