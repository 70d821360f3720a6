// Stand-in for DevExpress.Xpf.Core: a content host that lays a busy overlay over its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    public enum SplashScreenLock { None, Locked }

    public class LoadingDecorator : ContentControl
    {
        public static readonly DependencyProperty IsSplashScreenShownProperty = DependencyProperty.Register(
            nameof(IsSplashScreenShown), typeof(bool), typeof(LoadingDecorator), new PropertyMetadata(false));
        public static readonly DependencyProperty SplashScreenBackgroundProperty = DependencyProperty.Register(
            nameof(SplashScreenBackground), typeof(Brush), typeof(LoadingDecorator), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0x80, 0x20, 0x20, 0x20))));
        public static readonly DependencyProperty OwnerLockProperty = DependencyProperty.Register(
            nameof(OwnerLock), typeof(SplashScreenLock), typeof(LoadingDecorator), new PropertyMetadata(SplashScreenLock.Locked));

        static LoadingDecorator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingDecorator), new FrameworkPropertyMetadata(typeof(LoadingDecorator)));
        }

        /// <summary>While true, a "Loading..." overlay covers the content; with OwnerLock Locked it also takes the input.</summary>
        public bool IsSplashScreenShown
        {
            get => (bool)GetValue(IsSplashScreenShownProperty);
            set => SetValue(IsSplashScreenShownProperty, value);
        }

        public Brush SplashScreenBackground
        {
            get => (Brush)GetValue(SplashScreenBackgroundProperty);
            set => SetValue(SplashScreenBackgroundProperty, value);
        }

        public SplashScreenLock OwnerLock
        {
            get => (SplashScreenLock)GetValue(OwnerLockProperty);
            set => SetValue(OwnerLockProperty, value);
        }
    }
}
