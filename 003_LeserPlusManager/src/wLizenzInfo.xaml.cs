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

            lblKundenNr.Content = gv.Licence.KundenNr;
            lblRechnungsNr.Content = gv.Licence.RechnungsNr;

            eLizenzArt lvArt = gv.Licence.Version >= 3 && gv.Licence.HatDongle == false ? gv.Licence.LizenzArt : CodaBib.gf.WelcheLizenzArt(gv.Licence);    // ältere Lizenz-Dateien haben diesen Eintrag nicht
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
            lblAblaufDatum.Content = gv.Licence.AblaufDatum == DateTime.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AblaufDatum.ToString("dd.MM.yyyy");
            if (gv.Licence.LicStr != null)
            {
                if (gv.Licence.LicStr == LangStr.Demo)
                    lblAblaufDatum.Content = LangStr.Demo;
                if (gv.Licence.LicStr == LangStr.Demo || gv.Licence.LicStr == LangStr.Dongle)
                    lblTyp.Content = gv.Licence.LicStr;
                else
                    lblTyp.Content = LangStr.Datei;
            }
            else
            {
                lblTyp.Content = LangStr.Demo;
                lblAblaufDatum.Content = LangStr.Demo;
            }

            lblAnzLeser.Content = gv.Licence.AnzLeser == UInt16.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AnzLeser.ToString();
            lblAnzLeserGateways.Content = gv.Licence.AnzLeserGateways == Byte.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AnzLeserGateways.ToString();
            lblAnzLeserGlztOnline.Content = gv.Licence.AnzLeserGleichzeitigOnline == UInt16.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AnzLeserGleichzeitigOnline.ToString();
            lblAnzPersonen.Content = gv.Licence.AnzPersonen == UInt32.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AnzPersonen.ToString();
            lblAnzTP.Content = gv.Licence.AnzTP == UInt32.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AnzTP.ToString();
            lblAnzZS.Content = gv.Licence.AnzZeitschemas == UInt16.MaxValue ? LangStr.Unbegrenzt : gv.Licence.AnzZeitschemas.ToString();
            lblEventsHolen.Content = gv.Licence.EreignisseHolenMoeglich == true ? LangStr.Ja : LangStr.Nein;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
