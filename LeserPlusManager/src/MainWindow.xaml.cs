/*
 * The main window wires menu commands to the shared master data, runs a startup version and
 * licence check in the background, and, with a dongle licence, checks the dongle every 30 seconds.
 * Almost every action first checks AppGlobals.BGJobRuns, so nothing starts while a background save
 * is still running. Backup writes the raw bytes of the Stammdaten and Prot files into one cBackup
 * file. Restore overwrites both files from such a backup and then restarts the program.
 * UpdateCheck runs on a pool thread and sends every message box back to the UI thread through the
 * Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CodaBib;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Channels;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Windows.Threading;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created only when the licence has a dongle, so it stays null otherwise; Window_Closing
        /// checks for that before stopping it.
        /// </summary>
        DispatcherTimer _Timer = null;

        /// <summary>
        /// Both dialogs are fields, so every backup and restore reuses the same instance; each
        /// filters on .bak and starts in the user's documents folder.
        /// </summary>
        SaveFileDialog _SaveDlg = new SaveFileDialog()
        {
            Filter = "*.bak|*.bak",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
        };

        OpenFileDialog _OpenDlg = new OpenFileDialog()
        {
            Filter = "*.bak|*.bak",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
        };

        public MainWindow()
        {
            InitializeComponent();
            // Lets the bottom buttons bind to the background-job counter object.
            gridButtonsUnten.DataContext = AppGlobals.BGJobRuns;
            this.Title += " v" + CodaBib.GeneralFunctions.AssemblyVersion;

            // Runs on a pool thread so the constructor and the first render are not held up by
            // network calls.
            Task.Factory.StartNew(() => UpdateCheck());

            if (AppGlobals.Licence.HatDongle)
            {
                _Timer = new DispatcherTimer();
                _Timer.Tick += new EventHandler(_Timer_Tick);
                _Timer.Interval = new TimeSpan(0, 0, 30);
                _Timer.Start();
            }
        }
        
        private void _Timer_Tick(object sender, EventArgs e)
        {
            // A tick that falls during a background job skips the check; the next tick, 30 seconds
            // later, tries again.
            if (!AppGlobals.BGJobRuns.BGJobRuns) //nicht in BG-job 
            {
                // Loops until the dongle call returns 10000; any other result shows the box again,
                // OK retries and Cancel shuts the application down.
                while (CodaBibC.IsThisMyDongle(1, AppGlobals.DongleNr) != 10000) //Dongle prüfen
                {
                    if (MessageBox.Show(LangStr.MW10 + Environment.NewLine + Environment.NewLine + LangStr.MW11 + Environment.NewLine + LangStr.MW12,
                        LangStr.Dongle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
            }
        }
        
        private void mnuEnd_Click(object sender, RoutedEventArgs e)
        {
            if (!AppGlobals.BGJobRuns.BGJobRuns)
                Close();
        }
        private void mnuInfo_Click(object sender, RoutedEventArgs e)
        {
            new wInfo().ShowDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (AppGlobals.BGJobRuns.BGJobRuns)
            {
                // Cancelling keeps the window open, so a running background save can finish
                // writing the data file.
                e.Cancel = true;
                MessageBox.Show(LangStr.MW1, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Stopped first, so no dongle prompt can appear while the window is hidden and the
            // connections are closed.
            if (_Timer != null)
                _Timer.Stop();

            // Set before hiding and disconnecting, so other code can tell these disconnects come
            // from shutdown.
            AppGlobals.AppIsClosing = true;
            this.Hide();
            ((pgOnline)frmOnline.Content).DisconnectAll();
        }

        private void CommandBinding_GoToPageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the string "TP" has an effect: it switches to the transponder page; other
            // values and pages are ignored.
            if (e.Parameter == null)
                return;
            if (AppGlobals.BGJobRuns.BGJobRuns)
                return;

            string s = e.Parameter as string;
            if (s != null && s == "TP") //AbsenceTransponder
                btnTransponder.IsChecked = true;
        }

        private void mnuAppOptions_Click(object sender, RoutedEventArgs e)
        {
            if (!AppGlobals.BGJobRuns.BGJobRuns)
                new wAppOptions().ShowDialog();
        }

        private void mnuImportOldDB_Click(object sender, RoutedEventArgs e)
        {
            if (!AppGlobals.BGJobRuns.BGJobRuns)
                try
                {//Import.exe starten
                    // Import.exe is looked up relative to the working directory; if starting it
                    // throws, the window stays open and the error is shown.
                    System.Diagnostics.Process.Start("Import.exe");
                    this.Close();
                }
                catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        private void mnuSaveDB_Click(object sender, RoutedEventArgs e)
        {
            if (!AppGlobals.BGJobRuns.BGJobRuns)
                try
                {
                    // Blocking here is possible because the task's completion does not wait on the
                    // UI thread; only the counter decrement is queued to it.
                    AppHelpers.SaveSD_BGTask().Wait();   // the file is read below
                    // The suggested name is "Backup_" followed by day, month, year, an underscore,
                    // then hour, minute and second.
                    _SaveDlg.FileName = "Backup_" + DateTime.Now.ToString("ddMMyyyy_HHmmss");
                    if (_SaveDlg.ShowDialog() == true) //OK-Click
                    {//Backup sichern (Stammdaten und Prot)
                        cBackup bak = new cBackup();
                        // Each file is read whole into memory; a missing Stammdaten or Prot file
                        // throws, and the error goes to ShowExc before any backup file is created.
                        using (FileStream fs = new FileStream(AppPaths.StammdatenDat, FileMode.Open, FileAccess.Read))
                        {
                            bak.Stammdaten = new byte[fs.Length];
                            fs.Read(bak.Stammdaten, 0, bak.Stammdaten.Length);
                        }
                        using (FileStream fs = new FileStream(AppPaths.ProtDat, FileMode.Open, FileAccess.Read))
                        {
                            bak.Prot = new byte[fs.Length];
                            fs.Read(bak.Prot, 0, bak.Prot.Length);
                        }
                        // FileMode.Create replaces an existing backup of the same name without
                        // asking.
                        using (FileStream fs = new FileStream(_SaveDlg.FileName, FileMode.Create))
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(fs, bak);
                        }
                    }
                }
                catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }
        private void mnuRestoreDB_Click(object sender, RoutedEventArgs e)
        {
            if (!AppGlobals.BGJobRuns.BGJobRuns)
                try
                {
                    // The user must confirm the overwrite first; Cancel in either the box or the
                    // file dialog leaves both files untouched.
                    if (MessageBox.Show(LangStr.MW2 + Environment.NewLine +
                        LangStr.MW3 + Environment.NewLine +
                        LangStr.MW4,
                        LangStr.MW5, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        if (_OpenDlg.ShowDialog() == true) //OK-Click
                        {
                            //Backup laden
                            cBackup bak = null;

                            using (FileStream fs = new FileStream(_OpenDlg.FileName, FileMode.Open, FileAccess.Read))
                            {
                                BinaryFormatter bf = new BinaryFormatter();
                                // The binder allows only cBackup, so a file holding any other type
                                // fails here, before either data file is overwritten.
                                bf.Binder = new BackupBinder();
                                bak = (cBackup)bf.Deserialize(fs);
                            }
                            // FileMode.Create truncates each file before the backup bytes are
                            // written, so the old contents are replaced entirely.
                            using (FileStream fs = new FileStream(AppPaths.StammdatenDat, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(bak.Stammdaten, 0, bak.Stammdaten.Length);
                            }
                            using (FileStream fs = new FileStream(AppPaths.ProtDat, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(bak.Prot, 0, bak.Prot.Length);
                            }

                            //neu starten
                            Process.Start(Application.ResourceAssembly.Location, "/NoInstaceCheck");
                            // Exits at once after starting the new instance, so this process does
                            // not go on using the master data it loaded before the restore.
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        /// <summary>
        /// Matches on the type's full name only and ignores the assembly name; any other type name
        /// throws a SerializationException that carries that name.
        /// </summary>
        private sealed class BackupBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(cBackup).FullName)
                    return typeof(cBackup);
                throw new SerializationException(typeName);
            }
        }

        private void mnuCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (!AppGlobals.BGJobRuns.BGJobRuns)
            {
                // The save is started but not awaited; the update dialog opens while it may still
                // be running.
                AppHelpers.SaveSD_BGTask();
                new wUpdateCheck().ShowDialog();
            }
        }

        private void UpdateCheck()
        {
            // Both parts use this options row: the first stores the licence server address in it
            // and the second builds the endpoint from it.
            var lStammdaten = AppGlobals.Stammdaten.tblOptions[0];

            try
            {
                Action lAction = null;

                // Waits a second so the main window is shown before any result box can appear.
                Thread.Sleep(1000); //Hauptfenster soll zuerst da sein!
                WebClient lWC = new WebClient() { Proxy = null };
                string lvLast = lWC.DownloadString(AppPaths.VersionURL);

                string[] lvLS = lvLast.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
                if (lvLS.Length < 4)
                    throw new Exception("Versions Info ungültig.");

                lock (AppGlobals.Stammdaten)
                {
                    lStammdaten.LizenzServerIP = lvLS[3];
                    lStammdaten.AcceptChanges();
                }

                if (CodaBib.GeneralFunctions.IsNewVersionHigher(lvLS[0]))
                {
                    lAction = new Action(() =>
                    {
                        var lOptions = AppGlobals.Stammdaten.tblOptions[0];
                        // Storing LastNewVersion means each new version is announced only once,
                        // not on every start.
                        if (lOptions.IsLastNewVersionNull() || lOptions.LastNewVersion != lvLS[0])
                        {//neue Version liegt bereit
                            lOptions.LastNewVersion = lvLS[0];
                            lOptions.AcceptChanges();
                            MessageBox.Show(LangStr.MW6 + lvLS[0] + LangStr.MW7 + LangStr.MW8, LangStr.MW9, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    });

                    this.Dispatcher.BeginInvoke(lAction);
                }
            }
            catch { /* egal */ }

            // Runs even when the version part failed; it then uses the licence server address
            // saved earlier.
            try
            {
                DateTime lOldLicence = DateTime.MinValue;

                // The current licence is sent only if a licence file exists or a dongle is
                // present; otherwise null is sent.
                CodaBib.Licence lCurLicence = File.Exists(AppPaths.LicenceDat) || AppGlobals.Licence.HatDongle ? AppGlobals.Licence : null;
                if (File.Exists(AppPaths.LicenceDat))
                    lOldLicence = new FileInfo(AppPaths.LicenceDat).LastWriteTime;

                LincenceRequest lSR = new LincenceRequest();
                lSR.FillElements();

                NetTcpBinding lBi = new NetTcpBinding
                {
                    MaxBufferPoolSize = 10000000, //10 Mb
                    MaxBufferSize = 10000000,
                    MaxReceivedMessageSize = 10000000,
                };

                lBi.ReaderQuotas.MaxArrayLength = 10000000;
                lBi.ReaderQuotas.MaxBytesPerRead = 10000000;
                lBi.ReaderQuotas.MaxNameTableCharCount = 10000000;
                lBi.ReaderQuotas.MaxStringContentLength = 10000000;

                lBi.Security.Mode = SecurityMode.None;
                lBi.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                lBi.Security.Message.ClientCredentialType = MessageCredentialType.None;

                ChannelFactory<ISCLizenzRequestCOM> lFabr = new ChannelFactory<ISCLizenzRequestCOM>(lBi,
                    "net.tcp://" + lStammdaten.LizenzServerIP + ":" + AppPaths.LizenzServerRequestPort + "/LizenzRequest");
                ISCLizenzRequestCOM lDasOb = lFabr.CreateChannel();

                string lMachinename = null;
                try { lMachinename = Environment.MachineName; } catch { lMachinename = null; }
                DateTime lDT = DateTime.MinValue;
                if (File.Exists(AppPaths.StammdatenDat))
                    try { lDT = new FileInfo(AppPaths.StammdatenDat).CreationTime; } catch { lDT = DateTime.MinValue; } //Install Zeit

                // If Subscribe2 returns false, the factory is closed and an exception is thrown,
                // which the outer catch swallows, so no licence is requested.
                if (!lDasOb.Subscribe2(CodaBib.GeneralFunctions.ObjToByteArr(lSR), CodaBib.GeneralFunctions.AssemblyVersion, lMachinename, Environment.UserName, Environment.OSVersion.VersionString, lDT))
                {
                    lFabr.Close();
                    throw new Exception();
                }

                byte[] lCurLicenceBA = lCurLicence == null ? null : CodaBib.GeneralFunctions.ObjToByteArr(lCurLicence);
                // The server gets the current licence and the licence file's last write time
                // (MinValue if there is no file); a non-null reply is a new licence.
                byte[] lData = lDasOb.LicenceGet2(lCurLicenceBA, lOldLicence);
                lFabr.Close();

                if (lData != null) //neue Lizenz dabei
                {
                    Licence lLicence = (Licence)CodaBib.GeneralFunctions.ByteArrToObj(lData);
                    //in Datei sichern
                    CodaBib.GeneralFunctions.SaveSerObj(AppPaths.LicenceDat, lLicence, false, true);
                    //und gleich Lizenz aktualisieren
                    AppGlobals.Licence = lLicence;

                    //--NEU LizenzAvailableInfo machen
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(LangStr.LAI5 + Environment.NewLine + LangStr.LAI6, LangStr.DM9, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }));
                }
            }
            catch { /*mach nichts*/ }
        }

        private void mnuHelpFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // StartupDir is joined directly to the file name, so it has to end with a path
                // separator.
                System.Diagnostics.Process.Start(AppPaths.StartupDir + "LPMBeschreibung.pdf");
            }
            catch (Exception ex) { AppHelpers.ShowExc(ex); }
        }

        private void mnuLizenzInfo_Click(object sender, RoutedEventArgs e)
        {
            new wLizenzInfo().ShowDialog();
        }       
    }
}
