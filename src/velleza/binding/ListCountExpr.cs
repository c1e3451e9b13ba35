/*
 * Evaluates to ListBinding.Count and ignores the context.
 */
namespace velleza.binding {
	internal class ListCountExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return ListBinding.Count;
		}
	}
}
