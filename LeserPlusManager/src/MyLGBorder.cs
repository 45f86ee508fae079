/*
 * Shows one tblLGRow as a rounded box filled with the row's Farbe colour and labelled with its Bez
 * text. Left mouse down raises Click, and the context menu's single delete item raises WantDel;
 * both pass this box and its row. While AppGlobals.BGJobRuns.BGJobRuns is true, neither event
 * fires, no hand cursor is shown and the context menu is removed. This class never fills
 * _ucLeserAdded itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LeserPlusManager
{
    /// <summary>
    /// Signature shared by the Click and WantDel events; passes the clicked box and the row it was built for.
    /// </summary>
    public delegate void MyLGBorder_Click(MyLGBorder pLGBorder, CodaBib.dsStammdaten.tblLGRow pRow);

    /// <summary>
    /// LG box for main page visual.
    /// </summary>
    public class MyLGBorder : Border
    {
        public event MyLGBorder_Click Click;
        public event MyLGBorder_Click WantDel;

        private CodaBib.dsStammdaten.tblLGRow _Row;
        public System.Collections.Generic.List<ucLeser> _ucLeserAdded = new System.Collections.Generic.List<ucLeser>(); // readers added
        private TextBlock _TB = new TextBlock();
        private ContextMenu _CM;

        public MyLGBorder(CodaBib.dsStammdaten.tblLGRow pRow)
        {
            this._Row = pRow; // Assign this row to the border

            // BrushConverter accepts colour names or hex strings; a Farbe value it cannot parse
            // throws, and the box is not built.
            this.Background = (Brush)new BrushConverter().ConvertFromString(pRow.Farbe);

            // Style
            this.Margin = new Thickness(5);
            this.CornerRadius = new CornerRadius(5);

            // Events
            this.MouseEnter += lvLbl_MouseEnter;
            this.MouseLeave += lvLbl_MouseLeave;
            this.MouseLeftButtonDown += lvLbl_MouseLeftButtonDown;

            this._TB.Text = this._Row.Bez;
            this._TB.Margin = new Thickness(5);
            this._TB.VerticalAlignment = VerticalAlignment.Center;
            this.Child = this._TB; // Set box content

            // Context menu
            this._CM = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = LangStr.Loeschen;
            mi.Click += lvMI_Click;
            this._CM.Items.Add(mi);
            this.ContextMenu = this._CM;

        }

        private void lvMI_Click(object sender, RoutedEventArgs e)
        {
            // Rechecks the job flag on the click itself, because a menu opened before a job
            // started is only removed on the next mouse enter.
            if (this.WantDel != null && !AppGlobals.BGJobRuns.BGJobRuns)
            {
                this.WantDel(this, this._Row);
            }
        }

        private void lvLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Click != null && !AppGlobals.BGJobRuns.BGJobRuns)
            {
                this.Click(this, this._Row);
            }
        }

        private void lvLbl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Runs even during a job, so a hand cursor set on entry is always cleared on leave.
            Mouse.OverrideCursor = null; // Set cursor
        }

        private void lvLbl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The menu is attached again on each mouse enter, so it comes back once the job flag
            // clears.
            if (!AppGlobals.BGJobRuns.BGJobRuns)
            {
                this.ContextMenu = this._CM;
                Mouse.OverrideCursor = Cursors.Hand; // Set cursor
            }
            else { this.ContextMenu = null; }
        }
    }
}
