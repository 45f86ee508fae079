/*
 * Lets the user pick a tblZeitschema1 row from the shared master data, listing in comboBox1 only
 * rows whose Typ matches the type given to the constructor. Apply closes with DialogResult true so
 * the caller can read the choice, and Cancel just closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wZSZuordnen.xaml
    /// </summary>
    public partial class wZSZuordnen : Window
    {
        CollectionViewSource _cvs = new CollectionViewSource();

        public byte _NotwTyp = 0xFF;

        public wZSZuordnen(byte pNotwTyp)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            _NotwTyp = pNotwTyp;
            _cvs.Filter += new FilterEventHandler(_cvs_Filter);
            _cvs.Source = AppGlobals.Stammdaten.tblZeitschema1.Rows;
            comboBox1.ItemsSource = _cvs.View;
        }
        private void _cvs_Filter(object sender, FilterEventArgs e)
        {
            var row = e.Item as dsStammdaten.tblZeitschema1Row;
            // For example, with _NotwTyp 1 a row with Typ 2 is hidden, and the filter treats every
            // item as a tblZeitschema1Row.
            e.Accepted = row.Typ == _NotwTyp;
        }        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {   
             this.Close();
        }
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {//GÄTIG !!!
            this.DialogResult = true;
            this.Close();
        }
    }
}
