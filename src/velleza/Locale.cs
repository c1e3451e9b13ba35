using System;
using System.Linq;

namespace velleza {
    public static class Locale {
        public static string Current;
        private static Dynamic _strings = new Dynamic();

        public static void Init(string lang, string fallback, Action done) {
            Current = lang;
            foreach (var l in new[] { fallback, lang }.Distinct())
                _strings.AddAll(Json.parse<Dynamic>(Asset.Load<string>("locale/" + l + ".json")));
            done?.Invoke();
        }

        public static string getLocalizedText(string key) {
            return _strings[key] as string ?? key;
        }

        public static string get(string key, params object[] args) {
            var text = getLocalizedText(key);
            return args.Length == 0 || text == null ? text : string.Format(System.Globalization.CultureInfo.InvariantCulture, text, args);
        }
    }
}
