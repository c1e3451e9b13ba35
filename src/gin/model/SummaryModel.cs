/*
 * Keeps the level data from before and after a game and derives level, progress percent, gained XP
 * and gift money from them, falling back to global model values when a side is missing. Setup
 * fills both sides; repeated Setup calls before Clear keep the first old data and add up the
 * gains.
 */
using System;
using velleza;
using calrario.model;

namespace gin.model
{
    public class SummaryModel
    {
        /// <summary>
        /// True only after Setup has run since the last Clear.
        /// </summary>
        public static bool Ready { get { return NewData != null && OldData != null; } }

        static Dynamic NewData { get; set; }
        static Dynamic OldData { get; set; }

        public static int OldLevel
        {
            get
            {
                return OldData != null ? OldData.ToInt("level") : GlobalModel.myLevelId;
            }
        }

        public static int OldPercent
        {
            get
            {
                // Percent through the current level, rounded up; e.g. xp 150 with minxp 100 and
                // maxxp 300 gives 50 / 200 = 25, and xp 151 gives 25.5, so 26.
                return OldData != null ? (int)Math.Ceiling((OldData.ToInt("xp") - OldData.ToInt("minxp")) * 100.0 / (OldData.ToInt("maxxp") - OldData.ToInt("minxp"))) : GlobalModel.levelPercent.ToInt();
            }
        }

        public static int NewLevel
        {
            get
            {
                return NewData != null ? NewData.ToInt("level") : GlobalModel.myLevelId;
            }
        }

        public static int GainedXp
        {
            get
            {
                return NewData != null ? NewData.ToInt("gndxp") : 0;
            }
        }

        public static int NewPercent
        {
            get
            {
                return NewData != null ? (int)Math.Ceiling((NewData.ToInt("xp") - NewData.ToInt("minxp")) * 100.0 / (NewData.ToInt("maxxp") - NewData.ToInt("minxp"))) : GlobalModel.levelPercent.ToInt();
            }
        }

        public static bool LevelUp
        {
            get
            {
                return NewLevel > OldLevel;
            }
        }

        public static long GiftMoney
        {
            // Gift is counted only on a level-up.
            get
            {
                return LevelUp ? NewData.ToLong("gift") : 0;
            }
        }

        /// <summary>
        /// On the first call both sides are stored. Later calls keep the original OldData, take the
        /// new data, and add the previous gndxp and gift into it; e.g. gains of 30 then 20 XP leave
        /// GainedXp at 50.
        /// </summary>
        public static void Setup(Dynamic oldData, Dynamic newData)
        {
            if(NewData != null && OldData != null)
            {
                var tmp = NewData;
                NewData = newData;
                NewData["gndxp"] = NewData["gndxp"].ToInt() + tmp["gndxp"].ToInt();
                NewData["gift"] = NewData["gift"].ToInt() + tmp["gift"].ToInt();
            }
            else
            {
                OldData = oldData;
                NewData = newData;
            }
        }

        public static void Clear()
        {
            NewData = null;
            OldData = null;
        }
    }
}
