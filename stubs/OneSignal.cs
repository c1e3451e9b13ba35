// Stands in for OneSignal's Xamarin SDK (Com.OneSignal): keeps the opened-notification handler, which the host calls with a push the user opened.
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
	public class OneSignal
	{
		static readonly string playerId = Guid.NewGuid().ToString();

		public static OneSignal Current { get; } = new OneSignal();

		public OneSignal StartInit(string appId) => this;
		public OneSignal InFocusDisplaying(OSInFocusDisplayOption display) => this;
		NotificationOpened opened;

		public OneSignal HandleNotificationOpened(NotificationOpened handler) { opened = handler; return this; }
		public void EndInit() { }
		public void IdsAvailable(IdsAvailableCallback callback) => callback(playerId, null);

		// the host's part: the user opened a push carrying this additional data
		public void Open(Dictionary<string, object> additionalData) =>
			opened?.Invoke(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } } });
	}
}

namespace Com.OneSignal.Abstractions
{
	public enum OSInFocusDisplayOption { Notification = 2 }

	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public class OSNotificationOpenedResult
	{
		public OSNotification notification;
	}

	public class OSNotification
	{
		public OSNotificationPayload payload;
	}

	public class OSNotificationPayload
	{
		public Dictionary<string, object> additionalData;
	}
}
