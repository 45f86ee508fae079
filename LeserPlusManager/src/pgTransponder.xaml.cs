/*
 * Shows tblTPPerson with three fixed columns and, per reader, a read-only schema column and an
 * access check-box column. BaueLeserSpalten rebuilds these whenever a CorrectionList command
 * arrives. Ticking or clearing access updates the reader's AnzTPGesetzt and marks the reader with
 * Update, so the change is written to it later; deleting transponders counts down the same way. A
 * name change is copied to the person with the same TPNr through a ColumnChanged handler, guarded
 * by the NameBemerkungChanging flag shared with pgPersonen. Edits are saved through
 * AppHelpers.SaveSD_BGTask after a delete and when the page is left, always under the lock on
 * AppGlobals.Stammdaten.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// The transponders: TPNr, Name, Bemerkung, and per reader its schema ("&lt;ID&gt;_z") and its access
    /// ("&lt;ID&gt;_a"), headed by the reader's Bez. Access counts the reader's AnzTPGesetzt (up to AnzTPMax).
    /// </summary>
    public partial class pgTransponder : Page
    {
        private DataView _DV = new DataView(AppGlobals.Stammdaten.tblTPPerson);
        /// <summary>
        /// Maps each access column to its reader, so a cell edit finds which reader to count on.
        /// </summary>
        private Dictionary<DataGridColumn, dsStammdaten.tblLeserRow> _ColA = new Dictionary<DataGridColumn, dsStammdaten.tblLeserRow>();
        /// <summary>
        /// One converter instance serves all access columns.
        /// </summary>
        private cTransponderConverter6 _TransponderConverter6 = new cTransponderConverter6();

        public pgTransponder()
        {
            InitializeComponent();
            dgcTPNr.Header = LangStr.TransponderNr;
            dgcName.Header = LangStr.PersonenZuordnung;
            dgcBemerkung.Header = LangStr.Bemerkung;
            btnNeu.Content = LangStr.TPHinzufuegen;
            btnLoeschen.Content = LangStr.Loeschen;
            btnZSZuordnen.Content = LangStr.ZSZ1;
            cmbLeser.ItemsSource = AppGlobals.Stammdaten.tblLeser.DefaultView;
            dgTP.ItemsSource = _DV;
            BaueLeserSpalten();

            // a person's name follows the name given to its transponder
            AppGlobals.Stammdaten.tblTPPerson.ColumnChanged += (s, e) =>
            {
                if (e.Column.ColumnName != "Name" || AppGlobals.NameBemerkungChanging || e.Row.IsNull("TPNr")) return;
                // Only a person whose TPNr matches the edited transponder gets the name.
                dsStammdaten.tblPersonenRow lvP = AppGlobals.Stammdaten.tblPersonen.FirstOrDefault(x => !x.IsTPNrNull() && x.TPNr == (string)e.Row["TPNr"]);
                // A cleared name (DBNull), for example from deleting a person, is not copied back.
                if (lvP == null || e.ProposedValue == null || e.ProposedValue == System.DBNull.Value) return;
                AppGlobals.NameBemerkungChanging = true;
                lvP.Name = (string)e.ProposedValue;
                lvP.AcceptChanges();
                AppGlobals.NameBemerkungChanging = false;
            };
        }

        /// <summary>Per reader (tblLeser order) its schema column and its access column, headed by its Bez.</summary>
        private void BaueLeserSpalten()
        {
            // The first three columns (TPNr, Name, Bemerkung) stay; all reader columns are removed
            // before being added again.
            while (dgTP.Columns.Count > 3)
                dgTP.Columns.RemoveAt(3);
            _ColA.Clear();
            // Columns follow tblLeser order, each reader's schema column before its access column.
            foreach (dsStammdaten.tblLeserRow lvL in AppGlobals.Stammdaten.tblLeser)
            {
                dgTP.Columns.Add(new DataGridTextColumn
                {
                    Header = lvL.Bez + " " + LangStr.ZeitschemaDP,
                    Binding = new Binding("[" + lvL.ColZS_Tbl.ColumnName + "]"),
                    IsReadOnly = true
                });
                // The access binding goes through the shared _TransponderConverter6.
                MyCenteredCheckBoxColumn lvA = new MyCenteredCheckBoxColumn
                {
                    Header = lvL.Bez,
                    Binding = new Binding("[" + lvL.ColA_Tbl.ColumnName + "]") { Converter = _TransponderConverter6 }
                };
                dgTP.Columns.Add(lvA);
                _ColA.Add(lvA, lvL);
            }
        }

        private IEnumerable<dsStammdaten.tblTPPersonRow> Auswahl
        {
            // A list snapshot of the selected rows, taken when the property is read.
            get { return dgTP.SelectedItems.OfType<DataRowView>().Select(x => (dsStammdaten.tblTPPersonRow)x.Row).ToList(); }
        }

        /// <summary>Access set: counted up to AnzTPMax (TPM1 at the limit); cleared: counted down. Either sets the reader's Update.</summary>
        private void dgTP_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            dsStammdaten.tblLeserRow lvL;
            if (e.EditAction != DataGridEditAction.Commit || !_ColA.TryGetValue(e.Column, out lvL))
                return;
            CheckBox lvCB = (CheckBox)e.EditingElement;
            DataRow r = ((DataRowView)e.Row.Item).Row;
            // A DBNull cell counts as no access.
            bool lvAlt = !r.IsNull(lvL.ColA_Tbl) && (bool)r[lvL.ColA_Tbl];
            bool lvNeu = lvCB.IsChecked == true;
            // An edit that leaves the value unchanged does not count.
            if (lvNeu == lvAlt)
                return;
            // For example, with AnzTPMax 100 and 100 already set, the tick is refused and the box
            // is reset to its old value.
            if (lvNeu && lvL.AnzTPGesetzt >= lvL.AnzTPMax)
            {
                MessageBox.Show(LangStr.TPM1, lvL.Bez, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                lvCB.IsChecked = lvAlt;
                return;
            }
            lock (AppGlobals.Stammdaten)
            {
                // Only the counter and Update change here; the cell value itself is written by the
                // grid's commit.
                lvL.AnzTPGesetzt += lvNeu ? 1 : -1;
                // Update marks the reader as having data not yet written to it.
                lvL.Update = true;
                lvL.AcceptChanges();
            }
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            AppHelpers.TPHinzufuegen(string.Empty, true);
        }

        /// <summary>Deletes the selected transponders: their readers count down, their person loses the TPNr.</summary>
        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            List<dsStammdaten.tblTPPersonRow> lvAuswahl = Auswahl.ToList();
            if (lvAuswahl.Count == 0 || MessageBox.Show(LangStr.Loeschen + "?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            dsStammdaten lvSD = AppGlobals.Stammdaten;
            lock (lvSD)
            {
                foreach (dsStammdaten.tblTPPersonRow r in lvAuswahl)
                {
                    // Each reader that had this transponder set loses one from its count and is
                    // marked for writing.
                    foreach (dsStammdaten.tblLeserRow lvL in lvSD.tblLeser)
                        if (!r.IsNull(lvL.ColA_Tbl) && (bool)r[lvL.ColA_Tbl])
                        {
                            lvL.AnzTPGesetzt -= 1;
                            lvL.Update = true;
                        }
                    // Persons stay but lose the TPNr.
                    foreach (dsStammdaten.tblPersonenRow lvP in lvSD.tblPersonen.Where(x => !x.IsTPNrNull() && x.TPNr == r.TPNr))
                        lvP["TPNr"] = System.DBNull.Value;
                    r.Delete();
                }
                // AcceptChanges removes the deleted rows.
                lvSD.AcceptChanges();
            }
            AppHelpers.SaveSD_BGTask();
        }

        /// <summary>A schema of the type the chosen reader needs (date readers: date and time windows) for the selected transponders.</summary>
        private void btnZSZuordnen_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten.tblLeserRow lvL = (cmbLeser.SelectedItem is DataRowView) ? (dsStammdaten.tblLeserRow)((DataRowView)cmbLeser.SelectedItem).Row : null;
            List<dsStammdaten.tblTPPersonRow> lvAuswahl = Auswahl.ToList();
            if (lvL == null || lvAuswahl.Count == 0)
                return;
            // Date readers need a DatumUndZeitfenster schema, all others a NurZeitfenster schema.
            bool lvDatum = lvL.Typ == (int)eLeserTyp.Leser8JA || lvL.Typ == (int)eLeserTyp.Leser8J_DT;
            wZSZuordnen lvW = new wZSZuordnen((byte)(lvDatum ? eZSTyp.DatumUndZeitfenster : eZSTyp.NurZeitfenster));
            if (lvW.ShowDialog() != true || lvW.comboBox1.SelectedItem == null)
                return;
            // The schema is stored by its Bez, which ucLeser.mnuWriteAllData looks up again when
            // writing.
            string lvBez = ((dsStammdaten.tblZeitschema1Row)lvW.comboBox1.SelectedItem).Bez;
            lock (AppGlobals.Stammdaten)
            {
                foreach (dsStammdaten.tblTPPersonRow r in lvAuswahl)
                    r[lvL.ColZS_Tbl] = lvBez;
                // The reader is marked for writing even when the chosen transponders have no
                // access on it.
                lvL.Update = true;
                AppGlobals.Stammdaten.AcceptChanges();
            }
        }

        /// <summary>CorrectionList with a reader row (or null): its columns, header and counters changed, so they are built again.</summary>
        private void CommandBinding_CLExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BaueLeserSpalten();
            // A new view is needed because the table's columns changed.
            _DV = new DataView(AppGlobals.Stammdaten.tblTPPerson);
            dgTP.ItemsSource = _DV;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // the transponder the reader tile asked for (UCLM7)
                DataRowView lvSel = _DV.Cast<DataRowView>().FirstOrDefault(x => x.Row == AppGlobals.TPToSelect);
                // Reset at once, so a later visit does not select the row again.
                AppGlobals.TPToSelect = null;
                if (lvSel != null)
                {
                    dgTP.SelectedItem = lvSel;
                    dgTP.ScrollIntoView(lvSel);
                }
                return;
            }
            // Leaving the page saves the master data in the background.
            dgTP.CommitEdit(DataGridEditingUnit.Row, true);
            lock (AppGlobals.Stammdaten)
                AppGlobals.Stammdaten.tblTPPerson.AcceptChanges();
            AppHelpers.SaveSD_BGTask();
        }
    }
}
