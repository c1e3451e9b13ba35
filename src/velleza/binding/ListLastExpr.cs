/*
 * True when ListBinding.Index is at or past Count - 1, which includes index 0 of an empty list.
 */
using System;

namespace velleza.binding {
	internal class ListLastExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return ListBinding.Index >= ListBinding.Count - 1;
		}
	}
}
