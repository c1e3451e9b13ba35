/*
 * Turns a sprite into a button by taking over its pointer down and up handlers. A press plays a
 * named click animation, and a release close to the press point runs the action: a sound, then
 * either the Click delegate or a Context command. HandleBackPressed searches the visible sprite
 * tree for a button flagged Back and triggers the first one it finds.
 */
using System;
using velleza.tween;

namespace velleza.behaviour {
	public class ButtonBehaviour
		: Behaviour
	{
		private static Map<string, Action<Sprite2D, bool>> ClickAnimations = new Map<string, Action<Sprite2D, bool>>() {
			{
				"default", (sprite, down) => {
					if (sprite != null) {
						// The press shrink is about 8 pixels relative to the natural size, capped
						// at 10%. Example: a width of 200 gives 0.04, and a width of 40 gives 0.2,
						// which is clamped to 0.1.
						var dx = Mathf.Clamp(8.0f / Mathf.Max(sprite.GetNaturalWidth(), 1.0f), 0.0f, 0.1f);
						var dy = Mathf.Clamp(8.0f / Mathf.Max(sprite.GetNaturalHeight(), 1.0f), 0.0f, 0.1f);
						
						Animation animation = down ? new Animation().AnimScale().Key2(0, 0, 0).Key2(20, -dx, -dy, Ease.quadIn).End().AutoShow(false) : new Animation().AnimScale().Key2(0, -dx, -dy).Key2(20, 0, 0, Ease.quadOut).End().AutoShow(false);
						animation.Play(sprite, null, 1, false);
					}
				}
			},
		};
		
		private float _clickX;
		private float _clickY;
		
		public string Command;
		public Object Params;
		public bool Back;
		public string Sound;
		public Action<Sprite2D> Click;
		public string ClickAnim = "default";
		
		public bool TriggerOnTouch;
		
		public static void RegisterClickAnimation(string name, Action<Sprite2D, bool> method) {
			ClickAnimations[name] = method;
		}
		
		public int Frequency;
		private long _lastClickTime;
		
		public static string DefaultSoundClick { set; get; }
		
		override public void init() {
			// Attaching a ButtonBehaviour replaces any pointer handlers already on the sprite, and
			// dispose clears them to null.
			parent.OnPointerDown = DownEvent;
			parent.OnPointerUp = UpEvent;
		}
		
		override public bool update(float time) {
			return true;
		}
		
		override public void dispose() {
			parent.OnPointerDown = parent.OnPointerUp = null;
			base.dispose();
		}
		
		private void DownEvent(Sprite2D sprite) {
			// Presses are ignored while the sprite is animating, so repeated taps cannot stack
			// click animations.
			if (parent == null || Animation.IsAnimating(parent))
				return;
				
			_clickX = velleza.Stage2D.I.ScaledPointerX;
			_clickY = velleza.Stage2D.I.ScaledPointerY;
			
			if (TriggerOnTouch) {
				HandleAction();
			} else {
				if (ClickAnim != null)
					ClickAnimations[ClickAnim]?.Invoke(parent, true);
			}
		}
		
		private void UpEvent(Sprite2D sprite) {
			if (TriggerOnTouch)
				return;
				
			var dx = Mathf.Abs(_clickX - Stage2D.I.ScaledPointerX);
			var dy = Mathf.Abs(_clickY - Stage2D.I.ScaledPointerY);
			
			// The release counts as a click only if the pointer moved at most 48 scaled units on
			// each axis since the press. The release animation plays either way.
			if (dx <= 48 && dy <= 48)
				HandleAction();
			if (ClickAnim != null)
				ClickAnimations[ClickAnim]?.Invoke(parent, false);
		}
		
		
		public void HandleAction() {
			if (Frequency > 0) {
				var now = DateTime.Now.Ticks;
				
				// Elapsed time is cut down to whole seconds. Example: with Frequency 2, a second
				// click 1.9 s later gives 1 < 2 and is dropped. _lastClickTime starts at zero, so
				// the first click always passes.
				if ((now - _lastClickTime) / TimeSpan.TicksPerSecond < Frequency) {
					return;
				}
				
				_lastClickTime = now;
			}
			
			// The default sound is copied into Sound on the first action, so later changes to
			// DefaultSoundClick do not reach this button.
			if (Sound == null) Sound = DefaultSoundClick;
			
			
			AudioManager.PlayEffect(Sound, 1);
			
			// Click takes priority. Command and Params are used only when no delegate is set.
			if (Click != null) {
				Click(parent);
			} else { 
				Context.execute(Command, parent, Params);
			}
		}
		
		public static Boolean HandleBackPressed() {
			return _handleBackPressed(Stage2D.I);
		}
		
		/// <summary>
		/// The search is depth-first. A node's own button is checked before its children, and
		/// children are visited from the last one backwards. Invisible sprites and their whole
		/// subtrees are skipped.
		/// </summary>
		internal static Boolean _handleBackPressed(Sprite2D root) {
			if (!root.Visible)
				return false;
			var button = root.GetBehaviour<ButtonBehaviour>();
			
			if (button != null && button.Back) {
				button.HandleAction();
				return true;
			}
			
			for (var child = root.LastChild; child != null; child = child.Prev) {
				if (_handleBackPressed(child))
					return true;
			}
			
			return false;
		}
	}
}
