/*
 * Evaluates to ListBinding.Iterator and ignores the context.
 */
namespace velleza.binding {
	internal class ListIteratorExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return ListBinding.Iterator;
		}
	}
}
