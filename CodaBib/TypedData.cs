using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace CodaBib
{
  /// <summary>
  /// Base of the typed DataSets (dsStammdaten, dsProt, dsTP_ZS). Serialized with their schema, so
  /// that columns added at run time (the per-reader columns of tblTPPerson) survive a save and load.
  /// </summary>
  [Serializable]
  public abstract class cTypedDataSet : DataSet
  {
    protected cTypedDataSet(string pName)
    {
      DataSetName = pName;
      InitClass();
    }

    protected cTypedDataSet(SerializationInfo info, StreamingContext context) : base(info, context, false)
    {
      InitClass();
      DataSet lvDS = new DataSet();
      lvDS.ReadXmlSchema(new XmlTextReader(new StringReader((string)info.GetValue("XmlSchema", typeof(string)))));
      Merge(lvDS, false, MissingSchemaAction.Add);
      GetSerializationData(info, context);
    }

    /// <summary>Creates the tables and relations.</summary>
    protected abstract void InitClass();

    /// <summary>With pConstraints the child rows must have a parent, and go with it when it is deleted (cascade).</summary>
    protected static void Relation(DataSet pDS, string pName, DataColumn pParent, DataColumn pChild, bool pConstraints)
    {
      pDS.Relations.Add(new DataRelation(pName, pParent, pChild, pConstraints));
    }
  }

  /// <summary>Base of the typed tables: Count, indexer, typed rows, column set-up.</summary>
  [Serializable]
  public abstract class cTypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
  {
    protected cTypedTable(string pName)
    {
      TableName = pName;
    }

    protected cTypedTable(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public int Count { get { return Rows.Count; } }

    public TRow this[int index] { get { return (TRow)Rows[index]; } }

    protected override Type GetRowType() { return typeof(TRow); }

    protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
    {
      return (DataRow)Activator.CreateInstance(typeof(TRow), builder);
    }

    protected DataColumn Col(string pName, Type pType, object pDefault = null)
    {
      DataColumn lvC = Columns.Add(pName, pType);
      if (pDefault != null) lvC.DefaultValue = pDefault;
      return lvC;
    }

    protected DataColumn Key(string pName, int pSeed, int pStep)
    {
      DataColumn lvC = Col(pName, typeof(int));
      lvC.AutoIncrement = true;
      lvC.AutoIncrementSeed = pSeed;
      lvC.AutoIncrementStep = pStep;
      lvC.AllowDBNull = false;
      PrimaryKey = new DataColumn[] { lvC };
      return lvC;
    }

    protected TRow AddRow(params object[] pValues)
    {
      return (TRow)Rows.Add(pValues);
    }
  }

  /// <summary>Base of the typed rows: typed access to a column by name.</summary>
  public abstract class cTypedRow : DataRow
  {
    protected cTypedRow(DataRowBuilder rb) : base(rb)
    {
    }

    protected T Get<T>(string pCol)
    {
      object lvV = this[pCol];
      if (lvV == DBNull.Value)
        throw new StrongTypingException("The value for column '" + pCol + "' in table '" + Table.TableName + "' is DBNull.", null);
      return (T)lvV;
    }
  }

  /// <summary>A time window (tblZeitschema2 of dsStammdaten and of dsTP_ZS).</summary>
  public abstract class cZeitfensterRow : cTypedRow
  {
    protected cZeitfensterRow(DataRowBuilder rb) : base(rb)
    {
    }

    public int ID { get { return Get<int>("ID"); } set { this["ID"] = value; } }
    public byte StdVon { get { return Get<byte>("StdVon"); } set { this["StdVon"] = value; } }
    public byte MinVon { get { return Get<byte>("MinVon"); } set { this["MinVon"] = value; } }
    public byte StdBis { get { return Get<byte>("StdBis"); } set { this["StdBis"] = value; } }
    public byte MinBis { get { return Get<byte>("MinBis"); } set { this["MinBis"] = value; } }
    public bool Montag { get { return Get<bool>("Montag"); } set { this["Montag"] = value; } }
    public bool Dienstag { get { return Get<bool>("Dienstag"); } set { this["Dienstag"] = value; } }
    public bool Mittwoch { get { return Get<bool>("Mittwoch"); } set { this["Mittwoch"] = value; } }
    public bool Donnerstag { get { return Get<bool>("Donnerstag"); } set { this["Donnerstag"] = value; } }
    public bool Freitag { get { return Get<bool>("Freitag"); } set { this["Freitag"] = value; } }
    public bool Samstag { get { return Get<bool>("Samstag"); } set { this["Samstag"] = value; } }
    public bool Sonntag { get { return Get<bool>("Sonntag"); } set { this["Sonntag"] = value; } }
  }
}
