// Stand-in for the DateTimePicker of the Extended WPF Toolkit, which no package registry here serves:
// a text box under the toolkit's XML namespace whose text is the date and time of Value
// ("dd.MM.yyyy HH:mm"); what the user types becomes Value when it parses, empty text is null.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
  public class DateTimePicker : TextBox
  {
    public const string Format = "dd.MM.yyyy HH:mm";

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).ShowValue()));

    public DateTime? Value
    {
      get { return (DateTime?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    private bool _Showing;

    private void ShowValue()
    {
      _Showing = true;
      Text = (Value == null) ? string.Empty : Value.Value.ToString(Format, CultureInfo.InvariantCulture);
      _Showing = false;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      if (_Showing) return;
      DateTime lvDT;
      if (Text.Trim() == string.Empty)
        SetCurrentValue(ValueProperty, null);
      else if (DateTime.TryParseExact(Text.Trim(), Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out lvDT))
        SetCurrentValue(ValueProperty, lvDT);
    }
  }
}
