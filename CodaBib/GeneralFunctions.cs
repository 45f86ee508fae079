using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace CodaBib
{
  public static class GeneralFunctions
  {
    private const int HashLen = 32;   // SHA256

    /// <summary>Version of the running program (the entry assembly).</summary>
    public static string AssemblyVersion
    {
      get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString(); }
    }

    /// <summary>True when pVersion (e.g. the first line of version.txt) is newer than this program.</summary>
    public static bool IsNewVersionHigher(string pVersion)
    {
      return new Version(pVersion.Trim()) > new Version(AssemblyVersion);
    }

    /// <summary>
    /// Licence type of a licence that does not carry one (files before version 3, dongle):
    /// a time-limited licence is a Sonderfall; else unlimited readers make it Premium,
    /// fetching events makes it Business, and all others are Standard.
    /// </summary>
    public static eLizenzArt WelcheLizenzArt(Licence pLic)
    {
      if (pLic.AblaufDatum != DateTime.MaxValue) return eLizenzArt.Sonderfall;
      if (pLic.AnzLeser == UInt16.MaxValue) return eLizenzArt.Premium;
      if (pLic.EreignisseHolenMoeglich) return eLizenzArt.Business;
      return eLizenzArt.Standard;
    }

    /// <summary>
    /// Rows every new Stammdaten needs: tblOptions[0] and the two fixed Zeitschemas,
    /// -1 "Vollzugriff" (time windows only) and -2 (date ranges and time windows), open all day, every day.
    /// </summary>
    public static void SD_ApplyDefaults(dsStammdaten pSD)
    {
      dsStammdaten.tblOptionsRow lvO = pSD.tblOptions.NewtblOptionsRow();
      lvO.LE_Expanded = true;
      lvO.LE_Height = 200;
      lvO.LE_AEOC = 10;
      lvO.LE_MaxE = 1000;
      lvO.LizenzServerIP = "127.0.0.1";
      lvO.CreationDate = DateTime.Now;
      pSD.tblOptions.AddtblOptionsRow(lvO);

      // tblZeitschema1.ID counts down from -1, so these two get -1 and -2:
      dsStammdaten.tblZeitschema1Row lvZS = pSD.tblZeitschema1.AddtblZeitschema1Row("Vollzugriff", (byte)eZSTyp.NurZeitfenster, (byte)eZSSonderFunktion.Keine);
      for (int i = 0; i < 4; i++)
        pSD.tblZeitschema2.AddtblZeitschema2Row(lvZS, 0, 0, 23, 59, true, true, true, true, true, true, true);

      // -2: from 1 January of this year, 7 years on (a reader takes at most 7 years per range)
      byte lvJahr = (byte)(DateTime.Now.Year - 2000);
      lvZS = pSD.tblZeitschema1.AddtblZeitschema1Row("Vollzugriff Datum", (byte)eZSTyp.DatumUndZeitfenster, (byte)eZSSonderFunktion.Keine);
      for (int i = 0; i < 2; i++)
      {
        pSD.tblZeitschema2.AddtblZeitschema2Row(lvZS, 0, 0, 23, 59, true, true, true, true, true, true, true);
        pSD.tblZeitschema3.AddtblZeitschema3Row(lvZS, 1, 1, lvJahr, 31, 12, (byte)(lvJahr + 7));
      }
    }

    public static byte[] ObjToByteArr(object pObj)
    {
      using (MemoryStream lvMS = new MemoryStream())
      {
        new BinaryFormatter().Serialize(lvMS, pObj);
        return lvMS.ToArray();
      }
    }

    public static object ByteArrToObj(byte[] pData)
    {
      using (MemoryStream lvMS = new MemoryStream(pData))
      {
        return new BinaryFormatter().Deserialize(lvMS);
      }
    }

    /// <summary>
    /// Saves pObj to pPath (BinaryFormatter). pBackup: the previous file is kept first as a copy in
    /// the folder "Backup" beside it. pProtect: a checksum of the content is written before it, so
    /// that LoadSerObj refuses an edited file.
    /// </summary>
    public static void SaveSerObj(string pPath, object pObj, bool pBackup, bool pProtect)
    {
      byte[] lvData = ObjToByteArr(pObj);
      if (pProtect)
      {
        byte[] lvHash;
        using (SHA256 lvSHA = SHA256.Create()) lvHash = lvSHA.ComputeHash(lvData);
        byte[] lvAll = new byte[HashLen + lvData.Length];
        Array.Copy(lvHash, lvAll, HashLen);
        Array.Copy(lvData, 0, lvAll, HashLen, lvData.Length);
        lvData = lvAll;
      }

      if (pBackup && File.Exists(pPath))
      {
        string lvDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(pPath)), "Backup");
        Directory.CreateDirectory(lvDir);
        File.Copy(pPath, Path.Combine(lvDir, Path.GetFileName(pPath)), true);
      }
      File.WriteAllBytes(pPath, lvData);
    }

    /// <summary>
    /// Loads what SaveSerObj saved with the same flags. Never throws: false when the file is missing,
    /// unreadable, or (pProtect) its checksum does not match.
    /// </summary>
    public static bool LoadSerObj(string pPath, ref object pObj, bool pBackup, bool pProtect)
    {
      try
      {
        byte[] lvData = File.ReadAllBytes(pPath);
        if (pProtect)
        {
          if (lvData.Length < HashLen) return false;
          byte[] lvContent = new byte[lvData.Length - HashLen];
          Array.Copy(lvData, HashLen, lvContent, 0, lvContent.Length);
          byte[] lvHash;
          using (SHA256 lvSHA = SHA256.Create()) lvHash = lvSHA.ComputeHash(lvContent);
          for (int i = 0; i < HashLen; i++)
            if (lvHash[i] != lvData[i]) return false;
          lvData = lvContent;
        }
        pObj = ByteArrToObj(lvData);
        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
