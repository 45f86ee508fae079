/*
 * Shows a control only when the bound integer equals the ConverterParameter read as an integer.
 * For example, value 2 with parameter "2" gives Visible and value 3 gives Hidden, which keeps the
 * layout space. A null parameter converts to 0.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LeserPlusManager
{
    /// <summary>
    /// Converter class to UI controls data binding (int -> vis/invis).
    /// </summary>

    public class cLeserCfgConverter3 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int pr = System.Convert.ToInt32(parameter);
            return System.Convert.ToInt32(value) == pr ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
