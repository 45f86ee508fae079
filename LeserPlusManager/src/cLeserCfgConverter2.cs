/*
 * Turns a boolean into one of two display strings, LangStr.LC9 for true and LangStr.LC8 for false.
 * It only works one way: ConvertBack throws, so any binding that writes back fails.
 */
using System;
using System.Windows.Data;

namespace LeserPlusManager
{
    /// <summary>
    /// Converter class to UI controls data binding (bool -> text).
    /// </summary>

    public class cLeserCfgConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToBoolean(value) ? LangStr.LC9 : LangStr.LC8;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
