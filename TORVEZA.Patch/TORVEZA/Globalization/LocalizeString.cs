using System;
using System.Collections.Generic;
using System.Globalization;
using TORVEZA.Patch.Properties;

namespace TORVEZA.Globalization {
    /// <summary>
    /// Looks texts up in the string table of the user's UI language. A table is a resource text of
    /// "id=text" lines, named cn, cz, de, es, fr, it, kr, pl, ru or us.
    /// </summary>
    public static class LocalizeString {
        private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// text is "&lt;LOC id&gt;default": the table's string for id, else the default. A text
        /// with no tag comes back as it is.
        /// </summary>
        public static string Get(string text) {
            if(text == null || !text.StartsWith("<LOC "))
                return text;
            int end = text.IndexOf('>');
            if(end < 0)
                return text;
            string id = text.Substring(5, end - 5);
            string localized;
            return Table(CultureInfo.CurrentUICulture).TryGetValue(id, out localized) ? localized : text.Substring(end + 1);
        }

        private static Dictionary<string, string> Table(CultureInfo culture) {
            string name;
            switch(culture.TwoLetterISOLanguageName) {
                case "zh": name = "cn"; break;
                case "cs": name = "cz"; break;
                case "ko": name = "kr"; break;
                case "de": case "es": case "fr": case "it": case "pl": case "ru": name = culture.TwoLetterISOLanguageName; break;
                default: name = "us"; break;
            }
            lock(tables) {
                Dictionary<string, string> table;
                if(!tables.TryGetValue(name, out table)) {
                    table = new Dictionary<string, string>();
                    foreach(string line in (Resources.ResourceManager.GetString(name, Resources.Culture) ?? "").Split('\n')) {
                        int equals = line.IndexOf('=');
                        if(equals > 0)
                            table[line.Substring(0, equals)] = line.Substring(equals + 1).TrimEnd('\r');
                    }
                    tables[name] = table;
                }
                return table;
            }
        }
    }
}
