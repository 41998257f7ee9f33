/*
 * Turns an Int32 current reading into a localized value-and-unit text for WPF bindings. A null
 * value or Int32.MaxValue gives an empty string. Magnitudes above 1000 are divided by 1000 and
 * labelled with the ampere unit; the rest keep the milliampere unit. The value is passed through
 * Formatter.RoundToThreeSignificantDigits in both cases.
 */
using System;
using System.Windows.Data;
using Mom2Win.Properties;

namespace Mom2Win
{
    [ValueConversion(typeof(Int32), typeof(String))]
    public class MomCurrentMilliAmpereConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = "";
            if (value == null)
            {
                return result;
            }
            Int32 number = (Int32)value;
            if (number.Equals(Int32.MaxValue))
            {
                return result;
            }
            Double doubleValue = number;

            String unit;

            // The absolute value is compared, so negative currents switch units at the same size.
            // For example, -2500 becomes -2.5 with the ampere unit, while -1000 stays in
            // milliamperes.
            if (Math.Abs(number) > 1000)
            {
                doubleValue = doubleValue / 1000;

                unit = Strings.ResourceManager.GetString("CurrentUnitAmpere");
            }
            else {

                unit = Strings.ResourceManager.GetString("CurrentUnitMilliAmpere");
            }
            doubleValue = Formatter.RoundToThreeSignificantDigits(doubleValue);
            result = doubleValue.ToString() + " " + unit;


            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
