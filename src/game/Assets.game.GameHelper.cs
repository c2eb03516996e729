/*
 * Static helpers that turn numbers and durations into display text and strip accent marks from
 * strings. None of them keeps state. GetTimeString reads unit suffixes through Localization on
 * every call.
 */
namespace Assets.game
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Globalization;

    using UnityEngine;

    public static class GameHelper
    {
        /// <summary>
        /// Splits the number into groups of three digits from the lowest end, then writes them from
        /// the highest down. Every group after the first is zero-padded, so 1234567 becomes groups
        /// [567, 234, 1] and is written as "1", delimiter, "234", delimiter, "567". 1005 becomes
        /// "1" plus delimiter plus "005". The default delimiter is a thin space. A negative number
        /// skips the loop and is written whole with no delimiters.
        /// </summary>
        public static string GetDigitString(int number, string delimiter = "\u2009")
        {
            var numbers = new List<int>();
            var result = string.Empty;
            while (number >= 1000)
            {
                int modulo = number % 1000;
                numbers.Add(modulo);
                number /= 1000;
            }
            numbers.Add(number);

            for (int i = numbers.Count - 1; i >= 0; --i)
            {
                if (i == numbers.Count - 1)
                {
                    result += numbers[i];
                }
                else
                {
                    result += string.Format("{0:D3}", numbers[i]);
                }

                if (i != 0)
                {
                    result += delimiter;
                }
            }

            return result;
        }

        /// <summary>
        /// Each later check replaces the format built by the earlier one, so only the two largest
        /// units are shown. 3661 seconds is 1h 1m 1s and gives hours and minutes only. 125 seconds
        /// gives minutes and seconds. A second unit of zero is left out, so 7200 gives only hours.
        /// </summary>
        public static string GetTimeString(long seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            var result = "{3}" + Localization.Get("s", string.Empty) + ".";
            if (time.Minutes > 0)
            {
                result = "{2}" + Localization.Get("m", string.Empty) + ". " + (time.Seconds == 0 ? string.Empty : ("{3}" + Localization.Get("s", string.Empty) + "."));
            }

            if (time.Hours > 0)
            {
                result = "{1}" + Localization.Get("h", string.Empty) + ". " + (time.Minutes == 0 ? string.Empty : ("{2}" + Localization.Get("m", string.Empty) + "."));
            }

            if (time.Days > 0)
            {
                result = "{0}" + Localization.Get("d", string.Empty) + ". " + (time.Hours == 0 ? string.Empty : ("{1}" + Localization.Get("h", string.Empty) + "."));
            }

            return string.Format(result, time.Days, time.Hours, time.Minutes, time.Seconds); 
        }

        /// <summary>
        /// Decomposes the text so accents become separate combining marks, drops those marks, and
        /// recomposes what is left. For example, "é" becomes "e".
        /// </summary>
        public static string RemoveDiacritics(string text)
        {
            string normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
            {
                UnicodeCategory unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
