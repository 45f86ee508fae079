/*
 * Checks a web server for a newer program version and, on request, downloads and starts the
 * matching installer and then ends the process. Both steps run on background tasks and touch the
 * window only through Dispatcher.Invoke. The check stores the two installer addresses in fields
 * that the update step later reads, so the update button is enabled only after a check has found a
 * newer version. While either task runs, _Task is non-null and the window refuses to close.
 */
using CodaBib;
using System;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Net;
using System.Diagnostics;
using System.IO;
using ci = System.Globalization.CultureInfo;

namespace LeserPlusManager
{
    public partial class wUpdateCheck : Window
    {
        /// <summary>
        /// Set when a task is started and cleared in that task's finally block; Window_Closing
        /// reads it.
        /// </summary>
        private Task _Task;

        public wUpdateCheck()
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            lblIhreVersion.Content = CodaBib.GeneralFunctions.AssemblyVersion;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            btnUpdate.IsEnabled = false;
            ucProgressBar1.IsIndeterminate = true;
            _Task = Task.Factory.StartNew(() => Task_CheckVersion());
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Task_CheckVersion()
        {
            try
            {
                WebClient lvClient = new WebClient();
                // A null proxy makes WebClient connect directly instead of through the system
                // proxy.
                lvClient.Proxy = null;
                string lvChangeLogDownloaded = lvClient.DownloadString("https://updates.example/lpm/changelog.txt");
                string lvVersionInfo = lvClient.DownloadString("https://updates.example/lpm/version.txt");
                string[] lvLS = lvVersionInfo.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (lvLS.Length < 3)
                    throw new Exception(LangStr.UC4);

                Dispatcher.Invoke(new Action(() =>
                {
                    lblCurrVersion.Content = lvLS[0];
                    lblCurrVersion.Foreground = Brushes.Black;
                }));

                // Only when the published version is higher are the addresses kept, the update
                // button enabled and the changelog shown; otherwise the up-to-date message is
                // shown.
                if (CodaBib.GeneralFunctions.IsNewVersionHigher(lvLS[0]) == true)
                {
                    _64BitPfad = lvLS[1];
                    _32BitPfad = lvLS[2];

                    Dispatcher.Invoke(new Action(() =>
                    {
                        btnUpdateExecute.IsEnabled = true;
                        lblIhreVersion.Foreground = Brushes.Red;
                        textBox1.Text = lvChangeLogDownloaded;
                    }));
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblIhreVersion.Foreground = Brushes.Lime;
                        textBox1.Text = LangStr.UC5;
                    }));
                }
            }
            catch (Exception exc)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    lblCurrVersion.Content = LangStr.Fehler;
                    lblCurrVersion.Foreground = Brushes.Red;
                    textBox1.Text = exc.Message;
                }));
            }
            finally
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ucProgressBar1.IsIndeterminate = false;
                    // The check button comes back only when no update was offered, so after a
                    // successful find the user goes on with the update button.
                    btnUpdate.IsEnabled = !btnUpdateExecute.IsEnabled;
                }));
                _Task = null;
            }
        }

        private string _64BitPfad;
        private string _32BitPfad;
        private void Task_DoUpdate()
        {
            try
            {
                WebClient lvClient = new WebClient();
                lvClient.Proxy = null;
                // Chooses by the bitness of the operating system, not of the running process.
                string lvDLLoad = Environment.Is64BitOperatingSystem ? _64BitPfad : _32BitPfad;
                string lvTempPath = Path.GetTempPath();
                if (lvTempPath.EndsWith("\\") == false)
                    lvTempPath = lvTempPath + "\\";
                // The installer is saved in the temp folder under the file name taken from its
                // address.
                string lvAusgabePfad = lvTempPath + Path.GetFileName(lvDLLoad);
                // Only an installer from an https address is run, so that it comes from the server itself.
                if (!lvDLLoad.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    throw new Exception(LangStr.UC4);

                lvClient.DownloadFile(lvDLLoad, lvAusgabePfad);
                Process.Start(lvAusgabePfad);

                // Ends the process with exit code 0 right after starting the installer, so nothing
                // after this line in the window runs.
                Environment.Exit(0);
            }
            catch (Exception exc)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // On failure the update button is enabled again, so the download can be
                    // retried.
                    btnUpdateExecute.IsEnabled = true;
                    ucProgressBar1.IsIndeterminate = false;
                    textBox1.Text = exc.Message;
                }));
            }
            finally
            {
                _Task = null;
            }
        }
        private void btnUpdateExecute_Click(object sender, RoutedEventArgs e)
        {
            btnUpdateExecute.IsEnabled = false;
            ucProgressBar1.IsIndeterminate = true;
            _Task = Task.Factory.StartNew(() => Task_DoUpdate());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while a check or update task is still running.
            e.Cancel = _Task != null;
        }
    }
}
