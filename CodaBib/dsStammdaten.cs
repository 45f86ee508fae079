/*
 * Defines the typed DataSet for the manager's master data, with its tables linked by ID relations
 * built in InitClass. A reader in tblLeser may have a configuration row in tblLeserCfg7 or
 * tblLeserCfgJ under the same ID, and a J config owns its output rows. Each Zeitschema owns its
 * time windows and date ranges. Row classes read and write through named columns. tblLeserRow also
 * caches its two per-reader columns in tblTPPerson and holds a run-time reference that is not a
 * column. tblLG lists gateways whose IP and Port form the ISCLeserCOM address.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace CodaBib
{
  /// <summary>
  /// Master data of LeserPlusManager (Stammdaten.dat): readers and their configuration, transponders,
  /// persons, Zeitschemas, options and reader gateways.
  /// tblTPPerson has four fixed columns; each reader adds the pair "&lt;ID&gt;_z" (Zeitschema name)
  /// and "&lt;ID&gt;_a" (access) at run time, in tblLeser row order.
  /// </summary>
  [Serializable]
  public class dsStammdaten : cTypedDataSet
  {
    public dsStammdaten() : base("dsStammdaten") { }
    protected dsStammdaten(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public tblLeserDataTable tblLeser { get { return (tblLeserDataTable)Tables["tblLeser"]; } }
    public tblLeserCfg7DataTable tblLeserCfg7 { get { return (tblLeserCfg7DataTable)Tables["tblLeserCfg7"]; } }
    public tblLeserCfgJDataTable tblLeserCfgJ { get { return (tblLeserCfgJDataTable)Tables["tblLeserCfgJ"]; } }
    public tblLeserCfgJ_OFDataTable tblLeserCfgJ_OF { get { return (tblLeserCfgJ_OFDataTable)Tables["tblLeserCfgJ_OF"]; } }
    public tblTPPersonDataTable tblTPPerson { get { return (tblTPPersonDataTable)Tables["tblTPPerson"]; } }
    public tblPersonenDataTable tblPersonen { get { return (tblPersonenDataTable)Tables["tblPersonen"]; } }
    public tblZeitschema1DataTable tblZeitschema1 { get { return (tblZeitschema1DataTable)Tables["tblZeitschema1"]; } }
    public tblZeitschema2DataTable tblZeitschema2 { get { return (tblZeitschema2DataTable)Tables["tblZeitschema2"]; } }
    public tblZeitschema3DataTable tblZeitschema3 { get { return (tblZeitschema3DataTable)Tables["tblZeitschema3"]; } }
    public tblOptionsDataTable tblOptions { get { return (tblOptionsDataTable)Tables["tblOptions"]; } }
    public tblLGDataTable tblLG { get { return (tblLGDataTable)Tables["tblLG"]; } }
    public tblLG_CPDataTable tblLG_CP { get { return (tblLG_CPDataTable)Tables["tblLG_CP"]; } }

    /// <summary>
    /// Every typed accessor above looks its table up by name, so each table added here must keep
    /// the name passed to its base constructor.
    /// </summary>
    protected override void InitClass()
    {
      Tables.Add(new tblLeserDataTable());
      Tables.Add(new tblLeserCfg7DataTable());
      Tables.Add(new tblLeserCfgJDataTable());
      Tables.Add(new tblLeserCfgJ_OFDataTable());
      Tables.Add(new tblTPPersonDataTable());
      Tables.Add(new tblPersonenDataTable());
      Tables.Add(new tblZeitschema1DataTable());
      Tables.Add(new tblZeitschema2DataTable());
      Tables.Add(new tblZeitschema3DataTable());
      Tables.Add(new tblOptionsDataTable());
      Tables.Add(new tblLGDataTable());
      Tables.Add(new tblLG_CPDataTable());
      // Reader and its config row share the ID; the config row may come later or not at all:
      Relation(this, "tblLeserCfg7_tblLeser", tblLeserCfg7.Columns["ID"], tblLeser.Columns["ID"], false);
      Relation(this, "tblLeserCfgJ_tblLeser", tblLeserCfgJ.Columns["ID"], tblLeser.Columns["ID"], false);
      // true gives this link constraints, so an output row needs a tblLeserCfgJ row with its ID.
      Relation(this, "tblLeserCfgJ_tblLeserCfgJ_OF", tblLeserCfgJ.Columns["ID"], tblLeserCfgJ_OF.Columns["ID"], true);
      // Windows and date ranges hang off tblZeitschema1 by ID with constraints, so their rows need
      // an existing schema ID, including the fixed negative ones.
      Relation(this, "tblZeitschema1_tblZeitschema2", tblZeitschema1.Columns["ID"], tblZeitschema2.Columns["ID"], true);
      Relation(this, "tblZeitschema1_tblZeitschema3", tblZeitschema1.Columns["ID"], tblZeitschema3.Columns["ID"], true);
      // Ports link through LG_ID, because tblLG_CP has no ID column of its own.
      Relation(this, "tblLG_tblLG_CP", tblLG.Columns["ID"], tblLG_CP.Columns["LG_ID"], true);
    }

    #region tblLeser
    [Serializable]
    public class tblLeserDataTable : cTypedTable<tblLeserRow>
    {
      public tblLeserDataTable() : base("tblLeser")
      {
        // FindByID uses Rows.Find, which needs a primary key, so this Key call must make ID the
        // key; the same ID is also the prefix of the reader's tblTPPerson column names.
        Key("ID", 1, 1);
        Col("Bez", typeof(string));
        Col("SerienNr", typeof(string));
        Col("Typ", typeof(int));
        Col("Update", typeof(bool), false);
        Col("AnzTPGesetzt", typeof(int), 0);
        Col("AnzTPMax", typeof(int), 0);
      }
      protected tblLeserDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblLeserRow NewtblLeserRow() { return (tblLeserRow)NewRow(); }
      public void AddtblLeserRow(tblLeserRow row) { Rows.Add(row); }
      /// <summary>
      /// Rows.Find returns null when no reader has this ID.
      /// </summary>
      public tblLeserRow FindByID(int ID) { return (tblLeserRow)Rows.Find(ID); }
    }

    public class tblLeserRow : cTypedRow
    {
      /// <summary>
      /// Cache for ColZS_Tbl. It is a plain field, not a column, so it is empty on every freshly
      /// built row and is filled on first access.
      /// </summary>
      private DataColumn _ColZS_Tbl;
      private DataColumn _ColA_Tbl;

      public tblLeserRow(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public string Bez { get { return Get<string>("Bez"); } set { this["Bez"] = value; } }
      public string SerienNr { get { return Get<string>("SerienNr"); } set { this["SerienNr"] = value; } }
      public int Typ { get { return Get<int>("Typ"); } set { this["Typ"] = value; } }
      public bool Update { get { return Get<bool>("Update"); } set { this["Update"] = value; } }
      public int AnzTPGesetzt { get { return Get<int>("AnzTPGesetzt"); } set { this["AnzTPGesetzt"] = value; } }
      public int AnzTPMax { get { return Get<int>("AnzTPMax"); } set { this["AnzTPMax"] = value; } }

      /// <summary>The tblTPPerson column "&lt;ID&gt;_z" of this reader (found again by name after a load).</summary>
      public DataColumn ColZS_Tbl
      {
        // On first read, this looks up the tblTPPerson column named ID plus "_z" (reader 3 gives
        // "3_z") and keeps it. If no such column exists, Columns returns null, nothing is cached,
        // and the lookup repeats next time. Once found, the column stays even if ID changes later.
        // The cast requires the table to sit in a dsStammdaten.
        get { return _ColZS_Tbl ?? (_ColZS_Tbl = ((dsStammdaten)Table.DataSet).tblTPPerson.Columns[ID.ToString() + "_z"]); }
        // Storing a column here skips the name lookup, and a column stored this way is not checked
        // against the "_z" name.
        set { _ColZS_Tbl = value; }
      }

      /// <summary>The tblTPPerson column "&lt;ID&gt;_a" of this reader (found again by name after a load).</summary>
      public DataColumn ColA_Tbl
      {
        // Same scheme as ColZS_Tbl with the suffix "_a", so reader 3 maps to "3_a".
        get { return _ColA_Tbl ?? (_ColA_Tbl = ((dsStammdaten)Table.DataSet).tblTPPerson.Columns[ID.ToString() + "_a"]); }
        set { _ColA_Tbl = value; }
      }

      /// <summary>The online tile that shows this reader (run time only).</summary>
      public object ucLeserRef { get; set; }

      /// <summary>
      /// Returns null when no tblLeserCfg7 row has this reader's ID, which the relation without
      /// constraints allows; the same holds for the J config below.
      /// </summary>
      public tblLeserCfg7Row tblLeserCfg7Row { get { return (tblLeserCfg7Row)GetParentRow(Table.ParentRelations["tblLeserCfg7_tblLeser"]); } }
      public tblLeserCfgJRow tblLeserCfgJRow { get { return (tblLeserCfgJRow)GetParentRow(Table.ParentRelations["tblLeserCfgJ_tblLeser"]); } }
    }
    #endregion

    #region tblLeserCfg7
    [Serializable]
    public class tblLeserCfg7DataTable : cTypedTable<tblLeserCfg7Row>
    {
      public tblLeserCfg7DataTable() : base("tblLeserCfg7")
      {
        // Col returns the new column, so the ID column is created and made the primary key in one
        // step. The ID is not generated here and must equal the tblLeser ID it configures.
        PrimaryKey = new DataColumn[] { Col("ID", typeof(int)) };
        // Eight columns Bit0 to Bit7, all false by default, matching pBit0 to pBit7 of SaveCfg7
        // and LoadCfgFinished7.
        for (int i = 0; i < 8; i++)
          Col("Bit" + i, typeof(bool), false);
        // Schaltzeit starts at 1; SZSekMin corresponds to pSekMin of the Cfg7 calls.
        Col("Schaltzeit", typeof(byte), (byte)1);
        Col("SZSekMin", typeof(bool), false);
      }
      protected tblLeserCfg7DataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblLeserCfg7Row NewtblLeserCfg7Row() { return (tblLeserCfg7Row)NewRow(); }
      public void AddtblLeserCfg7Row(tblLeserCfg7Row row) { Rows.Add(row); }
    }

    public class tblLeserCfg7Row : cTypedRow
    {
      public tblLeserCfg7Row(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public bool Bit0 { get { return Get<bool>("Bit0"); } set { this["Bit0"] = value; } }
      public bool Bit1 { get { return Get<bool>("Bit1"); } set { this["Bit1"] = value; } }
      public bool Bit2 { get { return Get<bool>("Bit2"); } set { this["Bit2"] = value; } }
      public bool Bit3 { get { return Get<bool>("Bit3"); } set { this["Bit3"] = value; } }
      public bool Bit4 { get { return Get<bool>("Bit4"); } set { this["Bit4"] = value; } }
      public bool Bit5 { get { return Get<bool>("Bit5"); } set { this["Bit5"] = value; } }
      public bool Bit6 { get { return Get<bool>("Bit6"); } set { this["Bit6"] = value; } }
      public bool Bit7 { get { return Get<bool>("Bit7"); } set { this["Bit7"] = value; } }
      public byte Schaltzeit { get { return Get<byte>("Schaltzeit"); } set { this["Schaltzeit"] = value; } }
      public bool SZSekMin { get { return Get<bool>("SZSekMin"); } set { this["SZSekMin"] = value; } }
    }
    #endregion

    #region tblLeserCfgJ, tblLeserCfgJ_OF
    [Serializable]
    public class tblLeserCfgJDataTable : cTypedTable<tblLeserCfgJRow>
    {
      public tblLeserCfgJDataTable() : base("tblLeserCfgJ")
      {
        // As in tblLeserCfg7, ID is a plain primary key that must match the reader's tblLeser ID.
        PrimaryKey = new DataColumn[] { Col("ID", typeof(int)) };
        Col("Modus", typeof(byte), (byte)0);
        // AnzahlTP, AnzahlEvents and Schaltdauer are ushort, as in SaveCfgJ and LoadCfgFinishedJ.
        Col("AnzahlTP", typeof(ushort), (ushort)0);
        Col("AnzahlEvents", typeof(ushort), (ushort)0);
        Col("Schaltdauer", typeof(ushort), (ushort)0);
        // These two are int rather than ushort so that the -1 marker fits. SaveCfgJ takes ushort,
        // so a -1 has to be dealt with before these values are sent.
        Col("TasterMax", typeof(int), -1);       // -1: vom Leser nicht unterstützt
        Col("TPZS", typeof(int), -1);            // -1: vom Leser nicht unterstützt
      }
      protected tblLeserCfgJDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblLeserCfgJRow NewtblLeserCfgJRow() { return (tblLeserCfgJRow)NewRow(); }
      public void AddtblLeserCfgJRow(tblLeserCfgJRow row) { Rows.Add(row); }
    }

    public class tblLeserCfgJRow : cTypedRow
    {
      public tblLeserCfgJRow(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public byte Modus { get { return Get<byte>("Modus"); } set { this["Modus"] = value; } }
      public ushort AnzahlTP { get { return Get<ushort>("AnzahlTP"); } set { this["AnzahlTP"] = value; } }
      public ushort AnzahlEvents { get { return Get<ushort>("AnzahlEvents"); } set { this["AnzahlEvents"] = value; } }
      public ushort Schaltdauer { get { return Get<ushort>("Schaltdauer"); } set { this["Schaltdauer"] = value; } }
      public int TasterMax { get { return Get<int>("TasterMax"); } set { this["TasterMax"] = value; } }
      public int TPZS { get { return Get<int>("TPZS"); } set { this["TPZS"] = value; } }

      /// <summary>
      /// Child rows through the relation by ID. They come back in whatever order GetChildRows
      /// gives, and nothing here sorts them by Nr.
      /// </summary>
      public tblLeserCfgJ_OFRow[] GettblLeserCfgJ_OFRows()
      {
        return GetChildRows(Table.ChildRelations["tblLeserCfgJ_tblLeserCfgJ_OF"]).Cast<tblLeserCfgJ_OFRow>().ToArray();
      }
    }

    /// <summary>Output functions of a J reader, one row per output in reader order.</summary>
    [Serializable]
    public class tblLeserCfgJ_OFDataTable : cTypedTable<tblLeserCfgJ_OFRow>
    {
      public tblLeserCfgJ_OFDataTable() : base("tblLeserCfgJ_OF")
      {
        // ID holds the owning tblLeserCfgJ ID, not a row key, so many rows share one ID and the
        // table has no primary key.
        Col("ID", typeof(int));
        Col("Funktion", typeof(byte), (byte)0);
        Col("Nr", typeof(byte));
      }
      protected tblLeserCfgJ_OFDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      /// <summary>
      /// The values go to AddRow by position, so their order must follow the column order ID,
      /// Funktion, Nr.
      /// </summary>
      public tblLeserCfgJ_OFRow AddtblLeserCfgJ_OFRow(tblLeserCfgJRow parent, byte Funktion, byte Nr) { return AddRow(parent.ID, Funktion, Nr); }
    }

    public class tblLeserCfgJ_OFRow : cTypedRow
    {
      public tblLeserCfgJ_OFRow(DataRowBuilder rb) : base(rb) { }

      public byte Funktion { get { return Get<byte>("Funktion"); } set { this["Funktion"] = value; } }
    }
    #endregion

    #region tblTPPerson, tblPersonen
    [Serializable]
    public class tblTPPersonDataTable : cTypedTable<tblTPPersonRow>
    {
      public tblTPPersonDataTable() : base("tblTPPerson")
      {
        // The four fixed columns come first. The per-reader columns "<ID>_z" and "<ID>_a" are
        // added after them at run time and are reached through tblLeserRow.ColZS_Tbl and ColA_Tbl.
        Key("ID", 1, 1);
        Col("TPNr", typeof(string));
        Col("Name", typeof(string));
        Col("Bemerkung", typeof(string));
      }
      protected tblTPPersonDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblTPPersonRow NewtblTPPersonRow() { return (tblTPPersonRow)NewRow(); }
      public void AddtblTPPersonRow(tblTPPersonRow row) { Rows.Add(row); }
    }

    public class tblTPPersonRow : cTypedRow
    {
      public tblTPPersonRow(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public string TPNr { get { return Get<string>("TPNr"); } set { this["TPNr"] = value; } }
      public string Name { get { return Get<string>("Name"); } set { this["Name"] = value; } }
      public string Bemerkung { get { return Get<string>("Bemerkung"); } set { this["Bemerkung"] = value; } }
      public bool IsNameNull() { return IsNull("Name"); }
      public bool IsBemerkungNull() { return IsNull("Bemerkung"); }
    }

    [Serializable]
    public class tblPersonenDataTable : cTypedTable<tblPersonenRow>
    {
      public tblPersonenDataTable() : base("tblPersonen")
      {
        // There is no key column, so duplicate rows are not rejected; TPNr may be null, which
        // IsTPNrNull checks.
        Col("Name", typeof(string));
        Col("TPNr", typeof(string));
      }
      protected tblPersonenDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblPersonenRow NewtblPersonenRow() { return (tblPersonenRow)NewRow(); }
      public void AddtblPersonenRow(tblPersonenRow row) { Rows.Add(row); }
    }

    public class tblPersonenRow : cTypedRow
    {
      public tblPersonenRow(DataRowBuilder rb) : base(rb) { }

      public string Name { get { return Get<string>("Name"); } set { this["Name"] = value; } }
      public string TPNr { get { return Get<string>("TPNr"); } set { this["TPNr"] = value; } }
      public bool IsTPNrNull() { return IsNull("TPNr"); }
    }
    #endregion

    #region tblZeitschema1..3
    [Serializable]
    public class tblZeitschema1DataTable : cTypedTable<tblZeitschema1Row>
    {
      public tblZeitschema1DataTable() : base("tblZeitschema1")
      {
        Key("ID", -1, -1);           // -1 und -2 sind die festen Zeitschemas, 0 bedeutet "keins"
        Col("Bez", typeof(string));
        // Typ and Sonderfunktion store enum values as byte, starting at eZSTyp.NurZeitfenster and
        // eZSSonderFunktion.Keine.
        Col("Typ", typeof(byte), (byte)eZSTyp.NurZeitfenster);
        Col("Sonderfunktion", typeof(byte), (byte)eZSSonderFunktion.Keine);
      }
      protected tblZeitschema1DataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblZeitschema1Row NewtblZeitschema1Row() { return (tblZeitschema1Row)NewRow(); }
      public void AddtblZeitschema1Row(tblZeitschema1Row row) { Rows.Add(row); }
      /// <summary>
      /// Passes null in the ID position, so the ID comes from the column's Key settings rather than
      /// the caller; the other values follow the column order Bez, Typ, Sonderfunktion.
      /// </summary>
      public tblZeitschema1Row AddtblZeitschema1Row(string Bez, byte Typ, byte Sonderfunktion) { return AddRow(null, Bez, Typ, Sonderfunktion); }
      /// <summary>
      /// Null if no schema has this ID.
      /// </summary>
      public tblZeitschema1Row FindByID(int ID) { return (tblZeitschema1Row)Rows.Find(ID); }
    }

    public class tblZeitschema1Row : cTypedRow
    {
      public tblZeitschema1Row(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public string Bez { get { return Get<string>("Bez"); } set { this["Bez"] = value; } }
      public byte Typ { get { return Get<byte>("Typ"); } set { this["Typ"] = value; } }
      public byte Sonderfunktion { get { return Get<byte>("Sonderfunktion"); } set { this["Sonderfunktion"] = value; } }

      public tblZeitschema2Row[] GettblZeitschema2Rows() { return GetChildRows(Table.ChildRelations["tblZeitschema1_tblZeitschema2"]).Cast<tblZeitschema2Row>().ToArray(); }
      public tblZeitschema3Row[] GettblZeitschema3Rows() { return GetChildRows(Table.ChildRelations["tblZeitschema1_tblZeitschema3"]).Cast<tblZeitschema3Row>().ToArray(); }
    }

    /// <summary>Time windows of a Zeitschema.</summary>
    [Serializable]
    public class tblZeitschema2DataTable : cTypedTable<tblZeitschema2Row>
    {
      public tblZeitschema2DataTable() : base("tblZeitschema2")
      {
        Col("ID", typeof(int));
        // The hours and minutes of a window start at 0, in the order StdVon, MinVon, StdBis,
        // MinBis; dsTP_ZS uses minute-first order for the same values.
        foreach (string lvC in new string[] { "StdVon", "MinVon", "StdBis", "MinBis" })
          Col(lvC, typeof(byte), (byte)0);
        // One bool per weekday, Montag to Sonntag in Tage order; dsTP_ZS reads the same array, so
        // both tables name their day columns alike.
        foreach (string lvC in Tage)
          Col(lvC, typeof(bool), false);
      }
      protected tblZeitschema2DataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      /// <summary>
      /// Static and internal so that dsTP_ZS can share it. Its order fixes both the order of the
      /// day columns and the order of AddtblZeitschema2Row's day parameters.
      /// </summary>
      internal static readonly string[] Tage = { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "Sonntag" };

      public tblZeitschema2Row NewtblZeitschema2Row() { return (tblZeitschema2Row)NewRow(); }
      public void AddtblZeitschema2Row(tblZeitschema2Row row) { Rows.Add(row); }
      public tblZeitschema2Row AddtblZeitschema2Row(tblZeitschema1Row parent, byte StdVon, byte MinVon, byte StdBis, byte MinBis,
        bool Montag, bool Dienstag, bool Mittwoch, bool Donnerstag, bool Freitag, bool Samstag, bool Sonntag)
      {
        // Positional: the arguments must follow the column order, which is ID, the four time
        // bytes, then the seven days.
        return AddRow(parent.ID, StdVon, MinVon, StdBis, MinBis, Montag, Dienstag, Mittwoch, Donnerstag, Freitag, Samstag, Sonntag);
      }
    }

    public class tblZeitschema2Row : cZeitfensterRow
    {
      public tblZeitschema2Row(DataRowBuilder rb) : base(rb) { }

      public tblZeitschema1Row tblZeitschema1Row { get { return (tblZeitschema1Row)GetParentRow(Table.ParentRelations["tblZeitschema1_tblZeitschema2"]); } }
    }

    /// <summary>Date ranges of a Zeitschema of Typ DatumUndZeitfenster; Jahr is a year ID (10 = 2010).</summary>
    [Serializable]
    public class tblZeitschema3DataTable : cTypedTable<tblZeitschema3Row>
    {
      public tblZeitschema3DataTable() : base("tblZeitschema3")
      {
        Col("ID", typeof(int));
        // Every date part starts at 1, so a new range reads day 1, month 1, year ID 1 until it is
        // set. From comes before To, each as day, month, year.
        foreach (string lvC in new string[] { "TagVon", "MonatVon", "JahrVon", "TagBis", "MonatBis", "JahrBis" })
          Col(lvC, typeof(byte), (byte)1);
      }
      protected tblZeitschema3DataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      /// <summary>
      /// The values follow the column order, parent ID first.
      /// </summary>
      public tblZeitschema3Row AddtblZeitschema3Row(tblZeitschema1Row parent, byte TagVon, byte MonatVon, byte JahrVon, byte TagBis, byte MonatBis, byte JahrBis)
      {
        return AddRow(parent.ID, TagVon, MonatVon, JahrVon, TagBis, MonatBis, JahrBis);
      }
    }

    public class tblZeitschema3Row : cTypedRow
    {
      public tblZeitschema3Row(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public byte TagVon { get { return Get<byte>("TagVon"); } set { this["TagVon"] = value; } }
      public byte MonatVon { get { return Get<byte>("MonatVon"); } set { this["MonatVon"] = value; } }
      public byte JahrVon { get { return Get<byte>("JahrVon"); } set { this["JahrVon"] = value; } }
      public byte TagBis { get { return Get<byte>("TagBis"); } set { this["TagBis"] = value; } }
      public byte MonatBis { get { return Get<byte>("MonatBis"); } set { this["MonatBis"] = value; } }
      public byte JahrBis { get { return Get<byte>("JahrBis"); } set { this["JahrBis"] = value; } }
      public tblZeitschema1Row tblZeitschema1Row { get { return (tblZeitschema1Row)GetParentRow(Table.ParentRelations["tblZeitschema1_tblZeitschema3"]); } }
    }
    #endregion

    #region tblOptions
    [Serializable]
    public class tblOptionsDataTable : cTypedTable<tblOptionsRow>
    {
      public tblOptionsDataTable() : base("tblOptions")
      {
        // None of these columns gets a default here, and only LastNewVersion has a null check, so
        // reading any other unset column depends on how Get treats DBNull.
        Col("LE_Expanded", typeof(bool));
        Col("LE_Height", typeof(double));
        Col("LE_AEOC", typeof(byte));
        Col("LE_MaxE", typeof(ushort));
        // LizenzServerIP is the host part of the licence server address used for
        // ISCLizenzRequestCOM.
        Col("LizenzServerIP", typeof(string));
        Col("LastNewVersion", typeof(string));
        Col("CreationDate", typeof(DateTime));
      }
      protected tblOptionsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblOptionsRow NewtblOptionsRow() { return (tblOptionsRow)NewRow(); }
      public void AddtblOptionsRow(tblOptionsRow row) { Rows.Add(row); }
    }

    public class tblOptionsRow : cTypedRow
    {
      public tblOptionsRow(DataRowBuilder rb) : base(rb) { }

      public bool LE_Expanded { get { return Get<bool>("LE_Expanded"); } set { this["LE_Expanded"] = value; } }
      public double LE_Height { get { return Get<double>("LE_Height"); } set { this["LE_Height"] = value; } }
      public byte LE_AEOC { get { return Get<byte>("LE_AEOC"); } set { this["LE_AEOC"] = value; } }
      public ushort LE_MaxE { get { return Get<ushort>("LE_MaxE"); } set { this["LE_MaxE"] = value; } }
      public string LizenzServerIP { get { return Get<string>("LizenzServerIP"); } set { this["LizenzServerIP"] = value; } }
      public string LastNewVersion { get { return Get<string>("LastNewVersion"); } set { this["LastNewVersion"] = value; } }
      public DateTime CreationDate { get { return Get<DateTime>("CreationDate"); } set { this["CreationDate"] = value; } }
      public bool IsLastNewVersionNull() { return IsNull("LastNewVersion"); }
    }
    #endregion

    #region tblLG, tblLG_CP
    /// <summary>Reader gateways (LeserGateway) with their COM ports in tblLG_CP.</summary>
    [Serializable]
    public class tblLGDataTable : cTypedTable<tblLGRow>
    {
      public tblLGDataTable() : base("tblLG")
      {
        Key("ID", 1, 1);
        Col("IP", typeof(string));
        Col("Port", typeof(int));
        Col("Bez", typeof(string));
        Col("Farbe", typeof(string));
        Col("Activ", typeof(bool), true);
      }
      protected tblLGDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblLGRow NewtblLGRow() { return (tblLGRow)NewRow(); }
      public void AddtblLGRow(tblLGRow row) { Rows.Add(row); }
      /// <summary>
      /// ID is passed as null for the table's Key to fill. The method returns the added row, which
      /// AddtblLG_CPRow then takes as its parent.
      /// </summary>
      public tblLGRow AddtblLGRow(string IP, int Port, string Bez, string Farbe, bool Activ) { return AddRow(null, IP, Port, Bez, Farbe, Activ); }
    }

    public class tblLGRow : cTypedRow
    {
      public tblLGRow(DataRowBuilder rb) : base(rb) { }

      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public string IP { get { return Get<string>("IP"); } set { this["IP"] = value; } }
      public int Port { get { return Get<int>("Port"); } set { this["Port"] = value; } }
      public string Bez { get { return Get<string>("Bez"); } set { this["Bez"] = value; } }
      public string Farbe { get { return Get<string>("Farbe"); } set { this["Farbe"] = value; } }
      public bool Activ { get { return Get<bool>("Activ"); } set { this["Activ"] = value; } }

      public tblLG_CPRow[] GettblLG_CPRows() { return GetChildRows(Table.ChildRelations["tblLG_tblLG_CP"]).Cast<tblLG_CPRow>().ToArray(); }
    }

    [Serializable]
    public class tblLG_CPDataTable : cTypedTable<tblLG_CPRow>
    {
      public tblLG_CPDataTable() : base("tblLG_CP")
      {
        // LG_ID points to tblLG.ID. There are several port rows per gateway, and they have no key
        // of their own.
        Col("LG_ID", typeof(int));
        Col("CP", typeof(string));
      }
      protected tblLG_CPDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      /// <summary>
      /// Stores only the parent's ID; with the relation's constraints, the parent must already be
      /// in tblLG when this row is added.
      /// </summary>
      public tblLG_CPRow AddtblLG_CPRow(tblLGRow parent, string CP) { return AddRow(parent.ID, CP); }
    }

    public class tblLG_CPRow : cTypedRow
    {
      public tblLG_CPRow(DataRowBuilder rb) : base(rb) { }

      public string CP { get { return Get<string>("CP"); } set { this["CP"] = value; } }
    }
    #endregion
  }
}
