// Stand-in for DevExpress.Xpf.Editors: a numeric spin editor on a TextBox, and a Label with text alignment.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public enum MaskType { None, Numeric }

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(RoutedEvent routedEvent, object newValue) : base(routedEvent)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class BaseEditStyleSettings { }

    public class SpinEditPlusStyleSettings : BaseEditStyleSettings { }

    public class SpinButtonInfo
    {
        public bool IsDefaultButton { get; set; } = true;
        public Thickness Padding { get; set; }
        public double Width { get; set; } = double.NaN;
    }

    /// <summary>Edits a decimal Value between MinValue and MaxValue; the arrow keys and, with ScrollPageOnWheel, the wheel step it by one.</summary>
    public class SpinEdit : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditValueChanged), RoutingStrategy.Bubble, typeof(EditValueChangedEventHandler), typeof(SpinEdit));

        private bool updatingText;

        public event EditValueChangedEventHandler EditValueChanged
        {
            add => AddHandler(EditValueChangedEvent, value);
            remove => RemoveHandler(EditValueChangedEvent, value);
        }

        public decimal Value
        {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public string Mask { get; set; }
        public MaskType MaskType { get; set; }
        public bool ScrollPageOnWheel { get; set; } = true;
        /// <summary>
        /// StyleSettings and Buttons are only stored here and draw nothing, whereas the library's
        /// SpinEdit shows spin buttons beside the text.
        /// </summary>
        public BaseEditStyleSettings StyleSettings { get; set; }
        public Collection<SpinButtonInfo> Buttons { get; } = new Collection<SpinButtonInfo>();

        public bool ShowMaxValueInToolTip { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (ShowMaxValueInToolTip && MaxValue.HasValue) ToolTip = $"{ToolTip} (max {MaxValue})";
            Text = FormatValue(Value);
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var spin = (SpinEdit)d;
            decimal value = (decimal)baseValue;
            if (spin.MinValue.HasValue && value < spin.MinValue.Value) value = spin.MinValue.Value;
            if (spin.MaxValue.HasValue && value > spin.MaxValue.Value) value = spin.MaxValue.Value;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spin = (SpinEdit)d;
            spin.updatingText = true;
            spin.Text = spin.FormatValue((decimal)e.NewValue);
            spin.updatingText = false;
            spin.RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, e.NewValue));
        }

        /// <summary>
        /// Only a Mask beginning with n is applied, as a .NET format string. Any other mask, which
        /// the library's SpinEdit would honour, leaves the plain number.
        /// </summary>
        private string FormatValue(decimal value) =>
            Mask != null && Mask.StartsWith("n", StringComparison.OrdinalIgnoreCase) ? value.ToString(Mask, CultureInfo.CurrentCulture) : value.ToString(CultureInfo.CurrentCulture);

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!updatingText && decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal parsed))
                Value = parsed;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (MaskType == MaskType.Numeric && !decimal.TryParse(e.Text, out _) && e.Text != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator && e.Text != "-")
                e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Text = FormatValue(Value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Each key press moves Value by exactly one here; the library's SpinEdit steps by its
            // Increment property, which this stub lacks.
            if (e.Key == Key.Up) { Value++; e.Handled = true; }
            else if (e.Key == Key.Down) { Value--; e.Handled = true; }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (ScrollPageOnWheel && IsKeyboardFocusWithin)
            {
                Value += e.Delta > 0 ? 1 : -1;
                e.Handled = true;
            }
            base.OnPreviewMouseWheel(e);
        }
    }

    /// <summary>A Label whose text is aligned by TextAlignment.</summary>
    public class LabelControl : Label
    {
        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextBlock.TextAlignmentProperty);
            set => SetValue(TextBlock.TextAlignmentProperty, value);
        }
    }
}
