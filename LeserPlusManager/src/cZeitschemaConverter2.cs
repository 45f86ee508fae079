/*
 * Maps a stored schema type byte to its localized label through eZSTyp. Values other than the two
 * known types show LangStr.Unbekannt, and ConvertBack yields null, so bindings only read.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using CodaBib;


namespace LeserPlusManager
{
	public class cZeitschemaConverter2 : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			eZSTyp r = (eZSTyp)System.Convert.ToByte(value);
			switch (r)
			{
				case eZSTyp.NurZeitfenster: return LangStr.NurZF;
				case eZSTyp.DatumUndZeitfenster: return LangStr.DatumUndZF;
				default: return LangStr.Unbekannt;
			}
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
