using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace velleza
{
	public static class Json
	{
		private static JsonSerializerOptions _options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static object parse(string text)
		{
			if (text == null) return null;
			try {
				using (var doc = JsonDocument.Parse(text)) return toObject(doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		public static T parse<T>(string text)
		{
			var v = parse(text);
			return v is T ? (T)v : default(T);
		}

		private static object toObject(JsonElement e)
		{
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					var d = new Dynamic();
					foreach (var p in e.EnumerateObject()) d[p.Name] = toObject(p.Value);
					return d;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var i in e.EnumerateArray()) list.Add(toObject(i));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string stringify(object o)
		{
			var sb = new StringBuilder();
			write(sb, o);
			return sb.ToString();
		}

		private static void write(StringBuilder sb, object o)
		{
			if (o == null) {
				sb.Append("null");
			} else if (o is bool) {
				sb.Append((bool)o ? "true" : "false");
			} else if (o is IDictionary) {
				sb.Append('{');
				var first = true;
				foreach (DictionaryEntry e in (IDictionary)o) {
					if (!first) sb.Append(',');
					first = false;
					write(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture));
					sb.Append(':');
					write(sb, e.Value);
				}
				sb.Append('}');
			} else if (o is IList) {
				sb.Append('[');
				var first = true;
				foreach (var i in (IList)o) {
					if (!first) sb.Append(',');
					first = false;
					write(sb, i);
				}
				sb.Append(']');
			} else if (o.IsNumeric() && !(o is Enum)) {
				sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
			} else {
				sb.Append(JsonSerializer.Serialize(o.ToString(), _options));
			}
		}
	}
}
