/*
 * Shows and edits the Ph value of CoreManager.DemoParams. The Loaded handler copies the current
 * value into vPh. Each CustomHandle event writes the new value back and then reassigns DemoParams
 * to itself.
 */
using FtCore;
using System.Windows;

namespace Trough.Dialogs
{
    /// <summary>
    /// DemoParamsWin.xaml 的交互逻辑
    /// </summary>
    public partial class DemoParamsWin : Window
    {
        public DemoParamsWin()
        {
            InitializeComponent();

            vTop.MouseLeftButtonDown += (w, t) =>
            {
                this.DragMove();
            };

            vClose.Click += (w, t) =>
            {
                this.Close();
            };

            vPh.SetConfig(0, 14, 1);

            this.Loaded += (w, t) =>
             {
                 vPh.Content = CoreManager.DemoParams.Ph;
             };

            vPh.CustomHandle += (w, t) =>
             {
                 CoreManager.DemoParams.Ph = t;
                 CoreManager.DemoParams = CoreManager.DemoParams;
             };
        }
    }
}
