/*
 * Lists feeding timings and watering timings in two separate lists, with each row showing its
 * partition number. While the page is loaded, a 200 ms timer asks TimingManager for each timing's
 * work state and stores it in IsWork. Rows bind TimingEndCommand, which ends that timing's current
 * run after confirmation.
 */
using FtCore;
using FtData;
using FtData.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Trough.Custom;
using TtUI;

namespace Trough.Pages
{
    /// <summary>
    /// TimingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TimingPage : UserControl
    {
        public TimingPage()
        {
            InitializeComponent();
            // Setting the DataContext to the page itself lets the XAML bind TimingEndCommand.
            this.DataContext = this;
            vFeedList.Items.Clear();
            vWaterList.Items.Clear();
            // StartTime is in minutes and is logged as hours:minutes. For example, 485 gives
            // 08:05.
            TimingEndCommand = new RelayCommand<TimingShowInfo>((data) =>
            {
                try
                {
                    if (Choose.Show("停止当前定时？") == MessageBoxResult.OK)
                    {
                        TimingManager.ToEnd(TimingManager.GetWorkInfo(data.Data.Id));
                        LogData.Add(string.Format("结束{0:D2}:{1:D2}定时", data.Data.StartTime / 60, data.Data.StartTime % 60));
                    }
                }
                catch (Exception)
                {
                }
            });
            this.Loaded += (w, t) =>
            {
                // Both lists are cleared and rebuilt on every Loaded, so showing the page again
                // does not duplicate rows.
                mPartitionList = PartitionData.GetList();
                mFeedList.Clear();
                mWaterList.Clear();
                foreach (TimingModel i in TimingData.GetList())
                {
                    TimingShowInfo info = new TimingShowInfo();
                    info.Data = i;
                    info.ToPartitionNo(mPartitionList);
                    // Other operation values are shown in neither list.
                    if (i.Operation == TimingData.OPERATION_FEED)
                    {
                        mFeedList.Add(info);
                    }
                    else if(i.Operation == TimingData.OPERATION_WATER)
                    {
                        mWaterList.Add(info);
                    }
                }
                vFeedList.ItemsSource = null;
                vFeedList.ItemsSource = mFeedList;
                vWaterList.ItemsSource = null;
                vWaterList.ItemsSource = mWaterList;
                // The no-data labels are only ever hidden here. Nothing in this code shows them
                // again.
                if (mFeedList.Count > 0) vFeedNoData.Visibility = Visibility.Hidden;
                if (mWaterList.Count > 0) vWaterNoData.Visibility = Visibility.Hidden;
                // A new timer is created on each Loaded, and Unloaded stops the last one created.
                mTimer = new DispatcherTimer();
                mTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                mTimer.Tick += (s, e) =>
                {
                    try
                    {
                        foreach (TimingShowInfo i in mFeedList)
                        {
                            // Only IsWork changes on each tick. It goes through SetProperty, while
                            // the lists themselves are bound once.
                            i.IsWork = TimingManager.GetWorkInfo(i.Data.Id).IsWork;
                        }
                        foreach (TimingShowInfo i in mWaterList)
                        {
                            i.IsWork = TimingManager.GetWorkInfo(i.Data.Id).IsWork;
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
                mTimer.Start();
            };
            this.Unloaded += (w, t) =>
            {
                if (mTimer != null)
                {
                    mTimer.Stop();
                }
            };
        }

        public ICommand TimingEndCommand { get; private set; }

        private List<PartitionModel> mPartitionList;
        public class TimingShowInfo : InfoNotify
        {
            public TimingModel Data { get; set; }
            public int PartitionNo { get; set; } = 0;
            /// <summary>
            /// Takes the No of the first partition whose Id matches. If none matches, PartitionNo
            /// stays 0.
            /// </summary>
            public void ToPartitionNo(List<PartitionModel> mPartitionList)
            {
                foreach (PartitionModel m in mPartitionList)
                {
                    if (this.Data.PartitionId == m.Id)
                    {
                        this.PartitionNo = m.No;
                        break;
                    }
                }
            }
            private bool mIsWork = false;
            public bool IsWork
            {
                get => mIsWork; set
                {
                    this.SetProperty<bool>(ref mIsWork, value);
                }
            }
        }
        private List<TimingShowInfo> mFeedList = new List<TimingShowInfo>();
        private List<TimingShowInfo> mWaterList = new List<TimingShowInfo>();
        public event Action ChangePage;
        private DispatcherTimer mTimer;
    }
}
