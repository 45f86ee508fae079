/*
 * Turns a numeric event value, read through Convert.ToByte, into LangStr.SE1 through SE7 for 1 to
 * 7, and into LangStr.Unbekannt for anything else, including 0. ConvertBack always yields null.
 */
using System;
using System.Windows.Data;

namespace LeserPlusManager
    {
    public class cEreignissSchaltEreignisConverter : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
            // A null value reaches the switch as 0 and so shows Unbekannt, while a value above 255
            // makes Convert.ToByte throw before the switch.
            switch (System.Convert.ToByte(value))
                {
                case 1: return LangStr.SE1;
                case 2: return LangStr.SE2;
                case 3: return LangStr.SE3;
                case 4: return LangStr.SE4;
                case 5: return LangStr.SE5;
                case 6: return LangStr.SE6;
                case 7: return LangStr.SE7;

                default: return LangStr.Unbekannt;
                }
            }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
            return null;
            }
        }
    }
