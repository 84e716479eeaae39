/*
 * Applies a correction map to recognized text by replacing every ordinal occurrence of each key
 * with its value; null or empty text and a null map return the input unchanged.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Engine
{
    public static class TextDetectorUtils
    {
        public static string CorrectText(string text, Dictionary<string, string> errorCorrections)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            if (errorCorrections == null)
                return text;

            // Replacements chain in the dictionary's enumeration order, so a later key can match
            // an earlier result: {"a":"b","b":"c"} turns "a" into "c".
            foreach (var key in errorCorrections.Keys)
            {
                if (text.IndexOf(key, StringComparison.Ordinal) == -1)
                    continue;

                text = text.Replace(key, errorCorrections[key]);
            }

            return text;
        }
    }
}
