/*
 * Turns a numeric event value, read through Convert.ToByte, into LangStr.EB0, EB1 or EB2 for 0, 1
 * and 2, and into LangStr.Unbekannt for any other byte. ConvertBack always yields null, so only
 * the forward direction is usable.
 */
using System;
using System.Windows.Data;

namespace LeserPlusManager
    {
    public class cEreignissBerechtigungConverter : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
            switch (System.Convert.ToByte(value))
                {
                case 0: return LangStr.EB0;
                case 1: return LangStr.EB1;
                case 2: return LangStr.EB2;

                default: return LangStr.Unbekannt;
                }
            }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
            return null;
            }
        }
    }
