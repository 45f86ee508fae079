/*
 * Value converter for bindings that turns a database null into false and passes every other value
 * through unchanged in both directions.
 */
using System;
using System.Windows.Data;

namespace LeserPlusManager
{
    public class cTransponderConverter6:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DBNull cannot bind to a boolean target such as a checkbox, so it is shown as
            // unchecked.
            if (value == System.Convert.DBNull)
            {
                return false;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
