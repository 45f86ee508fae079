using System;
using System.Windows;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Terminal to one reader: the gateway passes every line of the reader here while it is open
    /// (TerminalOnOff), and sends what is typed as it is (TerminalSend).
    /// </summary>
    public partial class wTerminal : Window
    {
        private ISCLeserCOM _LC;

        public wTerminal(ISCLeserCOM pLC)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Title = LangStr.UCLM13;
            btnSenden.Content = LangStr.Senden;
            _LC = pLC;
            _LC.TerminalOnOff(true);
        }

        /// <summary>A line received from the reader.</summary>
        public void Zeile(string pLine)
        {
            lbEmpfangen.Items.Add(pLine);
            lbEmpfangen.ScrollIntoView(pLine);
        }

        private void btnSenden_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _LC.TerminalSend(txtSenden.Text);
                lbEmpfangen.Items.Add("> " + txtSenden.Text);
                txtSenden.Clear();
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try { _LC.TerminalOnOff(false); }
            catch { }
        }
    }
}
