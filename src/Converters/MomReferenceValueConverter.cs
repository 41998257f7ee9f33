using System;
using System.Windows.Data;

namespace Mom2Win
{
    /// <summary>
    /// Joins a reference value typed in mV or mΩ with DataCalibration, which keeps it in instrument units:
    /// the parameter is the factor between the two (3000 for voltages, 1000 for shunts).
    /// Empty or unreadable text is NaN, and NaN shows as empty text.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class MomReferenceValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || Double.IsNaN((Double)value))
            {
                return String.Empty;
            }
            Double doubleValue = (Double)value / Double.Parse(parameter.ToString());
            return doubleValue.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Double doubleValue;
            if (value == null || !Double.TryParse(value.ToString(), out doubleValue))
            {
                return Double.NaN;
            }
            return doubleValue * Double.Parse(parameter.ToString());
        }
    }
}
