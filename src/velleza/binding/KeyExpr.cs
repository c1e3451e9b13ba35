/*
 * Evaluates to the top entry of Script.KeyStack. Text that parses as an integer becomes an int
 * ("12" gives 12, "ab" stays "ab"), and an empty stack gives null.
 */
namespace velleza.binding {
	internal class KeyExpr : ScriptExpr {
		override public object eval(object ctx, bool bindingValue = true) {
			if (Script.KeyStack.Count > 0) {
				var result = Script.KeyStack[Script.KeyStack.Count-1];
				int intValue; 
				return int.TryParse(result, out intValue) ? (object)intValue : result;
			}
			return null;
		}
	}
}
