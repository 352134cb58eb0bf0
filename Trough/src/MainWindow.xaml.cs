/*
 * Sets up the main window to fill the primary screen. Once the window has loaded, it starts a 300
 * ms timer that refreshes the clock and the register element, and shows the timing page. Button
 * clicks swap the content host between the timing, setting and control pages, building a fresh
 * page instance each time. On close it stops the timer and then the core service.
 */
using System ;
using System.Windows ;

namespace Trough
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 定时器
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mTimer ;

        /// <summary>
        /// 初始化
        /// </summary>
        public MainWindow( )
        {
            InitializeComponent ( ) ;

            // 配置窗体
            Top = 0d ;
            Left = 0d ;
            Width = SystemParameters.PrimaryScreenWidth ;
            Height = SystemParameters.PrimaryScreenHeight ;
            // The window's bounds are set to the primary screen before it is maximized, so it
            // still covers that screen if it is later restored.
            WindowState = WindowState.Maximized ;

            // 订阅事件
            this.Loaded += (w, t) =>
            {
                // 创建定时器
                this.mTimer = new System.Windows.Threading.DispatcherTimer() ;
                // 300 ms is under one second, so the displayed seconds lag the real clock by at
                // most about that much.
                this.mTimer.Interval = new TimeSpan( 0 , 0 , 0 , 0 , 300 ) ;
                this.mTimer.Tick += (s, e) =>
                    {
                        try
                        {
                            this.vTime.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") ;
                            // DispatcherTimer ticks run on the UI thread, so controls can be set
                            // directly. The register element is checked on every tick: it is shown
                            // while NetManager.IsKey is false and collapsed once it becomes true.
                            this.vRegister.Visibility = FtCore.NetManager.IsKey ? Visibility.Collapsed : Visibility.Visible ;
                        }
                        catch ( Exception ) { }
                    } ;
                this.mTimer.Start ( ) ;

                // 查看使用项
                this.vRun.IsChecked = true ;

                // 配置根页面
                this.vPage.Child = new Pages.TimingPage ( ) ;
            } ;

            // 设置页面
            this.vSetting.Click += (w, t) =>
            {
                // 设置主页面
                this.vPage.Child = new Pages.SettingPage ( ) ;
            } ;

            // 监控页面
            this.vConfig.Click += (w, t) =>
            {
                // 设置主页面
                this.vPage.Child = new Pages.CtrlPage ( ) ;
            } ;

            // 定时页面
            this.vRun.Click += (w, t) =>
            {
                // 设置主页面
                this.vPage.Child = new Pages.TimingPage ( ) ;
            } ;

            // 关闭程序
            this.Closed += (w, t) =>
                {
                    try
                    {
                        // mTimer is created only in the Loaded handler, so it is still null if the
                        // window closes before loading. The timer is stopped before
                        // CoreManager.Stop runs.
                        if ( this.mTimer != null ) this.mTimer.Stop ( ) ;
                        FtCore.CoreManager.Stop ( );
                    }
                    catch ( Exception ) { }
                } ;

        }
    }
}
