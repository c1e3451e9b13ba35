/*
 * Maps parsed JSON to model objects. Subclasses fill themselves in Deserialize and produce JSON in
 * Serialize. The static Deserialize<T> builds a T from parsed JSON by recursing into lists,
 * swapping in a type registered with MapType, or converting enums.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace velleza
{
	public class JsonModel
	{
		/// <summary>
		/// A later call for the same src replaces the earlier mapping; only the top-level JsonModel
		/// branch reads it, list items do not.
		/// </summary>
		public static void MapType(Type src, Type dest) {
			_TypeMapping[src] = dest;
		}
		
		public virtual void Deserialize(object json) {}
		/// <summary>
		/// The base throws, so any model passed to the static Serialize must override this.
		/// </summary>
		public virtual object Serialize() { throw new Exception("Unimplemented"); }
		
		public static T Deserialize<T>(object json) {
			if (json == null) return default(T);
			if (json is IList && typeof(IList).IsAssignableFrom(typeof(T)))
			{
				var r = (T)Activator.CreateInstance(typeof(T));
				var list = r as IList;
				// The element type is T's first generic argument, so T must be a generic list such
				// as List<Foo>.
				var itemType = typeof(T).GetGenericArguments()[0];
				foreach (var itemJson in (IList)json) {
					if (typeof(JsonModel).IsAssignableFrom(itemType)) {
						var o = Activator.CreateInstance(itemType);
						((JsonModel)o).Deserialize(itemJson);
						list.Add(o);
					} else if (typeof(IList).IsAssignableFrom(itemType)) {
						// Selects the generic Deserialize<T>(object) by its arity of 1, not the
						// instance overload, and recurses for nested lists.
						list.Add(typeof(JsonModel).GetMethod("Deserialize", 1, new[] { typeof(object) }).MakeGenericMethod(itemType).Invoke(null, new[] { itemJson }));
					} else {
						list.Add(Reflect.ToType(itemType, itemJson));
					}
				}
				return r;
			}
			else if (typeof(JsonModel).IsAssignableFrom(typeof(T))) {
				Type mappedType;
				if (!_TypeMapping.TryGetValue(typeof(T), out mappedType)) mappedType = typeof(T);
				Console.WriteLine("Generic: " + typeof(T) + " -> " + mappedType);
				
				var v = (JsonModel)Activator.CreateInstance(mappedType);
				v.Deserialize(json);
				return (T)(object)v;
			}
			else if (typeof(T).IsEnum) {
				return (T)Enum.ToObject(typeof(T), json);
			}
			// Any other T, such as string or int, gives default rather than a converted value.
			return default(T);
		}
		
		public static object Serialize(object model) {
			if (model == null) return null;
			if (model is JsonModel) return ((JsonModel)model).Serialize();
			return null;
		}
		
		static Dictionary<Type, Type> _TypeMapping = new Dictionary<Type, Type>();
	}
	
	
	public class JsonModelParseException : Exception
	{
		public JsonModelParseException() {}
		public JsonModelParseException(string message) : base(message) {}
		public JsonModelParseException(string message, Exception innerException) : base (message, innerException) {}
	}
}
