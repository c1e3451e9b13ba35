/*
 * Wraps one ad slot in the UI. Init looks up the slot's AdModel by AdId, falling back to its
 * BonusModel, builds an analytics name from the id and an amount, and records a view. The show
 * methods record a click and pass Answer to the ad network as the callback. Answer maps each
 * AdEvent to one of the public On* actions and invokes it with this module. Init should run before
 * showing, since the click tracking reads the name that Init builds.
 */
using System;
using System.Timers;
using velleza;
using velleza.binding;
using calrario;
using calrario.model;
using Calrario.model;
using Microsoft.AppCenter.Crashes;
using Ads;
using event_property_t = System.Collections.Generic.Dictionary<string, string>;
namespace Calrario.Module
{
    public class AdModule : UISprite, IBindingContext
    {
        public string AdId { get; set; }
        public Action<Sprite2D> OnReady;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnDismiss;
        public Action<Sprite2D> OnComplete;
        public Action<Sprite2D> OnIncomplete;
        public Action<Sprite2D> OnTrackingError;

        /// <summary>
        /// Built in Init as AdId followed by the amount, e.g. AdId "daily" with Amount 50 gives
        /// "daily50"; it stays null until Init runs.
        /// </summary>
        private string _analyticsNamePrefix;
        private AdModel _adModel;
        public Binding Text = new Binding(null);
        public Binding ClientType = new Binding(1);

        public override void Init() {
            base.Init();
            _analyticsNamePrefix = AdId;
            _adModel = AdModel.Get(AdId);
            if (_adModel != null) {
                Text.Value = _adModel.Text;
                _analyticsNamePrefix += _adModel.Amount.ToString();
            }
            else {
                BonusModel bonusModel = BonusModel.Get(AdId);
                // With neither model found, Init returns without setting Text and without tracking
                // the view.
                if (bonusModel == null) return;
                _analyticsNamePrefix += bonusModel.Current.Money.ToString();
            }
            Analytics.Singleton.TrackAdSeen(_analyticsNamePrefix);
        }
        public void LoadRewardedVideo(string adUnitId) {
            if (HasTrackAuthorization()) {
                ShowRewardedVideo(adUnitId);
            }
            else {
                // The rewarded video is not shown on this branch; only OnTrackingError fires.
                OnTrackingError?.Invoke(this);
            }
        }
        public void ShowRewardedVideo(string adUnitId) {
            Analytics.Singleton.TrackAdClicked(_analyticsNamePrefix);
            AdNetwork.ShowRewardedVideo(adUnitId, Answer);
        }
        public void LoadInterstitialVideo(string interstitialAdId) {
            Analytics.Singleton.TrackAdClicked(_analyticsNamePrefix);
            AdNetwork.ShowInterstitial(interstitialAdId, Answer);
        }
        // the ad network's answers about the video shown
        private void Answer(AdEvent e) {
            Action<Sprite2D> callback;
            switch (e) {
                case AdEvent.Ready: callback = OnReady; break;
                case AdEvent.Completed: callback = OnComplete; break;
                case AdEvent.Incomplete: callback = OnIncomplete; break;
                case AdEvent.Dismissed: callback = OnDismiss; break;
                // Every other AdEvent value goes to OnError.
                default: callback = OnError; break;
            }
            // An event whose action was not assigned is dropped.
            callback?.Invoke(this);
        }
        private bool HasTrackAuthorization() {
            return true;
        }
    }
}
