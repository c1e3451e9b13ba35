/*
 * Evaluates to the stage singleton and ignores the context.
 */
namespace velleza.binding {
	internal class StageExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return Stage2D.I;
		}
	}
}
