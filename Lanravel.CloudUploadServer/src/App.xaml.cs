/*
 * Keeps the WPF application to one running instance by claiming a named system mutex without
 * waiting; a later launch finds it already held and shuts down before creating any window. The
 * first instance shows its main window minimized.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Diagnostics;

namespace Lanravel.CloudUploadServer
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private Mutex Mutex;

        private Process Process;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Mutex = new Mutex(false, "CloundUploadServer");
            if (Mutex.WaitOne(0, false) == false)
            {
                Mutex.Close();
                Mutex = null;

                Shutdown();
                return;
            }

            MainWindow main_window = new MainWindow();
            main_window.WindowState = WindowState.Minimized;
            main_window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Mutex is non-null only in the instance that acquired it, so only that instance
            // releases it; a launch that found it held has already closed it and set it to null.
            if (Mutex != null)
            {
                Mutex.ReleaseMutex();
                Mutex.Close();
                Mutex = null;
            }

            if ((Process != null) && (!Process.HasExited))
            {
                Process.CloseMainWindow();
            }
        }
    }
}
