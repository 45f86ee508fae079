using System;
using System.Windows;

namespace LeserPlusManager
{
    /// <summary>
    /// Copy configuration data from one reader to another if same readertype.
    /// </summary>
    public partial class wCopyLeserBer : Window
    {
        /// <summary>
        /// One view serves both combos; IsSynchronizedWithCurrentItem is off in the XAML so picking
        /// in one does not move the other.
        /// </summary>
        private System.Data.DataView _DV = new System.Data.DataView(AppGlobals.Stammdaten.tblLeser);

        public wCopyLeserBer()
        {
            // Required to initialize variables
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            // Populate combos
            _DV.Sort = "Bez";
            // Virtual readers are filtered out, so they can be neither source nor destination of a
            // copy.
            _DV.RowFilter = $"Typ <> {Convert.ToByte(CodaBib.eLeserTyp.VIRTUELL)}";
            this.cmbVon.ItemsSource = _DV;
            this.cmbIn.ItemsSource = _DV;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try // Copy
            {
                // Same index in both combos means the same reader, since both share one sorted
                // view; copying onto itself is silently skipped.
                if (this.cmbVon.SelectedIndex >= 0 && this.cmbIn.SelectedIndex >= 0 && this.cmbVon.SelectedIndex != this.cmbIn.SelectedIndex)
                {
                    // If anything selected to copy
                    if (this.cbCopyConfig.IsChecked == true || this.cbCopyTPBer.IsChecked == true)
                    {
                        CodaBib.dsStammdaten.tblLeserRow rVon = AppGlobals.Stammdaten.tblLeser.FindByID((int)this.cmbVon.SelectedValue); // Source row (old)
                        CodaBib.dsStammdaten.tblLeserRow rIn = AppGlobals.Stammdaten.tblLeser.FindByID((int)this.cmbIn.SelectedValue); // Destination row (in)
                        // Datum and J are separate groupings of the reader types: Leser8J_DT
                        // belongs to both, so a pair can match on one check and fail the other.
                        bool bVonIstDatumsLeser = (rVon.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8JA)) || (rVon.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8J_DT));
                        bool bInIstDatumsLeser = (rIn.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8JA)) || (rIn.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8J_DT));
                        bool bVonIstJLeser = (rVon.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8J_ZF)) || (rVon.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8J_DT));
                        bool bInIstJLeser = (rIn.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8J_ZF)) || (rIn.Typ == Convert.ToByte(CodaBib.eLeserTyp.Leser8J_DT));

                        // Both type checks run before any data is touched, so a mismatch never
                        // leaves a half-copied state.
                        if (this.cbCopyTPBer.IsChecked == true && (bInIstDatumsLeser != bVonIstDatumsLeser)) { throw new Exception(LangStr.CLB6); }
                        if (this.cbCopyConfig.IsChecked == true && (bInIstJLeser != bVonIstJLeser)) { throw new Exception(LangStr.CLB7); }

                        // Transponder Berechtigungen
                        if (this.cbCopyTPBer.IsChecked == true)
                        {
                            // Berechtigungen live per transponder person in columns named by each
                            // reader, so every person row is rewritten, not just the reader row.
                            foreach (CodaBib.dsStammdaten.tblTPPersonRow r in AppGlobals.Stammdaten.tblTPPerson)
                            {
                                r[rIn.ColZS_Tbl] = r[rVon.ColZS_Tbl];
                                r[rIn.ColA_Tbl] = r[rVon.ColA_Tbl];
                                // Accepted immediately, so a later RejectChanges elsewhere cannot
                                // undo the copy.
                                r.AcceptChanges();
                            }
                            rIn.AnzTPGesetzt = rVon.AnzTPGesetzt;
                            // Update flags the reader for the application's later DB write; this
                            // dialog itself never writes to the DB.
                            rIn.Update = true;
                            rIn.AcceptChanges();

                            // Transfer to UC
                            System.Windows.Input.ApplicationCommands.CorrectionList.Execute(rIn, (IInputElement)((MainWindow)(Application.Current.MainWindow)).frmTransponder.Content);

                            MessageBox.Show(LangStr.CLB8, String.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        // Reader config
                        if (this.cbCopyConfig.IsChecked == true)
                        {
                            if (bVonIstJLeser)
                            {
                                // Copy each row
                                CodaBib.dsStammdaten.tblLeserCfgJRow rowVon = rVon.tblLeserCfgJRow;
                                CodaBib.dsStammdaten.tblLeserCfgJRow rowNeu = rIn.tblLeserCfgJRow;
                                CopyDataRow(rowVon, rowNeu, false);

                                // Output Parameter
                                CodaBib.dsStammdaten.tblLeserCfgJ_OFRow[] lOFvon = rVon.tblLeserCfgJRow.GettblLeserCfgJ_OFRows();
                                CodaBib.dsStammdaten.tblLeserCfgJ_OFRow[] lOFneu = rIn.tblLeserCfgJRow.GettblLeserCfgJ_OFRows();
                                // Assumes the destination has at least as many output rows as the
                                // source, in the same order; fewer rows throws and lands in the
                                // catch.
                                for (int i = 0; i < lOFvon.Length; i++)
                                {
                                    CopyDataRow(lOFvon[i], lOFneu[i], true);
                                }
                            }
                            else
                            {
                                CodaBib.dsStammdaten.tblLeserCfg7Row rowVon = rVon.tblLeserCfg7Row;
                                CodaBib.dsStammdaten.tblLeserCfg7Row rowNeu = rIn.tblLeserCfg7Row;
                                CopyDataRow(rowVon, rowNeu, false);
                            }
                            rIn.Update = true;
                            rIn.AcceptChanges();
                            MessageBox.Show(LangStr.CLB9, String.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        this.Close(); // DB write by app
                    }
                }
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        /// <summary>
        /// Copies every column except the first (the ID), and with pNrBleibt also except the last (Nr of
        /// an output row). With 6 columns and pNrBleibt, indices 1 to 4 are copied and 0 and 5 kept.
        /// </summary>
        private void CopyDataRow(System.Data.DataRow pVon, System.Data.DataRow pIn, bool pNrBleibt)
        {
            int cnt = pIn.Table.Columns.Count - (pNrBleibt ? 1 : 0);
            for (int i = 1; i < cnt; i++)
            {
                pIn[i] = pVon[i];
            }
            pIn.AcceptChanges(); // else not storable for DB
        }
    }
}
