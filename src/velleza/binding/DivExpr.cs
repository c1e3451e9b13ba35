/*
 * A script "/" node: float division of both sides. A zero divisor follows float rules and gives
 * infinity or NaN, not an exception.
 */
using System;

namespace velleza.binding {
	internal class DivExpr : ScriptExpr {
		private ScriptExpr left;
		private ScriptExpr right;

		public DivExpr(ScriptExpr left, ScriptExpr right) {
			this.left = left;
			this.right = right;
		}
		
		override public Object eval(Object ctx, bool bindingValue = true) {
			return left.eval(ctx, bindingValue).ToFloat() / right.eval(ctx, bindingValue).ToFloat();
		}
	}
}
