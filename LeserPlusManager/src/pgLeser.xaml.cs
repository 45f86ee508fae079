using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// The readers in the database: type, Bez (editable), serial number, transponders set and their
    /// maximum, the Update flag; per reader its permissions, copying, parameters, delete.
    /// </summary>
    public partial class pgLeser : Page
    {
        private DataView _DV = new DataView(AppGlobals.Stammdaten.tblLeser);

        public pgLeser()
        {
            InitializeComponent();
            dgcTyp.Header = LangStr.Lesertyp;
            dgcBez.Header = LangStr.Bezeichnung;
            dgcSerienNr.Header = LangStr.Seriennummer;
            dgcUpdate.Header = LangStr.Update;
            btnBerecht.Content = LangStr.Berecht;
            btnBerecht.ToolTip = LangStr.TTLeserTPBer;
            btnKopieren.Content = LangStr.Kopieren;
            btnKopieren.ToolTip = LangStr.TTTPBerCop;
            btnParameter.Content = LangStr.Parameter;
            btnLoeschen.Content = LangStr.Loeschen;
            dgLeser.ItemsSource = _DV;
        }

        private dsStammdaten.tblLeserRow Auswahl
        {
            get { return (dgLeser.SelectedItem is DataRowView) ? (dsStammdaten.tblLeserRow)((DataRowView)dgLeser.SelectedItem).Row : null; }
        }

        private void btnBerecht_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten.tblLeserRow r = Auswahl;
            if (r == null) return;
            DataColumnCollection lvC = AppGlobals.Stammdaten.tblTPPerson.Columns;
            new wLeserTPBer(r, lvC.IndexOf(r.ColZS_Tbl), lvC.IndexOf(r.ColA_Tbl)).ShowDialog();
        }

        private void btnKopieren_Click(object sender, RoutedEventArgs e)
        {
            new wCopyLeserBer().ShowDialog();
        }

        /// <summary>Parameters of the 7-family readers (config in tblLeserCfg7).</summary>
        private void btnParameter_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten.tblLeserRow r = Auswahl;
            if (r != null && r.tblLeserCfg7Row != null)
                new wLeserCfg(r).ShowDialog();
        }

        /// <summary>Deletes the reader with its config rows and its column pair in tblTPPerson; the transponder page and the reader's tile are told.</summary>
        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten.tblLeserRow r = Auswahl;
            if (r == null || MessageBox.Show(r.Bez + ": " + LangStr.Loeschen + "?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            dsStammdaten lvSD = AppGlobals.Stammdaten;
            lock (lvSD)
            {
                if (r.tblLeserCfg7Row != null) r.tblLeserCfg7Row.Delete();
                if (r.tblLeserCfgJRow != null) r.tblLeserCfgJRow.Delete();     // with its output rows
                lvSD.tblTPPerson.Columns.Remove(r.ColZS_Tbl);
                lvSD.tblTPPerson.Columns.Remove(r.ColA_Tbl);
                r.Delete();
                lvSD.AcceptChanges();
            }
            MainWindow lvMW = (MainWindow)Application.Current.MainWindow;
            ApplicationCommands.CorrectionList.Execute(r, (IInputElement)lvMW.frmTransponder.Content);
            ApplicationCommands.Cut.Execute(r, (IInputElement)lvMW.frmOnline.Content);
            AppHelpers.SaveSD_BGTask();
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Leaving the page saves the master data in the background.
            if ((bool)e.NewValue) { return; }
            dgLeser.CommitEdit(DataGridEditingUnit.Row, true);
            lock (AppGlobals.Stammdaten)
                AppGlobals.Stammdaten.tblLeser.AcceptChanges();
            AppHelpers.SaveSD_BGTask();
        }
    }
}
