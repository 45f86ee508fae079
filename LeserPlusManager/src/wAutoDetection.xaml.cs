/*
 * Scans the serial ports reported by a local duplex WCF service and records which ones answer as a
 * reader. A background task asks the service to open and detect a reader on each port, then waits
 * up to 20 seconds for the service's callback. The window itself receives the callbacks:
 * OpenDetectFinished marks a success and TestFinished ends the wait. Log lines are written to the
 * rich text box through the dispatcher. Apply stores the working ports as a new tblLG row with one
 * child tblLG_CP row per port.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CodaBib;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Threading;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for wAutoDetection.xaml
    /// </summary>
    public partial class wAutoDetection : Window, ISCLeserCOMEvents
    {
        /// <summary>
        /// Ports that answered in the last run; it is written by the background task and read by
        /// Apply.
        /// </summary>
        private List<string> _Working = new List<string>();
        private cLeserConverter1 _LeserConverter1 = new cLeserConverter1();
        private Task _Task = null;
        /// <summary>
        /// Set by OpenDetectFinished on the callback thread and read by the task after _MRE is
        /// signalled.
        /// </summary>
        private bool _OpenAndDetected = false;
        private eLeserTyp _LeserTyp;
        private ManualResetEvent _MRE = new ManualResetEvent(false);
        public wAutoDetection()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The _Task check and the disabled buttons prevent a second run from starting. The
        /// continuation re-enables the buttons whether or not AutoDetectTask succeeded.
        /// </summary>
        private void btnAutoDetect_Click(object sender, RoutedEventArgs e)
        {
            if (_Task == null)
            {
                richTextBox1.Document.Blocks.Clear();
                richTextBox1.Document.Blocks.Add(new Paragraph());

                btnCancel.IsEnabled = false;
                btnAutoDetect.IsEnabled = false;
                btnApply.IsEnabled = false;
                progressBar1.IsIndeterminate = true;
                _Task = Task.Factory.StartNew(() => AutoDetectTask()).ContinueWith((Task a) => AfterAutoDetectTask());
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (_Working.Count > 0)
            {
                // The new row's address and port match the endpoint used during detection.
                // AcceptChanges marks each new row as unchanged.
                dsStammdaten.tblLGRow rowLG = AppGlobals.Stammdaten.tblLG.AddtblLGRow("127.0.0.1", 5001, LangStr.AE4, "BlanchedAlmond", true);
                rowLG.AcceptChanges();
                dsStammdaten.tblLG_CPRow rl;
                foreach (string com in _Working)
                {
                    rl = AppGlobals.Stammdaten.tblLG_CP.AddtblLG_CPRow(rowLG, com);
                    rl.AcceptChanges();
                }
                this.DialogResult = true;
            }
            // With no working ports, the dialog closes without setting DialogResult.
            Close();
        }


        private void AfterAutoDetectTask()
        {
            //Verwende AfterAutoDetectTask sowohl bei Erfolg ODER Mißerfolg
            this.Dispatcher.Invoke(() =>
                    {
                        progressBar1.IsIndeterminate = false;
                        btnCancel.IsEnabled = true;
                        btnAutoDetect.IsEnabled = true;
                        btnApply.IsEnabled = true;
                    });
        }

        private void AutoDetectTask()
        {
            DuplexChannelFactory<CodaBib.ISCLeserCOM> channel = null;
            try
            {
                _Working.Clear(); //also bei Mehrfachstart nicht doppelt enthalten

                NetTcpBinding binding = new NetTcpBinding();
                // Raises the message size and reader quotas to 10,000,000 bytes, above WCF's much
                // smaller defaults.
                binding.MaxBufferPoolSize = 10 * 1000 * 1000L;
                binding.MaxBufferSize = 10 * 1000 * 1000;
                binding.MaxReceivedMessageSize = 10 * 1000 * 1000;

                binding.ReaderQuotas.MaxArrayLength = 10 * 1000 * 1000;
                binding.ReaderQuotas.MaxBytesPerRead = 10 * 1000 * 1000;
                binding.ReaderQuotas.MaxNameTableCharCount = 10 * 1000 * 1000;
                binding.ReaderQuotas.MaxStringContentLength = 10 * 1000 * 1000;

                // The service endpoint must use the same security settings, or the channel cannot
                // communicate.
                binding.Security.Mode = SecurityMode.None;
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

                // Wrapping this window in the InstanceContext routes the service's callbacks to
                // the ISCLeserCOMEvents methods below.
                InstanceContext ic = new InstanceContext(this);

                channel = new DuplexChannelFactory<ISCLeserCOM>(ic, binding, "net.tcp://127.0.0.1:5001/LeserCOM_2211");
                ISCLeserCOM proxy = channel.CreateChannel();

                proxy.Subscribe();
                string[] ports = proxy.GetListofAvailableCOMPorts();
                if (ports != null)
                {
                    foreach (string com in ports)
                    {
                        AddLogRow(LangStr.AE8 + com, Brushes.Black);
                        // Resetting the flag and the event before each request keeps a late signal
                        // from the previous port from counting for this one.
                        _OpenAndDetected = false;
                        _MRE.Reset();
                        proxy.OpenAndDetect(com, true, 0);
                        // WaitOne returns false after 20,000 ms, and the port is then skipped
                        // without a log line. A TestFinished without a preceding
                        // OpenDetectFinished also leaves the port out.
                        if (_MRE.WaitOne(1000 * 20))
                        {
                            if (_OpenAndDetected)
                            {
                                _Working.Add(com);
                                // The converter turns the detected reader type enum into its
                                // display text.
                                AddLogRow(com + ": " + _LeserConverter1.Convert(_LeserTyp, typeof(string), null, null) + LangStr.AE7, Brushes.Green);
                            }
                        }

                    }
                }
                proxy.StopAndClose();
                channel.Close();

                AddLogRow("\n" + LangStr.AE5, Brushes.Black);
                AddLogRow(_Working.Count.ToString() + LangStr.AE6, Brushes.Black);
            }
            catch (Exception ex)
            {
                // On failure, the partial list is discarded so Apply adds nothing. The channel is
                // aborted rather than closed.
                _Working.Clear();
                if (channel != null)
                    channel.Abort();
                AddLogRow(ex.Message, Brushes.Red);
            }
            finally
            {
                // Clearing _Task lets a later click start a new run.
                _Task = null;
            }
        }
        private void AddLogRow(string pText, System.Windows.Media.Brush pBrush)
        {
            // The task calls this off the UI thread, so the update is marshalled and the caller
            // blocks until it runs. The empty range at ContentEnd receives the new text, so only
            // that text gets the brush.
            this.Dispatcher.Invoke(() =>
                    {
                        TextRange textRange = new TextRange(
                             richTextBox1.Document.ContentEnd,
                             richTextBox1.Document.ContentEnd
                         );
                        textRange.Text = pText + Environment.NewLine;
                        // Set the text color
                        textRange.ApplyPropertyValue(TextElement.ForegroundProperty, pBrush);

                        richTextBox1.ScrollToEnd();
                    });
        }
        #region ISCLeserCOM
        /// <summary>
        /// Only the reader type is kept; the serial number, status support and communication
        /// version are ignored.
        /// </summary>
        public void OpenDetectFinished(eLeserTyp pLeserTyp, string pSerienNr, bool pSupportStatus, byte pCommVersion)
        {
            _LeserTyp = pLeserTyp;
            _OpenAndDetected = true;
        }

        public void CurrCT(string pCT)
        {
        }

        public void EventsReadFinished(byte[] pDT)
        {
        }

        public void LoadTP_ZS_Finished(byte[] pDSTP_ZS)
        {
        }

        public void SaveTP_ZS_Finished()
        {
        }

        public void LoadCfgFinished7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin)
        {
        }

        public void SaveCfgFinished()
        {
        }

        public void ErrOccurred(string pErr)
        {
        }

        public void InitProgress(double pMax)
        {
        }

        public void SetProgress(double pValue)
        {
        }

        public void SetStatusText(string pStatus)
        {
        }

        /// <summary>
        /// Always reports the client as alive to the service.
        /// </summary>
        public bool StillAlive()
        {
            return (true);
        }

        /// <summary>
        /// Releases the wait in AutoDetectTask for the current port.
        /// </summary>
        public void TestFinished()
        {
            _MRE.Set();
        }

        public void CurrStatus(bool pTaster, bool pRelais)
        {
        }

        public void NewLiveEvent(byte[] pRow)
        {
        }

        public void LoadCfgFinishedJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, int pTasterMax, int pTPZS, byte[] pOUTFunc)
        {
        }

        public void TerminalReceived(string pLine)
        {
        }
        #endregion


    }
}
