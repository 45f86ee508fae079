/*
 * Assigns rows of tblTPPerson to one tblLeserRow. dataGrid1 lists rows whose per-reader column
 * "[ID_a]" is null or false, and dataGrid2 lists rows where it is true. The two commands write
 * columns pC1 and pC2 on the selected rows, keep the reader's AnzTPGesetzt count in step, and then
 * run CorrectionList with the reader row on the main window's transponder frame content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wLeserTPBer.xaml
    /// </summary>
    public partial class wLeserTPBer : Window
    {
        private dsStammdaten.tblLeserRow _LeserRow;
        /// <summary>
        /// Both views filter the same table, so a row whose flag changes moves between the grids by
        /// itself when pC2 addresses that column.
        /// </summary>
        private DataView _DV1 = new DataView(AppGlobals.Stammdaten.tblTPPerson);
        private DataView _DV2 = new DataView(AppGlobals.Stammdaten.tblTPPerson);
        private DataView _DVZS = new DataView(AppGlobals.Stammdaten.tblZeitschema1);
        private int _TPPersonC1;
        private int _TPPersonC2;

        public wLeserTPBer(dsStammdaten.tblLeserRow pLR,
            int pC1, int pC2)
        {
            InitializeComponent();

            this.Title = pLR.Bez + ": "+LangStr.TTLeserTPBer;
            this.Owner = App.Current.MainWindow;
            _LeserRow = pLR;
            _TPPersonC1 = pC1;
            _TPPersonC2 = pC2;

            // Brackets let the column name start with a digit; for ID 7 the filters become "[7_a]
            // IS NULL OR [7_a] = False" and "[7_a] = True".
            string sColName = $"[{pLR.ID}_a]";

            _DV1.RowFilter = sColName + @" IS NULL OR " + sColName + @" = False";
            _DV2.RowFilter = sColName + @" = True";

            dataGrid1.ItemsSource = _DV1;
            dataGrid2.ItemsSource = _DV2;

            // Leser8JA and Leser8J_DT readers are offered schemes of type DatumUndZeitfenster; all
            // others get NurZeitfenster.
            byte zsTyp = pLR.Typ == (byte)eLeserTyp.Leser8JA || pLR.Typ == (byte)eLeserTyp.Leser8J_DT
                ? (byte)eZSTyp.DatumUndZeitfenster
                : (byte)eZSTyp.NurZeitfenster;

            _DVZS.RowFilter = $"Typ = {zsTyp}";
            comboBox1.ItemsSource = _DVZS;
            if (comboBox1.Items.Count > 0)
                comboBox1.SelectedIndex = 0;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CommandBinding_BBCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Until the window is loaded, CanExecute keeps its default of false.
            if (this.IsLoaded)
                e.CanExecute = dataGrid2.SelectedItems.Count > 0;
        }

        private void CommandBinding_BBExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (dataGrid2.SelectedItems.Count > 0)
            {
                // Counts down because a changed row can drop out of the view and its selection;
                // removing the last item never shifts the indices still to be visited.
                for (int i = dataGrid2.SelectedItems.Count - 1; i >= 0; i--)
                {
                    var TPP = (dsStammdaten.tblTPPersonRow)((DataRowView)dataGrid2.SelectedItems[i]).Row;
                    TPP[_TPPersonC1] = DBNull.Value;
                    TPP[_TPPersonC2] = DBNull.Value;
                    // AcceptChanges leaves the row Unchanged at once.
                    TPP.AcceptChanges();

					//Anz. gesetzter TP+ aktualisieren
					if (_LeserRow.AnzTPGesetzt > 0)
					{
	                    // The count never drops below zero, even if more rows are cleared than it
	                    // records.
	                    _LeserRow.AnzTPGesetzt -= 1;
						_LeserRow.Update = true;
						_LeserRow.AcceptChanges();
					}
                }
            }
            // Runs after every removal, even when nothing was selected.
            ApplicationCommands.CorrectionList.Execute(_LeserRow, (IInputElement)((MainWindow)Application.Current.MainWindow).frmTransponder.Content);
        }

        private void CommandBinding_BFCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.IsLoaded)
                e.CanExecute = dataGrid1.SelectedItems.Count > 0;
        }

        private void CommandBinding_BFExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {

                if (dataGrid1.SelectedItems.Count > 0)
                {
                    for (int i = dataGrid1.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        // Checked before each row. With AnzTPGesetzt 3, AnzTPMax 4 and two rows
                        // selected, one row is assigned, the second throws, and the first stays
                        // assigned.
                        if (_LeserRow.AnzTPGesetzt >= _LeserRow.AnzTPMax)
                            throw new Exception(LangStr.LTBE1);
                        var TPP = (dsStammdaten.tblTPPersonRow)((DataRowView)dataGrid1.SelectedItems[i]).Row;
                        // Stores the chosen time scheme's name, as everywhere else; if nothing is
                        // selected the value is null.
                        TPP[_TPPersonC1] = comboBox1.SelectedValue;
                        TPP[_TPPersonC2] = true;
                        TPP.AcceptChanges();

                        _LeserRow.AnzTPGesetzt += 1;
						_LeserRow.Update = true;
                        _LeserRow.AcceptChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                AppHelpers.ShowExc(exc);
            }
            finally
            {
                // Placed in finally so the correction list also runs after the limit message.
                ApplicationCommands.CorrectionList.Execute(_LeserRow, (IInputElement)((MainWindow)Application.Current.MainWindow).frmTransponder.Content);
            }
        }


    }
}
