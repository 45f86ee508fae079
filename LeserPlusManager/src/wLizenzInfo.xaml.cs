/*
 * Fills a read-only licence summary from the global licence object: customer and invoice numbers,
 * licence kind, expiry, licence type and the licence limits. Each limit whose field holds the
 * maximum of its integer type is shown as unlimited, and a null licence string is shown as a demo.
 */
using System;
using System.Windows;
using CodaBib;
using ci = System.Globalization.CultureInfo;

namespace LeserPlusManager
{
    public partial class wLizenzInfo : Window
    {
        public wLizenzInfo()
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            lblKundenNr.Content = AppGlobals.Licence.KundenNr;
            lblRechnungsNr.Content = AppGlobals.Licence.RechnungsNr;

            // Version 3 or later without a dongle reads the stored kind; every other case derives
            // the kind through WelcheLizenzArt.
            eLizenzArt lvArt = AppGlobals.Licence.Version >= 3 && AppGlobals.Licence.HatDongle == false ? AppGlobals.Licence.LizenzArt : CodaBib.GeneralFunctions.WelcheLizenzArt(AppGlobals.Licence);    // ältere Lizenz-Dateien haben diesen Eintrag nicht
            // With no default branch, a kind outside these four leaves lblArt at its designer
            // value.
            switch (lvArt)
            {
                case eLizenzArt.Standard:
                    lblArt.Content = LangStr.Standard;
                    break;
                case eLizenzArt.Business:
                    lblArt.Content = LangStr.Business;
                    break;
                case eLizenzArt.Premium:
                    lblArt.Content = LangStr.Premium;
                    break;
                case eLizenzArt.Sonderfall:
                    lblArt.Content = LangStr.Sonderfall;
                    break;
            }
            // DateTime.MaxValue marks a licence without expiry; any other date is shown as
            // day.month.year, for example 31.12.2030.
            lblAblaufDatum.Content = AppGlobals.Licence.AblaufDatum == DateTime.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AblaufDatum.ToString("dd.MM.yyyy");
            if (AppGlobals.Licence.LicStr != null)
            {
                // A demo licence string overrides the expiry date written just above.
                if (AppGlobals.Licence.LicStr == LangStr.Demo)
                    lblAblaufDatum.Content = LangStr.Demo;
                // Only the demo and dongle strings are shown as they are; any other non-null
                // string is shown as a licence file.
                if (AppGlobals.Licence.LicStr == LangStr.Demo || AppGlobals.Licence.LicStr == LangStr.Dongle)
                    lblTyp.Content = AppGlobals.Licence.LicStr;
                else
                    lblTyp.Content = LangStr.Datei;
            }
            else
            {
                lblTyp.Content = LangStr.Demo;
                lblAblaufDatum.Content = LangStr.Demo;
            }

            // Each limit uses the maximum of its own field type as the unlimited marker: UInt16
            // for AnzLeser, AnzLeserGleichzeitigOnline and AnzZeitschemas, Byte for
            // AnzLeserGateways, UInt32 for AnzPersonen and AnzTP. So 65535 in AnzLeser shows as
            // unlimited, while 65534 shows as a number.
            lblAnzLeser.Content = AppGlobals.Licence.AnzLeser == UInt16.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AnzLeser.ToString();
            lblAnzLeserGateways.Content = AppGlobals.Licence.AnzLeserGateways == Byte.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AnzLeserGateways.ToString();
            lblAnzLeserGlztOnline.Content = AppGlobals.Licence.AnzLeserGleichzeitigOnline == UInt16.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AnzLeserGleichzeitigOnline.ToString();
            lblAnzPersonen.Content = AppGlobals.Licence.AnzPersonen == UInt32.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AnzPersonen.ToString();
            lblAnzTP.Content = AppGlobals.Licence.AnzTP == UInt32.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AnzTP.ToString();
            lblAnzZS.Content = AppGlobals.Licence.AnzZeitschemas == UInt16.MaxValue ? LangStr.Unbegrenzt : AppGlobals.Licence.AnzZeitschemas.ToString();
            lblEventsHolen.Content = AppGlobals.Licence.EreignisseHolenMoeglich == true ? LangStr.Ja : LangStr.Nein;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
