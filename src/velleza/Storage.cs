using Android.App;
using Android.Content;

namespace velleza
{
	public static class Storage
	{
		private static ISharedPreferences Preferences
		{
			get { return Application.Context.GetSharedPreferences("velleza", FileCreationMode.Private); }
		}

		public static T Load<T>(string key, T def = default(T))
		{
			object value = Reflect.ToType(typeof(T), Json.parse(Preferences.GetString(key, null)));
			return value == null ? def : (T)value;
		}

		public static void Save(string key, object value)
		{
			Preferences.Edit().PutString(key, Json.stringify(value)).Commit();
		}

		public static void Delete(string key)
		{
			Preferences.Edit().Remove(key).Commit();
		}
	}
}
