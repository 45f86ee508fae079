namespace CodaBib
{
  /// <summary>
  /// Reader types, as the gateway detects them and tblLeser.Typ stores them (byte values).
  /// LeserA..Leser8JA are the 7-family readers that may send unsolicited "xxEM" lines; the J readers lie above.
  /// </summary>
  public enum eLeserTyp : byte
  {
    LeserF           = 10,   // XRDV17AC  "Leser 4+"
    LeserA           = 11,   // XRDV18AD  "Leser 7"
    Leser7           = 20,   // XRDV27AD  "Leser 8_7_2"
    Leser8J          = 21,   // XRDV47AF  "Leser 8_EH"
    Leser8JA         = 30,   // XRDV37AE  "Leser 8_7_2_D" (Datum)
    Leser8J_ZF       = 50,   // LESER_8J_ZF
    Leser8J_DT       = 51,   // LESER_8J_DT (Datum)
    LeserBorcersAcut = 60,   // ACUT-BORCHERS
    VIRTUELL         = 99,
  }

  /// <summary>Typ of a Zeitschema (tblZeitschema1.Typ).</summary>
  public enum eZSTyp : byte
  {
    NurZeitfenster      = 0,
    DatumUndZeitfenster = 1,
  }

  /// <summary>Sonderfunktion of a date Zeitschema (tblZeitschema1.Sonderfunktion).</summary>
  public enum eZSSonderFunktion : byte
  {
    Keine = 0,
    SF00  = 1,
    SF07  = 7,
    FF    = 0xFF,
  }

  public enum eLizenzArt : byte
  {
    Standard   = 0,
    Business   = 1,
    Premium    = 2,
    Sonderfall = 3,
  }
}
