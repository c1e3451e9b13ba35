/*
 * True when ListBinding.Index is 0.
 */
using System;

namespace velleza.binding {
	internal class ListFirstExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return ListBinding.Index == 0;
		}
	}
}
