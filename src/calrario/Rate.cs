/*
 * Decides when to prompt a player to rate the app, keeping a per-player record in storage under a
 * fixed prefix plus the player id. Setup must run first, since Check and RateUs dereference the
 * model it loads. IncrementPlayScore adds to the stored score, Check compares that score with the
 * first-day or the later threshold, and RateUs records the answer. Accepting opens the rate page
 * and reports the rating to the server on the next app resume.
 */
using System;
using velleza;
using velleza.net;
using calrario.model;
using Velleza;
using calrario.net;

namespace calrario
{
    public class Rate
    {
        static Rate? _singleton;
        /// <summary>
        /// This is 86,400,000 ms; because it is a double, adding it to Now() gives the double dates
        /// the model stores.
        /// </summary>
        const double ONEDAY = 1000 * 60 * 60 * 24;
        RateModel? _rateModel;
        long _playerId = 0;

        int _minPlayScore = 0;
        int _firstDayMinPlayScore = 0;
        int _remindLaterDays = 0;

        const string _rateV2StorageKey = "__rateV2Status__";

        public static Rate Singleton {
            get { 
                if (_singleton == null) _singleton = new Rate(); 
                return _singleton; 
            }
        }	

        /// <summary>
        /// Milliseconds since a fixed UTC epoch; every stored date uses this same scale.
        /// </summary>
        static long Now()
        {
            return (long)((DateTime.UtcNow - new DateTime(2019, 1, 1)).TotalMilliseconds);
        }

        public async void Setup(int firstDayPlayScore, int afterFirstDayPlayScore, int remindLaterDays, long playerId, bool isNewPlayer)
        {
            _firstDayMinPlayScore = firstDayPlayScore;
            _minPlayScore = afterFirstDayPlayScore;
            _remindLaterDays = remindLaterDays;
            _playerId = playerId;
            _rateModel = GetRateModel(_playerId);

            // The first-day deadline is saved before the await, so it is stored even before the
            // server answers.
            if (isNewPlayer) {
                _rateModel.IsFirstDay = true;
                _rateModel.FirstDayDate = Now() + ONEDAY;
                SaveRateModel(_rateModel, _playerId);
            }

            // Because the method is async void, control returns to the caller at this await, and
            // RatedBefore from the server is applied and saved only when the reply arrives.
            var ask2RateResult = await Api.Ask2Rate(_playerId);
            _rateModel.RatedBefore = ask2RateResult.RatedBefore;

            SaveRateModel(_rateModel!, _playerId);
        }

        /// <summary>
        /// Returns false once a rating is recorded or while NextRateDate is still ahead. It may
        /// also save, because it ends the first day.
        /// </summary>
        public bool Check()
        {
            if (_rateModel!.RatedBefore) return false;
            var now = Now();
            if (_rateModel.NextRateDate > now) return false;
            var playScore = _rateModel.PlayScore;
            if (_rateModel.IsFirstDay) {
                // Once the deadline passes, the flag is cleared and saved, but this call still
                // uses the first-day threshold. E.g. with thresholds 5 and 20 and a score of 6,
                // this call returns true and later calls return false.
                if (_rateModel.FirstDayDate < now) {
                    _rateModel.IsFirstDay = false;
                    SaveRateModel(_rateModel, _playerId);
                }

                return playScore >= _firstDayMinPlayScore;
            }
            return playScore >= _minPlayScore;
        }

        public void RateUs(bool decision, string appId, bool isSentEmail = false)
        {
            if (decision) {
                // OnResume is subscribed before the page opens, so the rating is reported when the
                // app comes back.
                GameActivity.ResumeEvent += OnResume;
                Device.OpenRateUrl(appId);
            } else {
                // With remindLaterDays 3 the next prompt is Now() + 259,200,000 ms; after an email
                // it is 30 days, or 2,592,000,000 ms.
                _rateModel!.NextRateDate = Now() + ONEDAY * (isSentEmail ? 30 : _remindLaterDays);
            }
            // An accept makes every later Check return false, while a decline leaves Check gated
            // only by NextRateDate.
            _rateModel!.RatedBefore = decision;
            SaveRateModel(_rateModel, _playerId);
        }

        RateModel GetRateModel(long playerId)
        {
            Dynamic? model = Storage.Load<Dynamic>(_rateV2StorageKey + playerId.ToString());
            
            // A missing record is replaced by an all-zero model, which is saved at once and also
            // assigned to _rateModel.
            if (model == null) {
                _rateModel = new RateModel(0, false, 0, false, 0);
                SaveRateModel(_rateModel, playerId);
                return _rateModel;
            }

            return new RateModel(
                model.ToInt("PlayScore"),
                model.ToBool("RatedBefore"),
                model.ToDouble("NextRateDate"),
                model.ToBool("IsFirstDay"),
                model.ToDouble("FirstDayDate")
            );
        }

        public void IncrementPlayScore(int amount)
        {
            // Reloads from storage first, so any in-memory change not yet saved is dropped before
            // the amount is added.
            _rateModel = GetRateModel(_playerId);
            _rateModel.PlayScore += amount;
            SaveRateModel(_rateModel, _playerId);
        }

        void SaveRateModel(RateModel model, long playerId)	
        {	
            Storage.Save(_rateV2StorageKey + playerId.ToString(),  new Dynamic	
            {	
                {"PlayScore", model.PlayScore},	
                {"RatedBefore", model.RatedBefore},	
                {"NextRateDate", model.NextRateDate},	
                {"IsFirstDay", model.IsFirstDay},	
                {"FirstDayDate", model.FirstDayDate}	
            });	
        }

        /// <summary>
        /// Removes one subscription each time it runs, so each accepted RateUs reports a single
        /// rating on the next resume.
        /// </summary>
        static void OnResume()
        {
            Api.Rate();
            GameActivity.ResumeEvent -= OnResume;
        }
    }
}
