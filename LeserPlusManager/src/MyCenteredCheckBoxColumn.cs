/*
 * Subclasses the WPF DataGrid checkbox column so that both the display and the editing checkbox
 * are centred in their cell. Each override keeps the base class's generated element and changes
 * only its alignment.
 */
using System.Windows;
using System.Windows.Controls;

namespace LeserPlusManager
{
    public class MyCenteredCheckBoxColumn : DataGridCheckBoxColumn
    {
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement editingElement = base.GenerateEditingElement(cell, dataItem);
            // The base element would otherwise take the cell's default alignment, so the box would
            // not line up with the centred display element when editing starts.
            editingElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            editingElement.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            return editingElement;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            element.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            element.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            return element;
        }
    }
}
