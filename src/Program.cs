using Avalonia;
using System;

namespace CrossLangDevStudio
{
    class Program
    {
        /// <summary>
        /// The command line is handed on to the app: a single argument opens that project folder.
        /// </summary>
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
    }
}
