using System;

namespace Rennora.Utility
{
    /// <summary>
    /// Static helpers for rounding, fractional parts and tolerant integer conversion.
    /// </summary>
    public class NumericUtils
    {
        /// <summary>
        /// Rounds half away from zero at the given number of decimals, working only on the
        /// fractional part. Example: val 2.345, decimals 2 gives multiplier 100, scaled fraction
        /// 34.5, floor 34, then 35, so the result is 2 + 0.35 = 2.35.
        /// </summary>
        public static double Round(double val, int decimals)
        {
            // A negative value rounds as its magnitude does, so its halves also go away from zero.
            if (val < 0) { return -NumericUtils.Round(-val, decimals); }
            double multiplier = Math.Pow(10, decimals);

            double numberBeforeRound = NumericUtils.Fraction(val) * multiplier;
            double numberAfterRound = Math.Floor(numberBeforeRound);

            // The threshold is .499 rather than .5, so a scaled fraction such as 34.4999999 from
            // binary error still rounds up.
            if(Math.Abs(NumericUtils.Fraction(numberBeforeRound)) >= .499)
            {
                if(numberAfterRound >= 0)
                {
                    numberAfterRound += 1;
                }
                else
                {
                    numberAfterRound -= 1;
                }
            }
            
            numberBeforeRound = numberAfterRound;

            return Math.Floor(val) + (numberBeforeRound / multiplier);
        }

        /// <summary>
        /// The result is always in [0, 1), including for negatives. Example: -2.3 gives -2.3 - (-3)
        /// = 0.7.
        /// </summary>
        public static double Fraction(double val)
        {
            return val - (Math.Floor(val));
        }
        /// <summary>
        /// Returns safe integer. If value is not an integer or can not convert ot int - returns defaultValue
        /// </summary>
        public static int SafeInt(object val, int defaultValue)
        {
            int resVal = defaultValue;
            if (val != null && !(val is System.DBNull))
            {
                try
                {
                    // Convert.ToInt32 rounds fractional numbers to even (2.5 gives 2) and throws
                    // on text such as "abc", which the catch turns into defaultValue.
                    resVal = Convert.ToInt32(val);
                }
                catch
                {
                    resVal = defaultValue;
                }
            }
            return resVal;
        }
        /// <summary>
        /// Overload of SafeInt - uses 0 as defaultValue
        /// </summary>
        public static int SafeInt(object val)
        {
            return SafeInt(val, 0);
        }
    }
}
