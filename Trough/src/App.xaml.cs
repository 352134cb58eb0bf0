/*
 * Initializes and then starts FtCore.CoreManager, in that order, before creating and showing the
 * main window.
 */
using System.Windows;

namespace Trough
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            FtCore.CoreManager.Init();
            FtCore.CoreManager.Start();
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
