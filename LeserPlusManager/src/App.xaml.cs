/*
 * Starts and ends the program. Start-up runs in a fixed order. First come the handlers for
 * otherwise unhandled exceptions and the single-instance check. Then the options, whose LangID the
 * language load needs, the backup folder, and Stammdaten and Prot. Last comes the licence, whose
 * demo check reads the creation date from Stammdaten, and only then is the main window created.
 * Any failing step shuts the program down before a window exists. Exit writes Stammdaten, Prot and
 * the options back only when loading succeeded, and releases the dongle API only when it was
 * initialised.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Start: one instance, language, backup folder, Stammdaten and Prot, the licence (dongle, licence
    /// file, else the demo dialog), then the main window. Exit: the data and options are saved.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Named mutex owned by the first instance; held in a field so it stays alive as long as
        /// the application.
        /// </summary>
        private Mutex _Mutex;
        /// <summary>
        /// Set once MyInit_MatrixAPI succeeded; Exit releases the dongle API only then.
        /// </summary>
        private bool _DongleAPI = false;
        /// <summary>
        /// True only after LadeDaten succeeded, so Exit never writes a half-loaded or empty state
        /// over the data files, for example when a second instance or a failed load shuts down.
        /// </summary>
        private bool _Geladen = false;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Errors from the UI thread, other threads and unobserved tasks all show the same
            // message; the UI and task ones are marked handled or observed so the program keeps
            // running.
            DispatcherUnhandledException += (s, a) => { ShowUnhandled(a.Exception); a.Handled = true; };
            AppDomain.CurrentDomain.UnhandledException += (s, a) => ShowUnhandled(a.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (s, a) => { ShowUnhandled(a.Exception); a.SetObserved(); };

            if (!e.Args.Contains("/NoInstaceCheck"))   // so startet MainWindow nach einer Rücksicherung neu
            {
                bool lvNeu;
                // lvNeu is false when another process already owns the mutex, and this one then
                // ends before loading anything.
                _Mutex = new Mutex(true, "LeserPlusManager_EineInstanz", out lvNeu);
                if (!lvNeu)
                {
                    Shutdown();
                    return;
                }
            }

            object lvO = null;
            // Missing or unreadable options fall back to new defaults; they must be loaded before
            // LadeSprache, which reads LangID.
            AppGlobals.Options = GeneralFunctions.LoadSerObj(AppPaths.OptionsDat, ref lvO, true, false) ? (cOptions)lvO : new cOptions();
            LadeSprache();

            // A failing folder creation is reported but does not stop start-up.
            try { Directory.CreateDirectory(AppPaths.BackupDir); }
            catch { MessageBox.Show(LangStr.EBDF, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error); }

            // On failure LadeDaten has already shown its message.
            if (!LadeDaten())
            {
                Shutdown();
                return;
            }
            _Geladen = true;

            // Runs after LadeDaten because the demo check reads Stammdaten.tblOptions[0].
            if (!Lizenz())
            {
                Shutdown();
                return;
            }

            MainWindow lvMW = new MainWindow();
            this.MainWindow = lvMW;
            // From here on the program ends when the main window closes.
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            lvMW.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_Geladen)
            {
                try
                {
                    lock (AppGlobals.Stammdaten)    // a background save still running finishes first
                        GeneralFunctions.SaveSerObj(AppPaths.StammdatenDat, AppGlobals.Stammdaten, true, false);
                    lock (AppGlobals.Prot)
                        GeneralFunctions.SaveSerObj(AppPaths.ProtDat, AppGlobals.Prot, true, false);
                    // The options are written without a lock.
                    GeneralFunctions.SaveSerObj(AppPaths.OptionsDat, AppGlobals.Options, true, false);
                }
                catch (Exception ex) { AppHelpers.ShowExc(ex); }
            }
            if (_DongleAPI)
                try { CodaBibC.MyRelease_MatrixAPI(); } catch { }
        }

        private static void ShowUnhandled(Exception ex)
        {
            // ex is null when the AppDomain reports an object that is not an Exception; then only
            // the UACJ text is shown.
            MessageBox.Show(LangStr.UACJ + Environment.NewLine + Environment.NewLine + (ex == null ? string.Empty : ex.Message),
                string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Lang.csv (';' separated, UTF-8): first line "Key;&lt;built-in language&gt;;&lt;language 2&gt;;...", then one line per
        /// LangStr key. The translation columns become LangStr.AvailLang; LangID n (n &gt;= 2) takes the texts of column n.
        /// </summary>
        private static void LadeSprache()
        {
            try
            {
                // Without Lang.csv the built-in texts and an empty AvailLang remain.
                if (!File.Exists(AppPaths.LangCSV)) return;
                string[] lvZeilen = File.ReadAllLines(AppPaths.LangCSV, Encoding.UTF8);
                string[] lvKopf = lvZeilen[0].Split(';');
                // Columns 0 and 1 are the key and the built-in language; each further header cell
                // becomes one selectable language.
                for (int i = 2; i < lvKopf.Length; i++)
                    LangStr.AvailLang.Add(lvKopf[i]);

                int lvSpalte = AppGlobals.Options.LangID;
                // A LangID below 2 or beyond the header keeps the built-in texts; for example,
                // LangID 3 with five header cells reads column 3.
                if (lvSpalte < 2 || lvSpalte >= lvKopf.Length) return;
                foreach (string lvZ in lvZeilen.Skip(1))
                {
                    string[] lvF = lvZ.Split(';');
                    // Rows with too few fields or an empty cell leave that key at its built-in
                    // text.
                    if (lvF.Length > lvSpalte && lvF[lvSpalte] != string.Empty)
                        LangStr.SetValue(lvF[0], lvF[lvSpalte]);
                }
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        /// <summary>Stammdaten and Prot from their files, or new ones when there are none.</summary>
        private static bool LadeDaten()
        {
            object lvO = null;
            if (File.Exists(AppPaths.StammdatenDat))
            {
                // An unreadable file ends the program with FLSD and the backup folder, rather than
                // starting with empty data.
                if (!GeneralFunctions.LoadSerObj(AppPaths.StammdatenDat, ref lvO, true, false))
                {
                    MessageBox.Show(LangStr.FLSD + AppPaths.BackupDir, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                AppGlobals.Stammdaten = (dsStammdaten)lvO;
            }
            else
            {
                // A first start gets new master data with their defaults, accepted so they count
                // as unchanged.
                AppGlobals.Stammdaten = new dsStammdaten();
                GeneralFunctions.SD_ApplyDefaults(AppGlobals.Stammdaten);
                AppGlobals.Stammdaten.AcceptChanges();
            }

            if (File.Exists(AppPaths.ProtDat))
            {
                if (!GeneralFunctions.LoadSerObj(AppPaths.ProtDat, ref lvO, true, false))
                {
                    MessageBox.Show(LangStr.FLEV + AppPaths.BackupDir, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                AppGlobals.Prot = (dsProt)lvO;
            }
            else
            {
                AppGlobals.Prot = new dsProt();
                try { GeneralFunctions.SaveSerObj(AppPaths.ProtDat, AppGlobals.Prot, true, false); }   // a backup right away holds it too
                catch (Exception ex) { AppHelpers.ShowExc(ex); }
            }
            return true;
        }

        /// <summary>AppGlobals.Licence from the dongle, else the licence file, else the demo; false: end the program.</summary>
        private bool Lizenz()
        {
            string lvFehler;
            // The licence file is tried only when the dongle gives none; an error from the file
            // replaces a dongle error in lvFehler.
            Licence lvLic = DongleLizenz(out lvFehler) ?? DateiLizenz(ref lvFehler);
            if (lvLic == null)
            {
                // lvFehler stays null when there is neither a dongle nor a licence file, and then
                // only the demo dialog appears.
                if (lvFehler != null)
                    MessageBox.Show(lvFehler, LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (new wDemo().ShowDialog() != true)
                    return false;
                // The demo ends at the last tick of the 60th day after the day the data were
                // created. For example, data created at any hour of day D give a demo that runs
                // until the end of day D+60.
                DateTime lvEnde = AppGlobals.Stammdaten.tblOptions[0].CreationDate.Date.AddDays(61).AddTicks(-1);
                if (lvEnde < DateTime.Now)      // also when the dialog was left through "Lizenz anfordern"
                {
                    MessageBox.Show(LangStr.Liz1, LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                // The demo has no limit besides its end date; each count is the maximum of its
                // type.
                lvLic = new Licence
                {
                    LicStr = LangStr.Demo, AblaufDatum = lvEnde, EreignisseHolenMoeglich = true,
                    AnzLeserGateways = Byte.MaxValue, AnzLeserGleichzeitigOnline = UInt16.MaxValue, AnzLeser = UInt16.MaxValue,
                    AnzTP = UInt32.MaxValue, AnzPersonen = UInt32.MaxValue, AnzZeitschemas = UInt16.MaxValue
                };
            }
            AppGlobals.Licence = lvLic;
            return true;
        }

        /// <summary>
        /// The licence of a dongle (CodaBibC.dll; without it there is no dongle): all limits open, its first data word
        /// is the expiry date as yyyyMMdd (0 = none).
        /// </summary>
        private Licence DongleLizenz(out string pFehler)
        {
            pFehler = null;
            short lvAnz;
            try
            {
                // Any exception here, including a missing DLL, means no dongle licence and no
                // error text.
                CodaBibC.MyInit_MatrixAPI();
                _DongleAPI = true;
                lvAnz = CodaBibC.MyDongle_Count();
            }
            catch { return null; }     // CodaBibC.dll fehlt: kein Dongle

            // Dongles are numbered from 1; with none the loop is skipped and null comes back
            // without an error.
            for (short lvNr = 1; lvNr <= lvAnz; lvNr++)
            {
                short lvRes = CodaBibC.IsThisMyDongle(1, lvNr);
                // A result other than 10000 is remembered with its code, and the next dongle is
                // tried.
                if (lvRes != 10000)
                {
                    pFehler = LangStr.Liz12 + lvRes;
                    continue;
                }
                // The number of the first matching dongle is kept in AppGlobals.DongleNr.
                AppGlobals.DongleNr = lvNr;
                int lvDatum = 0;
                lvRes = CodaBibC.MyDongle_ReadData(ref lvDatum, 1, lvNr);
                // A failed read (any result other than 1) ends the search with Liz11, and further
                // dongles are not tried.
                if (lvRes != 1)
                {
                    pFehler = LangStr.Liz11 + lvRes;
                    return null;
                }
                DateTime lvAblauf = DateTime.MaxValue;
                // 0 keeps DateTime.MaxValue, so the dongle never expires. A value that is not a
                // valid eight-digit yyyyMMdd, for example 12345, gives Liz10.
                if (lvDatum != 0 && !DateTime.TryParseExact(lvDatum.ToString(), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out lvAblauf))
                {
                    pFehler = LangStr.Liz10;
                    return null;
                }
                // The parsed date is midnight at the start of that day, so the dongle counts as
                // expired from the beginning of its expiry day.
                if (lvAblauf < DateTime.Now)
                {
                    pFehler = LangStr.Liz7;
                    return null;
                }
                return new Licence
                {
                    HatDongle = true, LicStr = LangStr.Dongle, AblaufDatum = lvAblauf, EreignisseHolenMoeglich = true,
                    AnzLeserGateways = Byte.MaxValue, AnzLeserGleichzeitigOnline = UInt16.MaxValue, AnzLeser = UInt16.MaxValue,
                    AnzTP = UInt32.MaxValue, AnzPersonen = UInt32.MaxValue, AnzZeitschemas = UInt16.MaxValue
                };
            }
            return null;
        }

        /// <summary>The licence file, if it belongs to this PC (CodaBibC.CompareLic gives 10000) and has not expired.</summary>
        private static Licence DateiLizenz(ref string pFehler)
        {
            object lvO = null;
            // A missing or unreadable file gives null without an error text.
            if (!File.Exists(AppPaths.LicenceDat) || !GeneralFunctions.LoadSerObj(AppPaths.LicenceDat, ref lvO, false, true))
                return null;
            Licence lvLic = (Licence)lvO;

            LincenceRequest lvLR = new LincenceRequest();
            lvLR.FillElements();
            short lvRes;
            try { lvRes = CodaBibC.CompareLic(lvLR.Rechnername, lvLic.LicStr, lvLic.Version); }
            catch { lvRes = 0; }      // ohne CodaBibC.dll lässt sich keine Lizenz prüfen
            // Any result other than 10000, including the 0 set when the call throws, gives LSNU.
            if (lvRes != 10000)
            {
                pFehler = LangStr.LSNU;
                return null;
            }
            if (lvLic.AblaufDatum < DateTime.Now)
            {
                pFehler = LangStr.Liz7;
                return null;
            }
            // Whole days left, cut toward zero: 29.9 days shows 29 and warns, while 30 days or
            // more give no warning.
            int lvTage = (int)(lvLic.AblaufDatum - DateTime.Now).TotalDays;
            if (lvTage < 30)
                MessageBox.Show(LangStr.Liz2 + lvTage + LangStr.Liz8 + Environment.NewLine + LangStr.Liz9, LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return lvLic;
        }
    }
}
