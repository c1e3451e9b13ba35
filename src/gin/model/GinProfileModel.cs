/*
 * Extends the shared profile model with gin statistics read from a deserialized object, and
 * derives the gin and knock shares of finished hands as whole percentages.
 */
using velleza;
using calrario.model;

namespace gin.model
{
    public class GinProfileModel : ProfileModel
    {
        public int GinCount;
        public int KnockCount;
        public int UnderCutCount;
        public int JackPotCount;
        public long HighestJackPot;
        public long HighestWin;

        /// <summary>
        /// Gin share of gin plus knock, truncated; e.g. 3 gins and 5 knocks give 300 / 8 = 37.5, so
        /// 37, and KnockRatio 63. With no gins or knocks it is 0, which makes KnockRatio 100.
        /// </summary>
        public int GinRatio
        {
            get
            {
                if (GinCount + KnockCount <= 0)
                {
                    return 0;
                }
                return (int)(GinCount * 100f / (GinCount + KnockCount));
            }
        }

        public int KnockRatio
        {
            get
            {
                return 100 - GinRatio;
            }
        }

        public override void Deserialize(object json)
        {
            // A null input returns before base deserialization, leaving every field as it was.
            if (json == null) return;
            base.Deserialize(json);

            GinCount = json.ToInt("GinCount");
            KnockCount = json.ToInt("KnockCount");
            UnderCutCount = json.ToInt("UnderCutCount");
            JackPotCount = json.ToInt("JackpotCount");
            HighestJackPot = json.ToLong("HighestJackPot");
            HighestWin = json.ToLong("HighestWin");
        }

    }
}
