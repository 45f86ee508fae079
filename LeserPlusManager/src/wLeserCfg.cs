/*
 * Edits a reader's tblLeserCfg7Row, which is bound as DataContext, while the reader row feeds the
 * button group. Read and Update each start one background task. The task calls the reader's
 * ucLeser (_LC.LoadCfg or SaveCfg7), waits up to 10 seconds on a reset event, then shows an error
 * or a success dialog. _Task works as a busy flag: button clicks are ignored and closing is
 * cancelled while it is set. Save to DB flags the reader row for writing. Closing otherwise
 * rejects config edits that were not accepted.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LeserPlusManager
{
    /// <summary>
    /// Maintenance of reader setup (manual schedule/single reader).
    /// </summary>
    public partial class wLeserCfg : Window
    {
        CodaBib.dsStammdaten.tblLeserRow _Row; // Reader row
        CodaBib.dsStammdaten.tblLeserCfg7Row _RowC;
        System.Windows.Threading.DispatcherTimer _Timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Value lists for the switch-time combos: the seconds list has the item 0,5 at value 1, so
        /// its values and shown numbers differ by one.
        /// </summary>
        dsTmp.tblStdMinDataTable _SekDT = new dsTmp.tblStdMinDataTable();
        dsTmp.tblStdMinDataTable _MinDT = new dsTmp.tblStdMinDataTable();

        private Task _Task = null;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="pRow"></param>
        public wLeserCfg(CodaBib.dsStammdaten.tblLeserRow pRow)
        {
            // Required to initialize variables
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            // Init instance data
            _Row = pRow;
            _RowC = pRow.tblLeserCfg7Row;

            // Table for sec
            _SekDT.AddtblStdMinRow(0, "0");
            _SekDT.AddtblStdMinRow(1, "0,5");
            // i runs from 0 to 127 as a byte, so there is no overflow. The seconds list gets value
            // i+1 with text i for i from 1 to 126, so value 2 shows "1" and value 127 shows "126".
            // The minutes list gets values 0 to 127 with matching text.
            for (byte i = 0; i <= 127; i++)
            {
                if (i > 0 && i < 127)
                {
                    _SekDT.AddtblStdMinRow((byte)(i + 1), i.ToString());
                }
                _MinDT.AddtblStdMinRow(i, i.ToString());
            }

            cmbSZSek.ItemsSource = _SekDT;
            cmbSZMin.ItemsSource = _MinDT;
            this.DataContext = _RowC;

            this.gBButtons.DataContext = _Row;

            // Timer
            _Timer.Interval = new TimeSpan(0, 0, 1);
            _Timer.Tick += _Timer_Tick;
            // One direct call fills the clock label at once instead of leaving it empty for the
            // first second.
            _Timer_Tick(null, null);
            _Timer.Start(); // Start timer
        }

        private void _Timer_Tick(object sender, EventArgs e)
        {
            lblUhrzeit.Content = DateTime.Now.ToString();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Blocks closing while a read or update task runs, because the task still uses this
            // window's rows and controls.
            e.Cancel = this._Task != null; // Don't close

            if (!e.Cancel)
            {
                _Timer.Stop();
                // Reverts config edits not yet accepted. Values accepted by Update or Save to DB
                // are kept.
                _RowC.RejectChanges();
            }
        }

        private void btnReadLeser_Click(object sender, RoutedEventArgs e)
        {
            if (_Task == null)
            { _Task = Task.Factory.StartNew(() => ReadLeserTask()); }
        }

        private void ReadLeserTask()
        {
            try
            {
                ucLeser rUCLeser = _Row.ucLeserRef as ucLeser;

                // Restet event for load config done
                rUCLeser._MRE_LoadCfgFinished.Reset();

                // The event is reset first, so a signal left from an earlier load cannot satisfy
                // the wait below.
                rUCLeser._LC.LoadCfg();

                if (!rUCLeser._MRE_LoadCfgFinished.Wait(10000))
                {
                    throw new System.Exception(LangStr.UCL3);
                }
                else
                {
                    // Error in load config?
                    if (rUCLeser._ErrOccured != null)
                    {
                        string errText;
                        // Error texts starting with "LGE" are used as keys for LangStr.GetValue;
                        // any other text is shown unchanged.
                        if (rUCLeser._ErrOccured.StartsWith("LGE")) { errText = LangStr.GetValue(rUCLeser._ErrOccured); }
                        else { errText = rUCLeser._ErrOccured; }
                        throw new Exception(errText);
                    }

                    // Update data
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The same row objects are assigned again, so clearing the contexts first
                        // makes every binding re-read the values the load wrote.
                        this.DataContext = null; // Force UI update
                        this.gBButtons.DataContext = null; // Force UI update

                        this.DataContext = _RowC;
                        this.gBButtons.DataContext = _Row;

                        new wVorgangErfolgreich(2).ShowDialog();
                    });
                }
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
            finally { _Task = null; }
        }

        private void btnUpdateLeser_Click(object sender, RoutedEventArgs e)
        {
            if (this._Task == null)
            {
                // Check and accept values
                if (CheckValues())
                {
                    // Accepting first means the values sent to the reader survive a later close,
                    // which calls RejectChanges.
                    _RowC.AcceptChanges();
                    _Task = Task.Factory.StartNew(() => UpdateLeserTask());
                }
            }
        }

        private void UpdateLeserTask()
        {
            try
            {
                ucLeser rUCLeser = _Row.ucLeserRef as ucLeser;
                rUCLeser._MRE_SaveCfgFinished.Reset();
                rUCLeser._LC.SaveCfg7(_RowC.Bit0, _RowC.Bit1, _RowC.Bit2, _RowC.Bit3, _RowC.Bit4, _RowC.Bit5, _RowC.Bit6, _RowC.Bit7, _RowC.Schaltzeit, _RowC.SZSekMin);

                if (!rUCLeser._MRE_SaveCfgFinished.Wait(10000))
                {
                    throw new System.Exception(LangStr.UCL3);
                }
                else
                {
                    // Error in save config?
                    if (rUCLeser._ErrOccured != null)
                    {
                        string errText;
                        if (rUCLeser._ErrOccured.StartsWith("LGE")) { errText = LangStr.GetValue(rUCLeser._ErrOccured); }
                        else { errText = rUCLeser._ErrOccured; }
                        throw new Exception(errText);
                    }

                    Application.Current.Dispatcher.Invoke((Action)(() => new wVorgangErfolgreich(2).ShowDialog()));
                }
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
            finally { _Task = null; }
        }

        private void btnSaveDB_Click(object sender, RoutedEventArgs e)
        {
            if (this._Task == null)
            {
                // Check and accept values
                if (CheckValues())
                {
                    // The reader row is marked for a database write only when the config row
                    // actually changed.
                    if (this._RowC.RowState != System.Data.DataRowState.Unchanged)
                    {
                        this._Row.Update = true;
                        this._Row.AcceptChanges();
                        this._RowC.AcceptChanges();
                    }
                    // Closing right away matters, because Window_Closing rejects any edits that
                    // were not accepted.
                    this.Close(); // Will loose changes if not closed
                }
            }
        }

        private bool CheckValues()
        {
            try
            {
                // Bit5 and Bit6 may not both be set. Schaltzeit must be 1 to 127, the range the
                // combo lists offer.
                if (_RowC.Bit5 & _RowC.Bit6) { throw new System.Exception(LangStr.LC12); }

                if (_RowC.Schaltzeit <= 0 || _RowC.Schaltzeit > 127) { throw new System.Exception(LangStr.LC13); }

                return true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "CheckValues()", MessageBoxButton.OK, MessageBoxImage.Error); }

            return false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs only after the close went through, so never while a reader task is active.
            AppHelpers.SaveSD_BGTask();
        }

        private void cmbSekMin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both combos re-read SelectedValue from the bound row, so each one updates after the
            // row value it is bound to changes.
            cmbSZSek.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
            cmbSZMin.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
        }
    }
}
