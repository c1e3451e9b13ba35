/*
 * Evaluates to ListBinding.Index and ignores the context.
 */
using System;

namespace velleza.binding {
	internal class ListIndexExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return ListBinding.Index;
		}
	}
}
