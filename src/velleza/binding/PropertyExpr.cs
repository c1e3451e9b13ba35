/*
 * A script "base.field" node. Reads use a dictionary key when the base is an IDictionary and
 * reflection otherwise. Writes go into a Binding's value, or straight onto the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace velleza.binding {
	internal class PropertyExpr : ScriptExpr {
		private ScriptExpr @base;
		private string field;

		public PropertyExpr(ScriptExpr @base, string field) {
			this.@base = @base;
			this.field = field;
		}
		
		public static object GetValue(object ctx, ScriptExpr @base, string field, bool bindingValue) {
			var o = @base.eval(ctx, bindingValue);
			if (o == null) return null;
			
			var map = o as IDictionary;
			if (map != null) {
				// A missing dictionary key gives null rather than throwing.
				return map.Contains(field) ? map[field] : null;
			}
			
			var value = Reflect.Get<object>(o, field);
			// With bindingValue true, a field that holds a Binding gives the Binding's value. With
			// false, the Binding object itself is returned.
			if (bindingValue && value != null) {
				if (value is Binding)
					return ((Binding) value).Value;
			}
			
			return value;
		}
		
		public static void SetValue(object ctx, ScriptExpr @base, string field, object value) {
			// The base is evaluated without unwrapping, so a Binding arrives here as itself and
			// the write can be applied to its Value.
			var o = @base.eval(ctx, false);
			if (o == null) return;
			
			if (o is Binding) {
				var b = (Binding)o;
				if (Reflect.Set(b.Value, field, value) == true) {
					// The Binding's Value is assigned to itself only when Reflect.Set reports
					// success, so whatever the Binding does on assignment runs once for that
					// change.
					b.Value = b.Value;
				}
			} else {
				Reflect.Set(o, field, value);
			}
		}
		
		override public object eval(object ctx, bool bindingValue = true) {
			return PropertyExpr.GetValue(ctx, @base, field, bindingValue);
		}
		
		public void Set(Object ctx, Object value) {
			PropertyExpr.SetValue(ctx, @base, field, value);
		}
	}
}
