/*
 * Static helpers for bean text values: parsing a double in the current culture, and splitting the
 * payload off a sequence-numbered string.
 */
using System;
using System.Globalization;

namespace WelmeRen.Beans {
    public class BeanHelper {

        public static double StringToDouble(string s) {
            // In a culture with a comma separator every dot becomes a comma, otherwise every comma
            // becomes a dot, so 1.5 and 1,5 parse alike.
            if(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",")
                s = s.Replace('.',',');
            else
                s = s.Replace(',', '.');

            return double.Parse(s);
        }

        // Expected input: event sequence number | payload
        public static bool TryRemoveSequenceNumberFromString(string input, out string payload) {
            if(string.IsNullOrEmpty(input)) {
                payload = string.Empty;
                return false;
            }
            int pos = input.IndexOf('|');
            if(pos == -1) {
                payload = string.Empty;
                return false;
            }
            // A trailing bar yields an empty payload but still succeeds, unlike a missing bar.
            if(pos == input.Length-1) {
                payload = string.Empty;
                return true;
            }
            payload = input.Substring(pos+1);
            return true;
        }

    }
}
