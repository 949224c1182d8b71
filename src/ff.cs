#pragma warning disable CS8981 // ff is the game's name of the type
using System;
using UnityEngine;

/// <summary>
/// Big number: mantissa x 10^exponent, kept normalised (1 &lt;= |mantissa| &lt; 10, or 0 with
/// exponent 0). Serialisable, so it goes through JsonUtility; the default value is zero.
/// Infinity and NaN are kept in the mantissa as they come.
/// </summary>
[Serializable]
public struct ff
{
    const float TOLERANCE = 0.001f;
    // Past this exponent gap the smaller operand of an addition is below float precision.
    const int MAX_DIGITS = 10;

    public float mantissa;
    public int exponent;

    public ff(float mantissa, float exponent)
    {
        double e = Math.Floor(exponent);
        Set(mantissa * Math.Pow(10, exponent - e), e);
    }

    ff(double mantissa, double exponent)
    {
        Set(mantissa, exponent);
    }

    void Set(double m, double e)
    {
        if (m == 0)
        {
            mantissa = 0;
            exponent = 0;
            return;
        }
        if (double.IsNaN(m) || double.IsInfinity(m) || double.IsNaN(e) || double.IsInfinity(e))
        {
            mantissa = (float)m;
            exponent = 0;
            return;
        }
        double shift = Math.Floor(Math.Log10(Math.Abs(m)));
        m /= Math.Pow(10, shift);
        e += shift;
        // Rounding of the division may leave 10 or just below 1.
        if (Math.Abs(m) >= 10) { m /= 10; e++; }
        if (Math.Abs(m) < 1) { m *= 10; e--; }
        mantissa = (float)m;
        exponent = (int)Math.Max(int.MinValue / 2, Math.Min(int.MaxValue / 2, e));
    }

    public bool IsPositive()
    {
        return mantissa > 0;
    }

    public bool Compare(float mantissa, int exponent)
    {
        return Compare(new ff(mantissa, exponent));
    }

    /// <summary>
    /// Equal within a float tolerance on the mantissa of the larger exponent; zero only equals zero.
    /// </summary>
    public bool Compare(ff other)
    {
        if (mantissa == 0 || other.mantissa == 0)
            return mantissa == other.mantissa;
        int e = Math.Max(exponent, other.exponent);
        double a = mantissa * Math.Pow(10, exponent - e);
        double b = other.mantissa * Math.Pow(10, other.exponent - e);
        return Math.Abs(a - b) < TOLERANCE;
    }

    static int Order(ff a, ff b)
    {
        int signA = a.mantissa > 0 ? 1 : a.mantissa < 0 ? -1 : 0;
        int signB = b.mantissa > 0 ? 1 : b.mantissa < 0 ? -1 : 0;
        if (signA != signB)
            return signA.CompareTo(signB);
        if (signA == 0 || a.exponent == b.exponent)
            return a.mantissa.CompareTo(b.mantissa);
        return a.exponent > b.exponent ? signA : -signA;
    }

    public static implicit operator ff(float value)
    {
        return new ff((double)value, 0.0);
    }

    public static implicit operator float(ff value)
    {
        return (float)(value.mantissa * Math.Pow(10, value.exponent));
    }

    public static ff operator -(ff a)
    {
        a.mantissa = -a.mantissa;
        return a;
    }

    public static ff operator +(ff a, ff b)
    {
        if (b.mantissa == 0)
            return a;
        if (a.mantissa == 0)
            return b;
        if (a.exponent < b.exponent)
        {
            ff t = a; a = b; b = t;
        }
        if (a.exponent - b.exponent > MAX_DIGITS)
            return a;
        return new ff(a.mantissa + b.mantissa * Math.Pow(10, b.exponent - a.exponent), a.exponent);
    }

    public static ff operator -(ff a, ff b)
    {
        return a + (-b);
    }

    public static ff operator *(ff a, ff b)
    {
        return new ff((double)a.mantissa * b.mantissa, (double)a.exponent + b.exponent);
    }

    /// <summary>
    /// A division by zero gives the numerator unchanged.
    /// </summary>
    public static ff operator /(ff a, ff b)
    {
        if (b.mantissa == 0)
            return a;
        return new ff((double)a.mantissa / b.mantissa, (double)a.exponent - b.exponent);
    }

    public static bool operator ==(ff a, ff b) { return a.mantissa == b.mantissa && a.exponent == b.exponent; }
    public static bool operator !=(ff a, ff b) { return !(a == b); }
    public static bool operator >(ff a, ff b) { return Order(a, b) > 0; }
    public static bool operator <(ff a, ff b) { return Order(a, b) < 0; }
    public static bool operator >=(ff a, ff b) { return Order(a, b) >= 0; }
    public static bool operator <=(ff a, ff b) { return Order(a, b) <= 0; }

    public override bool Equals(object obj)
    {
        return obj is ff && this == (ff)obj;
    }

    public override int GetHashCode()
    {
        return mantissa.GetHashCode() ^ exponent;
    }

    static readonly string[] SUFFIXES = { "", "K", "M", "B", "T" };

    /// <summary>
    /// Below a thousand the value itself ("42", "12.5"), then thousands with a suffix ("1.25K",
    /// "340M", "12T"), and past the suffixes the mantissa and exponent ("4.56e21").
    /// </summary>
    public override string ToString()
    {
        if (float.IsNaN(mantissa) || float.IsInfinity(mantissa))
            return mantissa.ToString();
        if (exponent < 3)
        {
            float value = this;
            return value.ToString(Mathf.Abs(value) >= 100 || value == (int)value ? "0" : "0.#");
        }
        int group = exponent / 3;
        if (group < SUFFIXES.Length)
        {
            float value = mantissa * Mathf.Pow(10, exponent - group * 3);
            // A value that rounds to 1000 takes the next suffix: 999999 reads "1M", not "1000K".
            if (Mathf.Abs(value) >= 999.5f && group + 1 < SUFFIXES.Length)
            {
                value /= 1000;
                group++;
            }
            return value.ToString(Mathf.Abs(value) >= 100 ? "0" : Mathf.Abs(value) >= 10 ? "0.#" : "0.##") + SUFFIXES[group];
        }
        return mantissa.ToString("0.##") + "e" + exponent;
    }
}
