/*
 * Reads and writes the expiry settings of a transponder held in a reader's field, using the reader
 * connection of the ucLeser attached to the given row. A one-second timer refreshes a clock label
 * once a minute and polls the control's _CT value to show the current transponder number with its
 * name and remark from tblTPPerson. Reading sends CICT, expects an ACK, then sends LTD and decodes
 * the 35-character answer. Writing validates the inputs, sends CICT, builds an STD frame in the
 * same layout and reads it back with LTD to verify it. The timer is stopped when the window
 * closes.
 */
using System;
using System.Windows;
using CodaBib;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text;
using System.Threading;
using ci = System.Globalization.CultureInfo;

namespace LeserPlusManager
{
    public partial class wTPDaten : Window
    {
        private dsStammdaten.tblLeserRow _Row;
        private ucLeser _UCLeser;
        private DispatcherTimer _Timer = new DispatcherTimer();
        /// <summary>
        /// -1 never equals a real minute, so the first tick always writes the clock label.
        /// </summary>
        private int _LastMinute = -1;
        /// <summary>
        /// ASCII ACK control character; a CICT reply without it aborts reading and writing before
        /// any data command is sent.
        /// </summary>
        private const char ACK = (char)6;

        public wTPDaten(dsStammdaten.tblLeserRow pRow)
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // Runs before _Row is set, so it must touch only the date picker; it presets the
            // expiry to today at 23:59.
            btnHeute_Click(null, null);
            
            _Row = pRow;
            _UCLeser = (ucLeser)_Row.ucLeserRef;

            _Timer.Interval = new TimeSpan(0, 0, 1);
            _Timer.Tick += _Timer_Tick;
            // One tick runs at once so the labels are filled before the first interval ends; it
            // needs _UCLeser, which is set above.
            _Timer_Tick(null, null);
            _Timer.Start();
        }
        #region events
        private void _Timer_Tick(object sender, EventArgs e)
        {
            DateTime lvNow = DateTime.Now;
            // The clock shows minutes only, so the label is rewritten only when the minute
            // changes.
            if (lvNow.Minute != _LastMinute)
            {
                lblUhrzeit.Content = lvNow.ToString("f");
                _LastMinute = lvNow.Minute;
            }
            HandleCT("CT" + _UCLeser._CT);     // the transponder in the field, as the reader answers CT
        }

        private void HandleCT(string pLine)
        {
            // A valid value is "CT" plus a ten-character number; anything else, including an empty
            // _CT, clears the label and its green background.
            if (pLine.Length == 12)
            {
                dsStammdaten.tblTPPersonRow lvRow;
                string lvT = pLine.Substring(2, 10);
                // An unknown number is still shown, just without name or remark.
                lvRow = AppGlobals.Stammdaten.tblTPPerson.FirstOrDefault(x => x.TPNr == lvT);
                if (lvRow != null)
                {
                    if (lvRow.IsNameNull() == false)
                        lvT = lvT + " " + lvRow.Name;
                    if (lvRow.IsBemerkungNull() == false)
                        lvT = lvT + " " + lvRow.Bemerkung;
                }
                lblCurrTP.Content = lvT;
                lblCurrTP.Background = Brushes.Lime;
            }
            else
            {
                lblCurrTP.Content = string.Empty;
                lblCurrTP.Background = Brushes.Transparent;
            }
        }
        private void HandleLTD(string pLine)
        {
            try
            {
                // Layout of the 35 characters, matching what btnWrite_Click sends: three command
                // characters and sixteen zeros, then day, month, two-digit year, hour and minute
                // in two digits each from index 19, the hex flag byte at index 29, and four zeros.
                if (pLine.Length == 35)
                {
                    byte lvB = Convert.ToByte(pLine.Substring(29, 2), 16);
                    // Bit 0x01 of the flag byte is the expiry-active switch; the other bits are
                    // ignored.
                    cbALD_Aktiv.IsChecked = Convert.ToBoolean(lvB & 0x01);

                    try
                    {
                        int lvTag = Convert.ToInt32(pLine.Substring(19, 2));
                        // Zero day and month are raised to 1, so the all-zero date written for an
                        // inactive expiry reads as 01.01.2000 00:00 instead of failing.
                        if (lvTag == 0)
                            lvTag = 1;
                        int lvMonat = Convert.ToInt32(pLine.Substring(21, 2));
                        if (lvMonat == 0)
                            lvMonat = 1;
                        int lvJahr = Convert.ToInt32(pLine.Substring(23, 2)) + 2000;
                        int lvStunde = Convert.ToInt32(pLine.Substring(25, 2));
                        int lvMinute = Convert.ToInt32(pLine.Substring(27, 2));
                        dtpAblaufdatum.Value = new DateTime(lvJahr, lvMonat, lvTag, lvStunde, lvMinute, 0);
                    }
                    catch
                    {
                        // Any other unparsable or invalid date clears the picker rather than
                        // aborting the read.
                        dtpAblaufdatum.Value = null;
                    }

                    new wVorgangErfolgreich(2).ShowDialog();
                }
                else
                {
                    // The wrong-length case is thrown into the surrounding catch, so it ends in
                    // the same message box titled HandleLTD(), with the raw answer appended.
                    throw new Exception(LangStr.TPDE1 + Environment.NewLine +
                                        LangStr.TPDE2 + Environment.NewLine +
                                        LangStr.TPDE3 + pLine);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, nameof(HandleLTD) + "()", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion events

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string lvR = _UCLeser._LC.Send_Wait("CICT");
                if (lvR.Contains(ACK) == false)
                    throw new Exception(LangStr.TPDE99_1 + Environment.NewLine +
                                        LangStr.TPDE99_2);

                lvR = _UCLeser._LC.Send_Wait("LTD");
                HandleLTD(lvR);
            }
            catch (Exception exc)
            {
                AppHelpers.ShowExc(exc);
            }
        }
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An active expiry needs a date that is not already past; an inactive one accepts
                // any picker value, because the date is then written as zeros.
                if (cbALD_Aktiv.IsChecked == true)
                {
                    if (dtpAblaufdatum.Value == null)
                        throw new Exception(LangStr.TPDE10);
                }
                if (dtpAblaufdatum.Value != null)
                {
                    if (cbALD_Aktiv.IsChecked == true)
                    {
                        if (dtpAblaufdatum.Value.GetValueOrDefault() < DateTime.Now)
                            throw new Exception(LangStr.TPDE20);
                    }
                }

                string lvR = _UCLeser._LC.Send_Wait("CICT");
                if (lvR.Contains(ACK) == false)
                    throw new Exception(LangStr.TPDE99_1 + Environment.NewLine +
                                        LangStr.TPDE99_2);

                // Grows to 35 characters: "STD", 16 zeros, 10 date digits, 2 hex flag digits and 4
                // zeros, the length HandleLTD expects.
                StringBuilder lvSB = new StringBuilder("STD", 40);
                lvSB.Append("0000000000000000");
                if (dtpAblaufdatum.Value == null || cbALD_Aktiv.IsChecked != true)
                {
                    lvSB.Append("0000000000");  // 5 byte
                }
                else
                {
                    DateTime lvAD = dtpAblaufdatum.Value.GetValueOrDefault();
                    lvSB.Append(lvAD.Day.ToString("00"));
                    lvSB.Append(lvAD.Month.ToString("00"));
                    // Only two year digits fit, so 2031 is written as "31" and read back by
                    // HandleLTD as 2031; the field holds years 2000 to 2099.
                    int lvJahr = lvAD.Year - 2000;
                    lvSB.Append(lvJahr.ToString("00"));
                    lvSB.Append(lvAD.Hour.ToString("00"));
                    lvSB.Append(lvAD.Minute.ToString("00"));
                }

                byte lvB = 0;
                if (cbALD_Aktiv.IsChecked == true)
                    lvB = (byte)(lvB | 0x01);
                // With the switch on the flag is written as "01", otherwise as "00".
                lvSB.Append(lvB.ToString("X2"));

                lvSB.Append("0000");

                string lvST = lvSB.ToString();
                _UCLeser._LC.Send_Wait(lvST);
                string lvRS = "failed";
                // The answer may not be ready at once, so LTD is repeated up to seven times, 50 ms
                // apart, until a reply longer than ten characters arrives.
                for (int i = 0; i < 7; i++)
                {
                    lvRS = _UCLeser._LC.Send_Wait("LTD");
                    if (lvRS.Length > 10)
                        break;
                    Thread.Sleep(50);
                }

                // Skipping the first character compares everything after the command letter, so an
                // "LTD…" answer matches the sent "STD…" frame exactly when date and flags were
                // stored unchanged.
                if (lvRS.Substring(1) != lvST.Substring(1))
                {
                    throw new Exception(LangStr.TPDE30 + Environment.NewLine +
                                        LangStr.TPDE31);
                }
                new wVorgangErfolgreich(2).ShowDialog();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnHeute_Click(object sender, RoutedEventArgs e)
        {
            dtpAblaufdatum.Value = DateTime.Now.Date.Add(new TimeSpan(23, 59, 0));
        }

        private void btnMorgen_Click(object sender, RoutedEventArgs e)
        {
            // One day plus 23:59 from midnight, so tomorrow at 23:59.
            dtpAblaufdatum.Value = DateTime.Now.Date.Add(new TimeSpan(1, 23, 59, 0));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the timer so it no longer polls the reader after the window has closed.
            _Timer.Stop();
        }
    }
}
