// Stand-in for DevExpress.Xpf.LayoutControl: stacking groups with item spacing, a wrapping flow panel and labelled items.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public enum FlowLayoutMode { Flow, Table }

    /// <summary>Stacks its children along Orientation, ItemSpace apart, inside Padding.</summary>
    public class LayoutGroup : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ItemSpaceProperty = DependencyProperty.Register(
            nameof(ItemSpace), typeof(double), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(4d, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(
            nameof(Padding), typeof(Thickness), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double ItemSpace
        {
            get => (double)GetValue(ItemSpaceProperty);
            set => SetValue(ItemSpaceProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        private bool Horizontal => Orientation == Orientation.Horizontal;

        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness p = Padding;
            var inner = new Size(Math.Max(0, availableSize.Width - p.Left - p.Right), Math.Max(0, availableSize.Height - p.Top - p.Bottom));
            double along = 0, across = 0;
            int count = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null || child.Visibility == Visibility.Collapsed) continue;
                child.Measure(Horizontal ? new Size(double.PositiveInfinity, inner.Height) : new Size(inner.Width, double.PositiveInfinity));
                along += Horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, Horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
                count++;
            }
            along += ItemSpace * Math.Max(0, count - 1);
            return Horizontal
                ? new Size(along + p.Left + p.Right, across + p.Top + p.Bottom)
                : new Size(across + p.Left + p.Right, along + p.Top + p.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Thickness p = Padding;
            double offset = 0;
            double acrossSize = Horizontal ? finalSize.Height - p.Top - p.Bottom : finalSize.Width - p.Left - p.Right;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null || child.Visibility == Visibility.Collapsed) continue;
                double length = Horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                child.Arrange(Horizontal
                    ? new Rect(p.Left + offset, p.Top, length, Math.Max(0, acrossSize))
                    : new Rect(p.Left, p.Top + offset, Math.Max(0, acrossSize), length));
                offset += length + ItemSpace;
            }
            return finalSize;
        }
    }

    public class LayoutControl : LayoutGroup { }

    /// <summary>Wraps its items.</summary>
    public class FlowLayoutControl : WrapPanel
    {
        public FlowLayoutMode LayoutMode { get; set; }
    }

    /// <summary>Shows Label to the left of its one child.</summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(object), typeof(LayoutItem), new PropertyMetadata(null));

        static LayoutItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(typeof(LayoutItem)));
        }

        public object Label
        {
            get => GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
