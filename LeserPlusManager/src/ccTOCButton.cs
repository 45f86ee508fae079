/*
 * A RadioButton subclass that adds an ImageSource dependency property named MyIcon. Because the
 * default style key is overridden to this type, WPF applies a style keyed to ccTOCButton instead
 * of the plain RadioButton template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LeserPlusManager
{
    /// <summary>
    /// Custom control for text or picture + text menu item.
    /// </summary>

    public class ccTOCButton : RadioButton
    {
        public static readonly DependencyProperty MyIconProperty; // Icon as visual

        static ccTOCButton()
        {
            MyIconProperty = DependencyProperty.Register("MyIcon", typeof(ImageSource), typeof(ccTOCButton));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccTOCButton), new FrameworkPropertyMetadata(typeof(ccTOCButton)));
        }

        public ImageSource MyIcon
        {
            get { return (ImageSource)GetValue(MyIconProperty); }
            set { SetValue(MyIconProperty, value); }
        }
    }
}
