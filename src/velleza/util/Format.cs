/*
 * Turns numbers, money amounts, durations and date strings into display text, with separate
 * wording for the "en", "de" and "tr" values of Locale.Current. numberFormat is the core: it
 * groups the integer digits in threes and keeps at most two decimals, with separators swapped by
 * locale. The money and rounding helpers build on it by adding a dollar sign and magnitude
 * suffixes from Locale.get. The duration helpers split a count of seconds into fields, and
 * MinutesToAgo maps an age in minutes onto relative-time text keys.
 */
using System;
using System.Collections.Generic;

namespace velleza.util
{
    public static class Format
    {
        private static Dictionary<string, string> RoundedUnits;

        static Format()
        {
            Dictionary<string, string> units = new Dictionary<string, string>();
            units.Add("B_TR", "MYR");
            units.Add("B_EN", "B");
            units.Add("B_DE", "Mrd");
            units.Add("M_TR", "MiL");
            units.Add("M_EN", "M");
            units.Add("M_DE", "Mio");
            units.Add("K_TR", "BiN");
            units.Add("K_EN", "K");
            units.Add("K_DE", "Tsd");
            RoundedUnits = units;
        }

        public static string numberFormat(double number, int maxDecimals = 2, bool forceDecimals = false, bool siStyle = true)
        {
            // The invariant culture writes "." as the decimal point, so the split yields the
            // integer digits and any fraction digits; 1234567.891 gives "1234567" and "891".
            string[] parts = number.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(".", StringSplitOptions.None);

            string starting = parts[0];
            int len = starting.Length;
            string complete = "";

            bool isEn = Locale.Current == "en";
            int nextIndex;
            // Takes three digits at a time from the right and puts a separator before every group
            // after the first: "1234567" becomes "1,234,567" for "en" and "1.234.567" otherwise.
            while (len > 0)
            {
                nextIndex = len - 3;
                if (nextIndex < 0)
                {
                    nextIndex = 0;
                }

                // Skips the separator when only the minus sign remains, so -123456 becomes
                // "-123,456" and not "-,123,456".
                if (complete != "" && starting.Substring(0, len) != "-")
                {
                    complete = isEn ? "," + complete : "." + complete;
                }
                complete = starting.Substring(nextIndex, len - nextIndex) + complete;

                len = nextIndex;
            }

            if (parts.Length > 1)
            {
                var str = parts[1];
                if (str != "")
                {
                    // The fraction is cut to two digits, not rounded, and a cut fraction of "0" or
                    // "00" is dropped; 1234567.891 ends as "1,234,567.89" under "en" and
                    // "1.234.567,89" otherwise, while 2.001 prints as "2".
                    if (str.Length > 2)
                    {
                        str = str.Substring(0, 2);
                    }
                    if (str == "0" || str == "00")
                    {
                        str = "";
                    }

                }

                if (str.Length > 0)
                {
                    complete += isEn ? "." + str : "," + str;
                }

            }

            return complete;
        }

        public static string moneyFormat(double number, string language = null, int maxDecimals = 2, bool forceDecimals = false, bool siStyle = true)
        {
            string result;
            result = numberFormat(number, maxDecimals, forceDecimals, siStyle);

            if (language == null) language = Locale.Current;
            // Turkish puts the dollar sign after the number, and every other language puts it
            // before; 1234.5 gives "$1,234.5" when Locale.Current is "en".
            if (language == "tr")
            {
                result = result + "$";
            }
            else
            {
                result = "$" + result;
            }
            return result;
        }

        public static string moneyFormatTry(double number, string language = null, int maxDecimals = 2, bool forceDecimals = false, bool siStyle = true)
        {
            string result;
            result = numberFormat(number, maxDecimals, forceDecimals, siStyle);

            if (language == null) language = Locale.Current;
            // Appends "TL" whatever the language.
            result += "TL";

            return result;
        }

        public static string moneyFormatRound(double number, string language = null)
        {
            if (language == null) language = Locale.Current;
           

            string postFix = "";

            string sign = "";
            // The sign is removed so the thresholds compare magnitudes.
            if (number < 0)
            {
                sign = "-";
                number = -number;
            }
            if (language == null) language = Locale.Current;

            string strNumber = "";
            // Only amounts of 100000 and above are scaled and suffixed, so 99999 still appears in
            // full; under "en", 2500000 becomes "2.5" plus the shortMillion text and then gets the
            // dollar sign.
            if (number >= 1000000000)
            {
                strNumber = sign + numberFormat(number / 1000000000.0, 1, false);
                postFix = Locale.get("shortBillion");
            }
            else
            if (number >= 1000000)
            {
                strNumber = sign + numberFormat(number / 1000000.0, 1, false);
                postFix = Locale.get("shortMillion");
            }
            else
            if (number >= 100000)
            {
                strNumber = sign + numberFormat(number / 1000.0, 2, false);
                postFix = Locale.get("shortThousand");
            }

            if (postFix != "")
            {
                strNumber += postFix;
                if (language == "tr")
                {
                    strNumber = strNumber + "$";
                }
                else
                {
                    strNumber = "$" + strNumber;
                }
                return strNumber;
            }
            else
            {
                // Below 100000 the sign goes in front of the moneyFormat result, e.g. "-$5,000"
                // under "en".
                return sign + moneyFormat(number, language, 2, false);
            }
        }

        public static string numberFormatRound(double number, string language = null)
        {
            // Removes every "$", which leaves the rounded number with its suffix.
            return moneyFormatRound(number, language).Replace("$", "");
        }

        public static string ToMins(int value)
        {
            // Minutes are value / 60 padded to two digits and never roll into hours: 125 gives
            // "02:05" and 3600 gives "60:00".
            string mins = value >= 60 ? (value / 60) >= 10 ? $"{(value / 60)}" : $"0{(value / 60)}" : "00";
            value %= 60;
            string secs = value >= 10 ? $"{value}" : value == 0 ? "00" : $"0{value}";
            return $"{mins}:{secs}";
        }

        public static string ToTime(int value)
        {
            // Each field is padded to two digits and hours are not capped; 3725 gives "01:02:05".
            int sec = value % 60;
            value -= sec;
            value /= 60;
            int min = value % 60;
            value -= min;
            value /= 60;

            return (value < 10 ? "0" : "") + value.ToString() + ":" + (min < 10 ? "0" : "") + min.ToString() + ":" + (sec < 10 ? "0" : "") + sec.ToString();
        }

        public static string ToTimeWithDays(int value)
        {
            int sec = value % 60;
            value -= sec;
            value /= 60;
            int min = value % 60;
            value -= min;
            value /= 60;
            // Splits off 24-hour days, and the day count and word appear only when that count is
            // non-zero: 90061 gives "1 Days 01:01:01" under "en", with "Tage" for "de" and "Gün"
            // for any other locale.
            int hour = value % 24;
            value -= hour;
            value /= 24;

            return (value != 0 ? $"{value}" + (Locale.Current == "en" ? " Days " : Locale.Current == "de" ? " Tage " : " Gün ") : "")
                + (hour < 10 ? "0" : "") + hour.ToString() + ":" + (min < 10 ? "0" : "") + min.ToString() + ":" + (sec < 10 ? "0" : "") + sec.ToString();
        }

        public static string ToTimeWithDaysShort(int value)
        {
            int sec = value % 60;
            value -= sec;
            value /= 60;
            int min = value % 60;
            value -= min;
            value /= 60;
            int hour = value % 24;
            value -= hour;
            value /= 24;

            // Drops the seconds and labels each field with a locale letter, leaving a trailing
            // space; 90061 under "en" gives "1 D 01 H 01 M ".
            string str_time = (value != 0 ? $"{value}" + (Locale.Current == "en" ? " D " : Locale.Current == "de" ? " T " : " G ") : "")
                + (hour < 10 ? "0" : "") + hour.ToString() + (Locale.Current == "en" ? " H " : Locale.Current == "de" ? " S " : " S ");
            str_time += (min < 10 ? "0" : "") + min.ToString() + (Locale.Current == "en" ? " M " : Locale.Current == "de" ? " M " : " D ");

            return str_time;
        }

        public static string Percent(double value)
        {
            // Math.Round rounds halves to the even neighbour by default, so 2.5 becomes 2 and 3.5
            // becomes 4; "tr" puts the percent sign first.
            value = (int)Math.Round(value);
            if (Locale.Current == "tr")
            {
                return "%" + value.ToString();
            }
            else
            {
                return value.ToString() + "%";
            }
        }

        public static string DaysAgo(string value)
        {
            var format = Locale.Current == "en" ? "MM/dd/yyyy" : "dd.MM.yyyy";

            DateTime today = DateTime.Now;
            DateTime d1 = DateTime.Parse(value);

            string result = "";
            // Compares the parsed year and day of year with the local clock; other dates are
            // converted to local time and printed month-first for "en" and day-first otherwise,
            // and DateTime.Parse throws on text it cannot read.
            if (d1.Year == today.Year && d1.DayOfYear == today.DayOfYear)
            {
                result = Locale.Current == "en" ? "TODAY" : "BUGÜN";
            }
            else
            {
                result = d1.ToLocalTime().ToString(format);
            }
            return result ?? "";
        }

        public static string MinutesToAgoByDate(string value)
        {
            if (value == null) return value;

            DateTime d1 = default(DateTime);
            // When parsing fails, TryParse leaves d1 at the default DateTime, so the age is
            // measured from year one.
            DateTime.TryParse(value, out d1);


            TimeSpan span = DateTime.Now - d1;
            double minutes = span.TotalMinutes;

            return MinutesToAgo(minutes.ToInt());

        }

        public static string MinutesToAgo(int value)
        {

            int mins = (value.ToInt());
            int hours = mins / 60;
            int days = hours / 24;
            int weeks = days / 7;
            int months = days / 30;

            // Checks run from the smallest unit up and return the first match: 1500 minutes is 25
            // hours and 1 day, giving "aDayAgo", while 28 days is 4 weeks but 0 months, giving
            // "aMonthAgo".
            if (mins == 0)
                return Locale.get("lessMinuteAgo");
            if (mins == 1)
                return Locale.get("aMinuteAgo");
            if (mins < 60)
                return Locale.get("minutesAgo", mins);

            if (hours == 1)
                return Locale.get("anHourAgo");
            if (hours < 24)
                return Locale.get("hoursAgo", hours);

            if (days == 1)
                return Locale.get("aDayAgo");
            if (days < 7)
                return Locale.get("daysAgo", days);

            if (weeks == 1)
                return Locale.get("aWeekAgo");
            if (weeks < 4)
                return Locale.get("weeksAgo", weeks);

            if (months <= 1)
                return Locale.get("aMonthAgo");

            if (months <= 3)
                return Locale.get("monthsAgo", months);

            // Any age of four or more 30-day months is reported as three months.
            return Locale.get("monthsAgo", 3);
        }

        public static string HourMin(string value)
        {
            // "en" gets a 12-hour clock with an AM/PM designator and the others a 24-hour clock,
            // after conversion to local time.
            var format = Locale.Current == "en" ? "h:mm tt" : "H:mm";
            string inner;
            {
                DateTime d1 = DateTime.Parse(value);
                d1 = d1.ToLocalTime();
                inner = d1.ToString(format);
            }
            return inner ?? "";
        }

        public static void FormatUtcString(ref string value)
        {
            // Only strings containing "+" are rewritten: every "-" becomes "/" and every "+"
            // becomes " GMT+".
            if (value.Contains("+"))
            {
                value = value.Replace("-", "/").Replace("+", " GMT+");
            }
        }


        public static string TimeShort(int value)
        {
            // Reports only the largest whole unit and truncates the rest, using plural words above
            // 1 and one Turkish word for both; 7300 gives "2 hours " under "en", trailing space
            // included.
            if (value / 3600 > 0)
            {
                return (value / 3600 > 1) ? (value / 3600).ToString() + (Locale.Current == "en" ? " hours " : Locale.Current == "de" ? " Stunden " : " saat ") :
                    (value / 3600).ToString() + (Locale.Current == "en" ? " hour " : Locale.Current == "de" ? " Stunde " : " saat ");
            }
            else if (value / 60 > 0)
            {
                return (value / 60 > 1) ? (value / 60).ToString() + (Locale.Current == "en" ? " minutes " : Locale.Current == "de" ? " Minuten " : " dakika ") :
                    (value / 60).ToString() + (Locale.Current == "en" ? " minute " : Locale.Current == "de" ? " Minute " : " dakika ");
            }
            else
            {
                return (value > 1) ? value.ToString() + (Locale.Current == "en" ? " seconds " : Locale.Current == "de" ? " Sekunden " : " saniye ") :
                    value.ToString() + (Locale.Current == "en" ? " second " : Locale.Current == "de" ? " Sekunde " : " saniye ");
            }
        }
    }
}
