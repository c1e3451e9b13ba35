// Stands in for Firebase Analytics (Xamarin.Firebase.Analytics): takes the events and keeps nothing.
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public class FirebaseAnalytics : Java.Lang.Object
	{
		static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

		public static FirebaseAnalytics GetInstance(Context context) => instance;
		public void LogEvent(string name, Bundle parameters) { }
		public void SetUserId(string id) { }
		public void SetUserProperty(string name, string value) { }
	}
}
