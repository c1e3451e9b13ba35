/*
 * Evaluates to Animation.Current and ignores the context.
 */
namespace velleza.binding {
	internal class AnimationExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return Animation.Current;
		}
	}
}
