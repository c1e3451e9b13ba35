using calrario.model;
using calrario.net;
using velleza;

using Android.Content;

using Velleza;

namespace calrario
{
    [System.Obsolete("Not used any more, Use Rate instead")]
    public class RateMe
    {
        private static RateMe _singleton;
        private long _playerId;
        private int _minSuccess;
        private int _minDays;
        private long _successFrequency; // In msec
        private int _laterDays;
        private RateMeModel _rateModel = null;
        static double _oneDay = 1000 * 60 * 60 * 24; // 8.64e+7

        private long _lastSuccessTime; // should set after state changes to progress

        private const string _rateStorageKey = "__rateStatus__";

        public static RateMe Singleton
        {
            get
            {
                if (_singleton == null) _singleton = new RateMe();
                return _singleton;
            }
        }

        public bool Ready { get; private set; }

        private static long Now()
        {
            return (long)(System.DateTime.UtcNow - new System.DateTime(2019, 1, 1)).TotalMilliseconds;  
        }

        public void Setup(int minSuccess, int minDays, int successFrequency, int laterDays, long playerId)
        {
            _minSuccess = minSuccess;
            _minDays = minDays;
            _successFrequency = successFrequency * 1000;
            _laterDays = laterDays;
            _playerId = playerId;


            _rateModel = GetRateModel(_playerId);
            if (_rateModel == null)
                _rateModel = new RateMeModel(false, 0, Now() + _minDays * _oneDay);
            
            Check();
        }
        
        private async void Check()
        {
            if (_rateModel.Completed || Now() - _lastSuccessTime < _successFrequency)
            {
                return;
            }

            var result = await Api.Ask2Rate(_playerId);

            _rateModel.Completed = result.RatedBefore;
            if (_rateModel.Completed)
            {
                Flush();
                return;
            }

            _rateModel.Success += 1; 
            _lastSuccessTime = Now();
            Flush();

            if (_rateModel.Success >= _minSuccess && Now() >= _rateModel.NextDate)
            {
                Ready = true;
            }
        }

        // since game lobby can go to the background when opening ss't app
        // it should be decoupled from actual game class
        public void Rate(bool decision, string appId)
        {
            if (decision)
            {
                GameActivity.ResumeEvent += OnResume;
                
                Device.OpenRateUrl(appId);

                _rateModel.Completed = true;
            }
            else
            {
                _rateModel.NextDate = Now() + _oneDay * _laterDays;
                _rateModel.Success = 0;
            }
            Ready = false;

            Flush();
        }

        private void Flush()
        {
            SaveRateModel(_rateModel, _playerId );
        }

        public static RateMeModel GetRateModel(long playerId)
        {
            Dynamic rateMeData = Storage.Load<Dynamic>(_rateStorageKey + playerId);

            if (rateMeData != null)
            {
                return new RateMeModel(
                    rateMeData.ToBool("Completed"),
                    rateMeData.ToInt("Success"),
                    rateMeData.ToLong("NextDate")
                );
            }
            return null;
        }

        public static void SaveRateModel(RateMeModel model, long playerId)
        {
            Storage.Save(_rateStorageKey + playerId, new Dynamic
            {
                ["Completed"] = model.Completed,
                ["Success"] = model.Success,
                ["NextDate"] = model.NextDate
            });
        }

        private static void OnResume()
        {
            Api.Rate();
            GameActivity.ResumeEvent -= OnResume;
        }

    }
}
