/*
 * Shows progress by sizing one rectangle. In normal mode its width is the value's share of the
 * control's width; in indeterminate mode it becomes a fixed-width block moved by the storyboard
 * resource "sb". Value and Maximum both go through the Value setter, and leaving indeterminate
 * mode reapplies the stored value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaction logic for ucProgressBar.xaml
    /// </summary>
    public partial class ucProgressBar : UserControl
    {
        /// <summary>
        /// Width of the moving block; IndeterminateFrom starts 10 beyond it on the left, and
        /// IndeterminateTo ends 10 beyond it on the right.
        /// </summary>
        private const int IndeterminateWidth = 50;
        Storyboard sb;
        private Thickness _DefaultMargin = new Thickness(0);
        private Thickness _IndeterminateFrom = new Thickness(-60,0,0,0);
        private bool _IsIndeterminate = false;
        private double _MaxValue = 100;
        private double _Value = 0;

        public ucProgressBar()
        {
            InitializeComponent();
            // Looked up once; FindResource throws if the XAML defines no resource "sb".
            sb = (Storyboard)this.FindResource("sb");
        }

        public bool IsIndeterminate
        {
            get
            {
                return _IsIndeterminate;
            }
            set
            {
                // Only a real change acts, so repeated assignments neither restart nor re-stop the
                // animation.
                if (_IsIndeterminate != value)
                {
                    _IsIndeterminate = value;
                    if (value)
                    {
                        this.rectangle1.Width = IndeterminateWidth;
                        sb.Begin();
                    }
                    else
                    {
                        sb.Stop();
                        // Clears the margin the animation moved before the stored value restores
                        // the width.
                        this.rectangle1.Margin = _DefaultMargin;
                        Value = _Value;
                    }
                }
            }
        }

        public double Maximum
        {
            get { return _MaxValue; }
            set
            {
                this._MaxValue = value;
                // Reapplies the stored value so the width rescales to the new maximum.
                this.Value = this._Value;
            }
        }

        public double Value
        {
            get { return this._Value; }
            set
            {
                this._Value = value;
                // Only the upper bound is clamped, and the clamped value is what gets stored.
                if (this._Value > this._MaxValue)
                    this._Value = this._MaxValue;
                // Percent of maximum: with maximum 200 and value 50, pr is 25, so a 400-wide
                // control gets a 100-wide rectangle.
                double pr = (this._Value / (this._MaxValue / 100));
                // Uses the width at the time of setting; the bar is not redrawn on resize, and
                // before layout ActualWidth is 0. While indeterminate the block keeps its width;
                // leaving that mode applies the value.
                if (!this._IsIndeterminate)
                    this.rectangle1.Width = (this.ActualWidth / 100) * pr;
            }
        }

        public Thickness IndeterminateFrom
        {
            get
            {
                return _IndeterminateFrom;
            }
        }

        public Thickness IndeterminateTo
        {
            get
            {
                // Left margin that pushes the block fully past the right edge: a 300-wide control
                // gives 300 + 50 + 10 = 360.
                return new Thickness(this.ActualWidth + IndeterminateWidth + 10, 0, 0, 0);
            }
        }
    }
}
