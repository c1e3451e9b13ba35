using System;
using System.Collections.Generic;

using Android.Content;

using Com.OneSignal.Abstractions;

using calrario.model;
using calrario.net;
using velleza;
using Velleza;
using Firebase.Analytics;

namespace calrario
{
    public class PromotionManager
    {
        public static Action OnReady;
        private static List<string> _notifyData = new List<string>();
        private static List<string> _pagePostData = new List<string>();
        private static string _deepLinkHost;

        public static void Setup(string deepLinkHost)
        {
            _deepLinkHost = deepLinkHost;
            GameActivity.DeepLinkEvent += HandleDeepLink;

            Intent intent = GameActivity.I.GetIntent();
            if (intent.Data == null || intent.Data.Host == null ||
                intent.Data.Query == null || _deepLinkHost == null) return;
            
            if (intent.Data.Host.EndsWith(_deepLinkHost, StringComparison.OrdinalIgnoreCase)
                && !_pagePostData.Contains(intent.Data.Query.Replace(_deepLinkHost + "=", ""))) {

                _pagePostData.Add(intent.Data.Query.Replace(_deepLinkHost + "=", ""));
                OnReady?.Invoke();
            }
        }

        internal static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            OSNotificationPayload payload = result.notification.payload;
            if (payload.additionalData != null)
            {
                foreach (KeyValuePair<string, object> pair in payload.additionalData)
                {
                    if (!_notifyData.Contains(pair.Key)) {
                        _notifyData.Add(pair.Key);
                    }
                }
                OnReady?.Invoke();
            }
        }

        internal static void HandleDeepLink(Intent intent)
        {
            if (_deepLinkHost == null) return;

            if (intent.Data.Host.EndsWith(_deepLinkHost, StringComparison.OrdinalIgnoreCase) 
                && !_pagePostData.Contains(intent.Data.Query.Replace(_deepLinkHost + "=", ""))) {

                _pagePostData.Add(intent.Data.Query.Replace(_deepLinkHost + "=", ""));
                OnReady?.Invoke();
            }
        }


        public static void Consume()
        {
            foreach (string adId in _notifyData)
            {
                Api.NotifyClick(GlobalModel.myId, adId);
            }
            _notifyData = new List<string>();


            foreach (string adId in _pagePostData)
            {
                Api.PagePostClick(GlobalModel.myId, adId);
            }
            _pagePostData = new List<string>();
        }
    }
}
