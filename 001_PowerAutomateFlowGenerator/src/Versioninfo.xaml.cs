/*
 * Shows the running assembly's version, as a normal window or, when isSplashScreen is true, as a
 * borderless, non-resizable, always-on-top splash without a taskbar entry or icon.
 */
using System.Reflection;
using System.Windows;

namespace PowerAutomateFlowGenerator
{
    public partial class VersionWindow : Window
    {
        public string AppVersion { get; set; }

        public VersionWindow(bool isSplashScreen = false) 
        {
            InitializeComponent();
            // The window binds to itself, so the XAML reads AppVersion from this instance.
            this.DataContext = this;
            AppVersion = GetAppVersion();

            // Check if the window is being used as a splash screen
            if (isSplashScreen)
            {
                // Set window properties for splash screen
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.ShowInTaskbar = false;
                this.Icon = null;
                this.Topmost = true;
            }
        }

        public string GetAppVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            if (version != null)
            {
                return $"Version: {version.Major}.{version.Minor}.{version.Build}";
            }
            else
            {
                return "Version not available";
            }
        }
    }
}
