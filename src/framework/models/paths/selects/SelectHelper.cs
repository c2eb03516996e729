using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace assets.framework.models.paths.selects {
    /// <summary>
    /// Path keys: a simple key names one child; a pattern holds '*', which stands for any run of
    /// characters, so "battle_*" matches "battle_1" and "battle_12", and "*" matches every key.
    /// </summary>
    public static class SelectHelper {
        public static bool IsSimple(string key) {
            return key.IndexOf('*') == -1;
        }

        /// <summary>
        /// The keys that the pattern matches, in the order given.
        /// </summary>
        public static List<string> GetAffectedKeys(string pattern, List<string> keys) {
            var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
            var result = new List<string>();
            foreach (string key in keys) {
                if (regex.IsMatch(key)) {
                    result.Add(key);
                }
            }
            return result;
        }
    }
}
