using CodaBib;
using CodaBib.dsStammdatenTableAdapters;
using CodaBib.dsAuskunftTableAdapters;
using System.Windows;
using WcfClientApi;

namespace LeserPlusManager
{
  /// <summary>
  /// Raised with the clicked tile and the tblLG row it shows.
  /// </summary>
  public delegate void MyLGBorder_Click(MyLGBorder pLGBorder, dsStammdaten.tblLGRow pRow);
}
