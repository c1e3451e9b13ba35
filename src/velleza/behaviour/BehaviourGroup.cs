/*
 * Combines behaviours into a singly linked list through each child's next field. In parallel mode
 * every child is attached at init and updated each frame. In sequential mode children are taken
 * one at a time off the head of the list.
 */
namespace velleza.behaviour {
	internal class BehaviourGroup : Behaviour
	{
		private Behaviour _children;
		private bool _isParallel;
		private Behaviour _current;
		
		public BehaviourGroup(bool isParallel)
		{
			_children = null;
			_isParallel = isParallel;
			
			_current = null;
		}
		
		/// <summary>
		/// The new behaviour is appended to the tail. Its next is cleared, so it must not already
		/// belong to another list.
		/// </summary>
		public BehaviourGroup addBehaviour(Behaviour behaviour)
		{
			var b = _children;
			for (var c = _children; c != null; c = c.next) {
				b = c;
			}
			
			if (b == null) {
				_children = behaviour;
			} else {
				b.next = behaviour;
			}
			
			behaviour.next = null;
			return this;
		}
		
		override public void init()
		{
			base.init();
			
			// Only parallel groups attach children up front. Sequential groups attach each child
			// when it becomes current in update.
			if (_isParallel) {
				for (var c = _children; c != null; c = c.next) {
					c.parent = parent;
				}
			}
		}
		
		override public void dispose()
		{
			// The current sequential child has already been unlinked from _children, so it is
			// detached separately before the remaining children.
			if (_current != null && _current.parent != null)
				_current.parent = null;
			for (var c = _children; c != null; c = c.next) {
				if (!c.markedForRemoval && c.parent != null) {
					c.parent = null;
				}
			}
			
			base.dispose();
		}
		
		override public bool update(float time)
		{
			// Sequential mode consumes _children, so once the list is empty and nothing is current
			// the group reports that it is finished.
			if (_children == null && _current == null)
				return false;
				
			bool hasChildren = false;
			
			if (_isParallel) {
				for (var c = _children; c != null; c = c.next) {
					if (!c.markedForRemoval && c.parent != null) {
						// A child that returns false is marked and detached. Later frames skip it,
						// but it stays in the list.
						c.markedForRemoval = c.update(time) == false;
						hasChildren = true;
						if (c.markedForRemoval) {
							c.parent = null;
						}
					}
				}
			} else {
				// This pops the head of the list. Example: with A→B, the first update makes A
				// current and leaves B as the list. When A finishes, the next update makes B
				// current.
				if (_current == null) {
					_current = _children;
					_children = _children.next;
					
					if (_current != null)
						_current.parent = parent;
				}
				
				// A sequential child receives its own elapsed time (timer minus its startTime),
				// not the group's time argument.
				if (_current != null && _current.parent != null && _current.update(Platform.GetTimer() - _current.startTime) == false) {
					_current.parent = null;
					_current.markedForRemoval = true;
					_current = null;
				}
				
				// Sequential mode returns true even on the frame its last child finishes. The
				// following update then returns false.
				hasChildren = true;
			}
			
			return hasChildren;
		}
	}
}
