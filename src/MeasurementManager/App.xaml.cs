/*
 * Lets only one copy of the program run at a time by holding a named semaphore for as long as the
 * app runs, then builds the App and runs its message loop. The constructor makes one font the
 * default for every Window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MeasurementManager
{
    public partial class App : Application
    {
        /// <summary>
        /// Changing the default Style metadata for Window gives every window that sets no style of
        /// its own this font; this can be done only once per type, and Main creates only one App.
        /// </summary>
        public App()
        {
            var font = new FontFamily("Yu Gothic UI");
            var style = new Style(typeof(Window));
            style.Setters.Add(new Setter(Window.FontFamilyProperty, font));
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(style));
        }

        [STAThread]
        public static void Main()
        {
            // 二重起動対策
            string CurrentPath = System.Reflection.Assembly.GetEntryAssembly().Location;
            // The semaphore name is the executable's full path, so copies started from different
            // folders do not block each other; backslashes are swapped because Windows reads a
            // backslash in an object name as a namespace separator.
            CurrentPath = CurrentPath.Replace( '\\', '_' );
            bool Created;
            using ( System.Threading.Semaphore Semaphore = new System.Threading.Semaphore( 1, 1, CurrentPath, out Created ) )
            {
                // Created is false when another process already holds a semaphore with this name.
                if ( !Created )
                {
                    // 二重起動しているルートの場合
                    MessageBox.Show( "アプリケーションは既に起動されています", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error );
                    return;
                }

                // アプリケーション部の読込み
                App Application = new App();
                Application.InitializeComponent();

                // 自動起動方式
                Application.Run();
            }
        }
    }
}
