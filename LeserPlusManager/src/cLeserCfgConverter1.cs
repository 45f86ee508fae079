/*
 * Maps a value that System.Convert reads as true to 1 and false to 0 for binding. ConvertBack
 * turns any non-zero number into true, so 2 gives true and 0 gives false.
 */
using System;
using System.Windows.Data;

namespace LeserPlusManager
{
    /// <summary>
    /// Converter class to UI controls data binding (bool -> 0/1).
    /// </summary>

    public class cLeserCfgConverter1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToBoolean(value) ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToInt32(value) != 0;
        }
    }
}
