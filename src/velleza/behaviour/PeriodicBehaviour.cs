/*
 * Calls a callback again and again while attached. The next firing time is either a fixed min
 * interval or a random one between min and max, measured in the same units as update's time.
 */
using System;
using velleza.util;

namespace velleza.behaviour {
	public class PeriodicBehaviour : Behaviour
	{
		public float min;
		public float max;
		public Action callback;
		
		private float nextTime;
		
		public PeriodicBehaviour() {}
		
		public PeriodicBehaviour(Action callback, float min, float max = 0) {
			this.min = min;
			this.max = max;
			this.callback = callback;
		}
		
		private void calculateNext(float time) {
			// A max of zero or less means a fixed period.
			if (max <= 0) {
				nextTime = time + min;
			} else {
				nextTime = time + velleza.util.Random.Float(min, max);
			}
		}
		
		override public void init() {
			base.init();
			// The schedule starts from time zero. Example: with min 500 and max 0, the callback
			// fires at the first update with time ≥ 500, then at that time plus 500.
			calculateNext(0);
		}
		
		override public bool update(float time) {
			if (time < nextTime)
				return true;
				
			if (callback != null)
				callback();
				
			calculateNext(time);
			
			return true;
		}
		
	}
}
