using System;

namespace Mom2Win
{
    public class Formatter
    {
        /// <summary>
        /// Rounds a value to three significant digits, e.g. 1234.5 to 1230 and 0.012345 to 0.0123.
        /// </summary>
        public static Double RoundToThreeSignificantDigits(Double value)
        {
            if (value == 0)
            {
                return value;
            }
            int digits = 2 - (int)Math.Floor(Math.Log10(Math.Abs(value)));
            if (digits >= 0)
            {
                return Math.Round(value, Math.Min(digits, 15));
            }
            Double scale = Math.Pow(10, -digits);
            return Math.Round(value / scale) * scale;
        }
    }
}
