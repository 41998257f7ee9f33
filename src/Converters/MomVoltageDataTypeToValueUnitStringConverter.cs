/*
 * Converts an Int32 raw voltage reading into text by dividing it by 3000 to get millivolts.
 * Results above 1000 mV are shown in volts. Int32.MaxValue gives an empty string. No other input
 * is filtered out.
 */
using System;
using System.Windows.Data;
using Mom2Win.Properties;

namespace Mom2Win
{
    [ValueConversion(typeof(Int32), typeof(String))]
    public class MomVoltageDataTypeToValueUnitStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = "";
            if ((Int32)value == Int32.MaxValue)
            {
                return String.Empty;
            }
            Int32 number = (Int32)value;

            // The division is done in double, so fractions survive. For example, 6,000,000 gives
            // 2000 mV, which is shown as 2 with the volt unit. 300,000 gives 100 with the
            // millivolt unit.
            Double doubleValue = number / 3000d;

            String unit;

            if (doubleValue > 1000)
            {
                doubleValue = doubleValue / 1000;
                unit = Strings.ResourceManager.GetString("VoltageUnitVolt");
            }
            else {
                unit = Strings.ResourceManager.GetString("VoltageUnitMilliVolt");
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
