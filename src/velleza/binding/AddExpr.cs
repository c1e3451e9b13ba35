/*
 * A script "+" node: joins text when either side is a string, and otherwise adds both sides as
 * floats.
 */
using System;

namespace velleza.binding {
	internal class AddExpr : ScriptExpr {
		private ScriptExpr left;
		private ScriptExpr right;

		public AddExpr(ScriptExpr left, ScriptExpr right) {
			this.left = left;
			this.right = right;
		}
		
		override public Object eval(Object ctx, bool bindingValue = true) {
			var a = left.eval(ctx, bindingValue);
			var b = right.eval(ctx, bindingValue);
			
			// A null side counts as empty text. Example: 'a' + 1 gives "a1", while 1 + 2 gives the
			// float 3.
			if ((a != null && a is string) || (b != null && b is string))
				return (a == null ? "" : a.ToString()) + (b == null ? "" : b.ToString());
				
			return a.ToFloat() + b.ToFloat();
		}
	}
}
