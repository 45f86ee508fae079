/*
 * Options dialog that edits two event settings stored in row 0 of the shared options table and
 * selects the UI language. The event settings are saved to the data set, and the language is saved
 * to the options file. Apply saves and closes the dialog; if anything throws, the error is shown
 * and the dialog stays open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wAppOptions.xaml
    /// </summary>
    public partial class wAppOptions : System.Windows.Window
    {
        public wAppOptions()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            // Row 0 must exist in tblOptions, or indexing it throws before the dialog appears.
            txtAnzEventsConnect.Text = AppGlobals.Stammdaten.tblOptions[0].LE_AEOC.ToString();
            txtAnzEventsMax.Text = AppGlobals.Stammdaten.tblOptions[0].LE_MaxE.ToString();
            foreach (string x in LangStr.AvailLang)
            {
                cmbLang.Items.Add(x);
            }
            if (AppGlobals.Options.LangID == 0)
            {
                cmbLang.SelectedIndex = 0;
            }
            else
            {
                // LangID 0 maps to combo index 0, and a stored LangID n maps to index n-1; for
                // example, LangID 3 selects index 2. An ID past the end of the list falls back to
                // index 0.
                int t = AppGlobals.Options.LangID - 1;
                if (t < cmbLang.Items.Count)
                {
                    cmbLang.SelectedIndex = t;
                }
                else
                {
                    cmbLang.SelectedIndex = 0;
                }
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToByte and ToUInt16 throw on non-numeric text or out-of-range values such as 300
                // for the byte, and the catch below reports this.
                byte bAEOC = Convert.ToByte(txtAnzEventsConnect.Text);
                ushort uMaxE = Convert.ToUInt16(txtAnzEventsMax.Text);
                // A MaxE below 10 is rejected with a localized message before anything is written.
                if (uMaxE < 10)
                {
                    throw (new Exception(LangStr.AO3));
                }

                // The lock keeps these writes from interleaving with other code that locks the
                // same data set object.
                lock (AppGlobals.Stammdaten)
                {
                    AppGlobals.Stammdaten.tblOptions[0].LE_AEOC = bAEOC;
                    AppGlobals.Stammdaten.tblOptions[0].LE_MaxE = uMaxE;
                    AppGlobals.Stammdaten.tblOptions[0].AcceptChanges();
                }
                AppHelpers.SaveSD_BGTask();

                // This is the inverse of the constructor's mapping: index 0 is stored as 0, and
                // index k>0 is stored as k+1, so index 2 is saved as 3 and reads back as index 2.
                AppGlobals.Options.LangID = (byte)cmbLang.SelectedIndex;
                if (AppGlobals.Options.LangID > 0)
                {
                    AppGlobals.Options.LangID++; //da Index 0 für Original eingebaut wird
                }
                CodaBib.GeneralFunctions.SaveSerObj(AppPaths.OptionsDat, AppGlobals.Options, true, false);

                Close();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowExc(ex);
            }
        }




    }
}
