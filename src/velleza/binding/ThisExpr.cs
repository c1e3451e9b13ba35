/*
 * Evaluates to Binding.Self and ignores the context.
 */
namespace velleza.binding {
	internal class ThisExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return Binding.Self;
		}
	}
}
