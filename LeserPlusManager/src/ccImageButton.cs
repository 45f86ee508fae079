/*
 * A Button subclass that exposes an icon image and the margin around it as dependency properties,
 * so both can be set in XAML, styled and bound like any other button property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LeserPlusManager
    {
    public class ccImageButton : Button
        {
        static ccImageButton()
            {
            // OverrideMetadata, because otherwise das Style never entered
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccImageButton), new FrameworkPropertyMetadata(typeof(ccImageButton)));
            }

        /// <summary>
        /// By default the icon has 2 units of space below it and none on the other sides.
        /// </summary>
        public static readonly DependencyProperty MyIconMarginProperty = DependencyProperty.Register("MyIconMargin", typeof(Thickness), typeof(ccImageButton), new PropertyMetadata(new Thickness(0, 0, 0, 2)));

        public ccImageButton()
            {
            // Sets a zero margin as a local value, which outranks any Margin setter coming from a
            // style.
            Margin = new Thickness(0);
            }

        public Thickness MyIconMargin
            {
            get { return (Thickness)GetValue(MyIconMarginProperty); }
            set { SetValue(MyIconMarginProperty, value); }
            }


        public static readonly DependencyProperty MyIconProperty = DependencyProperty.Register("MyIcon", typeof(ImageSource), typeof(ccImageButton));

        public ImageSource MyIcon
            {
            get { return (ImageSource)GetValue(MyIconProperty); }
            set { SetValue(MyIconProperty, value); }
            }
        }
    }
