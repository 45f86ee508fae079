/*
 * Dialog that closes with DialogResult true only once the typed entry is exactly ten hex digits.
 * It also offers a person combo filtered to rows without a TPNr, and a TP combo. On closing, the
 * TP choice and the cbCopyRights state go into static fields. The next instance restores them, so
 * they persist for the life of the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wAddTP.xaml
    /// </summary>
    public partial class wAddTP : Window
    {
        private static Nullable<bool> _Copy = false;
        private static Object _LastSV;
        CollectionViewSource _cvs = new CollectionViewSource();
        
        public wAddTP()
        {
            InitializeComponent();

            _cvs.Filter += new FilterEventHandler(_cvs_Filter);
            _cvs.Source = AppGlobals.Stammdaten.tblPersonen.Rows;
            this.cmbPersonen.ItemsSource = _cvs.View;
            this.Owner = App.Current.MainWindow;
            this.cmbTP.ItemsSource = AppGlobals.Stammdaten.tblTPPerson;
            if (_LastSV != null)
                this.cmbTP.SelectedValue = _LastSV;
            else if (AppGlobals.Stammdaten.tblTPPerson.Rows.Count > 0)
                this.cmbTP.SelectedIndex = 0;
            this.cbCopyRights.IsChecked = _Copy;
        }

        void _cvs_Filter(object sender, FilterEventArgs e)
        {
            var Row = e.Item as CodaBib.dsStammdaten.tblPersonenRow;
            // Only persons whose TPNr is null appear in cmbPersonen.
            e.Accepted = Row.IsTPNrNull();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (textBox1.Text.Length != 10)
                    throw new Exception(LangStr.ATP1);

                // Parses the text as five two-character hex pairs: "0A1B2C3D4E" passes, while
                // "0A1B2C3DZZ" fails at the pair starting at index 8.
                for (int i = 0; i < 10; i += 2)
                {
                    try
                    {
                        Convert.ToByte(textBox1.Text.Substring(i,2), 16);
                    }
                    catch
                    {
                        // Any parse failure is replaced by one localized message.
                        throw new Exception(LangStr.ATP2);
                    }
                }

                // Only DialogResult is set; the entered text stays in textBox1.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBox1.Focus();
        }

        private void textBox1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnApply_Click(null, null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on cancel as well as apply, so the choices are remembered either way.
            _Copy = cbCopyRights.IsChecked;
            _LastSV = cmbTP.SelectedValue;
        }
    }
}
