// Stand-in for the linear-units formatter (LUnits) the program uses unqualified; in the global namespace so every file's usings reach it. Plain working replacement, written from src/'s callers.
using System;
using System.Globalization;

/// <summary>
/// Formats lengths. Unit types follow the usual CAD numbering (1 scientific, 2 decimal,
/// 3 engineering, 4 architectural, 5 fractional); for all but decimal and scientific the length is
/// in inches. Precision is the number of decimals (for fractions: the denominator 2^Precision).
/// </summary>
public class LUnits
{
    public enum LUnitType
    {
        luScientific = 1,
        luDecimal = 2,
        luEngineering = 3,
        luArchitectural = 4,
        luFractional = 5
    }

    public LUnitType UType { get; set; } = LUnitType.luDecimal;
    public int Precision { get; set; } = 2;

    public string FormatLength(double len)
    {
        CultureInfo ci = CultureInfo.CurrentCulture;
        int prec = Math.Max(0, Math.Min(Precision, 8));
        string sign = len < 0 ? "-" : "";
        double a = Math.Abs(len);
        switch (UType)
        {
            case LUnitType.luScientific:
                return len.ToString("E" + prec, ci);
            case LUnitType.luEngineering:
                {
                    double inches = Math.Round(a, prec);
                    int feet = (int)Math.Floor(inches / 12);
                    return sign + feet + "'-" + (inches - feet * 12).ToString("F" + prec, ci) + "\"";
                }
            case LUnitType.luArchitectural:
                {
                    long den = 1L << prec;
                    long units = (long)Math.Round(a * den);
                    long feet = units / (12 * den);
                    return sign + feet + "'-" + Fraction(units - feet * 12 * den, den) + "\"";
                }
            case LUnitType.luFractional:
                {
                    long den = 1L << prec;
                    return sign + Fraction((long)Math.Round(a * den), den);
                }
            default:
                return len.ToString("F" + prec, ci);
        }
    }

    // "whole num/den" with the fraction reduced, e.g. 13/8 -> "1 5/8".
    static string Fraction(long units, long den)
    {
        long whole = units / den, num = units % den;
        if (num == 0) return whole.ToString(CultureInfo.InvariantCulture);
        while (num % 2 == 0) { num /= 2; den /= 2; }
        return (whole != 0 ? whole + " " : "") + num + "/" + den;
    }
}
