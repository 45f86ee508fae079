/*
 * Confirmation window that the user cannot close. Closing is cancelled until the timer fires once
 * after pSekToDisplay seconds; the tick stops the timer, sets the flag and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wVorgangErfolgreich.xaml
    /// </summary>
    public partial class wVorgangErfolgreich : Window
    {
        private System.Windows.Threading.DispatcherTimer _Timer;
        private bool _CanClose = false;
        public wVorgangErfolgreich(byte pSekToDisplay)
        {
            InitializeComponent();
            this.Owner = App.Current.MainWindow;

            _Timer = new System.Windows.Threading.DispatcherTimer();
            _Timer.Interval = new TimeSpan(0, 0, pSekToDisplay);
            _Timer.Tick += _Timer_Tick;
            _Timer.Start();
        }

        void _Timer_Tick(object sender, EventArgs e)
        {
            _Timer.Stop();
            _CanClose = true;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close attempt before the tick, including the title bar button, is cancelled.
            e.Cancel = _CanClose == false;
        }
    }
}
