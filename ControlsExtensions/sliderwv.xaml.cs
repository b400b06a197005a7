/*
 * Shows a slider's value as text that rides beside its thumb. After the slider loads, the thumb
 * and track are looked up in its template, the thumb's size is rounded to device pixels, and the
 * label is placed. It is placed again whenever the track's increase button changes size, as it
 * does when the thumb moves or the slider resizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GeneralHelpers;
using System.Windows.Controls.Primitives;

namespace ControlsExtensions
{
    public partial class Sliderwv : UserControl
    {
        public bool Reverse { get; set; }
        public string Suffix { get; set; }
        public double AddToSliderValue { get; set; }

        public Slider Slider { get { return theSlider; } }
        /// <summary>
        /// With Reverse set, Maximum 10 and Value 3 read as 7.
        /// </summary>
        public double SliderValue { get { return Reverse ? theSlider.Maximum - theSlider.Value : theSlider.Value; } }

        Size mx;
        public Sliderwv()
        {
            InitializeComponent();

            mx=new Size(Double.MaxValue, Double.MaxValue);

            theSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(theSlider_ValueChanged);
            theSlider.Loaded += new RoutedEventHandler(Sliderwv_Loaded);
            // Values snap to steps of TickFrequency 1, and no tick marks are drawn.
            theSlider.IsSnapToTickEnabled = true;
            theSlider.TickFrequency = 1;
            theSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.None;
        }


        Thumb thumb;
        Track track;
        Grid grid;

        private void theSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        void Sliderwv_Loaded(object sender, RoutedEventArgs e)
        {
            thumb = theSlider.Template.FindName("Thumb", theSlider) as Thumb;
            track = theSlider.Template.FindName("PART_Track", theSlider) as Track;
            grid = VisualTreeHelper.GetParent(track) as Grid;

            track.IncreaseRepeatButton.SizeChanged += new SizeChangedEventHandler(IncreaseRepeatButton_SizeChanged );
            thumb.Width = Crisp.roundToDpi(thumb.ActualWidth);
            thumb.Height = Crisp.roundToDpi(thumb.ActualHeight);
            thumb.SnapsToDevicePixels = true;
            UpdateSliderText();
        }

        private void IncreaseRepeatButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSliderText();
        }

        public void UpdateSliderText()
        {
            double grdLeft = TrackerPosition;
            double thumbWidth = thumb.ActualWidth;

            // The label text is SliderValue plus AddToSliderValue followed by Suffix. Measuring
            // against an unbounded size gives its full unwrapped width.
            theTextValue.Text = (SliderValue+AddToSliderValue).ToString()+Suffix;
            theTextValue.Measure(mx);
            theTextValue.UpdateLayout();
            Size tvValueDesiredSize = theTextValue.DesiredSize;

            double txtDisplayLeft = grdLeft + thumbWidth+1;

            // Falls back to the left side of the thumb. With a track offset of 100, a thumb of 10
            // and text 30 wide in a slider 130 wide, 111 + 30 exceeds 130, so the text moves to
            // 100 - 30 - 1 = 69.
            if (theSlider.ActualWidth < txtDisplayLeft + tvValueDesiredSize.Width)
                txtDisplayLeft = TrackerPosition - tvValueDesiredSize.Width - 1;

            Canvas.SetLeft(theTextValue, txtDisplayLeft);
            Canvas.SetTop(theTextValue, -8);
        }

        private double TrackerPosition
        {
            get
            {
                // The decrease button's width is the thumb's left offset in the track. The value
                // is 0 until Loaded has found the template parts.
                return grid == null ? 0 : track.DecreaseRepeatButton.ActualWidth;
            }
        }
    }
}
