/*
 * Builds absolute paths to the application's data, licence, language and options files, plus a
 * backup folder. All of them sit under the folder of the running WPF application's assembly and
 * are computed once in the static constructor.
 */
using System;
using System.Windows;
using System.IO;

namespace LeserPlusManager
{
    public static class AppPaths // Globale Konstanten 
    {
        //URL's
        public const string VersionURL = @"http://updates.example/lpm/version.txt";

        // Ports+Protokoll
        public const string LizenzServerRequestPort = "7117";

        //Folder
        public static readonly string StartupDir;
        public static readonly string BackupDir;

        // Files
        public static readonly string StammdatenDat;
        public static readonly string ProtDat;
        public static readonly string LicRequestDat;
        public static readonly string LicenceDat;
        public static readonly string LangCSV;
        public static readonly string OptionsDat;
        static AppPaths()
        {
            // Runs on first use of a static field, not a const. It reads Application.Current, so
            // it fails if that is null, for example before the WPF application exists.
            string assLocation = Application.Current.GetType().Assembly.Location;
            StartupDir = Path.GetDirectoryName(assLocation);
            // Adds a trailing backslash so names can be appended by plain concatenation, e.g.
            // C:\App becomes C:\App\ and the backup folder becomes C:\App\Backup\.
            if (!StartupDir.EndsWith(@"\"))
                StartupDir += @"\";
            BackupDir = StartupDir + @"Backup\";

            StammdatenDat = StartupDir + @"Stammdaten.dat";
            ProtDat = StartupDir + @"Prot.dat";
            LicRequestDat = StartupDir + @"LicenceRequest.dat";
            LicenceDat = StartupDir + @"Licence.dat";
            LangCSV = StartupDir + @"Lang.csv";
            OptionsDat = StartupDir + @"Options.dat";
        }

    }
}
