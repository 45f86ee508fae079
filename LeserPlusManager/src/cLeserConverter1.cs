using System;
using System.Windows.Data;
using System.Globalization;
using CodaBib;


namespace LeserPlusManager
{
	/// <summary>
	/// Turns a reader type (eLeserTyp or tblLeser.Typ) into its display name; an unknown value gives the "unknown" text.
	/// It only converts one way.
	/// </summary>
	public class cLeserConverter1 : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			eLeserTyp r = (eLeserTyp)System.Convert.ToByte(value);
			switch (r)
			{
				case eLeserTyp.LeserF: return LangStr.LN_4p;
				case eLeserTyp.LeserA: return LangStr.LN_7;
				case eLeserTyp.Leser7: return LangStr.LN_72;
				case eLeserTyp.Leser8J: return LangStr.LN_8_EH;
				case eLeserTyp.Leser8JA: return LangStr.LN_72D;
				case eLeserTyp.Leser8J_ZF: return LangStr.LN_8JZF;
				case eLeserTyp.Leser8J_DT: return LangStr.LN_8JDT;
				case eLeserTyp.LeserBorcersAcut: return LangStr.LN_ACUT_BORCHERS;
				default: return LangStr.Unbekannt;
			}
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
