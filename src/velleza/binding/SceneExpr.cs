/*
 * Evaluates to Scene2D.currentScene and ignores the context.
 */
namespace velleza.binding {
	internal class SceneExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			return Scene2D.currentScene;
		}
	}
}
