/*
 * Shows the demo-period dialog: it counts down a 60-day trial from the stored creation date, lets
 * the user either continue in demo mode or request a licence, and shows whether a licence request
 * has already been sent. The caller gets DialogResult true after choosing the demo, or after a
 * licence request dialog that returns true. Exit closes without setting a result, so ShowDialog
 * returns false. The saved request file is read the same way in the constructor and after the
 * request dialog, so both paths end in the same label state.
 */
using System;
using System.Windows;
using CodaBib;
using System.Windows.Media;
using ci = System.Globalization.CultureInfo;
using System.IO;

namespace LeserPlusManager
{
    public partial class wDemo : Window
    {
        public wDemo()
        {
            this.InitializeComponent();

            lblLizenzAnforderung.Content = LangStr.DM5;
            lblLizenzAnforderung.Foreground = Brushes.Red;

            // The trial ends 60 days after the date part of the first options row's creation date;
            // a creation on 1 March gives a cutoff of 30 April.
            DateTime lv60Days = AppGlobals.Stammdaten.tblOptions[0].CreationDate.Date.AddDays(60);
            // On the cutoff day itself this is false, so 0 days remain and the demo button stays
            // enabled; it is disabled only from the next day on.
            if (DateTime.Now.Date > lv60Days.Date)
            {
                lblVerblTage.Content = LangStr.Liz1;
                btnDemo.IsEnabled = false;
            }
            else
            {
                // Both sides are midnight dates, so TotalDays is a whole number; on 10 April with
                // a 30 April cutoff it is 20.
                TimeSpan lvTS = lv60Days.Date - DateTime.Now.Date;
                lblVerblTage.Content = Convert.ToInt32(lvTS.TotalDays).ToString();
            }

            #region LicenceRequest laden
            if (File.Exists(AppPaths.LicRequestDat) == true)
            {
                object lvO = null;
                // A file that exists but fails to load leaves the red not-yet-requested label set
                // above.
                if (CodaBib.GeneralFunctions.LoadSerObj(AppPaths.LicRequestDat, ref lvO, false, false) == true)
                {
                    try
                    {
                        LincenceRequest lvLR = (LincenceRequest)lvO;
                        // MinValue marks a request that was saved but not transmitted; a failed
                        // cast of an unexpected object is swallowed and also keeps the red label.
                        if (lvLR.Uebermittelt != DateTime.MinValue)
                        {
                            lblLizenzAnforderung.Content = LangStr.DM6 + " " + lvLR.Uebermittelt.ToString();
                            lblLizenzAnforderung.Foreground = Brushes.Black;
                        }
                    }
                    catch { }
                }
            }
            #endregion
        }
        private void btnDemo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
        private void btnLizenzAnfordern_Click(object sender, RoutedEventArgs e)
        {
            #region Lizenz anfordern
            wLizenzAnfordern lvW = new wLizenzAnfordern();
            // A request dialog that returns true ends this dialog with true as well, so the caller
            // proceeds just as after the demo button.
            if (lvW.ShowDialog() == true)
            {
                this.DialogResult = true;
                Close();
                return;
            }
            #endregion Lizenz anfordern

            #region LicenceRequest laden
            if (File.Exists(AppPaths.LicRequestDat) == true)
            {
                object lvO = null;
                if (CodaBib.GeneralFunctions.LoadSerObj(AppPaths.LicRequestDat, ref lvO, false, false) == true)
                {
                    try
                    {
                        LincenceRequest lvLR = (LincenceRequest)lvO;
                        if (lvLR.Uebermittelt != DateTime.MinValue)
                        {
                            lblLizenzAnforderung.Content = LangStr.DM6 + " " + lvLR.Uebermittelt.ToString();
                            lblLizenzAnforderung.Foreground = Brushes.Black;
                            // Returning here skips the reset below, which otherwise restores the
                            // red label when no transmitted request is found.
                            return;
                        }
                    }
                    catch { }
                }
            }
            #endregion
            lblLizenzAnforderung.Content = LangStr.DM5;
            lblLizenzAnforderung.Foreground = Brushes.Red;
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
