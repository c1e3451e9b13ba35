/*
 * Evaluates to the top of Script.SenderStack, or null when the stack is empty.
 */
namespace velleza.binding {
	internal class SenderExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return Script.SenderStack.Count > 0 ? Script.SenderStack[Script.SenderStack.Count-1] : null;
		}
	}
}
