/*
 * Imports an Access .mdb database into two datasets, one of master data and one of events, and
 * saves them as files next to the program. The user picks a file, and the import button starts
 * ImportTask on a background thread. ImportTask opens one OleDb connection and runs the Hole
 * methods in a fixed order, because later steps look up the dictionaries that earlier steps fill.
 * Each Hole method catches its own exceptions and logs them in red, so a failing step keeps the
 * rows it already added and the import still goes on to save. Log lines are passed to the UI
 * thread through the Dispatcher.
 */
using CodaBib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Documents;


namespace Import
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    OpenFileDialog _OFD = new OpenFileDialog { Filter = "Access-DB (*.mdb)|*.mdb" };

    /// <summary>
    /// Full paths of the two output files, built in the constructor from the program's directory.
    /// </summary>
    private string _StammdatenDat;
    private string _ProtDat;

    /// <summary>
    /// Empty means no file has been chosen yet, and btnImport_Click then does nothing.
    /// </summary>
    private string _FileToImport = string.Empty;
    /// <summary>
    /// Shared by all Hole methods and open only inside the using block of ImportTask.
    /// </summary>
    private OleDbConnection _Con;

    private dsStammdaten _SD = null;
    private dsProt _Prot = null;

    /// <summary>
    /// Keyed by the reader ID in column 0 of the source table, mapped to the new row;
    /// HoleTransponder and HoleEreignisse translate source reader IDs through it.
    /// </summary>
    Dictionary<int, dsStammdaten.tblLeserRow> _Leser = new Dictionary<int, dsStammdaten.tblLeserRow>();
    /// <summary>
    /// Keyed by the source ID of the first row seen with a given schedule name, so all time-window
    /// rows sharing that name map to one tblZeitschema1 row.
    /// </summary>
    Dictionary<int, dsStammdaten.tblZeitschema1Row> _Zeitschemas2 = new Dictionary<int, dsStammdaten.tblZeitschema1Row>();
    Dictionary<int, dsStammdaten.tblPersonenRow> _Personen = new Dictionary<int, dsStammdaten.tblPersonenRow>();
    /// <summary>
    /// Keyed by the source transponder ID; HolePersonen resolves each person's transponder through
    /// it.
    /// </summary>
    Dictionary<int, dsStammdaten.tblTPPersonRow> _Transponder = new Dictionary<int, dsStammdaten.tblTPPersonRow>();

    public MainWindow()
    {
      InitializeComponent();

      string lv_App = App.Current.GetType().Assembly.Location;  // statt GetCallingAssembly;
      string lv_Path = Path.GetDirectoryName(lv_App);
      // Adds a trailing backslash so plain concatenation lands in the directory, e.g. "C:\App"
      // becomes "C:\App\Stammdaten.dat".
      if (!lv_Path.EndsWith("\\")) lv_Path = lv_Path + "\\";

      _StammdatenDat = lv_Path + "Stammdaten.dat";
      _ProtDat = lv_Path + "Prot.dat";
    }

    private void btnOpenDB_Click(object sender, RoutedEventArgs e)
    {
      if (_OFD.ShowDialog() == true)
      {
        txtPfad.Text = _OFD.FileName;
        // The import reads this field, not the text box.
        _FileToImport = _OFD.FileName;
      }
    }

    private void btnImport_Click(object sender, RoutedEventArgs e)
    {
      // nur wenn eine Datei ausgewählt wurde
      if (_FileToImport != String.Empty)
      {
        richTextBox1.Document.Blocks.Clear();
        richTextBox1.Document.Blocks.Add(new Paragraph());

        // Both buttons stay disabled while the task runs, so no second import or file change can
        // start; AfterImportTask re-enables them.
        btnImport.IsEnabled = false;
        btnOpenDB.IsEnabled = false;

        // The continuation runs once ImportTask has finished, whether or not it succeeded.
        Task.Factory.StartNew(() => ImportTask()).ContinueWith(a => AfterImportTask());
      }
    }

    private void AfterImportTask()
    {
      // The continuation does not run on the UI thread, so the button changes must go through the
      // Dispatcher.
      this.Dispatcher.Invoke(new Action(() =>
      {
        btnImport.IsEnabled = true;
        btnOpenDB.IsEnabled = true;
      }));
    }

    private void ImportTask()
    {
      try
      {

        // New datasets on every run. HoleZeitschemas takes row 0 of tblZeitschema1 as the
        // full-access schedule, so that row must exist once this call is done.
        _SD = new dsStammdaten();
        GeneralFunctions.SD_ApplyDefaults(_SD); // Default-Werte zuweisen
        _Prot = new dsProt();

        using (_Con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _FileToImport))
        {
          _Con.Open();

          // The order matters. HoleLeser adds per-reader columns to tblTPPerson that
          // HoleTransponder fills. HoleTransponder needs the reader and schedule dictionaries.
          // HolePersonen needs _Transponder and writes names onto transponder rows, which
          // HoleEreignisse then reads.
          AddLogRow("Hole Leser", Brushes.Black);
          HoleLeser();

          AddLogRow("Hole Zeitschemas", Brushes.Black);
          HoleZeitschemas();

          AddLogRow("Hole Transponder", Brushes.Black);
          HoleTransponder();

          AddLogRow("Hole Personen", Brushes.Black);
          HolePersonen();

          AddLogRow("Hole Ereignisse", Brushes.Black);
          HoleEreignisse();
        }

        // Marks every imported row as unchanged before the datasets are serialized.
        _SD.AcceptChanges();
        _Prot.AcceptChanges();

        GeneralFunctions.SaveSerObj(_StammdatenDat, _SD, true, false);
        GeneralFunctions.SaveSerObj(_ProtDat, _Prot, true, false);

        AddLogRow("\nIMPORTIERUNG ABGESCHLOSSEN!", Brushes.Black);
      }
      catch (Exception ex)
      {
        // Reached for errors in opening the connection or saving, since each step catches its own
        // errors.
        AddLogRow(ex.Message, Brushes.Red);
      }
      finally
      {
        _Con = null;
      }
    }

    private void AddLogRow(string pText, Brush pBrush)
    {
      this.Dispatcher.Invoke(new Action(() =>
      {
        // An empty range at ContentEnd with Text set appends the line, and the colour applies only
        // to that new text.
        var range = new TextRange(richTextBox1.Document.ContentEnd, richTextBox1.Document.ContentEnd) { Text = pText + Environment.NewLine };
        range.ApplyPropertyValue(TextElement.ForegroundProperty, pBrush);
        richTextBox1.ScrollToEnd();
      }));
    }

    /// <summary>
    /// Imports only reader types "7", "7.2" and "4plus" and logs the others as skipped. Column 7 is
    /// a hex byte split into Bit0 to Bit7, e.g. "8A" (138) sets Bit1, Bit3 and Bit7. Column 6 is a
    /// decimal byte whose low 7 bits are Schaltzeit and whose top bit is SZSekMin, e.g. "133" gives
    /// Schaltzeit 5 and SZSekMin true. A value above 255 throws, which ends the loop for the
    /// remaining readers.
    /// </summary>
    void HoleLeser()
    {
      try
      {

        _Leser.Clear();

        string lvCommandtext = "SELECT * FROM tblLeser";

        using (OleDbCommand lvCommand = new OleDbCommand(lvCommandtext, _Con))
        {
          using (OleDbDataReader lvReader = lvCommand.ExecuteReader())
          {
            while (lvReader.Read())
            {
              string lvLTyp = lvReader.GetString(5);

              if (lvLTyp != "7" && lvLTyp != "7.2" && lvLTyp != "4plus")
              {
                AddLogRow(String.Format("Lesertyp '{0}' wird nicht unterstützt. Überspringe ...", lvLTyp), Brushes.Red);
                continue;
              }

              dsStammdaten.tblLeserRow lvNR = _SD.tblLeser.NewtblLeserRow();

              lvNR.Bez = lvReader.GetString(1);
              lvNR.SerienNr = lvReader.GetString(3);
              if (lvLTyp == "7") lvNR.Typ = (int)eLeserTyp.LeserA;
              else if (lvLTyp == "7.2") lvNR.Typ = (int)eLeserTyp.Leser7;
              else if (lvLTyp == "4plus") lvNR.Typ = (int)eLeserTyp.LeserF;
              // Transponder-Plätze je Typ, wie sie der Gateway bei der Erkennung annimmt:
              lvNR.AnzTPMax = (lvLTyp == "4plus") ? 100 : (lvLTyp == "7") ? 500 : 1000;
              lvNR.Update = false;

              _SD.tblLeser.AddtblLeserRow(lvNR);

              dsStammdaten.tblLeserCfg7Row lvCfg7NR = _SD.tblLeserCfg7.NewtblLeserCfg7Row();

              // The config row shares the ID of the reader row, which it reads after that row was
              // added.
              lvCfg7NR.ID = lvNR.ID;

              byte lvRWB = Convert.ToByte(lvReader.GetString(7), 16);

              lvCfg7NR.Bit0 = Convert.ToBoolean(lvRWB & 0x01);
              lvCfg7NR.Bit1 = Convert.ToBoolean(lvRWB & 0x02);
              lvCfg7NR.Bit2 = Convert.ToBoolean(lvRWB & 0x04);
              lvCfg7NR.Bit3 = Convert.ToBoolean(lvRWB & 0x08);
              lvCfg7NR.Bit4 = Convert.ToBoolean(lvRWB & 0x10);
              lvCfg7NR.Bit5 = Convert.ToBoolean(lvRWB & 0x20);
              lvCfg7NR.Bit6 = Convert.ToBoolean(lvRWB & 0x40);
              lvCfg7NR.Bit7 = Convert.ToBoolean(lvRWB & 0x80);

              lvRWB = Convert.ToByte(lvReader.GetString(6));
              lvCfg7NR.Schaltzeit = Convert.ToByte(lvRWB & 127);
              lvCfg7NR.SZSekMin = Convert.ToBoolean(lvRWB & 0x80);

              _SD.tblLeserCfg7.AddtblLeserCfg7Row(lvCfg7NR);

              // Each reader adds two columns to tblTPPerson, e.g. ID 3 gives "3_z" for the
              // schedule name and "3_a" for the access flag. The column objects are kept on the
              // reader row so HoleTransponder can index transponder rows by them.
              string lvColName = lvNR.ID.ToString() + "_";
              _SD.tblTPPerson.Columns.Add(lvColName + "z", typeof(string));
              lvNR.ColZS_Tbl = _SD.tblTPPerson.Columns[_SD.tblTPPerson.Columns.Count - 1];

              _SD.tblTPPerson.Columns.Add(lvColName + "a", typeof(bool));
              lvNR.ColA_Tbl = _SD.tblTPPerson.Columns[_SD.tblTPPerson.Columns.Count - 1];

              // A duplicate source ID makes Add throw, which ends the loop for the remaining
              // readers.
              _Leser.Add(lvReader.GetInt32(0), lvNR);
            }

            lvReader.Close();
          }
        }
      }
      catch (System.Exception ex)
      {
        AddLogRow(ex.Message, Brushes.Red);
      }
    }

    /// <summary>
    /// The source holds one row per time window, and rows with the same name (column 1) form one
    /// schedule. lvDict maps each name to the first source ID seen for it.
    /// </summary>
    void HoleZeitschemas()
    {
      try
      {

        Dictionary<string, int> lvDict = new Dictionary<string, int>();

        _Zeitschemas2.Clear();

        string lvCommandtext = "SELECT * FROM tblZeitschema";

        using (OleDbCommand lvCommand = new OleDbCommand(lvCommandtext, _Con))
        {
          using (OleDbDataReader lvReader = lvCommand.ExecuteReader())
          {
            while (lvReader.Read())
            {
              string lvBez = lvReader.GetString(1);
              if (lvDict.ContainsKey(lvBez) == false)
                lvDict.Add(lvBez, lvReader.GetInt32(0));

              int lvLID = lvDict[lvBez];

              if (_Zeitschemas2.ContainsKey(lvLID) == false)
              {
                // Source ID 1, or the name "vollzugriff" in any case, maps to the existing
                // full-access row and adds no time windows, both on first sight and, through the
                // else branch, on later rows.
                if (lvLID == 1 || lvBez.ToLowerInvariant() == "vollzugriff")
                {
                  _Zeitschemas2.Add(lvLID, _SD.tblZeitschema1[0]);
                  continue;
                }
                else
                {
                  dsStammdaten.tblZeitschema1Row lvNR = _SD.tblZeitschema1.NewtblZeitschema1Row();
                  lvNR.Bez = lvBez;

                  _SD.tblZeitschema1.AddtblZeitschema1Row(lvNR);
                  _Zeitschemas2.Add(lvLID, lvNR);
                }
              }
              else if (lvLID == 1 || lvBez.ToLowerInvariant() == "vollzugriff")
                continue;

              // Every other row adds one time window under the schedule's ID.
              dsStammdaten.tblZeitschema1Row lvL1 = _Zeitschemas2[lvLID];
              dsStammdaten.tblZeitschema2Row lvNR2 = _SD.tblZeitschema2.NewtblZeitschema2Row();

              lvNR2.ID = lvL1.ID;

              // Times are "HHMM" strings, e.g. "0730" gives StdVon 7 and MinVon 30. A shorter
              // string throws and ends the loop.
              string lvC2 = lvReader.GetString(2);
              string lvC3 = lvReader.GetString(3);
              lvNR2.MinVon = Convert.ToByte(lvC2.Substring(2, 2));
              lvNR2.StdVon = Convert.ToByte(lvC2.Substring(0, 2));
              lvNR2.MinBis = Convert.ToByte(lvC3.Substring(2, 2));
              lvNR2.StdBis = Convert.ToByte(lvC3.Substring(0, 2));

              // Columns 4 to 10 hold the days from Sunday to Saturday.
              lvNR2.Sonntag = lvReader.GetBoolean(4);
              lvNR2.Montag = lvReader.GetBoolean(5);
              lvNR2.Dienstag = lvReader.GetBoolean(6);
              lvNR2.Mittwoch = lvReader.GetBoolean(7);
              lvNR2.Donnerstag = lvReader.GetBoolean(8);
              lvNR2.Freitag = lvReader.GetBoolean(9);
              lvNR2.Samstag = lvReader.GetBoolean(10);

              _SD.tblZeitschema2.AddtblZeitschema2Row(lvNR2);
            }

            lvReader.Close();
          }
        }
      }
      catch (System.Exception ex)
      {
        AddLogRow(ex.Message, Brushes.Red);
      }
    }

    /// <summary>
    /// Makes names unique by adding the first free counter from 2 upward, e.g. a second "Tor"
    /// becomes "Tor2" and a third becomes "Tor3".
    /// </summary>
    void HolePersonen()
    {
      try
      {

        _Personen.Clear();

        string lvCommandtext = "SELECT * FROM tblPerson";

        using (OleDbCommand lvCommand = new OleDbCommand(lvCommandtext, _Con))
        {
          using (OleDbDataReader lvReader = lvCommand.ExecuteReader())
          {
            while (lvReader.Read())  // ID, Name, Trans_ID, Gruppe
            {
              string lvName = lvReader.GetString(1);

              // Prüfen ob der Name bereits vorhanden ist:
              dsStammdaten.tblPersonenRow lvPR = _SD.tblPersonen.FirstOrDefault(x => x.Name == lvName);
              if (lvPR != null)
              {
                int lvCount = 2;
                while (true)
                {
                  string lvNewName = lvName + lvCount.ToString();

                  // schauen ob der Name noch frei ist
                  lvPR = _SD.tblPersonen.FirstOrDefault(x => x.Name == lvNewName);
                  if (lvPR == null)
                  {
                    lvName = lvNewName;
                    break;
                  }
                  else lvCount++;
                }
              }

              dsStammdaten.tblPersonenRow lvNR = _SD.tblPersonen.NewtblPersonenRow();
              lvNR.Name = lvName;

              // TP_ID prüfen, wenn diese i.o. ist, dann Daten in die tblTPPerson übertragen
              int lvIndex = lvReader.GetInt32(2);
              // Column 2 holds the transponder ID. When it matches, the person gets the
              // transponder number and the transponder row gets the person's final, uniquified
              // name, which HoleEreignisse later puts on events.
              if (lvIndex != 0 && _Transponder.ContainsKey(lvIndex))  // wenn Transponder_ID <> 0 setzen
              {
                dsStammdaten.tblTPPersonRow lvTPR = _Transponder[lvIndex];
                lvNR.TPNr = lvTPR.TPNr;
                lvTPR.Name = lvNR.Name;
              }

              _SD.tblPersonen.AddtblPersonenRow(lvNR);
              // Keyed by the source person ID, and a duplicate throws and ends the loop.
              _Personen.Add(lvReader.GetInt32(0), lvNR);
            }

            lvReader.Close();
          }
        }
      }
      catch (System.Exception ex)
      {
        AddLogRow(ex.Message, Brushes.Red);
      }
    }

    /// <summary>
    /// Each source transponder becomes a tblTPPerson row with its number from column 1. Column 3 is
    /// a schedule ID and column 4 is a semicolon list of source reader IDs, e.g. "3;5;" gives "3",
    /// "5" and an empty entry that is skipped. For each known reader, the schedule name goes in
    /// that reader's "_z" column and true in its "_a" column, and the reader's AnzTPGesetzt count
    /// goes up by one.
    /// </summary>
    void HoleTransponder()
    {
      try
      {

        _Transponder.Clear();

        string lvCommandtext = "SELECT * FROM tblTransponder";

        using (OleDbCommand lvCommand = new OleDbCommand(lvCommandtext, _Con))
        {
          using (OleDbDataReader lvReader = lvCommand.ExecuteReader())
          {
            while (lvReader.Read())  // ID, TPNr
            {
              dsStammdaten.tblTPPersonRow lvNR = _SD.tblTPPerson.NewtblTPPersonRow();
              lvNR.TPNr = lvReader.GetString(1);
              // The row is added before permissions are set, so a transponder with no list, an
              // unknown schedule or unknown readers is still imported without access.
              _SD.tblTPPerson.AddtblTPPersonRow(lvNR);

              if (lvReader.IsDBNull(4) == false)
              {
                int lvZS = lvReader.GetInt32(3);

                if (_Zeitschemas2.ContainsKey(lvZS))
                {
                  dsStammdaten.tblZeitschema1Row lvZSR = _Zeitschemas2[lvZS];
                  string lvLeserListe = lvReader.GetString(4);
                  string[] lvLeserIDs = lvLeserListe.Split(';');

                  foreach (string lvA in lvLeserIDs)
                  {
                    if (lvA != String.Empty)
                    {
                      int lvLID = Convert.ToInt32(lvA);

                      if (_Leser.ContainsKey(lvLID))
                      {
                        dsStammdaten.tblLeserRow lvLR = _Leser[lvLID];

                        // set schedule
                        lvNR[lvLR.ColZS_Tbl] = lvZSR.Bez;

                        // set permission
                        lvNR[lvLR.ColA_Tbl] = true;

                        // count active/set transponders
                        lvLR.AnzTPGesetzt += 1;
                      }
                    }
                  }
                }
              }

              // Keyed by the source transponder ID, and a duplicate throws and ends the loop.
              _Transponder.Add(lvReader.GetInt32(0), lvNR);
            }

            lvReader.Close();
          }
        }
      }
      catch (System.Exception ex)
      {
        AddLogRow(ex.Message, Brushes.Red);
      }
    }

    /// <summary>
    /// Turns each source event into a tblEvents row. An unknown source reader ID gives LeserID 0.
    /// Column 4 is parsed as a binary string, e.g. "101" gives 5, and column 6 as hex.
    /// </summary>
    void HoleEreignisse()
    {
      try
      {
        const string lvCommandtext = "SELECT * FROM tblEvents";

        // we can't reference the same TP-Person multiple times, so we remember which events were attributed to same TP previously
        Dictionary<string, string> lvNames = new Dictionary<string, string>();

        using (OleDbCommand lvCommand = new OleDbCommand(lvCommandtext, _Con))
        {
          using (OleDbDataReader lvReader = lvCommand.ExecuteReader())
          {
            while (lvReader.Read())
            {
              // ID, Transponder_Nr, Event_Date, Event_Time, Event_Type, Event_Frequenz, ReadBack[Hex], AccessData [Dec], LeserId , Reader_Name
              dsProt.tblEventsRow lvNR = _Prot.tblEvents.NewtblEventsRow();

              // Leser-ID (Index)
              int lvL_ID = lvReader.GetInt32(8);
              if (_Leser.ContainsKey(lvL_ID))
              {
                lvNR.LeserID = _Leser[lvL_ID].ID;
              }
              else
                lvNR.LeserID = 0;

              // Leser-Bez
              lvNR.LeserBez = lvReader.GetString(9);

              // TP-Nr
              lvNR.TP = lvReader.GetString(1);

              // Namen bestimmen
              if (lvNames.ContainsKey(lvNR.TP))
              {
                // A cached null means this number has no named person, so the name stays unset
                // without searching tblTPPerson again.
                string lvName = lvNames[lvNR.TP];
                if (lvName != null)
                  lvNR.Name = lvName;
              }
              else
              {
                // A linear search, done at most once per transponder number because of the cache.
                dsStammdaten.tblTPPersonRow lvTPR = _SD.tblTPPerson.FirstOrDefault(x => x.TPNr == lvNR.TP);
                if (lvTPR != null)
                {
                  if (lvTPR.IsNameNull() == false)
                  {
                    lvNR.Name = lvTPR.Name;
                    lvNames.Add(lvNR.TP, lvNR.Name);
                  }
                  else
                    lvNames.Add(lvNR.TP, null);
                }
                else
                  lvNames.Add(lvNR.TP, null);
              }

              // Wann
              string s1 = lvReader.GetString(2);
              string s2 = lvReader.GetString(3);
              // Date column 2 holds day, month and a four-digit year as characters 0-1, 2-3 and
              // 4-7, and time column 3 holds hours and minutes as characters 0-1 and 2-3, with
              // seconds set to 0. An invalid or too-short value throws and stops importing the
              // remaining events.
              lvNR.Wann = new DateTime(Convert.ToInt32(s1.Substring(4, 4)), Convert.ToInt32(s1.Substring(2, 2)), Convert.ToInt32(s1.Substring(0, 2)), Convert.ToInt32(s2.Substring(0, 2)), Convert.ToInt32(s2.Substring(2, 2)), 0);

              // gewollt?
              lvNR.Berechtigung = Convert.ToByte(lvReader.GetString(4), 2);

              // Event
              lvNR.SchaltEreignis = Convert.ToByte(lvReader.GetString(6), 16);

              _Prot.tblEvents.AddtblEventsRow(lvNR);
            }

            lvReader.Close();
          }
        }
      }
      catch (System.Exception ex)
      {
        AddLogRow(ex.Message, Brushes.Red);
      }
    }
  }
}
