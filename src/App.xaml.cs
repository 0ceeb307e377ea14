using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ORSMPad
{
    public partial class App : Application
    {
        /// <summary>
        /// "-startup" (from the Run entry) starts minimized; every other argument is a path to
        /// register (from the SendTo shortcut).
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_icon.ico");
            if (!File.Exists(iconPath))
            {
                IconGenerator.GenerateAppIcon(iconPath);
            }

            var window = new MainWindow(e.Args.Where(a => a != "-startup").ToArray())
            {
                Icon = BitmapFrame.Create(new Uri(iconPath))
            };
            if (e.Args.Contains("-startup"))
            {
                window.WindowState = WindowState.Minimized;
            }
            window.Show();
        }
    }
}
