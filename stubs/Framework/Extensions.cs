// Stand-in for the maker's Extensions library (string helpers): plain working replacement, written from src/'s callers.
using System;
using System.Globalization;

namespace Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The value of the "name=value" token in a sep-separated list (name compared without case,
        /// value trimmed); "" when there is none.
        /// </summary>
        public static string ReadToken(this string source, string name, string sep)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(name)) return "";
            foreach (string token in source.Split(new[] { sep }, StringSplitOptions.None))
            {
                int i = token.IndexOf('=');
                if (i > 0 && string.Equals(token.Substring(0, i).Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase))
                    return token.Substring(i + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// Parses a number with '.' as decimal point; a ',' is taken as the decimal point when the
        /// text has no '.'.
        /// </summary>
        public static bool TryParseNumber(string s, out double value)
        {
            value = 0;
            if (s == null) return false;
            s = s.Trim();
            if (s.IndexOf('.') < 0) s = s.Replace(',', '.');
            // "NaN" and "Infinity" are no numbers.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Culture-independent string to double; 0 when it is not a number.
        /// </summary>
        public static double ToDoubleV2(this string s)
        {
            double d;
            return TryParseNumber(s, out d) ? d : 0;
        }

        /// <summary>
        /// Culture-independent string to int (a decimal value is rounded); 0 when it is not a number.
        /// </summary>
        public static int ToIntegerV2(this string s)
        {
            int i;
            if (int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            return (int)Math.Round(s.ToDoubleV2(), MidpointRounding.AwayFromZero);
        }

        public static int ToInt(this string s, int defValue)
        {
            int i;
            return int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defValue;
        }

        /// <summary>
        /// The Guid written in the text, or Guid.Empty.
        /// </summary>
        public static Guid GetGuid(this string s)
        {
            Guid g;
            return Guid.TryParse((s ?? "").Trim(), out g) ? g : Guid.Empty;
        }

        /// <summary>
        /// The enum member named (or numbered) by the text, ignoring case; throws for an unknown one.
        /// </summary>
        public static T ObjectToEnum<T>(this string s) where T : struct
        {
            return (T)Enum.Parse(typeof(T), s.Trim(), true);
        }
    }
}
