/*
 * Shows the Bez of the tblZeitschema1 row whose ID is the bound value, found in
 * AppGlobals.Stammdaten. The conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using CodaBib;


namespace LeserPlusManager
{
    public class cZeitschemaConverter1 : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            dsStammdaten.tblZeitschema1Row r = AppGlobals.Stammdaten.tblZeitschema1.FindByID(System.Convert.ToInt32(value));
            // An ID with no matching row yields an empty string rather than null.
            if (r != null) { return r.Bez; }
            else { return string.Empty; }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
