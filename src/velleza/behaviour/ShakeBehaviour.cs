/*
 * Jitters the parent sprite's animation offsets by random whole-number steps scaled by Amount, for
 * Duration after an initial Delay. It then finishes and resets the offsets.
 */
using System;
using velleza.util;

namespace velleza.behaviour {
	public class ShakeBehaviour : Behaviour {
		public float Duration;
		public float Delay;
		public float Amount;
		public int XRange = 2;
		public int YRange = 2;
		
		override public void init() {
			base.init();
		}
		
		override public bool update(float time) {
			// During the delay the behaviour stays alive without moving the sprite. After Delay +
			// Duration it returns false, so its owner can detach it.
			if (time < Delay)
				return true;
			if (time - Delay > Duration)
				return false;
			
			parent.AnimX = MathF.Round(-Amount * velleza.util.Random.Int(-XRange, XRange) * Amount * 2);
			parent.AnimY = MathF.Round(-Amount * velleza.util.Random.Int(-YRange, YRange) * Amount * 2);
				
			return base.update(time);
		}
		
		override public void dispose() {
			// Disposing sets AnimX and AnimY back to zero, so the sprite does not stay at its last
			// offset.
			if (parent != null)
				parent.AnimX = parent.AnimY = 0;
			base.dispose();
		}
	}
}
