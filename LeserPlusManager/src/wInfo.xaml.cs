/*
 * Shows the running assembly version, prefixed with "Version", in a dialog owned by the
 * application's main window; OK simply closes it.
 */
using System.Windows;

namespace LeserPlusManager
{
    /// <summary>
    /// Program name and version.
    /// </summary>
    public partial class wInfo : Window
    {
        public wInfo()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            txtVersion.Text = "Version " + CodaBib.GeneralFunctions.AssemblyVersion;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
