using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace velleza
{
	public static class TypeExtensions
	{
		public static bool IsNumeric(this object o)
		{
			var tc = Convert.GetTypeCode(o);
			return tc >= TypeCode.SByte && tc <= TypeCode.Decimal;
		}

		public static double ToDouble(this object o)
		{
			if (o == null) return 0;
			if (o is bool) return (bool)o ? 1 : 0;
			var s = o as string;
			if (s != null) {
				double d;
				if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
				return s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
			}
			if (!o.IsNumeric()) return 0;
			return Convert.ToDouble(o, CultureInfo.InvariantCulture);
		}

		public static long ToLong(this object o)
		{
			if (o is long) return (long)o;
			if (o is int) return (int)o;
			long l;
			if (o is string && long.TryParse((string)o, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
			var d = o.ToDouble();
			return double.IsNaN(d) || Math.Abs(d) >= 9.2e18 ? 0 : (long)d;
		}

		public static int ToInt(this object o) { return unchecked((int)o.ToLong()); }
		public static float ToFloat(this object o) { return (float)o.ToDouble(); }
		public static bool ToBool(this object o) { return o is string || o.IsNumeric() ? o.ToDouble() != 0 : o is bool ? (bool)o : o != null; }

		public static object ToObject(this object o, string key)
		{
			return o.Get<object>(key);
		}

		public static int ToInt(this object o, string key) { return o.ToObject(key).ToInt(); }
		public static long ToLong(this object o, string key) { return o.ToObject(key).ToLong(); }
		public static float ToFloat(this object o, string key) { return o.ToObject(key).ToFloat(); }
		public static double ToDouble(this object o, string key) { return o.ToObject(key).ToDouble(); }
		public static bool ToBool(this object o, string key) { return o.ToObject(key).ToBool(); }
		public static Dynamic ToDynamic(this object o, string key) { return o.ToObject(key) as Dynamic; }

		public static string ToString(this object o, string key)
		{
			var v = o.ToObject(key);
			return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public static List<T> ToList<T>(this object o, string key)
		{
			var v = o.ToObject(key);
			if (v is List<T>) return (List<T>)v;
			var list = v as IList;
			if (list == null) return null;
			var r = new List<T>(list.Count);
			foreach (var item in list) r.Add(item is T ? (T)item : default(T));
			return r;
		}

		public static List<int> ToIntList(this object o, string key)
		{
			var list = o.ToObject(key) as IList;
			if (list == null) return null;
			var r = new List<int>(list.Count);
			foreach (var item in list) r.Add(item.ToInt());
			return r;
		}

		public static T Get<T>(this object o, string name)
		{
			if (o == null || name == null) return default(T);
			var map = o as IDictionary;
			if (map == null) return Reflect.Get<T>(o, name);
			var v = map[name];
			return v is T ? (T)v : default(T);
		}

		public static T Deserialize<T>(this object json)
		{
			return JsonModel.Deserialize<T>(json);
		}
	}
}
