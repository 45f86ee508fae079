using System;
using System.Data;
using System.Runtime.Serialization;
using CodaBib;

namespace LeserPlusManager
{
    /// <summary>
    /// Lookup lists for the combo boxes (hours, minutes, days, switching times, special functions):
    /// tblStdMin with a byte ID (the bound value) and its text Bez.
    /// </summary>
    public class dsTmp
    {
        [Serializable]
        public class tblStdMinDataTable : cTypedTable<tblStdMinRow>
        {
            public tblStdMinDataTable() : base("tblStdMin")
            {
                Col("ID", typeof(byte));
                Col("Bez", typeof(string));
            }
            protected tblStdMinDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

            public tblStdMinRow AddtblStdMinRow(byte ID, string Bez) { return AddRow(ID, Bez); }
        }

        public class tblStdMinRow : cTypedRow
        {
            public tblStdMinRow(DataRowBuilder rb) : base(rb) { }
        }
    }
}
