using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using velleza.util;

namespace velleza
{
	public static class Reflect
	{
		private static MemberInfo Find(object o, string member, bool write)
		{
			var type = o as Type;
			var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly | (type == null ? BindingFlags.Instance : 0);
			for (var t = type ?? o.GetType(); t != null; t = t.BaseType) {
				foreach (var m in t.GetMember(member, MemberTypes.Field | MemberTypes.Property, flags)) {
					var f = m as FieldInfo;
					var p = m as PropertyInfo;
					if (f != null ? !write || !(f.IsInitOnly || f.IsLiteral) : p.GetIndexParameters().Length == 0 && (write ? p.GetSetMethod() : p.GetGetMethod()) != null) return m;
				}
			}
			return null;
		}

		public static Type TypeOf(object o, string member)
		{
			var m = Find(o, member, true);
			return m is FieldInfo ? ((FieldInfo)m).FieldType : (m as PropertyInfo)?.PropertyType;
		}

		public static T Get<T>(object o, string member)
		{
			try {
				var m = o == null || member == null ? null : Find(o, member, false);
				var target = o is Type ? null : o;
				var v = m is FieldInfo ? ((FieldInfo)m).GetValue(target) : m is PropertyInfo ? ((PropertyInfo)m).GetValue(target) : null;
				return v is T ? (T)v : default(T);
			} catch (Exception) {
				return default(T);
			}
		}

		public static bool Set(object o, string member, object value)
		{
			if (o == null || member == null) return false;
			var map = o as IDictionary;
			if (map != null) { map[member] = value; return true; }
			var m = Find(o, member, true);
			var target = o is Type ? null : o;
			var f = m as FieldInfo;
			if (f != null) { f.SetValue(target, ToType(f.FieldType, value)); return true; }
			var p = m as PropertyInfo;
			if (p != null) { p.SetValue(target, ToType(p.PropertyType, value)); return true; }
			return false;
		}

		public static object ToType(Type t, object v)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			t = Nullable.GetUnderlyingType(t) ?? t;
			var s = v as string;
			if (t == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t == typeof(bool)) return v.ToBool();
			if (t.IsEnum) {
				object e;
				return s == null ? Enum.ToObject(t, v.ToLong()) : Enum.TryParse(t, s, true, out e) ? e : null;
			}
			if (t == typeof(uint)) return Parser.isColor(s) ? Parser.parseColor(s) : unchecked((uint)v.ToLong());
			if (t == typeof(int)) return v.ToInt();
			if (t == typeof(long)) return v.ToLong();
			if (t == typeof(float)) return v.ToFloat();
			if (t == typeof(double)) return v.ToDouble();
			try {
				return Convert.ChangeType(s != null && t.IsPrimitive ? v.ToDouble() : v, t, CultureInfo.InvariantCulture);
			} catch (Exception) {
				return null;
			}
		}
	}
}
