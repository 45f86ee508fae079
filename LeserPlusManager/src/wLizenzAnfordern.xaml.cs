/*
 * Collects a licence request, sends it to the licence server over net.tcp, and keeps it in a local
 * file only after the server accepted it. The constructor fills every label, the hint text and the
 * four tier choices from LangStr. The send handler first checks the required fields, then builds
 * the LincenceRequest from the form and calls Subscribe2 on a fresh channel. If the server is
 * unreachable, throws, or answers false, an error is shown and the dialog stays open with nothing
 * saved. Only a successful call leads to the saved file, the information message and DialogResult
 * true.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Windows;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Requests a licence from the licence server and keeps the request in LicenceRequest.dat.
    /// DialogResult true when the request was sent.
    /// </summary>
    public partial class wLizenzAnfordern : Window
    {
        public wLizenzAnfordern()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Title = LangStr.DM9;
            txtHinweis.Text = LangStr.LA1 + Environment.NewLine + LangStr.LA2 + Environment.NewLine + LangStr.LA3 + Environment.NewLine + LangStr.LA4
                + Environment.NewLine + LangStr.LA5 + Environment.NewLine + LangStr.LA6;
            lblVorname.Content = LangStr.Vorname + " *";
            lblNachname.Content = LangStr.Nachname + " *";
            lblFirma.Content = LangStr.Firma;
            lblTelNr.Content = LangStr.TelNr;
            lbleMail.Content = LangStr.eMail + " *";
            lblLizenzWunsch.Content = LangStr.LizenzWunsch;
            // The four tiers are added in this order and index 0 is preselected, so a tier is
            // selected from the start and SelectedItem can be cast below.
            foreach (string s in new string[] { LangStr.Standard, LangStr.Business, LangStr.Premium, LangStr.Sonderfall })
                cmbLizenzWunsch.Items.Add(s);
            cmbLizenzWunsch.SelectedIndex = 0;
            txtPflicht.Text = LangStr.LA7;
            btnSenden.Content = LangStr.Senden;
            btnCancel.Content = LangStr.Abbrechen;
        }

        private void btnSenden_Click(object sender, RoutedEventArgs e)
        {
            // Only first name, last name and e-mail are required. Input made only of whitespace
            // counts as empty, and the warning reuses the LA7 text shown under the form.
            if (txtVorname.Text.Trim() == string.Empty || txtNachname.Text.Trim() == string.Empty || txteMail.Text.Trim() == string.Empty)
            {
                MessageBox.Show(LangStr.LA7, string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            LincenceRequest lvLR = new LincenceRequest();
            // FillElements runs before the form values are copied in. Rechnername, Benutzer and
            // Betriebssystem, passed separately to the server below, are not set in this method.
            lvLR.FillElements();
            lvLR.Vorname = txtVorname.Text.Trim();
            lvLR.Nachname = txtNachname.Text.Trim();
            lvLR.Firma = txtFirma.Text.Trim();
            lvLR.TelNr = txtTelNr.Text.Trim();
            lvLR.eMail = txteMail.Text.Trim();
            lvLR.LizenzWunsch = (string)cmbLizenzWunsch.SelectedItem;

            try
            {
                NetTcpBinding lBi = new NetTcpBinding();
                lBi.Security.Mode = SecurityMode.None;
                ChannelFactory<ISCLizenzRequestCOM> lFabr = new ChannelFactory<ISCLizenzRequestCOM>(lBi,
                    "net.tcp://" + AppGlobals.Stammdaten.tblOptions[0].LizenzServerIP + ":" + AppPaths.LizenzServerRequestPort + "/LizenzRequest");
                ISCLizenzRequestCOM lDasOb = lFabr.CreateChannel();
                // The whole request also travels serialised as bytes. The last argument is the
                // creation time of the Stammdaten file, or DateTime.MinValue when that file does
                // not exist.
                bool lvOK = lDasOb.Subscribe2(GeneralFunctions.ObjToByteArr(lvLR), GeneralFunctions.AssemblyVersion, lvLR.Rechnername,
                    lvLR.Benutzer, lvLR.Betriebssystem, File.Exists(AppPaths.StammdatenDat) ? new FileInfo(AppPaths.StammdatenDat).CreationTime : DateTime.MinValue);
                // The factory is closed only when the call returned. An exception skips this and
                // goes straight to the catch.
                lFabr.Close();
                if (!lvOK)
                {
                    MessageBox.Show(LangStr.LAF1, LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch
            {
                // Any exception from creating the channel or from the call ends up here. Nothing
                // is saved and DialogResult stays unset.
                MessageBox.Show(LangStr.LAF2, LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The send time is stamped only after the server accepted. A failed save is shown but
            // still leads to the success message and DialogResult true.
            lvLR.Uebermittelt = DateTime.Now;
            try { GeneralFunctions.SaveSerObj(AppPaths.LicRequestDat, lvLR, false, false); }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }

            MessageBox.Show(LangStr.LAI1 + Environment.NewLine + LangStr.LAI2 + Environment.NewLine + LangStr.LAI3 + Environment.NewLine + LangStr.LAI4,
                LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }
    }
}
