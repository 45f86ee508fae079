/*
 * Shows the stored event log from AppGlobals.Prot.tblEvents in a read-only grid, newest first. The
 * user can narrow it to the reader chosen in cmbLeser, delete all events or only the selected
 * ones, and export what the grid currently shows as a semicolon-separated CSV file. Deletions run
 * under a lock on AppGlobals.Prot and are written to AppPaths.ProtDat at once. The export reuses
 * the page's two event converters, so the file holds the same texts as the grid. Fetching new
 * events is handed to the pgOnline page shown in the main window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CodaBib;
using System.IO;
using Microsoft.Win32;

namespace LeserPlusManager
    {
    /// <summary>
    /// Interaction logic for pgEreignisse.xaml
    /// </summary>
    public partial class pgEreignisse : Page
        {
        /// <summary>
        /// Both views are created when the page is constructed, so AppGlobals.Prot and AppGlobals.Stammdaten must
        /// already be loaded by then.
        /// </summary>
        DataView _DV = new DataView(AppGlobals.Prot.tblEvents);
        DataView _DV_tblLeser = new DataView(AppGlobals.Stammdaten.tblLeser);

        cEreignissBerechtigungConverter _EreignissBerechtigungConverter;
        cEreignissSchaltEreignisConverter _EreignissSchaltEreignisConverter;
        /// <summary>
        /// One dialog instance serves the whole page, so later exports start from the file name
        /// chosen last.
        /// </summary>
        SaveFileDialog _SaveDlg = new SaveFileDialog() { Filter = "CSV Dateien (*.csv)|*.csv" };

        public pgEreignisse()
            {
            InitializeComponent();
            DataContext = AppGlobals.BGJobRuns;
            // The Resources indexer looks only in this page's dictionary and yields null for a
            // missing key, while FindResource on the next line also searches parent scopes and
            // throws when nothing is found.
            _EreignissBerechtigungConverter = this.Resources["cEreignissBerechtigungConverter1"] as cEreignissBerechtigungConverter;
            _EreignissSchaltEreignisConverter = this.FindResource("cEreignissSchaltEreignisConverter1") as cEreignissSchaltEreignisConverter;
            _DV_tblLeser.Sort = "Bez";

            // The DataView sorts by Wann; the column's header arrow and the SortDescription below
            // make the grid show and keep the same descending order.
            _DV.Sort = "Wann DESC";
            dataGrid1.ItemsSource = _DV;

            dataGrid1.Columns[3].SortDirection = System.ComponentModel.ListSortDirection.Descending;
            dataGrid1.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Wann", System.ComponentModel.ListSortDirection.Descending));

            cmbLeser.ItemsSource = _DV_tblLeser;
            // Preselecting the first reader lets btnFilter work without a manual choice; with no
            // readers the index stays -1.
            if (cmbLeser.Items.Count > 0)
                cmbLeser.SelectedIndex = 0;
            }


        void mnuDelAll_Click(object sender, RoutedEventArgs e)
            {
            // The lock on AppGlobals.Prot keeps the table from being cleared while other code using the
            // same lock writes to it or saves it.
            lock (AppGlobals.Prot)
                {
                AppGlobals.Prot.tblEvents.Clear();
                // AcceptChanges turns the removed rows into real deletions before the data set is
                // serialised to AppPaths.ProtDat.
                AppGlobals.Prot.AcceptChanges();
                CodaBib.GeneralFunctions.SaveSerObj(AppPaths.ProtDat, AppGlobals.Prot, true, false);
                }
            }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
            {
            // Delete all is offered when any stored event exists, even one hidden by the current
            // filter; delete marked needs a selection in the grid.
            mnuDelAll.IsEnabled = AppGlobals.Prot.tblEvents.Rows.Count > 0;
            mnuDelMarked.IsEnabled = dataGrid1.SelectedItems.Count > 0;
            }

        void mnuDelMarked_Click(object sender, RoutedEventArgs e)
            {
            lock (AppGlobals.Prot)
                {
                // The grid is normally read-only, so deleting is switched on just for the Delete
                // command, which removes the selected rows from tblEvents through the DataView,
                // and switched off again straight after.
                dataGrid1.IsReadOnly = false;
                dataGrid1.CanUserDeleteRows = true;

                ApplicationCommands.Delete.Execute(null, dataGrid1);

                dataGrid1.CanUserDeleteRows = false;
                dataGrid1.IsReadOnly = true;

                AppGlobals.Prot.AcceptChanges();
                CodaBib.GeneralFunctions.SaveSerObj(AppPaths.ProtDat, AppGlobals.Prot, true, false);
                }
            }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
            // Re-reads the grid items each time the page becomes visible; hiding the page does
            // nothing.
            if ((bool)(e.NewValue))
                dataGrid1.Items.Refresh();
            }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
            {
            // Builds a filter such as "LeserID = 7" from the combo's SelectedValue; with nothing
            // selected, the current filter stays as it is.
            if (cmbLeser.SelectedIndex >= 0)
                _DV.RowFilter = "LeserID = " + cmbLeser.SelectedValue.ToString();
            }

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
            {
            _DV.RowFilter = string.Empty;
            }

        private void btnExport_Click(object sender, RoutedEventArgs e)
            {
            // Nothing is written when the grid is empty or the dialog is cancelled.
            if (dataGrid1.Items.Count > 0)
                {
                if (_SaveDlg.ShowDialog().GetValueOrDefault())
                    {
                    try
                        {
                        // FileMode.Create overwrites an existing file; if writing fails, the
                        // exception is shown and a partly written file may remain.
                        using (FileStream stream = new FileStream(_SaveDlg.FileName, FileMode.Create, FileAccess.Write))
                            using (StreamWriter sw = new StreamWriter(stream))
                            {
                            sw.WriteLine("Leser Bezeichnung;Transponder;Name;Wann;Berechtigung;Schalt Ereignis");
                            dsProt.tblEventsRow row;
                            // Walks the grid's items, not the table, so the file follows the
                            // current filter and sort order.
                            foreach (object o in dataGrid1.Items)
                                {
                                row = ((DataRowView)o).Row as dsProt.tblEventsRow;
                                sw.Write(row.LeserBez);
                                sw.Write(';');
                                sw.Write(row.TP);
                                sw.Write(';');
                                // A null Name leaves that field empty between its separators.
                                if (!row.IsNameNull())
                                    sw.Write(row.Name);
                                sw.Write(';');
                                // Uses a fixed day.month.year, 24-hour format that does not depend
                                // on the user's culture.
                                sw.Write(row.Wann.ToString("dd.MM.yyyy HH:mm:ss"));
                                sw.Write(';');
                                // Calls the converters directly, so an unlisted code appears as
                                // LangStr.Unbekannt just as it does in the grid.
                                sw.Write(_EreignissBerechtigungConverter.Convert(row.Berechtigung, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture));
                                sw.Write(';');
                                sw.WriteLine(_EreignissSchaltEreignisConverter.Convert(row.SchaltEreignis, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                        }
                    catch (Exception exc) { AppHelpers.ShowExc(exc); }
                    }
                }
            }

        private void btnHoleNeue_Click(object sender, RoutedEventArgs e)
            {
            // Expects the main window to be a MainWindow whose frmOnline holds a pgOnline;
            // otherwise the casts throw. The null sender and args are forwarded to every reader.
            MainWindow wnd = (MainWindow)Application.Current.MainWindow;
            pgOnline online = (pgOnline)wnd.frmOnline.Content;
            online.mnuAllLeser_ReadNewEvents_Click(null, null);
            }
        }
    }
