// Stands in for the Java bindings of Mono.Android (Java.Lang, Java.Util, Java.IO) and Org.Json.
using System;
using System.Text.Json.Nodes;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public virtual void Dispose() { }
	}

	public abstract class Number : Object
	{
		public abstract int IntValue();
	}

	public sealed class Integer : Number
	{
		readonly int value;
		public Integer(int value) { this.value = value; }
		public override int IntValue() => value;
	}

	public static class JavaSystem
	{
		public static void Exit(int status) => Environment.Exit(status);
	}
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid value = Guid.NewGuid();
		public static UUID RandomUUID() => new UUID();
		public override string ToString() => value.ToString();
	}
}

namespace Java.IO
{
	public sealed class FileDescriptor : Java.Lang.Object { }
}

namespace Org.Json
{
	public class JSONObject : Java.Lang.Object
	{
		readonly JsonObject node;
		public JSONObject(string json) { node = JsonNode.Parse(json).AsObject(); }
		public JSONArray GetJSONArray(string name) => new JSONArray(node[name].AsArray());
	}

	public class JSONArray : Java.Lang.Object
	{
		readonly JsonArray node;
		internal JSONArray(JsonArray node) { this.node = node; }
		public override string ToString() => node.ToJsonString();
	}
}
