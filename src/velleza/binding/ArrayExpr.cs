/*
 * A script indexing node (a[i]) with three cases. On a sprite, a string index finds a descendant
 * by name and an integer picks a child. On anything else, a string index reads a field or key. An
 * integer index reads an array or IList element.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace velleza.binding {
	internal class ArrayExpr : ScriptExpr {
		private ScriptExpr array;
		private ScriptExpr index;

		public ArrayExpr(ScriptExpr array, ScriptExpr index) {
			this.array = array;
			this.index = index;
		}
		
		override public Object eval(Object ctx, bool bindingValue = true) {
			var o = array.eval(ctx, bindingValue);
			if (o == null) return null;
			var i = index.eval(ctx, bindingValue);
			
			var sprite = o as Sprite2D;
			
			if (sprite != null) {
				var strIndex = i as string;
				if (strIndex != null)
					return sprite.GetChildByNameRecursive(strIndex);
				var intIndex = i.ToInt();
				// -1 and 0 are shortcuts for the last and first child. Any other number goes
				// through GetChild.
				return intIndex == -1 ? sprite.LastChild : intIndex == 0 ? sprite.FirstChild : sprite.GetChild<Sprite2D>(intIndex);
			}
			
			var field = i as string;
			if (field != null) {
				// On non-sprites, a['name'] is looked up exactly like the property access a.name.
				return PropertyExpr.GetValue(ctx, array, field, bindingValue);
			}
			
			var ind = i.ToInt();
			// Negative and out-of-range indexes give null rather than throwing.
			if (ind < 0) return null;
			
			var arr = o as System.Array;
			if (arr != null) {
				if (ind >= arr.Length) return null;
				return arr.GetValue(ind);
			}
			
			var list = o as IList;
			if (list != null && ind < list.Count) return list[ind];
			
			return null;
		}
		
		/// <summary>
		/// Writes go through the Binding that holds the collection. The array expression is
		/// evaluated with bindingValue false so that the Binding itself is returned, not its value.
		/// </summary>
		public void Set(Object ctx, Object value) {
			var i = index.eval(ctx);
			
			var field = i as string;
			if (field != null) {
				PropertyExpr.SetValue(ctx, array, field, value);
				return;
			}
			
			var ind = i.ToInt();
			if (ind < 0) return;
			
			var b = array.eval(ctx, false) as Binding;
			if (b == null) return;
			
			var arr = b.Value as System.Array;
			if (arr != null && ind < arr.Length) {
				arr.SetValue(value, ind);
				// Value is assigned to itself so that whatever the Binding does on assignment runs
				// after the element change.
				b.Value = b.Value;
			}
			
			var list = b.Value as IList;
			if (list != null && ind < list.Count) {
				list[ind] = value;
				b.Value = b.Value;
			}		
		}
	}
}
