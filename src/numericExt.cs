/*
 * Provides tolerance-based comparisons, invariant-culture formatting, away-from-zero rounding and
 * parsing of slope text into degrees.
 */
namespace valleNia
{
	using System;
	using System.Globalization;

	using ILVSLib;
	using ILStandardLIB;

	public static class numericExt
	{
		public const double EpsilonDouble = 1e-9;
		public const double vdEpsilonDouble = 1e-6;
		public const decimal EpsilonDecimal = 1e-9m;

		/// <summary>
		/// For example, 3 gives 0.001.
		/// </summary>
		public static double GetAccuracy(this int accuracy)
		{
			return Math.Pow(10, -accuracy);
		}

		public static bool IsEqual(this double num, double num1, double epsilon = EpsilonDouble)
		{
			return Math.Abs(num - num1) <= epsilon;
		}

		public static bool IsGreater(this double num1, double num2, double epsilon = EpsilonDouble)
		{
			// Compares magnitudes, not signed values: -5 counts as greater than 3 by this test.
			return Math.Abs(num1) - Math.Abs(num2) >= epsilon;
		}

		public static bool IsZero(this double num, double epsilon = EpsilonDouble)
		{
			return Math.Abs(num) <= epsilon;
		}

		public static bool IsZero(this decimal num, decimal epsilon = EpsilonDecimal)
		{
			return Math.Abs(num) <= epsilon;
		}

		public static string ToStr(this double val)
		{
			return val.ToString(CultureInfo.InvariantCulture);
		}

		public static decimal Rnd(this decimal val, int decimals)
		{
			return Math.Round(val, decimals, MidpointRounding.AwayFromZero);
		}

		public static double Rnd(this double val, int decimals)
		{
			return Math.Round(val, decimals, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Accepts either a plain number taken as degrees or a rise/run pair; for example "1/1"
		/// gives atan(1) = 45.00 degrees.
		/// </summary>
		public static double GetSlope(string val)
		{
			val = val.Trim();
			if (val == "" || val == "0")
				return 0.0;

			double ret = -1;

			if (ilLIB.IsNumeric(val))
				ret = ilLIB.s2d(val);
			else
			{
				double y = 0;
				double x = 0;
				string s = ilStandardLIB.StrUpToToken(ref val, "/");
				// Both parts must parse and be positive; otherwise ret stays -1 and is reported
				// below.
				if (ilLIB.ToDoubleEx(s, ref y) && ilLIB.ToDoubleEx(val, ref x) && y > 0 && x > 0)
				{
					ret = Math.Round(Math.Atan(y / x) * 180.0 / Math.PI, 2);
				}
			}

			// Values outside 0 to under 90 degrees, or an unparsed -1, are passed to
			// MessageException; the value is then returned as it stands.
			if (IsEqual(ret, -1) || ret < 0 || ret >= 90)
			{
				ilLIB.MessageException(ilStandardLIB.RsrcMngr.GetStrRsrc("ErrorInSlope"));
			}

			return ret;
		}
	}
}
