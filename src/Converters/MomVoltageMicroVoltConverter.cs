/*
 * Converts an Int32 voltage in microvolts to a millivolt or volt text. A null value or
 * Int32.MaxValue gives an empty string. Any other value is divided by 1000 to get millivolts and,
 * above 1000 mV, divided again to get volts.
 */
using System;
using System.Windows.Data;
using Mom2Win.Properties;

namespace Mom2Win
{
    [ValueConversion(typeof(Int32), typeof(String))]
    public class MomVoltageMicroVoltConverter : IValueConverter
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
            doubleValue = doubleValue / 1000;

            String unit;

            // Because the value is already in millivolts, this threshold means more than one
            // million microvolts. For example, 2,500,000 becomes 2500 mV and then 2.5 with the
            // volt unit.
            if (doubleValue > 1000)
            {
                doubleValue = doubleValue / 1000;
                unit = Strings.ResourceManager.GetString("VoltageUnitVolt");
            }
            else
            {
                unit = Strings.ResourceManager.GetString("VoltageUnitMilliVolt");
                result = doubleValue.ToString() + " " + unit;
            }


            doubleValue = Formatter.RoundToThreeSignificantDigits(doubleValue);
            // The text is built from the rounded value and the chosen unit.
            result = doubleValue.ToString() + " " + unit;


            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
