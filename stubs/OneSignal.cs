// Stands in for OneSignal's Xamarin SDK (Com.OneSignal): takes the set-up and keeps nothing; no push ever arrives.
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
		public OneSignal HandleNotificationOpened(NotificationOpened handler) => this;
		public void EndInit() { }
		public void IdsAvailable(IdsAvailableCallback callback) => callback(playerId, null);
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
