using System;

namespace LeserPlusManager
{
    /// <summary>
    /// Backup file of the manager (Datei -> Datenbank sichern): the raw bytes of Stammdaten.dat and Prot.dat.
    /// Only byte arrays, so that MainWindow's BackupBinder can restore it.
    /// </summary>
    [Serializable]
    public class cBackup
    {
        public byte[] Stammdaten;
        public byte[] Prot;
    }
}
