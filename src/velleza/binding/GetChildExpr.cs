/*
 * Looks up a descendant sprite by name, searching under Root's result when that is a sprite and
 * under the stage otherwise.
 */
namespace velleza.binding {
	internal class GetChildExpr : ScriptExpr {
		private string Name;
		internal ScriptExpr Root;
		
		public GetChildExpr(string name) {
			Name = name;
		}
		
		override public object eval(object ctx, bool bindingValue = true) {
			if (Name == null)
				return null;
				
			Sprite2D root = Stage2D.I;
			
			if (Root != null) {
				var r= Root.eval(ctx, bindingValue);
				if (r != null) {
					var sprite = r as Sprite2D;
					if (sprite != null)
						root = sprite;
				}
			}
			
			return root?.GetChildByNameRecursive(Name);
		}
	}
}
