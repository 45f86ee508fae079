/*
 * Unit tests for CodaBib's serialisation and helper functions. Each test runs in its own temporary
 * directory, which the constructor creates and Dispose deletes. The tests check that Stammdaten
 * keep their per-reader columns, keys and relations through a save and load. They also check that
 * a second save moves the previous file into a Backup folder, and that a protected file refuses to
 * load after one flipped bit. Further tests cover a single events table sent as bytes, the
 * defaults, version comparison and licence classification. NewStammdaten builds the shared sample
 * data.
 */
using System;
using System.IO;
using System.Linq;
using CodaBib;
using Xunit;

namespace LeserPlus.Tests
{
  public class CodaBibTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new class instance for every test, so the Guid suffix gives each test a
    /// directory of its own.
    /// </summary>
    private readonly string _Dir = Path.Combine(Path.GetTempPath(), "lpt_" + Guid.NewGuid().ToString("N"));

    public CodaBibTests() { Directory.CreateDirectory(_Dir); }
    public void Dispose() { Directory.Delete(_Dir, true); }

    /// <summary>Stammdaten as Import builds them: defaults, a reader with its tblTPPerson column pair, a transponder.</summary>
    private static dsStammdaten NewStammdaten()
    {
      dsStammdaten lvSD = new dsStammdaten();
      GeneralFunctions.SD_ApplyDefaults(lvSD);
      dsStammdaten.tblLeserRow lvL = lvSD.tblLeser.NewtblLeserRow();
      lvL.Bez = "Tor";
      lvL.SerienNr = "FF0040DF9A6500BFBB10";
      lvL.Typ = (int)eLeserTyp.Leser7;
      lvSD.tblLeser.AddtblLeserRow(lvL);
      // Each reader adds two columns to tblTPPerson, named from its ID: "_z" holds a string and
      // "_a" a bool. The transponder row below writes through the reader's ColZS_Tbl and ColA_Tbl.
      lvSD.tblTPPerson.Columns.Add(lvL.ID + "_z", typeof(string));
      lvSD.tblTPPerson.Columns.Add(lvL.ID + "_a", typeof(bool));
      dsStammdaten.tblTPPersonRow lvTP = lvSD.tblTPPerson.NewtblTPPersonRow();
      lvTP.TPNr = "0123ABCDEF";
      lvTP[lvL.ColZS_Tbl] = lvSD.tblZeitschema1[0].Bez;
      lvTP[lvL.ColA_Tbl] = true;
      lvSD.tblTPPerson.AddtblTPPersonRow(lvTP);
      // AnzTPGesetzt is raised by hand for the one transponder row. AcceptChanges then marks every
      // row unchanged before the data are saved.
      lvL.AnzTPGesetzt += 1;
      lvSD.AcceptChanges();
      return lvSD;
    }

    [Fact]
    public void Stammdaten_RoundTrip_KeepsReaderColumnsAndRows()
    {
      string lvPath = Path.Combine(_Dir, "Stammdaten.dat");
      GeneralFunctions.SaveSerObj(lvPath, NewStammdaten(), true, false);

      object lvO = null;
      Assert.True(GeneralFunctions.LoadSerObj(lvPath, ref lvO, true, false));
      dsStammdaten lvSD = (dsStammdaten)lvO;
      dsStammdaten.tblLeserRow lvL = lvSD.tblLeser[0];
      // Six columns means the two added reader columns survived serialisation next to the table's
      // four typed ones.
      Assert.Equal(6, lvSD.tblTPPerson.Columns.Count);
      // "Vollzugriff" is the Bez of the first default schema (ID -1), which the transponder row
      // refers to by name.
      Assert.Equal("Vollzugriff", lvSD.tblTPPerson[0][lvL.ColZS_Tbl]);
      Assert.Equal(true, lvSD.tblTPPerson[0][lvL.ColA_Tbl]);
      Assert.Equal(1, lvL.AnzTPGesetzt);
      Assert.Equal(4, lvSD.tblZeitschema1.FindByID(-1).GettblZeitschema2Rows().Length);
      // keys go on where they stopped, and the relations still hold
      dsStammdaten.tblLeserRow lvL2 = lvSD.tblLeser.NewtblLeserRow();
      lvSD.tblLeser.AddtblLeserRow(lvL2);
      // Keys continue after a load. Reader IDs go up from the last one. Schema IDs count down: the
      // defaults use -1 and -2, so the next added schema gets -3.
      Assert.Equal(lvL.ID + 1, lvL2.ID);
      Assert.Equal(-3, lvSD.tblZeitschema1.AddtblZeitschema1Row("Neu", 0, 0).ID);
    }

    [Fact]
    public void SaveSerObj_KeepsThePreviousFileInBackup()
    {
      string lvPath = Path.Combine(_Dir, "Prot.dat");
      dsProt lvProt = new dsProt();
      // The first save writes an empty dsProt. Those bytes are what the second save must leave in
      // Backup.
      GeneralFunctions.SaveSerObj(lvPath, lvProt, true, false);
      byte[] lvFirst = File.ReadAllBytes(lvPath);
      dsProt.tblEventsRow lvR = lvProt.tblEvents.NewtblEventsRow();
      lvR.TP = "0123ABCDEF"; lvR.Wann = DateTime.Now; lvR.Berechtigung = 2; lvR.SchaltEreignis = 3;
      lvProt.tblEvents.AddtblEventsRow(lvR);
      GeneralFunctions.SaveSerObj(lvPath, lvProt, true, false);

      // Backup is a subfolder beside the saved file and keeps the file's name.
      Assert.Equal(lvFirst, File.ReadAllBytes(Path.Combine(_Dir, "Backup", "Prot.dat")));
      object lvO = null;
      Assert.True(GeneralFunctions.LoadSerObj(lvPath, ref lvO, true, false));
      Assert.Equal(1, ((dsProt)lvO).tblEvents.Count);
    }

    [Fact]
    public void LoadSerObj_RefusesEditedProtectedFileAndMissingFile()
    {
      string lvPath = Path.Combine(_Dir, "Licence.dat");
      // The Licence is saved with the flag pair false, true instead of the true, false used for
      // data sets. It has to be loaded with the same pair.
      GeneralFunctions.SaveSerObj(lvPath, new Licence { AnzLeser = 3 }, false, true);
      object lvO = null;
      Assert.True(GeneralFunctions.LoadSerObj(lvPath, ref lvO, false, true));
      Assert.Equal(3, ((Licence)lvO).AnzLeser);

      byte[] lvData = File.ReadAllBytes(lvPath);
      // Flipping the lowest bit of the fifth byte from the end must make LoadSerObj return false
      // instead of throwing. A missing file also gives false.
      lvData[lvData.Length - 5] ^= 0x01;
      File.WriteAllBytes(lvPath, lvData);
      Assert.False(GeneralFunctions.LoadSerObj(lvPath, ref lvO, false, true));
      Assert.False(GeneralFunctions.LoadSerObj(Path.Combine(_Dir, "fehlt.dat"), ref lvO, false, false));
    }

    [Fact]
    public void EventsTable_Alone_TravelsAsBytes()
    {
      dsProt.tblEventsDataTable lvDT = new dsProt.tblEventsDataTable();
      dsProt.tblEventsRow lvR = lvDT.NewtblEventsRow();
      lvR.TP = "0123ABCDEF"; lvR.Wann = new DateTime(2024, 3, 15, 14, 37, 0); lvR.Berechtigung = 1; lvR.SchaltEreignis = 3; lvR.LeserID = 7;
      lvDT.AddtblEventsRow(lvR);

      // A lone tblEventsDataTable goes through ObjToByteArr and ByteArrToObj, the same path the
      // gateway callbacks use.
      dsProt.tblEventsDataTable lvBack = (dsProt.tblEventsDataTable)GeneralFunctions.ByteArrToObj(GeneralFunctions.ObjToByteArr(lvDT));
      dsProt.tblEventsRow lvB = lvBack.Single();
      Assert.Equal(7, lvB.LeserID);
      Assert.Equal(new DateTime(2024, 3, 15, 14, 37, 0), lvB.Wann);
      // LeserBez was never set yet reads as an empty string, while Name stays null. The two
      // columns treat missing values differently.
      Assert.Equal(string.Empty, lvB.LeserBez);
      Assert.True(lvB.IsNameNull());
    }

    [Fact]
    public void SD_ApplyDefaults_GivesOptionsAndTheTwoFixedSchemas()
    {
      dsStammdaten lvSD = new dsStammdaten();
      GeneralFunctions.SD_ApplyDefaults(lvSD);
      dsStammdaten.tblOptionsRow lvO = lvSD.tblOptions[0];
      // The defaults give a positive LE_Height, an LE_MaxE of at least 10, no LastNewVersion, and
      // today as CreationDate.
      Assert.True(lvO.LE_Height > 0 && lvO.LE_MaxE >= 10 && lvO.IsLastNewVersionNull());
      Assert.Equal(DateTime.Now.Date, lvO.CreationDate.Date);

      // The defaults add exactly two schemas, with the negative IDs -1 and -2 in that order.
      Assert.Equal(new[] { -1, -2 }, lvSD.tblZeitschema1.Select(x => x.ID).ToArray());
      Assert.Equal("Vollzugriff", lvSD.tblZeitschema1[0].Bez);
      Assert.Equal((byte)eZSTyp.DatumUndZeitfenster, lvSD.tblZeitschema1[1].Typ);
      Assert.Equal(2, lvSD.tblZeitschema1[1].GettblZeitschema2Rows().Length);
      Assert.Equal(2, lvSD.tblZeitschema1[1].GettblZeitschema3Rows().Length);
      // Years are stored as two digits, the year minus 2000. Every default date range contains the
      // current year and spans at most seven years.
      Assert.All(lvSD.tblZeitschema3, z => Assert.True(z.JahrVon <= DateTime.Now.Year - 2000 && z.JahrBis >= DateTime.Now.Year - 2000 && z.JahrBis - z.JahrVon <= 7));
      // Every default time window runs from hour 0 to 23:59 and includes at least Monday and
      // Sunday.
      Assert.All(lvSD.tblZeitschema2, z => Assert.True(z.StdVon == 0 && z.StdBis == 23 && z.MinBis == 59 && z.Montag && z.Sonntag));
    }

    [Fact]
    public void IsNewVersionHigher_ComparesWithTheRunningVersion()
    {
      Version lvMy = new Version(GeneralFunctions.AssemblyVersion);
      // A version one minor step above the running one counts as higher even with a trailing "\r".
      // The same version and "0.9" do not.
      Assert.True(GeneralFunctions.IsNewVersionHigher(new Version(lvMy.Major, lvMy.Minor + 1, 0, 0) + "\r"));
      Assert.False(GeneralFunctions.IsNewVersionHigher(lvMy.ToString()));
      Assert.False(GeneralFunctions.IsNewVersionHigher("0.9"));
    }

    [Fact]
    public void WelcheLizenzArt_FollowsTheLimits()
    {
      // Three readers without event fetching is Standard, and allowing EreignisseHolenMoeglich
      // makes it Business. UInt16.MaxValue readers with fetching is Premium, but with an
      // AblaufDatum and no fetching it is Sonderfall.
      Assert.Equal(eLizenzArt.Standard, GeneralFunctions.WelcheLizenzArt(new Licence { AnzLeser = 3 }));
      Assert.Equal(eLizenzArt.Business, GeneralFunctions.WelcheLizenzArt(new Licence { AnzLeser = 3, EreignisseHolenMoeglich = true }));
      Assert.Equal(eLizenzArt.Premium, GeneralFunctions.WelcheLizenzArt(new Licence { AnzLeser = UInt16.MaxValue, EreignisseHolenMoeglich = true }));
      Assert.Equal(eLizenzArt.Sonderfall, GeneralFunctions.WelcheLizenzArt(new Licence { AnzLeser = UInt16.MaxValue, AblaufDatum = DateTime.Today }));
    }
  }
}
