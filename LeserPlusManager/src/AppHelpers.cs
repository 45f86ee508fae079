using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CodaBib;

namespace LeserPlusManager
{
    public static class AppHelpers // globale Hilfsfunktionen
    {
        public static void ShowExc(Exception ex)
        {
            MessageBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Saves the Stammdaten in the background, counted in AppGlobals.BGJobRuns; the task ends when the file is written.
        /// </summary>
        public static Task SaveSD_BGTask()
        {
            AppGlobals.BGJobRuns.BGJob_Inc();
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    lock (AppGlobals.Stammdaten)
                    {
                        CodaBib.GeneralFunctions.SaveSerObj(AppPaths.StammdatenDat, AppGlobals.Stammdaten, true, false);
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowExc(ex)));
                }
                finally
                {
                    // counted down on the UI thread, so that a UI thread waiting for this task cannot block it
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => AppGlobals.BGJobRuns.BGJob_Dec()));
                }
            });
        }

        /// <summary>
        /// Adds a transponder to tblTPPerson (reader tile and transponder page). With pDialog, wAddTP (number
        /// preset) lets the user choose a person, who gets it, and a transponder whose rights are copied.
        /// Checks the licence (AnzTP) and that the number is new (TPM2). The new row, or null.
        /// </summary>
        public static dsStammdaten.tblTPPersonRow TPHinzufuegen(string pTPNr, bool pDialog)
        {
            dsStammdaten lvSD = AppGlobals.Stammdaten;
            if (lvSD.tblTPPerson.Count >= AppGlobals.Licence.AnzTP)
            {
                MessageBox.Show(LangStr.ILGM + AppGlobals.Licence.AnzTP + LangStr.LB_TP, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            wAddTP lvW = null;
            if (pDialog)
            {
                lvW = new wAddTP();
                lvW.textBox1.Text = pTPNr ?? string.Empty;
                if (lvW.ShowDialog() != true)
                    return null;
                pTPNr = lvW.textBox1.Text;
            }
            if (lvSD.tblTPPerson.Any(x => x.TPNr == pTPNr))
            {
                if (pDialog)
                    MessageBox.Show(LangStr.TPM2, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return null;
            }

            dsStammdaten.tblTPPersonRow lvNR;
            lock (lvSD)
            {
                lvNR = lvSD.tblTPPerson.NewtblTPPersonRow();
                lvNR.TPNr = pTPNr;
                dsStammdaten.tblPersonenRow lvP = pDialog ? lvW.cmbPersonen.SelectedItem as dsStammdaten.tblPersonenRow : null;
                if (lvP != null)
                {
                    lvNR.Name = lvP.Name;
                    lvP.TPNr = pTPNr;
                }
                lvSD.tblTPPerson.AddtblTPPersonRow(lvNR);

                DataRowView lvVon = pDialog && lvW.cbCopyRights.IsChecked == true ? lvW.cmbTP.SelectedItem as DataRowView : null;
                if (lvVon != null)
                    foreach (dsStammdaten.tblLeserRow lvL in lvSD.tblLeser)
                    {
                        if (lvVon.Row.IsNull(lvL.ColA_Tbl) || !(bool)lvVon.Row[lvL.ColA_Tbl])
                            continue;
                        if (lvL.AnzTPGesetzt >= lvL.AnzTPMax)
                        {
                            MessageBox.Show(lvL.Bez + ": " + LangStr.TPM1, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            continue;
                        }
                        lvNR[lvL.ColZS_Tbl] = lvVon.Row[lvL.ColZS_Tbl];
                        lvNR[lvL.ColA_Tbl] = true;
                        lvL.AnzTPGesetzt += 1;
                        lvL.Update = true;
                    }
                lvSD.AcceptChanges();
            }
            SaveSD_BGTask();
            ApplicationCommands.CorrectionList.Execute(null, (IInputElement)((MainWindow)Application.Current.MainWindow).frmTransponder.Content);
            return lvNR;
        }
    }
}
