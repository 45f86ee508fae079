/*
 * Defines the typed DataSet that carries one reader's transponder list and its schedules between
 * manager and gateway. tblTP lists each transponder with a ZeitschemaID, and tblZeitschema2 and
 * tblZeitschema3 hold the windows and date ranges under that ID. The relations link them by that
 * ID alone. The window and date tables reuse names from dsStammdaten but not its column order or
 * column set, so data moving between the two must be mapped column by column.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace CodaBib
{
  /// <summary>
  /// Transponders and their Zeitschemas as written to or read from one reader (SaveTP_ZS / LoadTP_ZS_Finished).
  /// Transponders with the same schedule share a ZeitschemaID; per ID 4 time windows, or 2 time windows
  /// and 2 date ranges for the date readers (Leser8JA, Leser8J_DT), in reader order.
  /// </summary>
  [Serializable]
  public class dsTP_ZS : cTypedDataSet
  {
    public dsTP_ZS() : base("dsTP_ZS") { }
    protected dsTP_ZS(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public tblTPDataTable tblTP { get { return (tblTPDataTable)Tables["tblTP"]; } }
    public tblZeitschema2DataTable tblZeitschema2 { get { return (tblZeitschema2DataTable)Tables["tblZeitschema2"]; } }
    public tblZeitschema3DataTable tblZeitschema3 { get { return (tblZeitschema3DataTable)Tables["tblZeitschema3"]; } }

    protected override void InitClass()
    {
      Tables.Add(new tblTPDataTable());
      Tables.Add(new tblZeitschema2DataTable());
      Tables.Add(new tblZeitschema3DataTable());
      // several transponders share one ZeitschemaID, so the relations carry no constraints:
      Relation(this, "tblTP_tblZeitschema2", tblTP.Columns["ZeitschemaID"], tblZeitschema2.Columns["ID"], false);
      Relation(this, "tblTP_tblZeitschema3", tblTP.Columns["ZeitschemaID"], tblZeitschema3.Columns["ID"], false);
    }

    [Serializable]
    public class tblTPDataTable : cTypedTable<tblTPRow>
    {
      public tblTPDataTable() : base("tblTP")
      {
        Col("TPNr", typeof(string));
        Col("ZeitschemaID", typeof(int));
      }
      protected tblTPDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      /// <summary>
      /// Positional: TPNr, then ZeitschemaID. No parent row is needed, since the relations have no
      /// constraints.
      /// </summary>
      public tblTPRow AddtblTPRow(string TPNr, int ZeitschemaID) { return AddRow(TPNr, ZeitschemaID); }
    }

    public class tblTPRow : cTypedRow
    {
      public tblTPRow(DataRowBuilder rb) : base(rb) { }

      public string TPNr { get { return Get<string>("TPNr"); } set { this["TPNr"] = value; } }
      public int ZeitschemaID { get { return Get<int>("ZeitschemaID"); } set { this["ZeitschemaID"] = value; } }

      /// <summary>
      /// Returns the windows for this row's ZeitschemaID, so two transponders with the same ID get
      /// the same rows.
      /// </summary>
      public tblZeitschema2Row[] GettblZeitschema2Rows() { return GetChildRows(Table.ChildRelations["tblTP_tblZeitschema2"]).Cast<tblZeitschema2Row>().ToArray(); }
      public tblZeitschema3Row[] GettblZeitschema3Rows() { return GetChildRows(Table.ChildRelations["tblTP_tblZeitschema3"]).Cast<tblZeitschema3Row>().ToArray(); }
    }

    /// <summary>Time windows.</summary>
    [Serializable]
    public class tblZeitschema2DataTable : cTypedTable<tblZeitschema2Row>
    {
      public tblZeitschema2DataTable() : base("tblZeitschema2")
      {
        Col("ID", typeof(int));
        // Minute comes before hour here, unlike the StdVon, MinVon order in dsStammdaten; the day
        // columns share dsStammdaten's Tage names and order.
        foreach (string lvC in new string[] { "MinVon", "StdVon", "MinBis", "StdBis" })
          Col(lvC, typeof(byte), (byte)0);
        foreach (string lvC in dsStammdaten.tblZeitschema2DataTable.Tage)
          Col(lvC, typeof(bool), false);
      }
      protected tblZeitschema2DataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblZeitschema2Row NewtblZeitschema2Row() { return (tblZeitschema2Row)NewRow(); }
      public void AddtblZeitschema2Row(tblZeitschema2Row row) { Rows.Add(row); }
    }

    /// <summary>
    /// Shares cZeitfensterRow with dsStammdaten.tblZeitschema2Row, so code written against the base
    /// type serves both tables.
    /// </summary>
    public class tblZeitschema2Row : cZeitfensterRow
    {
      public tblZeitschema2Row(DataRowBuilder rb) : base(rb) { }
    }

    /// <summary>Date ranges; JahrVon is the year ID (10 = 2010).</summary>
    [Serializable]
    public class tblZeitschema3DataTable : cTypedTable<tblZeitschema3Row>
    {
      public tblZeitschema3DataTable() : base("tblZeitschema3")
      {
        Col("ID", typeof(int));
        // There is only one year byte, JahrVon, and it comes first; the To date has no year column
        // of its own, and all parts start at 1.
        foreach (string lvC in new string[] { "JahrVon", "TagVon", "MonatVon", "TagBis", "MonatBis" })
          Col(lvC, typeof(byte), (byte)1);
      }
      protected tblZeitschema3DataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblZeitschema3Row NewtblZeitschema3Row() { return (tblZeitschema3Row)NewRow(); }
      public void AddtblZeitschema3Row(tblZeitschema3Row row) { Rows.Add(row); }
    }

    public class tblZeitschema3Row : cTypedRow
    {
      public tblZeitschema3Row(DataRowBuilder rb) : base(rb) { }

      /// <summary>
      /// ID is the ZeitschemaID shared with tblTP and tblZeitschema2, not a row key.
      /// </summary>
      public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
      public byte JahrVon { get { return Get<byte>("JahrVon"); } set { this["JahrVon"] = value; } }
      public byte TagVon { get { return Get<byte>("TagVon"); } set { this["TagVon"] = value; } }
      public byte MonatVon { get { return Get<byte>("MonatVon"); } set { this["MonatVon"] = value; } }
      public byte TagBis { get { return Get<byte>("TagBis"); } set { this["TagBis"] = value; } }
      public byte MonatBis { get { return Get<byte>("MonatBis"); } set { this["MonatBis"] = value; } }
    }
  }
}
