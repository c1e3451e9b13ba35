using Android.OS;
using System;

using Velleza;
using velleza;
using Xamarin.Facebook.AppEvents;
using System.Collections.Generic;

namespace calrario
{
    public class Analytics
    {
        public static Analytics Singleton { get; private set; }

        public static void Setup(Analytics singleton)
        {
            Singleton = singleton;
        }

        public void TrackTransactionError(long transaction, string product, int player, int error)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("Transaction", transaction.ToString());
            parameters.Add("Product", product.ToString());
            parameters.Add("Player", player.ToString());
            parameters.Add("Error", error.ToString());

            LogFirebaseEvent("TransactionError", parameters);
        }

        const string _firstLoginTimeKey = "__firstlogintime__";

        public void TrackLogin(string loginType, string result)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add(loginType, result);

            LogFirebaseEvent("Login", parameters);
        }

        public virtual void SendPlayed()
        {
            LogFirebaseEvent("PlayedEver");
        }

        #region Level 
        public void SendLevel(int level)
        {
            for (var i = 2; i <= level && level <= 5; i++)
            {
                LogFirebaseEvent("Level" + i);
                LogFbLevelEvent(i);
            }
        }
        #endregion
        #region FPS
        public void TrackFPS(string sceneName, int FPS)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("SceneName", sceneName);
            parameters.Add("FPS", FPS.ToString());

            LogFirebaseEvent("FPSEvent", parameters);
        }
        #endregion

        public void TrackRateSeen()
        {
            LogFirebaseEvent("RateSeen");
        }

        public void TrackLeaderBoard(string from)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("leaderboard_click_source", from);
            LogFirebaseEvent("LeaderBoardClick", parameters);
        }
        public void TrackRate(bool decision)
        {
            if (decision)
            {
                LogFirebaseEvent("Rated");
            }
        }
        public void TrackRateStars(string from, string count = "0")
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("rate_star_count_" + from, count);
            
            LogFirebaseEvent("RateStarCount", parameters);
        }
        #region Puff
        public void TrackPuff()
        {
            LogFirebaseEvent("Puff");
        }
        #endregion
        #region MusicPlayer
        public void TrackMusicPlayerClicked()
        {
            LogFirebaseEvent("MusicPlayerClicked");
        }
        #endregion


        public void TrackOpenPushNotification(bool decision)
        {
            LogFirebaseEvent("OpenPushNotification_" + decision);
        }

        protected void LogFirebaseEvent(string eventId, IDictionary<string, string> parameters = null)
        {
            try
            {
                var fba = Firebase.Analytics.FirebaseAnalytics.GetInstance(Velleza.GameActivity.I);
                if (parameters == null)
                {
                    fba.LogEvent(eventId, null);
                }
                else
                {
                    var bundle = new Bundle();
                    foreach (var parameter in parameters)
                        bundle.PutString(parameter.Key, parameter.Value);
                    fba.LogEvent(eventId, bundle);
                }
            }
            catch (Exception) { }
        }

        private void LogFbLevelEvent(int level)
        {
            try
            {
                var bundle = new Bundle();
                bundle.PutString("fb_level", level.ToString());
                var logger = AppEventsLogger.NewLogger(Velleza.GameActivity.I);
                logger.LogEvent("fb_mobile_level_achieved", bundle);
            }
            catch (Exception) { }
        }

        public void TrackRetention()
        {
            long firstLoginTime = GetFirstLoginTime();
            long memberTicks = DateTime.Now.Ticks - firstLoginTime;
            TimeSpan t = new TimeSpan(memberTicks);
            if (t.Days > 0 && t.Days < 8)
            {
                LogFirebaseEvent("RetentionDay" + t.Days.ToString());
            }
        }

        private long GetFirstLoginTime()
        {
            long value = Storage.Load<long>(_firstLoginTimeKey, 0);
            if (value == 0)
            {
                value = DateTime.Now.Ticks;
                Storage.Save(_firstLoginTimeKey, value);
            }
            return value;
        }

        public void TrackAdSeen(string namePrefix)
        {
            LogFirebaseEvent("AdSeen_" + namePrefix);
        }

        public void TrackAdClicked(string namePrefix)
        {
            LogFirebaseEvent("AdClicked_" + namePrefix);
        }

        public void TrackAdError(string namePrefix, int error)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("error", error.ToString());

            LogFirebaseEvent("AdError_" + namePrefix, parameters);
        }

        public void TrackOffer(string offerId, string showType)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add(offerId, showType);

            LogFirebaseEvent("Offer", parameters);
        }

        public void TrackMatchMaking(string playTypeName, string MatchMakingSuccess)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add(playTypeName, MatchMakingSuccess);

            LogFirebaseEvent("MatchMaking", parameters);
        }

        public void TrackAdClosed(string namePrefix)
        {
            LogFirebaseEvent("AdClosed_" + namePrefix);
        }

        public void TrackAdCompleted(string namePrefix)
        {
            LogFirebaseEvent("AdCompleted_" + namePrefix);
        }

        public virtual void TrackPurchase(string productId)
        {
        }
    }
}
