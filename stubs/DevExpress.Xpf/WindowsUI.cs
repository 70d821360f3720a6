// Stand-in for DevExpress.Xpf.WindowsUI: a hamburger menu, a selectable pane of navigation buttons beside its Content.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevExpress.Xpf.WindowsUI
{
    public class HamburgerMenuSelectedItemChangedEventArgs : EventArgs { }

    public class HamburgerMenu : ListBox
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(HamburgerMenu), new PropertyMetadata(null));
        public static readonly DependencyProperty OpenPaneWidthProperty = DependencyProperty.Register(
            nameof(OpenPaneWidth), typeof(double), typeof(HamburgerMenu), new PropertyMetadata(240d));

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        public event EventHandler<HamburgerMenuSelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>The main area shown beside the pane.</summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public double OpenPaneWidth
        {
            get => (double)GetValue(OpenPaneWidthProperty);
            set => SetValue(OpenPaneWidthProperty, value);
        }

        /// <summary>The template's hamburger button opens the pane (240 wide) and closes it (0).</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_PaneToggle") is ButtonBase toggle)
                toggle.Click += (sender, e) => OpenPaneWidth = OpenPaneWidth > 0 ? 0 : 240;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is HamburgerMenuNavigationButton;

        protected override DependencyObject GetContainerForItemOverride() => new HamburgerMenuNavigationButton();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemChanged?.Invoke(this, new HamburgerMenuSelectedItemChangedEventArgs());
        }
    }

    /// <summary>An item of the menu's pane; a click selects it and raises Click.</summary>
    public class HamburgerMenuNavigationButton : ListBoxItem
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HamburgerMenuNavigationButton));

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
