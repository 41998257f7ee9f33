/*
 * Formats a non-negative Int32 resistance in micro-ohms for display. Null, negative values and
 * Int32.MaxValue give an empty string. Values above 1000 are shown in milli-ohms. Values above one
 * million are cut to whole milli-ohms. Otherwise the rounded number is padded to a fixed look
 * according to how many characters its text has.
 */
using System;
using System.Windows.Data;
using Mom2Win.Properties;

namespace Mom2Win
{
    [ValueConversion(typeof(int), typeof(String))]
    public class ResistanceMicroOhmConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = "";
            if (value == null)
            {
                return result;
            }
            Int32 number = (Int32)value;
            if (number < 0 || number.Equals(Int32.MaxValue))
            {
                return result;
            }
            Double doubleValue = number;

            String unit;

            // Negative inputs were already rejected above, so Math.Abs does not change the outcome
            // here. For example, 2500 becomes 2.5 with the milli-ohm unit text.
            if (Math.Abs(number) > 1000)
            {
                doubleValue = doubleValue / 1000; // convert to milliOhm
                unit = Strings.ResourceManager.GetString("MilliOhmRichTextBox");
            }
            else
            {
                unit = Strings.ResourceManager.GetString("MicroOhmRichTextBox");
            }

            if (number > 1000000)
            {
                // Integer division drops the fraction without rounding. For example, 2,345,678
                // becomes 2345 with the milli-ohm unit.
                Int32 intValue = number / 1000; // if the resistance value is too large show whole milliohms
                result = intValue.ToString() + " " + unit;
            }
            else
            {
                 Double roundValue = Formatter.RoundToThreeSignificantDigits(doubleValue);
                String stringOfDouble = roundValue.ToString();
                // The branch depends on the length of the rounded number's default string, and
                // therefore on the current culture's number format. The micro-ohm case is
                // recognised by comparing the unit text with the literal "µΩ".
                switch (stringOfDouble.Length)
                {
                    // A single character means a whole number from 0 to 9. Micro-ohms stay an
                    // integer, while milli-ohms get two decimals. For example, an input of 2000
                    // becomes 2 and then "2.00".
                    case 1:
                        if (unit.Equals("µΩ"))
                        {
                            stringOfDouble = String.Format("{0:0}", roundValue);
                        }
                        else
                        {
                            stringOfDouble = String.Format("{0:0.00}", roundValue);
                        }
                        break;
                    // Two characters cover whole numbers from 10 to 99. In milli-ohms one decimal
                    // is added. For example, 12,000 becomes 12 and then "12.0".
                    case 2:
                        if (unit.Equals("µΩ"))
                        {
                            stringOfDouble = String.Format("{0:0}", roundValue);
                        }
                        else
                        {
                            stringOfDouble = String.Format("{0:0.0}", roundValue);
                        }
                        break;
                    // Three characters can be a value such as "1.5" or "150". Only values below
                    // 100 are reformatted, so "1.5" becomes "1.50", while "150" is left as it is.
                    case 3:
                        if (roundValue < 100)
                        {
                            stringOfDouble = String.Format("{0:0.00}", roundValue);
                        }
                        break;
                    // Longer strings, such as values that already carry two or more decimals, are
                    // used unchanged.
                    default:
                        break;
                }
                result = stringOfDouble + " " + unit;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
