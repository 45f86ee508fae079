/*
 * Asks for a date range in a modal dialog owned by the main window, with the whole current year
 * preselected. OK closes with DialogResult true only when the end date is not before the start
 * date; otherwise the LangStr.VB4 text is shown as a warning and the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wVonBis.xaml
    /// </summary>
    public partial class wVonBis : Window
    {
        public wVonBis()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        
            dpVon.SelectedDate = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);   
            dpBis.SelectedDate = new DateTime(DateTime.Now.Year, 12, 31, 0, 0, 0);   
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {   
             this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If either date is cleared, the lifted comparison with null is false, so the
                // range is accepted.
                if (dpBis.SelectedDate < dpVon.SelectedDate)
                    throw new Exception(LangStr.VB4);

                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
