/*
 * A script "%" node: both sides are turned into ints first. The result takes the left side's sign
 * (-7 % 3 is -1), and a zero divisor throws.
 */
using System;

namespace velleza.binding {
	internal class ModExpr : ScriptExpr {
		private ScriptExpr left;
		private ScriptExpr right;

		public ModExpr(ScriptExpr left, ScriptExpr right) {
			this.left = left;
			this.right = right;
		}
		
		override public Object eval(Object ctx, bool bindingValue = true) {
			return left.eval(ctx, bindingValue).ToInt() % right.eval(ctx, bindingValue).ToInt();
		}
	}
}
