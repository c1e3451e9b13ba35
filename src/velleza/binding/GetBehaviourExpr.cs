using System;
using velleza.behaviour;

namespace velleza.binding {
	/// <summary>
	/// Finds a behaviour on a root sprite (Root's result, or the stage) whose type name contains
	/// Name, and caches it on this node.
	/// </summary>
	internal class GetBehaviourExpr : ScriptExpr {
		private string Name;
		private Behaviour CachedBehaviour;
		private bool Cached;
		internal ScriptExpr Root;
		
		public GetBehaviourExpr(string name) {
			Name = name;
		}
		
		override public object eval(object ctx, bool bindingValue = true) {
			// The cache is dropped once the behaviour is detached or marked for removal, so the
			// next evaluation searches again.
			if (CachedBehaviour != null && !CachedBehaviour.isRunning()) {
				CachedBehaviour = null;
				Cached = false;
			}
			
			// While something is cached, Root is not evaluated again. A miss leaves Cached false,
			// so the search runs on every evaluation.
			if (!Cached) {
				Sprite2D root = Stage2D.I;
				
				if (Root != null) {
					var r= Root.eval(ctx, bindingValue);
					if (r != null) {
						var sprite = r as Sprite2D;
						if (sprite != null)
							root = sprite;
					}
				}
				
				if (root != null) {
					for (var b = root.FirstBehaviour; b != null; b = b.next) {
						// This is a substring match. Example: Name "Button" matches
						// ButtonBehaviour, and the first match in the list wins.
						if (b.GetType().Name.Contains(Name)) {
							CachedBehaviour = b;
							Cached = true;
							break;
						}
					}
				}
			}
			
			return CachedBehaviour;
		}
	}
}
