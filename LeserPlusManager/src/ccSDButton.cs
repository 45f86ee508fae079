/*
 * A RadioButton, so buttons in one group exclude each other, with an extra MyIcon image property.
 * The static constructor registers that property and points the default style key at this type, so
 * its look comes from a style keyed to ccSDButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LeserPlusManager
{
    /// <summary>
    /// Custom control for up/down buttons.
    /// </summary>

    public class ccSDButton : RadioButton
    {
        public static readonly DependencyProperty MyIconProperty; // Icon as visual

        static ccSDButton()
        {
            MyIconProperty = DependencyProperty.Register("MyIcon", typeof(ImageSource), typeof(ccSDButton));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccSDButton), new FrameworkPropertyMetadata(typeof(ccSDButton)));
        }

        public ImageSource MyIcon
        {
            get { return (ImageSource)GetValue(MyIconProperty); }
            set { SetValue(MyIconProperty, value); }
        }
    }
}
