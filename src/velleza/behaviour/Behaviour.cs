/*
 * Base unit of per-sprite logic. A subclass sets itself up in init, does work in update (returning
 * false when it is finished) and cleans up in dispose. Setting parent drives this lifecycle.
 */
namespace velleza.behaviour {
	public class Behaviour
	{
		public string Name;
		public Behaviour next;
		
		private Sprite2D _parent;
		
		public float startTime;
		public bool markedForRemoval;
		public bool isInterrupted;
		
		public Sprite2D parent {
			get {
				return _parent;
			}
			set {
				// Reassigning parent, even to the same sprite, first disposes the old attachment.
				// A non-null value then resets the start time and the flags and calls init. Null
				// only disposes.
				if (_parent != null) dispose();
				_parent = value;
				if (_parent != null) {
					startTime = Platform.GetTimer();
					markedForRemoval = false;
					isInterrupted = false;
					init();
				}
			}
		}
		
		public virtual void dispose() {}
		public virtual void init() {}
		
		public virtual bool update(float time) {
			return true;
		}
		
		public bool isRunning()
		{
			return parent != null && !markedForRemoval;
		}
	}
}
