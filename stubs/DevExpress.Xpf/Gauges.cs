// Stand-in for DevExpress.Xpf.Gauges: an arc scale that draws its coloured value ranges.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Gauges
{
    /// <summary>
    /// This holds only an absolute value here; the library's RangeValue also carries a
    /// RangeValueType that can make it a percent of the scale.
    /// </summary>
    public struct RangeValue
    {
        public RangeValue(double value) { Value = value; }

        public double Value { get; }
    }

    /// <summary>A part of the scale from StartValue to EndValue, drawn in Fill.</summary>
    public class ArcScaleRange : DependencyObject
    {
        public static readonly DependencyProperty StartValueProperty = DependencyProperty.Register(
            nameof(StartValue), typeof(RangeValue), typeof(ArcScaleRange), new PropertyMetadata(new RangeValue(0), Changed));
        public static readonly DependencyProperty EndValueProperty = DependencyProperty.Register(
            nameof(EndValue), typeof(RangeValue), typeof(ArcScaleRange), new PropertyMetadata(new RangeValue(0), Changed));
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(ArcScaleRange), new PropertyMetadata(Brushes.SteelBlue, Changed));

        internal ArcScale Scale { get; set; }

        public RangeValue StartValue
        {
            get => (RangeValue)GetValue(StartValueProperty);
            set => SetValue(StartValueProperty, value);
        }

        public RangeValue EndValue
        {
            get => (RangeValue)GetValue(EndValueProperty);
            set => SetValue(EndValueProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ArcScaleRange)d).Scale?.InvalidateVisual();
    }

    /// <summary>A 270 degree arc from StartValue to EndValue with its Ranges laid over it.</summary>
    [ContentProperty(nameof(Ranges))]
    public class ArcScale : FrameworkElement
    {
        public static readonly DependencyProperty StartValueProperty = DependencyProperty.Register(
            nameof(StartValue), typeof(double), typeof(ArcScale), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndValueProperty = DependencyProperty.Register(
            nameof(EndValue), typeof(double), typeof(ArcScale), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender));

        public ArcScale()
        {
            Ranges.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ArcScaleRange range in e.NewItems) range.Scale = this;
                InvalidateVisual();
            };
        }

        public double StartValue
        {
            get => (double)GetValue(StartValueProperty);
            set => SetValue(StartValueProperty, value);
        }

        public double EndValue
        {
            get => (double)GetValue(EndValueProperty);
            set => SetValue(EndValueProperty, value);
        }

        public ObservableCollection<ArcScaleRange> Ranges { get; } = new ObservableCollection<ArcScaleRange>();

        /// <summary>
        /// The arc is fixed here, starting at 225 degrees and sweeping 270, and only the track and
        /// the ranges are drawn. The library's ArcScale takes its angles from StartAngle and
        /// EndAngle and also draws tick marks and labels.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double thickness = Math.Max(4, Math.Min(ActualWidth, ActualHeight) / 8);
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - thickness / 2;
            if (radius <= 0) return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            DrawArc(dc, center, radius, thickness, 0, 1, Brushes.Gainsboro);
            double span = EndValue - StartValue;
            if (span <= 0) return;
            foreach (ArcScaleRange range in Ranges)
            {
                double from = Math.Max(0, (range.StartValue.Value - StartValue) / span);
                double to = Math.Min(1, (range.EndValue.Value - StartValue) / span);
                if (to > from) DrawArc(dc, center, radius, thickness, from, to, range.Fill);
            }
        }

        private static void DrawArc(DrawingContext dc, Point center, double radius, double thickness, double from, double to, Brush brush)
        {
            // The arc starts at 225 degrees (lower left) and runs clockwise for 270 degrees.
            Point At(double fraction)
            {
                double angle = (225 - 270 * fraction) * Math.PI / 180;
                return new Point(center.X + radius * Math.Cos(angle), center.Y - radius * Math.Sin(angle));
            }
            var figure = new PathFigure { StartPoint = At(from) };
            figure.Segments.Add(new ArcSegment(At(to), new Size(radius, radius), 0, (to - from) * 270 > 180, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            dc.DrawGeometry(null, new Pen(brush, thickness), geometry);
        }
    }
}
