/*
 * Settings screen whose buttons put a new communication, partition, log or timing record sub-page
 * into vPage; the communication one is selected and shown when the control loads.
 */
using System.Windows.Controls;

namespace Trough.Pages
{
    /// <summary>
    /// SettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPage : UserControl
    {
        public SettingPage()
        {
            InitializeComponent();

            this.Loaded += (w, t) =>
            {
                // 默认通讯设置
                this.vCom.IsChecked = true;
                // Setting IsChecked from code raises no Click, so the page is put in here
                // directly.
                this.vPage.Child = new SettingComPage();
            };

            // 通讯设置
            this.vCom.Click += (w, t) =>
            {
                // Each click builds a new page, so a sub-page keeps no state between switches.
                this.vPage.Child = new SettingComPage();
            };

            // 分区设置
            this.vPartition.Click += (w, t) =>
            {
                this.vPage.Child = new SettingPartitionPage();
            };

            // 日志
            this.vLog.Click += (w, t) =>
            {
                this.vPage.Child = new SettingLogPage();
            };

            // 定时记录
            this.vRecord.Click += (w, t) =>
            {
                this.vPage.Child = new SettingTimingRecordPage();
            };
        }
    }
}
