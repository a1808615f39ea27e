// Stand-in for mpir, the outside arbitrary-precision library that PICalc calls, which no registry
// serves for both x86 and Arm. Only the mpf_* calls the project makes; the arithmetic is real, on
// PeterO.Numbers' EFloat at the binary precision each number was created with. It needs no native
// library, so the three native files PICalc extracts (dl4windows.dll, xmpir32.dll, xmpir64.dll) are
// text placeholders in this folder.
using System;
using PeterO.Numbers;

public static class mpir
{
    /// <summary>A floating-point number with its own binary precision.</summary>
    public class mpf_t
    {
        internal EFloat Value;
        internal EContext Context;
    }

    public static mpf_t mpf_init2(uint bits)
    {
        EContext ctx = EContext.ForPrecisionAndRounding((int)Math.Max(bits, 64u), ERounding.HalfEven).WithPrecisionInBits(true);
        return new mpf_t { Value = EFloat.Zero, Context = ctx };
    }

    public static void mpf_clear(mpf_t x)
    {
        x.Value = EFloat.Zero;
    }

    public static void mpf_set_d(mpf_t rop, double op)
    {
        rop.Value = EFloat.FromDouble(op).RoundToPrecision(rop.Context);
    }

    public static void mpf_set(mpf_t rop, mpf_t op)
    {
        rop.Value = op.Value.RoundToPrecision(rop.Context);
    }

    public static void mpf_add(mpf_t rop, mpf_t op1, mpf_t op2)
    {
        rop.Value = op1.Value.Add(op2.Value, rop.Context);
    }

    public static void mpf_sub(mpf_t rop, mpf_t op1, mpf_t op2)
    {
        rop.Value = op1.Value.Subtract(op2.Value, rop.Context);
    }

    public static void mpf_mul(mpf_t rop, mpf_t op1, mpf_t op2)
    {
        rop.Value = op1.Value.Multiply(op2.Value, rop.Context);
    }

    public static void mpf_div(mpf_t rop, mpf_t op1, mpf_t op2)
    {
        rop.Value = op1.Value.Divide(op2.Value, rop.Context);
    }

    public static void mpf_sqrt(mpf_t rop, mpf_t op)
    {
        rop.Value = op.Value.Sqrt(rop.Context);
    }

    /// <summary>rop = op1 / op2, with op1 an unsigned integer.</summary>
    public static void mpf_ui_div(mpf_t rop, uint op1, mpf_t op2)
    {
        rop.Value = EFloat.FromInt64(op1).Divide(op2.Value, rop.Context);
    }

    public static void mpf_div_ui(mpf_t rop, mpf_t op1, uint op2)
    {
        rop.Value = op1.Value.Divide(EFloat.FromInt64(op2), rop.Context);
    }

    public static void mpf_mul_ui(mpf_t rop, mpf_t op1, uint op2)
    {
        rop.Value = op1.Value.Multiply(EFloat.FromInt64(op2), rop.Context);
    }

    public static void mpf_pow_ui(mpf_t rop, mpf_t op1, uint op2)
    {
        rop.Value = op1.Value.Pow((int)op2, rop.Context);
    }

    /// <summary>
    /// The digits of op in base 10, rounded to nDigits, with no radix point: the value is
    /// 0.digits times 10^exp (so exp is 1 for pi). Trailing zeros are dropped.
    /// </summary>
    public static string mpf_get_string(out long exp, int numberBase, uint nDigits, mpf_t op)
    {
        if (numberBase != 10)
            throw new ArgumentException("Only base 10 is supported.", "numberBase");
        exp = 0;
        if (op.Value.IsZero)
            return string.Empty;
        EDecimal d = EDecimal.FromEFloat(op.Value).RoundToPrecision(EContext.ForPrecisionAndRounding((int)nDigits, ERounding.HalfEven));
        string digits = d.Mantissa.Abs().ToString();
        exp = digits.Length + d.Exponent.ToInt64Checked();
        return (d.IsNegative ? "-" : "") + digits.TrimEnd('0');
    }
}
