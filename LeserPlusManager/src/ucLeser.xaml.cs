/*
 * Runs one reader tile. It opens a duplex net.tcp session to the gateway, has it detect the reader
 * on its port, and then shows the reader, the transponder in the field, and the relay and button
 * state. Requests go out through _LC, and their results come back later as ISCLeserCOMEvents
 * callbacks on other threads, which reach the controls through UI. Long jobs are tracked by three
 * flags, each counted once in AppGlobals.BGJobRuns. Reading all data chains LoadTP_ZS,
 * LoadTP_ZS_Finished, LoadCfg and LoadCfgFinished. Writing all data waits on reset events set by
 * SaveTP_ZS_Finished, SaveCfgFinished and ErrOccurred. The reader is linked to its tblLeser row by
 * serial number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Online tile of one reader on one COM port of a reader gateway. It talks to the gateway through
    /// ISCLeserCOM; the gateway's callbacks come on WCF threads and reach the UI through the Dispatcher.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class ucLeser : UserControl, ISCLeserCOMEvents
    {
        /// <summary>
        /// The gateway (IP, Port, Bez, Farbe) and its port, both fixed for the tile's lifetime.
        /// </summary>
        private dsStammdaten.tblLGRow _LGRow;
        private dsStammdaten.tblLG_CPRow _CPRow;
        private dsStammdaten.tblLeserRow _LeserRow = null;     // der Leser in der Datenbank (per Seriennummer), sonst null
        /// <summary>
        /// Kept so StopChannelComm can close or abort the session.
        /// </summary>
        private DuplexChannelFactory<ISCLeserCOM> _Factory = null;
        /// <summary>
        /// Both set by OpenDetectFinished; _SerienNr stays null until detection is done, which
        /// keeps Verbunden false.
        /// </summary>
        private eLeserTyp _LeserTyp;
        private string _SerienNr = null;
        /// <summary>
        /// Set by SaveTP_ZS_Finished or ErrOccurred; the write task waits on it.
        /// </summary>
        private ManualResetEventSlim _MRE_SaveTP_ZSFinished = new ManualResetEventSlim();
        private bool _EreignisseHolen = false;   // ein Holen von Ereignissen läuft (in AppGlobals.BGJobRuns gezählt)
        private bool _AllesLesen = false;        // "Alle Daten lesen" läuft: nach LoadTP_ZS noch die Parameter lesen
        private bool _AllesSchreiben = false;    // "Alle Daten schreiben" läuft
        private readonly object _Sperre = new object();   // für die drei Merker: ein Vorgang beginnt und endet je einmal
        /// <summary>
        /// At most one terminal window per tile; reset when it closes.
        /// </summary>
        private wTerminal _Terminal = null;

        /// <summary>
        /// null while there is no session; written by the connect task and cleared by
        /// StopChannelComm.
        /// </summary>
        public ISCLeserCOM _LC = null;
        /// <summary>
        /// Set by LoadCfgFinished7, LoadCfgFinishedJ and ErrOccurred.
        /// </summary>
        public ManualResetEventSlim _MRE_LoadCfgFinished = new ManualResetEventSlim();
        /// <summary>
        /// Set by SaveCfgFinished and ErrOccurred; the write task waits on it.
        /// </summary>
        public ManualResetEventSlim _MRE_SaveCfgFinished = new ManualResetEventSlim();
        public string _ErrOccured = null;        // Fehler des letzten Vorgangs (LGE.. = LangStr-Schlüssel), null = keiner
        /// <summary>
        /// Updated by CurrCT.
        /// </summary>
        public string _CT = string.Empty;        // Transponder im Feld, "" = keiner

        public ucLeser(dsStammdaten.tblLGRow pLGRow, dsStammdaten.tblLG_CPRow pCPRow)
        {
            InitializeComponent();
            _LGRow = pLGRow;
            _CPRow = pCPRow;
            txtPort.Text = _LGRow.Bez + ": " + _CPRow.CP;
            txtBezDP.Text = LangStr.BezeichnungDP;
            txtTypDP.Text = LangStr.TypDP;
            txtTPDP.Text = LangStr.AktTPPersonDP;
            txtRelaisDP.Text = LangStr.RelaisDP;
            txtTasterDP.Text = LangStr.TasterStatusDP;
            btnMenu.Content = LangStr.MenuPPP;
            mnuVerbinden.Header = LangStr.UCLM1;
            mnuTrennen.Header = LangStr.UCLM2;
            mnuEntfernen.Header = LangStr.UCLM3;
            mnuLeserHinzufuegen.Header = LangStr.UCLM4;
            mnuTPHinzufuegen.Header = LangStr.UCLM5;
            mnuTPAuto.Header = LangStr.UCLM6;
            mnuGeheZuTP.Header = LangStr.UCLM7;
            mnuFetchLastEvents.Header = LangStr.UCLM8;
            mnuEventsDT.Header = LangStr.UCLM9;
            mnuAlleEvents.Header = LangStr.UCLM10;
            mnuReadAllData.Header = LangStr.UCLM11;
            mnuWriteAllData.Header = LangStr.UCLM12;
            mnuTerminal.Header = LangStr.UCLM13;
            mnuParameter.Header = LangStr.UCLM14;
            mnuTPDaten.Header = LangStr.UCLM15;
            // An empty or invalid Farbe leaves the default border.
            try { bdRahmen.BorderBrush = (Brush)new BrushConverter().ConvertFromString(_LGRow.Farbe); }
            catch { }
            // The tile connects as soon as it is created.
            Verbinden();
        }

        #region Verbindung
        /// <summary>A new session with the gateway (a session is used once) and OpenAndDetect on the port.</summary>
        private void Verbinden()
        {
            ZeigeStatus(LangStr.UCL1);
            // The endpoint is the gateway's IP and Port with the fixed service path LeserCOM_2211.
            string lvURL = "net.tcp://" + _LGRow.IP + ":" + _LGRow.Port + "/LeserCOM_2211";
            string lvCP = _CPRow.CP;
            // Read on the UI thread before the task starts.
            byte lvAEOC = AppGlobals.Stammdaten.tblOptions[0].LE_AEOC;
            // Connecting runs on a pool thread, so a slow or unreachable gateway does not block
            // the window.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    NetTcpBinding binding = new NetTcpBinding();
                    // All size limits are raised to ten million bytes so that serialized datasets,
                    // such as events, transponders and schemas, fit in one message.
                    binding.MaxBufferPoolSize = 10 * 1000 * 1000L;
                    binding.MaxBufferSize = 10 * 1000 * 1000;
                    binding.MaxReceivedMessageSize = 10 * 1000 * 1000;
                    binding.ReaderQuotas.MaxArrayLength = 10 * 1000 * 1000;
                    binding.ReaderQuotas.MaxBytesPerRead = 10 * 1000 * 1000;
                    binding.ReaderQuotas.MaxNameTableCharCount = 10 * 1000 * 1000;
                    binding.ReaderQuotas.MaxStringContentLength = 10 * 1000 * 1000;
                    binding.Security.Mode = SecurityMode.None;

                    // InstanceContext(this) sends the gateway's callbacks to this tile.
                    _Factory = new DuplexChannelFactory<ISCLeserCOM>(new InstanceContext(this), binding, lvURL);
                    _LC = _Factory.CreateChannel();
                    ((ICommunicationObject)_LC).Faulted += (s, e) => ErrOccurred(LangStr.UCL29);   // ends a running operation
                    // The detection result does not come back from OpenAndDetect but later, as
                    // OpenDetectFinished.
                    _LC.Subscribe();
                    // The second argument, false, asks for a normal session rather than a test.
                    _LC.OpenAndDetect(lvCP, false, lvAEOC);
                }
                catch
                {
                    // Any failure leaves _LC null, so the menu treats the tile as not connected.
                    _LC = null;
                    ZeigeStatus(LangStr.UCL29);
                }
            });
        }

        /// <summary>Ends the session with the gateway; quick, and never throws.</summary>
        public void StopChannelComm()
        {
            // _LC is taken and cleared first, so other code sees no session while it closes, and a
            // second call skips the close.
            ISCLeserCOM lvLC = _LC;
            _LC = null;
            if (lvLC != null)
            {
                try
                {
                    // StopAndClose ends the port on the gateway and Close ends the channel; if
                    // either throws, Abort drops the channel at once.
                    lvLC.StopAndClose();
                    _Factory.Close();
                }
                catch { _Factory.Abort(); }
            }
            // The reader row no longer points at this tile.
            if (_LeserRow != null)
                _LeserRow.ucLeserRef = null;
            ErrOccurred(LangStr.UCL2);      // ends a running operation and shows UCL2
        }
        #endregion

        #region Anzeige
        private void UI(Action pAction)
        {
            // On the UI thread the action runs at once; from callback threads it is queued with
            // BeginInvoke, so a callback never waits for the UI.
            if (Dispatcher.CheckAccess()) pAction();
            else Dispatcher.BeginInvoke(pAction);
        }

        private void ZeigeStatus(string pText)
        {
            UI(() => txtStatus.Text = pText);
        }

        private static string Text(string pKeyOderText)
        {
            // Texts starting with LG are LangStr keys and are looked up; all others, and null,
            // pass through unchanged.
            return (pKeyOderText != null && pKeyOderText.StartsWith("LG")) ? LangStr.GetValue(pKeyOderText) : pKeyOderText;
        }

        /// <summary>Reads what the tile shows from the data again: Bez, and the person of the transponder in the field.</summary>
        private void ZeigeDaten()
        {
            // Everything is read inside UI because callbacks call this method from other threads.
            UI(() =>
            {
                txtBez.Text = (_LeserRow != null) ? _LeserRow.Bez : string.Empty;
                // The type is shown only after detection; cLeserConverter1 turns the enum into its
                // text.
                txtTyp.Text = (_SerienNr != null) ? (string)new cLeserConverter1().Convert(_LeserTyp, typeof(string), null, null) : string.Empty;
                dsStammdaten.tblTPPersonRow lvTP = (_CT == string.Empty) ? null : AppGlobals.Stammdaten.tblTPPerson.FirstOrDefault(x => x.TPNr == _CT);
                // Shows the TPNr, followed by " / " and the person's name when the transponder is
                // known and named.
                txtTP.Text = _CT + ((lvTP != null && !lvTP.IsNameNull()) ? " / " + lvTP.Name : string.Empty);
            });
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            cmMenu.PlacementTarget = btnMenu;
            cmMenu.IsOpen = true;
        }

        /// <summary>Cut with a tblLeserRow: that reader was deleted from the database, so the tile drops its link.</summary>
        private void CommandBinding_CutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (_LeserRow != null && e.Parameter == _LeserRow)
            {
                _LeserRow = null;
                ZeigeDaten();
            }
        }

        /// <summary>CorrectionList with a tblLeserRow (or null for all): its data changed, so the tile shows it again.</summary>
        private void CommandBinding_CLExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null || e.Parameter == _LeserRow)
                ZeigeDaten();
        }
        #endregion

        #region Menü
        private bool Verbunden { get { return _LC != null && _SerienNr != null; } }

        /// <summary>Entries that need the reader's database row or a connection are disabled without them.</summary>
        private void cmMenu_Opened(object sender, RoutedEventArgs e)
        {
            // lvDB is true when the tile is connected and the reader has a database row.
            bool lvDB = Verbunden && _LeserRow != null;
            dsStammdaten.tblTPPersonRow lvTP = AppGlobals.Stammdaten.tblTPPerson.FirstOrDefault(x => x.TPNr == _CT);
            mnuTrennen.IsEnabled = _LC != null;
            mnuLeserHinzufuegen.IsEnabled = Verbunden && _LeserRow == null;
            // Adding a transponder is offered only for one in the field that is not yet in
            // tblTPPerson.
            mnuTPHinzufuegen.IsEnabled = Verbunden && _CT != string.Empty && lvTP == null;
            mnuTPAuto.IsEnabled = Verbunden;
            mnuGeheZuTP.IsEnabled = lvTP != null;
            mnuFetchLastEvents.IsEnabled = Verbunden;
            mnuEventsDT.IsEnabled = Verbunden;
            mnuAlleEvents.IsEnabled = Verbunden;
            mnuTerminal.IsEnabled = Verbunden;
            mnuReadAllData.IsEnabled = lvDB;
            mnuWriteAllData.IsEnabled = lvDB;
            mnuTPDaten.IsEnabled = lvDB;
            // The parameter dialog is offered only for readers that are not J readers.
            mnuParameter.IsEnabled = lvDB && !IstJLeser;
        }

        /// <summary>
        /// A long operation of this reader begins (false: it runs already) or ends (false: it had ended);
        /// counted once in AppGlobals.BGJobRuns.
        /// </summary>
        private bool BGStart(ref bool pLaeuft)
        {
            // The lock makes the test and the set one step, since the UI thread and WCF threads
            // both start and end jobs.
            lock (_Sperre)
            {
                if (pLaeuft) return false;
                pLaeuft = true;
            }
            // The counter is changed on the UI thread.
            UI(() => AppGlobals.BGJobRuns.BGJob_Inc());
            return true;
        }

        private bool BGEnde(ref bool pLaeuft)
        {
            lock (_Sperre)
            {
                // Returns false when the job has already ended, so the normal end and ErrOccurred
                // together count down only once. For example, an error during read-all ends it,
                // and the later AllesGelesen then gets false and shows nothing.
                if (!pLaeuft) return false;
                pLaeuft = false;
            }
            UI(() => AppGlobals.BGJobRuns.BGJob_Dec());
            return true;
        }

        /// <summary>Starts fetching events (HoleLetzte/DT/Alle): counted until EventsReadFinished or ErrOccurred.</summary>
        private void HoleEreignisse(Action<ISCLeserCOM> pHole)
        {
            // A second fetch while one is running is ignored.
            if (!BGStart(ref _EreignisseHolen))
                return;
            _ErrOccured = null;
            try
            {
                // The call only starts the fetch; EventsReadFinished or ErrOccurred ends it.
                pHole(_LC);
            }
            catch
            {
                // A call that throws ends the count here, since no callback will follow.
                BGEnde(ref _EreignisseHolen);
                ZeigeStatus(LangStr.UCL29);
            }
        }

        private void mnuVerbinden_Click(object sender, RoutedEventArgs e)
        {
            // Ends the old session first, since a session is used once.
            StopChannelComm();
            // Clearing _SerienNr and _CT keeps the menu and display in the unconnected state until
            // OpenDetectFinished arrives.
            _SerienNr = null;
            _CT = string.Empty;
            ZeigeDaten();
            Verbinden();
        }

        private void mnuTrennen_Click(object sender, RoutedEventArgs e)
        {
            StopChannelComm();
        }

        private void mnuEntfernen_Click(object sender, RoutedEventArgs e)
        {
            ((pgOnline)((MainWindow)Application.Current.MainWindow).frmOnline.Content).RemoveSingleReader(this, _CPRow);
            AppHelpers.SaveSD_BGTask();
        }

        /// <summary>The connected reader into the database, as Import does it: its row, its config row and its column pair in tblTPPerson.</summary>
        private void mnuLeserHinzufuegen_Click(object sender, RoutedEventArgs e)
        {
            dsStammdaten lvSD = AppGlobals.Stammdaten;
            // AnzLeser is the licence limit on readers in the database.
            if (lvSD.tblLeser.Count >= AppGlobals.Licence.AnzLeser)
            {
                MessageBox.Show(LangStr.ILGM + AppGlobals.Licence.AnzLeser + LangStr.LB_Leser, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            lock (lvSD)
            {
                dsStammdaten.tblLeserRow lvNR = lvSD.tblLeser.NewtblLeserRow();
                lvNR.Bez = _LGRow.Bez + " " + _CPRow.CP;
                lvNR.SerienNr = _SerienNr;
                lvNR.Typ = (int)_LeserTyp;
                // Transponder-Plätze wie die Erkennung im Gateway; J-Leser melden sie mit ihren Parametern (LoadCfgFinishedJ)
                lvNR.AnzTPMax = (_LeserTyp == eLeserTyp.LeserF) ? 100 : (_LeserTyp == eLeserTyp.LeserA) ? 500 : IstJLeser ? 0 : 1000;
                // Nothing is marked for writing yet.
                lvNR.Update = false;
                lvSD.tblLeser.AddtblLeserRow(lvNR);
                // J readers get a tblLeserCfgJ row and all others a tblLeserCfg7 row, both under
                // the reader's ID.
                if (IstJLeser)
                {
                    dsStammdaten.tblLeserCfgJRow lvCfg = lvSD.tblLeserCfgJ.NewtblLeserCfgJRow();
                    lvCfg.ID = lvNR.ID;
                    lvSD.tblLeserCfgJ.AddtblLeserCfgJRow(lvCfg);
                }
                else
                {
                    dsStammdaten.tblLeserCfg7Row lvCfg = lvSD.tblLeserCfg7.NewtblLeserCfg7Row();
                    lvCfg.ID = lvNR.ID;
                    lvSD.tblLeserCfg7.AddtblLeserCfg7Row(lvCfg);
                }
                // Column names come from the new row's ID after it is added. For example, ID 7
                // gives 7_z (schema name, string) and 7_a (access, bool).
                string lvColName = lvNR.ID.ToString() + "_";
                lvSD.tblTPPerson.Columns.Add(lvColName + "z", typeof(string));
                // Each new column is the last one at the moment it is added, and the reader row
                // keeps a reference to it.
                lvNR.ColZS_Tbl = lvSD.tblTPPerson.Columns[lvSD.tblTPPerson.Columns.Count - 1];
                lvSD.tblTPPerson.Columns.Add(lvColName + "a", typeof(bool));
                lvNR.ColA_Tbl = lvSD.tblTPPerson.Columns[lvSD.tblTPPerson.Columns.Count - 1];
                lvSD.AcceptChanges();
                // The row and the tile point at each other, as OpenDetectFinished does for readers
                // found by serial number.
                lvNR.ucLeserRef = this;
                _LeserRow = lvNR;
            }
            AppHelpers.SaveSD_BGTask();
            // CorrectionList tells the transponder page to rebuild its columns for the new reader.
            ApplicationCommands.CorrectionList.Execute(_LeserRow, (IInputElement)((MainWindow)Application.Current.MainWindow).frmTransponder.Content);
            ZeigeDaten();
            try { _LC.LoadCfg(); }      // the config row gets the reader's own values
            catch { ZeigeStatus(LangStr.UCL29); }
        }

        private void mnuTPHinzufuegen_Click(object sender, RoutedEventArgs e)
        {
            if (AppHelpers.TPHinzufuegen(_CT, true) != null)
                ZeigeDaten();
        }

        private void mnuGeheZuTP_Click(object sender, RoutedEventArgs e)
        {
            // pgTransponder selects this row when it becomes visible and then clears TPToSelect.
            AppGlobals.TPToSelect = AppGlobals.Stammdaten.tblTPPerson.FirstOrDefault(x => x.TPNr == _CT);
            NavigationCommands.GoToPage.Execute("TP", this);
        }

        private bool EreignisseErlaubt()
        {
            // Only licences with EreignisseHolenMoeglich may fetch events.
            if (!AppGlobals.Licence.EreignisseHolenMoeglich)
            {
                MessageBox.Show(LangStr.OM2, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        private void mnuEventsDT_Click(object sender, RoutedEventArgs e)
        {
            if (!EreignisseErlaubt() || _LC == null)
                return;
            wVonBis lvW = new wVonBis();
            if (lvW.ShowDialog() != true)
                return;
            if (MessageBox.Show(LangStr.UCL6 + Environment.NewLine + LangStr.UCL7 + Environment.NewLine + LangStr.UCL8 + Environment.NewLine + LangStr.UCL9 + Environment.NewLine + LangStr.UCL10,
                LangStr.UCLM9, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            ZeigeStatus(LangStr.UCL11);
            // From is midnight of its day and To is the last tick of its day, so both days count
            // in full; picking the same day twice fetches exactly that day.
            HoleEreignisse(lc => lc.HoleEreignisseDT(LeserID, lvW.dpVon.SelectedDate.Value.Date, lvW.dpBis.SelectedDate.Value.Date.AddDays(1).AddTicks(-1)));
        }

        private void mnuAlleEvents_Click(object sender, RoutedEventArgs e)
        {
            if (!EreignisseErlaubt() || _LC == null)
                return;
            if (MessageBox.Show(LangStr.UCL6 + Environment.NewLine + LangStr.UCL8 + Environment.NewLine + LangStr.UCL9 + Environment.NewLine + LangStr.UCL10,
                LangStr.UCLM10, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            ZeigeStatus(LangStr.UCL12);
            HoleEreignisse(lc => lc.HoleAlleEreignisse(LeserID));
        }

        /// <summary>Transponders and schemas (LoadTP_ZS), then the parameters (LoadCfg).</summary>
        private void mnuReadAllData_Click(object sender, RoutedEventArgs e)
        {
            if (_LC == null || _LeserRow == null)
                return;
            // Update means the database holds data not yet written to the reader; reading replaces
            // them, so the user must agree.
            if (_LeserRow.Update && MessageBox.Show(LangStr.UCL15 + Environment.NewLine + LangStr.UCL16 + Environment.NewLine + LangStr.UCL17,
                LangStr.UCLM11, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // Ignored while a read-all is already running.
            if (!BGStart(ref _AllesLesen))
                return;
            _ErrOccured = null;
            ZeigeStatus(LangStr.UCL18);
            try
            {
                // Only the first step; LoadTP_ZS_Finished continues with LoadCfg.
                _LC.LoadTP_ZS();
            }
            catch
            {
                BGEnde(ref _AllesLesen);
                ZeigeStatus(LangStr.UCL29);
            }
        }

        private void mnuTerminal_Click(object sender, RoutedEventArgs e)
        {
            // Only one terminal per tile.
            if (_LC == null || _Terminal != null)
                return;
            if (MessageBox.Show(LangStr.UCL27, LangStr.UCLM13, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;
            try
            {
                _Terminal = new wTerminal(_LC);
                // Cleared on close, so the menu can open a new terminal.
                _Terminal.Closed += (s, a) => _Terminal = null;
                _Terminal.Show();
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        private void mnuParameter_Click(object sender, RoutedEventArgs e)
        {
            new wLeserCfg(_LeserRow).ShowDialog();
        }

        private void mnuTPDaten_Click(object sender, RoutedEventArgs e)
        {
            new wTPDaten(_LeserRow).ShowDialog();
        }
        #endregion

        #region Ereignisse
        /// <summary>
        /// Takes events of this reader into pZiel: LeserID, LeserBez and Name filled, events already there
        /// (same reader, TP and time) left out; the live-event list drops its oldest beyond LE_MaxE. UI thread.
        /// </summary>
        private void UebernehmeEreignisse(dsProt.tblEventsDataTable pZiel, dsProt.tblEventsDataTable pNeu)
        {
            // Keys (LeserID|TP|Wann ticks) of the events already in pZiel.
            HashSet<string> lvDa = new HashSet<string>(pZiel.Select(x => x.LeserID + "|" + x.TP + "|" + x.Wann.Ticks));
            foreach (dsProt.tblEventsRow lvR in pNeu)
            {
                dsProt.tblEventsRow lvN = pZiel.NewtblEventsRow();
                // Without a database row the event gets LeserID 0 and the port name as LeserBez.
                lvN.LeserID = (_LeserRow != null) ? _LeserRow.ID : 0;
                lvN.LeserBez = (_LeserRow != null) ? _LeserRow.Bez : _CPRow.CP;
                lvN.TP = lvR.TP;
                lvN.Wann = lvR.Wann;
                lvN.Berechtigung = lvR.Berechtigung;
                lvN.SchaltEreignis = lvR.SchaltEreignis;
                // The name is that of the person assigned when the event is taken.
                dsStammdaten.tblTPPersonRow lvTP = AppGlobals.Stammdaten.tblTPPerson.FirstOrDefault(x => x.TPNr == lvR.TP);
                if (lvTP != null && !lvTP.IsNameNull())
                    lvN.Name = lvTP.Name;
                // HashSet.Add returns false for a key already there, so duplicates within pNeu are
                // left out too.
                if (lvDa.Add(lvN.LeserID + "|" + lvN.TP + "|" + lvN.Wann.Ticks))
                    pZiel.AddtblEventsRow(lvN);
            }
            int lvMax = (pZiel == AppGlobals.LiveEvents_DT) ? AppGlobals.Stammdaten.tblOptions[0].LE_MaxE : int.MaxValue;   // Prot keeps every event
            // Drops the oldest events: 120 rows with LE_MaxE 100 lose the 20 with the earliest
            // Wann. Math.Max keeps Take at 0 when there are fewer rows, as always happens with
            // int.MaxValue.
            foreach (dsProt.tblEventsRow lvR in pZiel.OrderBy(x => x.Wann).Take(Math.Max(0, pZiel.Count - lvMax)).ToList())
                pZiel.Rows.Remove(lvR);
            pZiel.AcceptChanges();
        }

        public void mnuFetchLastEvents_Click(object sender, RoutedEventArgs e)
        {
            if (!EreignisseErlaubt() || _LC == null)
                return;
            ZeigeStatus(LangStr.UCL5);
            HoleEreignisse(lc => lc.HoleLetzteEreignisse(LeserID));
        }
        #endregion

        /// <summary>
        /// 0 when the reader has no database row.
        /// </summary>
        private int LeserID { get { return (_LeserRow != null) ? _LeserRow.ID : 0; } }

        #region Alle Daten schreiben
        /// <summary>
        /// Leser8J_DT is both a date reader and a J reader.
        /// </summary>
        private bool IstDatumsLeser { get { return _LeserTyp == eLeserTyp.Leser8JA || _LeserTyp == eLeserTyp.Leser8J_DT; } }

        private bool IstJLeser { get { return _LeserTyp == eLeserTyp.Leser8J_ZF || _LeserTyp == eLeserTyp.Leser8J_DT; } }

        /// <summary>
        /// The time windows of a schema as the reader takes them: 4, or 2 for the date readers; missing
        /// ones are closed (no day), extra ones are left out.
        /// </summary>
        private static dsStammdaten.tblZeitschema2Row[] Fenster(dsStammdaten.tblZeitschema1Row pZS, int pAnz)
        {
            dsStammdaten.tblZeitschema2Row[] lvAlle = pZS.GettblZeitschema2Rows();
            dsStammdaten.tblZeitschema2Row[] lvF = new dsStammdaten.tblZeitschema2Row[pAnz];   // null = closed
            // Copies at most pAnz windows in GettblZeitschema2Rows order: 3 windows for 4 places
            // leave the last one null, and 6 windows give the first 4.
            Array.Copy(lvAlle, lvF, Math.Min(pAnz, lvAlle.Length));
            return lvF;
        }

        /// <summary>
        /// The 2 date ranges of a date schema; a missing one is null, and SchemaZuDS sends for it the
        /// years from 1 January of this year, 7 years on (FreiJahr). -2 ("Vollzugriff Datum") always has those.
        /// </summary>
        private static dsStammdaten.tblZeitschema3Row[] Bereiche(dsStammdaten.tblZeitschema1Row pZS)
        {
            dsStammdaten.tblZeitschema3Row[] lvAlle = pZS.GettblZeitschema3Rows();
            dsStammdaten.tblZeitschema3Row[] lvB = new dsStammdaten.tblZeitschema3Row[2];
            // For schema -2 both ranges stay null.
            if (pZS.ID == -2)
                return lvB;
            // A schema with one range leaves the second one null.
            Array.Copy(lvAlle, lvB, Math.Min(2, lvAlle.Length));
            return lvB;
        }

        /// <summary>This year as the reader counts it (year ID, 10 = 2010).</summary>
        private static byte FreiJahr { get { return (byte)(DateTime.Now.Year - 2000); } }

        public void mnuWriteAllData_Click(object sender, RoutedEventArgs e)
        {
            if (_LC == null || _LeserRow == null)
                return;
            dsStammdaten.tblLeserRow lvLR = _LeserRow;
            // When more transponders are set than the reader has places, nothing is written.
            if (lvLR.AnzTPGesetzt > lvLR.AnzTPMax)
            {
                MessageBox.Show(LangStr.UCL21 + lvLR.Bez + Environment.NewLine + LangStr.UCL22 + Environment.NewLine + LangStr.UCL23, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The data to send are built under the lock, since a background save may be running.
            dsTP_ZS lvDS = new dsTP_ZS();
            Dictionary<string, int> lvZSID = new Dictionary<string, int>();
            lock (AppGlobals.Stammdaten)
            {
                foreach (dsStammdaten.tblTPPersonRow lvTP in AppGlobals.Stammdaten.tblTPPerson)
                {
                    // Only transponders with access on this reader are sent.
                    if (lvTP.IsNull(lvLR.ColA_Tbl) || !(bool)lvTP[lvLR.ColA_Tbl])
                        continue;
                    string lvName = lvTP.IsNull(lvLR.ColZS_Tbl) ? null : (string)lvTP[lvLR.ColZS_Tbl];
                    // A transponder without a schema name, or with a name no longer in
                    // tblZeitschema1, gets the built-in schema: -2 on date readers and -1 on the
                    // others.
                    dsStammdaten.tblZeitschema1Row lvZS = AppGlobals.Stammdaten.tblZeitschema1.FirstOrDefault(x => x.Bez == lvName)
                        ?? AppGlobals.Stammdaten.tblZeitschema1.FindByID(IstDatumsLeser ? -2 : -1);
                    int lvID;
                    // Each schema goes into the data once, numbered 1, 2 and so on in order of
                    // first use: transponders with schemas A, B, A get IDs 1, 2, 1.
                    if (!lvZSID.TryGetValue(lvZS.Bez, out lvID))
                    {
                        lvID = lvZSID.Count + 1;
                        lvZSID.Add(lvZS.Bez, lvID);
                        // A schema whose years do not fit stops the whole write before anything is
                        // sent; SchemaZuDS has already shown why.
                        if (!SchemaZuDS(lvDS, lvZS, lvID))
                            return;
                    }
                    lvDS.tblTP.AddtblTPRow(lvTP.TPNr, lvID);
                }
            }

            // Counted only after the data are built; if a write is already running, nothing is
            // sent.
            if (!BGStart(ref _AllesSchreiben))
                return;
            _ErrOccured = null;
            ZeigeStatus(LangStr.UCL20);
            // The task waits for the callbacks, so the UI thread is not blocked.
            Task.Factory.StartNew(() =>
            {
                // The finally below ends the count once, however the task ends.
                try
                {
                    // Reset before the request, so only its own finish or an error releases the
                    // wait.
                    _MRE_SaveTP_ZSFinished.Reset();
                    _LC.SaveTP_ZS(GeneralFunctions.ObjToByteArr(lvDS));
                    // Waits up to ten minutes for the transponders; on timeout the UCL3 text
                    // becomes the status.
                    if (!_MRE_SaveTP_ZSFinished.Wait(10 * 60 * 1000))
                        throw new Exception(LangStr.UCL3);
                    // ErrOccurred has already shown the error.
                    if (_ErrOccured != null)
                        return;

                    ZeigeStatus(LangStr.UCL26);
                    _MRE_SaveCfgFinished.Reset();
                    dsStammdaten.tblLeserCfg7Row lvC7 = lvLR.tblLeserCfg7Row;
                    dsStammdaten.tblLeserCfgJRow lvCJ = lvLR.tblLeserCfgJRow;
                    // J readers get SaveCfgJ and the others SaveCfg7; a negative TasterMax or TPZS
                    // is sent as 0.
                    if (IstJLeser && lvCJ != null)
                        _LC.SaveCfgJ(lvCJ.Modus, lvCJ.AnzahlTP, lvCJ.AnzahlEvents, lvCJ.Schaltdauer, (ushort)Math.Max(0, lvCJ.TasterMax), (ushort)Math.Max(0, lvCJ.TPZS),
                            lvCJ.GettblLeserCfgJ_OFRows().Select(x => x.Funktion).ToArray());
                    else if (!IstJLeser && lvC7 != null)
                        _LC.SaveCfg7(lvC7.Bit0, lvC7.Bit1, lvC7.Bit2, lvC7.Bit3, lvC7.Bit4, lvC7.Bit5, lvC7.Bit6, lvC7.Bit7, lvC7.Schaltzeit, lvC7.SZSekMin);
                    else
                        _MRE_SaveCfgFinished.Set();
                    // Waits up to one minute for the parameters; without a config row the event
                    // was set above, so the wait passes at once.
                    if (!_MRE_SaveCfgFinished.Wait(60 * 1000))
                        throw new Exception(LangStr.UCL3);
                    if (_ErrOccured != null)
                        return;

                    UI(() =>
                    {
                        lock (AppGlobals.Stammdaten)
                        {
                            // The reader is marked as written only when both steps succeeded.
                            lvLR.Update = false;
                            lvLR.AcceptChanges();
                        }
                        AppHelpers.SaveSD_BGTask();
                        ZeigeStatus(LangStr.VEA);
                    });
                }
                catch (Exception ex) { ZeigeStatus(ex.Message); }
                finally { BGEnde(ref _AllesSchreiben); }
            });
        }

        /// <summary>Adds a schema under pID to the data for the reader; false (with UCL24/UCL25) when its years do not fit.</summary>
        private bool SchemaZuDS(dsTP_ZS pDS, dsStammdaten.tblZeitschema1Row pZS, int pID)
        {
            // Date readers get two date ranges first; then every schema gets 2 time windows (date
            // readers) or 4 (all others), all under pID.
            if (IstDatumsLeser)
            {
                foreach (dsStammdaten.tblZeitschema3Row r in Bereiche(pZS))
                {
                    dsTP_ZS.tblZeitschema3Row n = pDS.tblZeitschema3.NewtblZeitschema3Row();
                    n.ID = pID;
                    if (r == null)
                    {
                        // no range: 1.1. of this year to 31.12. seven years on
                        n.TagVon = 1;
                        n.MonatVon = 1;
                        // For example, FreiJahr 25 gives 25 | 7<<5 = 25 | 224 = 249.
                        n.JahrVon = (byte)(FreiJahr | (7 << 5));
                        n.TagBis = 31;
                        n.MonatBis = 12;
                    }
                    else
                    {
                        // A range that ends before it starts gives UCL24.
                        if (r.JahrVon > r.JahrBis)
                        {
                            MessageBox.Show(pZS.Bez + LangStr.UCL24, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return false;
                        }
                        // More than 7 years do not fit the 3 bits; for example, year ID 20 to 28
                        // gives UCL25.
                        if (r.JahrBis - r.JahrVon > 7)
                        {
                            MessageBox.Show(pZS.Bez + LangStr.UCL25, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return false;
                        }
                        n.TagVon = r.TagVon;
                        n.MonatVon = r.MonatVon;
                        // the reader keeps the start year (5 bits) and the years up to the end (3 bits) in one byte
                        n.JahrVon = (byte)(r.JahrVon | ((r.JahrBis - r.JahrVon) << 5));
                        n.TagBis = r.TagBis;
                        n.MonatBis = r.MonatBis;
                    }
                    pDS.tblZeitschema3.AddtblZeitschema3Row(n);
                }
            }
            foreach (dsStammdaten.tblZeitschema2Row r in Fenster(pZS, IstDatumsLeser ? 2 : 4))
            {
                dsTP_ZS.tblZeitschema2Row n = pDS.tblZeitschema2.NewtblZeitschema2Row();
                n.ID = pID;
                // A missing window still adds a row with its ID, so the reader always gets 2 or 4
                // windows per schema.
                if (r != null)
                {
                    n.StdVon = r.StdVon;
                    n.MinVon = r.MinVon;
                    n.StdBis = r.StdBis;
                    n.MinBis = r.MinBis;
                    n.Montag = r.Montag;
                    n.Dienstag = r.Dienstag;
                    n.Mittwoch = r.Mittwoch;
                    n.Donnerstag = r.Donnerstag;
                    n.Freitag = r.Freitag;
                    n.Samstag = r.Samstag;
                    n.Sonntag = r.Sonntag;
                }
                pDS.tblZeitschema2.AddtblZeitschema2Row(n);
            }
            return true;
        }
        #endregion

        #region ISCLeserCOMEvents
        public void OpenDetectFinished(eLeserTyp pLeserTyp, string pSerienNr, bool pSupportStatus, byte pCommVersion)
        {
            // Set on the callback thread; a non-null _SerienNr makes the tile count as connected.
            _LeserTyp = pLeserTyp;
            _SerienNr = pSerienNr;
            UI(() =>
            {
                // The database row is found by serial number; if none matches, _LeserRow stays
                // null and the menu then offers to add the reader.
                _LeserRow = AppGlobals.Stammdaten.tblLeser.FirstOrDefault(x => x.SerienNr == pSerienNr);
                if (_LeserRow != null)
                    _LeserRow.ucLeserRef = this;
                // The button state is shown only when the reader supports status.
                txtTaster.Visibility = pSupportStatus ? Visibility.Visible : Visibility.Collapsed;
                txtTasterDP.Visibility = txtTaster.Visibility;
                ZeigeDaten();
                txtStatus.Text = LangStr.UCL28;
            });
        }

        public void CurrCT(string pCT)
        {
            // An empty string means no transponder is in the field.
            _CT = pCT;
            UI(() =>
            {
                // With mnuTPAuto ticked, an unknown transponder in the field is added to
                // tblTPPerson.
                if (mnuTPAuto.IsChecked && _CT != string.Empty && !AppGlobals.Stammdaten.tblTPPerson.Any(x => x.TPNr == _CT))
                    AppHelpers.TPHinzufuegen(_CT, false);
            });
            ZeigeDaten();
        }

        public void CurrStatus(bool pTaster, bool pRelais)
        {
            UI(() =>
            {
                txtTaster.Text = pTaster ? LangStr.Ein : LangStr.Aus;
                txtRelais.Text = pRelais ? LangStr.Ein : LangStr.Aus;
            });
        }

        public void NewLiveEvent(byte[] pRow)
        {
            // Deserialized on the callback thread and merged on the UI thread.
            dsProt.tblEventsDataTable lvDT = (dsProt.tblEventsDataTable)GeneralFunctions.ByteArrToObj(pRow);
            UI(() => UebernehmeEreignisse(AppGlobals.LiveEvents_DT, lvDT));
        }

        public void EventsReadFinished(byte[] pDT)
        {
            dsProt.tblEventsDataTable lvDT = (dsProt.tblEventsDataTable)GeneralFunctions.ByteArrToObj(pDT);
            UI(() =>
            {
                // The merge takes the same Prot lock that the saves take.
                txtStatus.Text = LangStr.UCL13;
                lock (AppGlobals.Prot)
                    UebernehmeEreignisse(AppGlobals.Prot.tblEvents, lvDT);
                txtStatus.Text = LangStr.UCL14;
                // The file is written on a pool thread; the fetch stays counted until it is
                // written.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        lock (AppGlobals.Prot)
                            GeneralFunctions.SaveSerObj(AppPaths.ProtDat, AppGlobals.Prot, true, false);
                        ZeigeStatus(LangStr.VEA);
                    }
                    catch (Exception ex) { ZeigeStatus(ex.Message); }
                    finally { BGEnde(ref _EreignisseHolen); }
                });
            });
        }

        public void LoadTP_ZS_Finished(byte[] pDSTP_ZS)
        {
            dsTP_ZS lvDS = (dsTP_ZS)GeneralFunctions.ByteArrToObj(pDSTP_ZS);
            UI(() =>
            {
                UebernehmeTP_ZS(lvDS);
                // The parameters are read next only during read-all and only while still
                // connected; their callback ends the job.
                if (_AllesLesen && _LC != null)
                {
                    ZeigeStatus(LangStr.UCL19);
                    try
                    {
                        _LC.LoadCfg();
                    }
                    catch
                    {
                        // A failed LoadCfg ends the job here.
                        BGEnde(ref _AllesLesen);
                        ZeigeStatus(LangStr.UCL29);
                    }
                }
            });
        }

        /// <summary>
        /// The transponders and schemas read from the reader become its assignments in tblTPPerson: each
        /// transponder (new ones added) gets access and the name of the schema with the same windows (a new
        /// schema when there is none); transponders not in the reader lose access. UI thread.
        /// </summary>
        private void UebernehmeTP_ZS(dsTP_ZS pDS)
        {
            dsStammdaten.tblLeserRow lvLR = _LeserRow;
            // A reader without a database row takes nothing.
            if (lvLR == null)
                return;
            dsStammdaten lvSD = AppGlobals.Stammdaten;
            lock (lvSD)
            {
                // Schema names are resolved once per schema ID before tblTPPerson changes;
                // SchemaName may add new schemas.
                Dictionary<int, string> lvNamen = new Dictionary<int, string>();
                foreach (dsTP_ZS.tblTPRow lvTP in pDS.tblTP)
                    if (!lvNamen.ContainsKey(lvTP.ZeitschemaID))
                        lvNamen.Add(lvTP.ZeitschemaID, SchemaName(lvSD, lvTP));

                // All access on this reader is cleared first, so transponders not in the reader
                // end up without it.
                foreach (dsStammdaten.tblTPPersonRow r in lvSD.tblTPPerson)
                    r[lvLR.ColA_Tbl] = DBNull.Value;
                int lvAnz = 0;
                foreach (dsTP_ZS.tblTPRow lvTP in pDS.tblTP)
                {
                    dsStammdaten.tblTPPersonRow r = lvSD.tblTPPerson.FirstOrDefault(x => x.TPNr == lvTP.TPNr);
                    if (r == null)
                    {
                        // Beyond the licence's AnzTP, unknown transponders are skipped and not
                        // counted.
                        if (lvSD.tblTPPerson.Count >= AppGlobals.Licence.AnzTP)
                            continue;
                        r = lvSD.tblTPPerson.NewtblTPPersonRow();
                        r.TPNr = lvTP.TPNr;
                        lvSD.tblTPPerson.AddtblTPPersonRow(r);
                    }
                    // Known transponders keep their other columns; only this reader's pair is set.
                    r[lvLR.ColZS_Tbl] = lvNamen[lvTP.ZeitschemaID];
                    r[lvLR.ColA_Tbl] = true;
                    lvAnz++;
                }
                // The count is the number of transponders actually taken; for example, 50 read
                // with 2 skipped gives 48.
                lvLR.AnzTPGesetzt = lvAnz;
                // The database now matches the reader.
                lvLR.Update = false;
                lvSD.AcceptChanges();
            }
            AppHelpers.SaveSD_BGTask();
            // The transponder page rebuilds its columns and view.
            ApplicationCommands.CorrectionList.Execute(lvLR, (IInputElement)((MainWindow)Application.Current.MainWindow).frmTransponder.Content);
        }

        /// <summary>The name of the schema in the data whose windows (and date ranges) equal those of a transponder read from the reader; a new schema if none does.</summary>
        private string SchemaName(dsStammdaten pSD, dsTP_ZS.tblTPRow pTP)
        {
            dsTP_ZS.tblZeitschema2Row[] lvF = pTP.GettblZeitschema2Rows();
            dsTP_ZS.tblZeitschema3Row[] lvB = pTP.GettblZeitschema3Rows();
            // the schema in the reader as text
            List<string> lvSoll = new List<string>();
            foreach (dsTP_ZS.tblZeitschema2Row r in lvF)
                lvSoll.Add(FensterText(r.StdVon, r.MinVon, r.StdBis, r.MinBis, r.Montag, r.Dienstag, r.Mittwoch, r.Donnerstag, r.Freitag, r.Samstag, r.Sonntag));
            foreach (dsTP_ZS.tblZeitschema3Row r in lvB)
                lvSoll.Add(BereichText(r.TagVon, r.MonatVon, r.JahrVon & 0x1F, r.TagBis, r.MonatBis, (r.JahrVon & 0x1F) + (r.JahrVon >> 5)));

            // Only schemas of the type this reader uses are compared.
            byte lvTyp = (byte)(IstDatumsLeser ? eZSTyp.DatumUndZeitfenster : eZSTyp.NurZeitfenster);
            foreach (dsStammdaten.tblZeitschema1Row lvZS in pSD.tblZeitschema1)
            {
                if (lvZS.Typ != lvTyp)
                    continue;
                // each schema of the data as SchemaZuDS sends it
                List<string> lvIst = new List<string>();
                // Each candidate is cut or padded to the reader's window count; a missing window
                // compares as 0:0-0:0/0000000.
                foreach (dsStammdaten.tblZeitschema2Row r in Fenster(lvZS, lvF.Length))
                {
                    if (r == null)
                        lvIst.Add(FensterText(0, 0, 0, 0, new bool[7]));
                    else
                        lvIst.Add(FensterText(r.StdVon, r.MinVon, r.StdBis, r.MinBis, r.Montag, r.Dienstag, r.Mittwoch, r.Donnerstag, r.Freitag, r.Samstag, r.Sonntag));
                }
                // Date ranges are compared only when the reader sent some.
                if (lvB.Length > 0)
                {
                    foreach (dsStammdaten.tblZeitschema3Row r in Bereiche(lvZS))
                    {
                        if (r == null)
                            lvIst.Add(BereichText(1, 1, FreiJahr, 31, 12, FreiJahr + 7));
                        else
                            lvIst.Add(BereichText(r.TagVon, r.MonatVon, r.JahrVon, r.TagBis, r.MonatBis, r.JahrBis));
                    }
                }
                // Order counts, so the same windows in another order give no match; the first
                // match in table order wins.
                if (lvIst.SequenceEqual(lvSoll))
                    return lvZS.Bez;
            }

            // A new schema is named after the reader and the reader's schema ID, for example <Bez>
            // 3, with apostrophes appended until the name is free.
            string lvName = (_LeserRow.Bez ?? string.Empty) + " " + pTP.ZeitschemaID;
            while (pSD.tblZeitschema1.Any(x => x.Bez == lvName))
                lvName += "'";
            // The new schema gets the windows and ranges as read, with the years decoded as in
            // lvSoll.
            dsStammdaten.tblZeitschema1Row lvNeu = pSD.tblZeitschema1.AddtblZeitschema1Row(lvName, lvTyp, (byte)eZSSonderFunktion.Keine);
            foreach (dsTP_ZS.tblZeitschema2Row r in lvF)
                pSD.tblZeitschema2.AddtblZeitschema2Row(lvNeu, r.StdVon, r.MinVon, r.StdBis, r.MinBis, r.Montag, r.Dienstag, r.Mittwoch, r.Donnerstag, r.Freitag, r.Samstag, r.Sonntag);
            foreach (dsTP_ZS.tblZeitschema3Row r in lvB)
                pSD.tblZeitschema3.AddtblZeitschema3Row(lvNeu, r.TagVon, r.MonatVon, (byte)(r.JahrVon & 0x1F), r.TagBis, r.MonatBis, (byte)((r.JahrVon & 0x1F) + (r.JahrVon >> 5)));
            return lvName;
        }

        /// <summary>A time window as text, to compare schemas (hours:minutes from-to / Monday..Sunday as 1 or 0).</summary>
        private static string FensterText(byte pStdVon, byte pMinVon, byte pStdBis, byte pMinBis, params bool[] pTage)
        {
            // For example, 8, 0, 17, 30 with Monday to Friday gives 8:0-17:30/1111100.
            string lvText = pStdVon + ":" + pMinVon + "-" + pStdBis + ":" + pMinBis + "/";
            foreach (bool lvTag in pTage)
                lvText += lvTag ? "1" : "0";
            return lvText;
        }

        /// <summary>A date range as text, to compare schemas (years as IDs).</summary>
        private static string BereichText(byte pTagVon, byte pMonatVon, int pJahrVon, byte pTagBis, byte pMonatBis, int pJahrBis)
        {
            // For example, 1.1.24-31.12.27.
            return pTagVon + "." + pMonatVon + "." + pJahrVon + "-" + pTagBis + "." + pMonatBis + "." + pJahrBis;
        }

        public void SaveTP_ZS_Finished()
        {
            // Releases the write task waiting in mnuWriteAllData.
            _MRE_SaveTP_ZSFinished.Set();
        }

        public void LoadCfgFinished7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin)
        {
            // Invoke waits until the values are stored, so whatever waits on _MRE_LoadCfgFinished
            // sees them.
            Dispatcher.Invoke(new Action(() =>
            {
                // Without a database row the values are not kept, but the wait is still released.
                if (_LeserRow == null) return;
                lock (AppGlobals.Stammdaten)
                {
                    dsStammdaten.tblLeserCfg7Row r = _LeserRow.tblLeserCfg7Row;
                    // A missing config row is created.
                    if (r == null)
                    {
                        r = AppGlobals.Stammdaten.tblLeserCfg7.NewtblLeserCfg7Row();
                        r.ID = _LeserRow.ID;
                        AppGlobals.Stammdaten.tblLeserCfg7.AddtblLeserCfg7Row(r);
                    }
                    r.Bit0 = pBit0;
                    r.Bit1 = pBit1;
                    r.Bit2 = pBit2;
                    r.Bit3 = pBit3;
                    r.Bit4 = pBit4;
                    r.Bit5 = pBit5;
                    r.Bit6 = pBit6;
                    r.Bit7 = pBit7;
                    r.Schaltzeit = pSchaltzeit;
                    r.SZSekMin = pSekMin;
                    r.AcceptChanges();
                }
            }));
            // A successful finish clears an earlier error.
            _ErrOccured = null;
            _MRE_LoadCfgFinished.Set();
            // Ends read-all if it is running; after the LoadCfg from adding a reader no job is
            // running and nothing is shown.
            AllesGelesen();
        }

        public void LoadCfgFinishedJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, int pTasterMax, int pTPZS, byte[] pOUTFunc)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (_LeserRow == null) return;
                lock (AppGlobals.Stammdaten)
                {
                    dsStammdaten.tblLeserCfgJRow r = _LeserRow.tblLeserCfgJRow;
                    if (r == null)
                    {
                        r = AppGlobals.Stammdaten.tblLeserCfgJ.NewtblLeserCfgJRow();
                        r.ID = _LeserRow.ID;
                        AppGlobals.Stammdaten.tblLeserCfgJ.AddtblLeserCfgJRow(r);
                    }
                    r.Modus = pModus;
                    r.AnzahlTP = pAnzahlTP;
                    r.AnzahlEvents = pAnzahlEvents;
                    r.Schaltdauer = pSchaltdauer;
                    r.TasterMax = pTasterMax;
                    r.TPZS = pTPZS;
                    // The output functions are replaced: the old rows are deleted, then one row is
                    // added per byte with its index, so three bytes give indexes 0, 1 and 2.
                    foreach (dsStammdaten.tblLeserCfgJ_OFRow lvOF in r.GettblLeserCfgJ_OFRows())
                        lvOF.Delete();
                    for (int i = 0; i < pOUTFunc.Length; i++)
                        AppGlobals.Stammdaten.tblLeserCfgJ_OF.AddtblLeserCfgJ_OFRow(r, pOUTFunc[i], (byte)i);
                    // A J reader's transponder places are the AnzahlTP it reports.
                    _LeserRow.AnzTPMax = pAnzahlTP;
                    // AcceptChanges also removes the deleted output rows.
                    AppGlobals.Stammdaten.AcceptChanges();
                }
            }));
            _ErrOccured = null;
            _MRE_LoadCfgFinished.Set();
            AllesGelesen();
        }

        /// <summary>The last step of "read all data" is done.</summary>
        private void AllesGelesen()
        {
            if (BGEnde(ref _AllesLesen))
                ZeigeStatus(LangStr.VEA);
        }

        public void SaveCfgFinished()
        {
            _ErrOccured = null;
            _MRE_SaveCfgFinished.Set();
        }

        public void ErrOccurred(string pErr)
        {
            _ErrOccured = pErr;
            // All three events are set, so whatever is waiting wakes and finds _ErrOccured.
            _MRE_LoadCfgFinished.Set();
            _MRE_SaveCfgFinished.Set();
            _MRE_SaveTP_ZSFinished.Set();
            BGEnde(ref _EreignisseHolen);      // write-all ends in its own task
            BGEnde(ref _AllesLesen);
            // pErr may be a LangStr key, so it goes through Text.
            ZeigeStatus(Text(pErr));
        }

        public void InitProgress(double pMax)
        {
            UI(() =>
            {
                // The bar restarts at 0 with the gateway's maximum.
                pbFortschritt.Maximum = pMax;
                pbFortschritt.Value = 0;
            });
        }

        public void SetProgress(double pValue)
        {
            UI(() => pbFortschritt.Value = pValue);
        }

        public void SetStatusText(string pStatus)
        {
            ZeigeStatus(Text(pStatus));
        }

        public bool StillAlive()
        {
            return true;
        }

        public void TestFinished()
        {
            // only after OpenAndDetect(.., pNurTest: true), which the tile does not use
        }

        public void TerminalReceived(string pLine)
        {
            // Copied first, so a close that clears _Terminal in between does not matter.
            wTerminal lvT = _Terminal;
            if (lvT != null)
                UI(() => lvT.Zeile(pLine));
        }
        #endregion
    }
}
