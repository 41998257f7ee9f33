using System;
using System.Windows.Data;
using Mom2Win.Properties;


namespace Mom2Win
{
    /// <summary>
    /// Formats a resistance in micro-ohms that comes from a multi-binding. The first bound value is
    /// the resistance and the second gates the output. Both must be Int32, and a second value of
    /// zero produces an empty string. Otherwise the unit rule is the same as in the single-value
    /// converter: above 1000 in milli-ohms, rounded, then the localized unit.
    /// </summary>
    public class ResistanceMicroOhmMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = "";
            // Bindings that are not yet resolved deliver non-Int32 placeholders. The type checks
            // turn those into an empty string instead of a cast failure.
            if (values == null || !(values[0] is Int32) || !(values[1] is Int32))
            {
                return result;
            }
            Int32 number = (Int32)values[0];
            Int32 factor = (Int32)values[1];
            if (factor == 0)
            {
                return result;
            }
            Double doubleValue = (Double)number;

            String unit;

            // For example, 4500 becomes 4.5 with the milli-ohm unit, while 800 keeps the micro-ohm
            // unit. Unlike the single-value converter, negative values are not rejected and large
            // values are not cut to whole milli-ohms.
            if (Math.Abs(number) > 1000)
            {
                doubleValue = doubleValue / 1000; // convert to milliOhm
                unit = Strings.ResourceManager.GetString("MilliOhmRichTextBox");
            }
            else {
                unit = Strings.ResourceManager.GetString("MicroOhmRichTextBox");
            }
            doubleValue = Formatter.RoundToThreeSignificantDigits(doubleValue);
            result = doubleValue.ToString();
            result = result + " " + unit;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
