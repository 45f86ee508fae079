/*
 * Shows tblPersonen in a grid and lets the user add, rename and delete persons. Names are kept
 * unique by EindeutigerName, both when a cell edit ends and when a person is added. A rename is
 * copied to the transponder with the same TPNr through a ColumnChanged handler, while
 * pgTransponder copies the other way. The shared flag AppGlobals.NameBemerkungChanging stops
 * either copy from triggering the other. Changes go to disk through AppHelpers.SaveSD_BGTask after
 * a delete and whenever the page is left. Every write takes the lock on AppGlobals.Stammdaten that
 * the background save also takes.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// The persons: Name (unique, as Import makes them) and their transponder (read-only).
    /// </summary>
    public partial class pgPersonen : Page
    {
        /// <summary>
        /// Built when the page is created; the grid shows this view directly.
        /// </summary>
        private DataView _DV = new DataView(AppGlobals.Stammdaten.tblPersonen);

        public pgPersonen()
        {
            InitializeComponent();
            dgcTPNr.Header = LangStr.TransponderNr;
            btnLoeschen.Content = LangStr.Loeschen;
            dgPersonen.ItemsSource = _DV;

            // the transponder's name follows the name given to its person
            AppGlobals.Stammdaten.tblPersonen.ColumnChanged += (s, e) =>
            {
                // Only a rename of a person who has a transponder counts, and not while the
                // reverse copy from pgTransponder is running.
                if (e.Column.ColumnName != "Name" || AppGlobals.NameBemerkungChanging || e.Row.IsNull("TPNr")) return;
                dsStammdaten.tblTPPersonRow lvTP = AppGlobals.Stammdaten.tblTPPerson.FirstOrDefault(x => x.TPNr == (string)e.Row["TPNr"]);
                if (lvTP == null) return;
                // The flag is set around the assignment so that pgTransponder's handler, fired by
                // lvTP.Name, does nothing.
                AppGlobals.NameBemerkungChanging = true;
                lvTP.Name = (string)e.Row["Name"];
                lvTP.AcceptChanges();
                AppGlobals.NameBemerkungChanging = false;
            };
        }

        /// <summary>pName, or with a counter from 2 on when another person has it ("Meier" -> "Meier2").</summary>
        private static string EindeutigerName(string pName, DataRow pAusser)
        {
            string lvName = pName;
            // The counter is appended to pName each time, not to the last try: with Meier and
            // Meier2 taken, the result is Meier3. pAusser excludes the edited row, so keeping its
            // own name changes nothing.
            for (int lvCount = 2; AppGlobals.Stammdaten.tblPersonen.Any(x => x != pAusser && x.Name == lvName); lvCount++)
                lvName = pName + lvCount.ToString();
            return lvName;
        }

        private void dgPersonen_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit || e.Column != dgcName)
                return;
            TextBox lvTB = (TextBox)e.EditingElement;
            // Rewriting the editor text before the commit makes the binding store the trimmed,
            // unique name.
            lvTB.Text = EindeutigerName(lvTB.Text.Trim(), ((DataRowView)e.Row.Item).Row);
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten lvSD = AppGlobals.Stammdaten;
            // AnzPersonen is the licence limit; at the limit nothing is added.
            if (lvSD.tblPersonen.Count >= AppGlobals.Licence.AnzPersonen)
            {
                MessageBox.Show(LangStr.ILGM + AppGlobals.Licence.AnzPersonen + LangStr.LB_Pers, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The lock keeps a background save from writing the table while the row goes in.
            lock (lvSD)
            {
                dsStammdaten.tblPersonenRow lvNR = lvSD.tblPersonen.NewtblPersonenRow();
                // New persons start as Person, Person2, Person3 and so on.
                lvNR.Name = EindeutigerName("Person", null);
                lvSD.tblPersonen.AddtblPersonenRow(lvNR);
                lvNR.AcceptChanges();
            }
        }

        /// <summary>Deletes the selected person; its transponder row loses the name.</summary>
        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten.tblPersonenRow r = (dgPersonen.SelectedItem is DataRowView) ? (dsStammdaten.tblPersonenRow)((DataRowView)dgPersonen.SelectedItem).Row : null;
            if (r == null || MessageBox.Show(r.Name + ": " + LangStr.Loeschen + "?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            lock (AppGlobals.Stammdaten)
            {
                // The transponder rows stay but lose the name. pgTransponder's handler ignores the
                // DBNull value, so nothing is copied back.
                if (!r.IsTPNrNull())
                    foreach (dsStammdaten.tblTPPersonRow lvTP in AppGlobals.Stammdaten.tblTPPerson.Where(x => x.TPNr == r.TPNr))
                        lvTP["Name"] = System.DBNull.Value;
                r.Delete();
                // AcceptChanges removes the deleted row from the table.
                AppGlobals.Stammdaten.AcceptChanges();
            }
            AppHelpers.SaveSD_BGTask();
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Leaving the page saves the master data in the background.
            if ((bool)e.NewValue) { return; }
            // A pending cell edit is committed first, so the save includes it.
            dgPersonen.CommitEdit(DataGridEditingUnit.Row, true);
            lock (AppGlobals.Stammdaten)
                AppGlobals.Stammdaten.tblPersonen.AcceptChanges();
            AppHelpers.SaveSD_BGTask();
        }
    }
}
