using System;
using System.Runtime.Serialization;

namespace CodaBib
{
  /// <summary>Licence of LeserPlusManager: from the dongle, the licence file, or the demo.</summary>
  [Serializable]
  public class Licence
  {
    public byte Version;
    public bool HatDongle;
    public string LicStr;
    public string KundenNr;
    public string RechnungsNr;
    public DateTime AblaufDatum = DateTime.MaxValue;
    public byte AnzLeserGateways;
    public ushort AnzLeserGleichzeitigOnline;
    public ushort AnzLeser;
    public uint AnzTP;
    public uint AnzPersonen;
    public ushort AnzZeitschemas;
    public bool EreignisseHolenMoeglich;
    [OptionalField]
    public eLizenzArt LizenzArt;            // ab Version 3
  }

  /// <summary>Request for a licence, sent to the licence server and kept in LicenceRequest.dat.</summary>
  [Serializable]
  public class LincenceRequest
  {
    public string Vorname;
    public string Nachname;
    public string Firma;
    public string TelNr;
    public string eMail;
    public string LizenzWunsch;

    public string Rechnername;
    public string Benutzer;
    public string Betriebssystem;
    public DateTime Uebermittelt = DateTime.MinValue;

    /// <summary>Fills what identifies this machine; needs no input from the user.</summary>
    public void FillElements()
    {
      try { Rechnername = Environment.MachineName; } catch { Rechnername = null; }
      Benutzer = Environment.UserName;
      Betriebssystem = Environment.OSVersion.VersionString;
    }
  }

  [Serializable]
  public class cOptions
  {
    public byte LangID = 0;    // 0 = eingebaute Sprache, n >= 2 = LangStr.AvailLang[n-1]
  }
}
