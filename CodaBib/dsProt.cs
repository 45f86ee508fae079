/*
 * Defines the typed DataSet for reader events, with one table tblEvents whose rows expose typed
 * properties over named columns. The table has its own serialization constructor, so it can be
 * rebuilt without the surrounding dsProt.
 */
using System;
using System.Runtime.Serialization;
using System.Data;

namespace CodaBib
{
  /// <summary>Events of the readers (Prot.dat); tblEventsDataTable also travels alone between gateway and manager.</summary>
  [Serializable]
  public class dsProt : cTypedDataSet
  {
    public dsProt() : base("dsProt") { }
    /// <summary>
    /// Deserialization constructor; the ISerializable pattern used by DataSet calls it, so it must
    /// stay even though nothing here calls it.
    /// </summary>
    protected dsProt(SerializationInfo info, StreamingContext context) : base(info, context) { }

    /// <summary>
    /// Lookup by table name, which gives null if no table named tblEvents was added in InitClass.
    /// </summary>
    public tblEventsDataTable tblEvents { get { return (tblEventsDataTable)Tables["tblEvents"]; } }

    protected override void InitClass()
    {
      Tables.Add(new tblEventsDataTable());
    }

    [Serializable]
    public class tblEventsDataTable : cTypedTable<tblEventsRow>
    {
      public tblEventsDataTable() : base("tblEvents")
      {
        // Only LeserID and LeserBez get defaults here, and IsNameNull is the only null check
        // offered for the rest.
        Col("LeserID", typeof(int), 0);
        Col("LeserBez", typeof(string), string.Empty);
        Col("TP", typeof(string));
        Col("Name", typeof(string));
        Col("Wann", typeof(DateTime));
        Col("Berechtigung", typeof(byte));
        Col("SchaltEreignis", typeof(byte));
      }
      protected tblEventsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public tblEventsRow NewtblEventsRow() { return (tblEventsRow)NewRow(); }
      public void AddtblEventsRow(tblEventsRow row) { Rows.Add(row); }
    }

    public class tblEventsRow : cTypedRow
    {
      public tblEventsRow(DataRowBuilder rb) : base(rb) { }

      public int LeserID { get { return Get<int>("LeserID"); } set { this["LeserID"] = value; } }
      public string LeserBez { get { return Get<string>("LeserBez"); } set { this["LeserBez"] = value; } }
      public string TP { get { return Get<string>("TP"); } set { this["TP"] = value; } }
      public string Name { get { return Get<string>("Name"); } set { this["Name"] = value; } }
      public DateTime Wann { get { return Get<DateTime>("Wann"); } set { this["Wann"] = value; } }
      public byte Berechtigung { get { return Get<byte>("Berechtigung"); } set { this["Berechtigung"] = value; } }
      public byte SchaltEreignis { get { return Get<byte>("SchaltEreignis"); } set { this["SchaltEreignis"] = value; } }
      public bool IsNameNull() { return IsNull("Name"); }
    }
  }
}
