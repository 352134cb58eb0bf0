/*
 * Shows a live dashboard of partitions, their troughs, fermenters and timings, with commands that
 * switch troughs and fermenters or open detail dialogs. On Loaded the page reads the lists from
 * the data stores, wraps them in show-info objects and binds them. It then starts a 200 ms
 * DispatcherTimer that polls TroughManager, FermentManager and DeviceManager and writes the
 * results into those objects. A partition selection only raises mChangePartition, and the next
 * tick rebuilds the trough list and the fermenter choice for that partition. The commands are
 * created once in init and bound through DataContext, and each reads the partition selected at the
 * time it runs.
 */
using FtCore;
using FtData;
using FtData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using TtUI;
using Trough.Custom;
using Trough.Dialogs;

namespace Trough.Pages {
    /// <summary>
    /// HomePage.xaml 的交互逻辑
    /// </summary>
    public partial class HomePage : UserControl {
        /***************************************
         *                                     * 
         *               构造方法              *
         *                                     * 
         ***************************************/
        public HomePage() {
            InitializeComponent();

            // Binding to itself lets the XAML reach the ICommand properties declared at the end of
            // the class.
            this.DataContext = this;

            // init runs after InitializeComponent because it clears and wires the named controls.
            init();
        }


        /***************************************
         *                                     * 
         *                  核心               *
         *                                     * 
         ***************************************/
        private DispatcherTimer mTimer;
        //数据
        private List<FermentModel> mPartitionFerment = new List<FermentModel>();
        /// <summary>
        /// Partitions in the order of vPartitionList, so vPartitionList.SelectedIndex indexes into
        /// this list.
        /// </summary>
        private List<PartitionModel> mPartitionList;
        private List<PartitionShowInfo> mPartitionShowList = new List<PartitionShowInfo>();
        private List<FermentModel> mFermentList;
        private List<FermentShowInfo> mFermentShowList = new List<FermentShowInfo>();
        private List<TimingShowInfo> mTimingList = new List<TimingShowInfo>();
        private List<TroughShowInfo> mTroughList = new List<TroughShowInfo>();
        /// <summary>
        /// Set by a partition selection and consumed on the next tick, so the rebuild happens at
        /// most one interval later.
        /// </summary>
        private bool mChangePartition;


        /***************************************
         *                                     * 
         *                  UI初始化           *
         *                                     * 
         ***************************************/
        private void init() {
            //初始化列表，防止设计器设值
            vPartitionList.Items.Clear();
            vTroughList.Items.Clear();
            vTimingList.Items.Clear();
            vFermentList.Items.Clear();
            vWorkTimingList.Items.Clear();

            //加载定时器
            this.Loaded += (w, t) => {
                vWorkTimingList.ItemsSource = null;
                // The work list binds TimingManager.Work directly; the tick rebinds it when Pull
                // reports a change.
                vWorkTimingList.ItemsSource = TimingManager.Work;

                //加载定时器
                mTimer = new DispatcherTimer();
                // Every 200 ms the tick handles a pending partition change, then refreshes the
                // partition, trough and fermenter status; any exception in a tick is caught and
                // discarded, so the timer keeps running.
                mTimer.Interval = TimeSpan.FromMilliseconds(200);
                mTimer.Tick += (s, e) => {
                    try {
                        if (mChangePartition) {
                            if (vPartitionList.SelectedIndex > -1) {
                                //刷新料槽列表
                                mTroughList.Clear();
                                var item = mPartitionList[vPartitionList.SelectedIndex];
                                // The trough list is rebuilt from the partition's own TroughList,
                                // so troughs of other partitions are no longer polled.
                                foreach (var tro in mPartitionList[vPartitionList.SelectedIndex].TroughList) {
                                    mTroughList.Add(new TroughShowInfo { Data = tro });
                                }

                                mPartitionFerment.Clear();
                                vPartitionFerment.Items.Clear();
                                int selectedIndex = 0;
                                // Keeps the fermenters whose Id is listed in the partition's
                                // FermentList; e.g. with FermentList {3, 7} and FermentId 7, the
                                // entries are 3 and 7 and selectedIndex ends as 1.
                                foreach (var ferment in mFermentList) {
                                    if (item.FermentList.Contains(ferment.Id)) {
                                        //可用发酵罐列表
                                        mPartitionFerment.Add(ferment);
                                        vPartitionFerment.Items.Add(string.Format("发酵罐{0}", ferment.No));
                                        if (ferment.Id == item.FermentId) {
                                            //分区发酵罐
                                            selectedIndex = mPartitionFerment.Count - 1;
                                        }
                                    }
                                }
                                if (mPartitionFerment.Count > 0) {
                                    vPartitionFerment.Visibility = Visibility.Visible;
                                    // Setting the index raises the fermenter SelectionChanged
                                    // handler; if FermentId matched none of the entries, index 0
                                    // differs from it and that handler saves the first fermenter
                                    // as the partition's fermenter.
                                    vPartitionFerment.SelectedIndex = selectedIndex;
                                } else {
                                    vPartitionFerment.Visibility = Visibility.Collapsed;
                                }

                                // Cleared here and assigned again later in the same tick, so the
                                // view rebuilds from the new trough items.
                                vTroughList.ItemsSource = null;
                                
                            }
                            // The flag is cleared even with no selection, so a change is handled
                            // only once.
                            mChangePartition = false;
                        }
                        //获取分区状态
                        getPartitionStatus();
                        //获取料槽状态
                        getTroughStatus();

                        //刷新料槽状态显示
                        vTroughList.ItemsSource = mTroughList;

                        //获取发酵罐状态
                        getFermentStatus();

                        //刷新发酵罐状态显示
                        vFermentList.ItemsSource = mFermentShowList;

                        // The work list is rebound only when Pull returns true for the "Home" key.
                        if (TimingManager.Pull("Home")) {
                            vWorkTimingList.ItemsSource = null;
                            vWorkTimingList.ItemsSource = TimingManager.Work;
                        }
                    } catch (Exception) {

                    }
                };
                // The first tick can only run after this Loaded handler returns, so mPartitionList
                // and mFermentList are loaded before any tick reads them.
                mTimer.Start();

                //加载分区列表
                vPartitionList.SelectionChanged += (s, e) => {
                    mChangePartition = true;
                };
                // Partitions are loaded before loadTiming, which resolves each timing's partition
                // number against this list.
                mPartitionList = PartitionData.GetList();
                mPartitionShowList.Clear();
                foreach (var item in mPartitionList) {
                    mPartitionShowList.Add(new PartitionShowInfo { Data = item });
                }
                vPartitionList.ItemsSource = null;
                vPartitionList.ItemsSource = mPartitionShowList;
                // Selecting the first row raises mChangePartition, so the first tick builds that
                // partition's troughs; with no partitions nothing is selected.
                vPartitionList.SelectedIndex = 0;

                //加载定时列表
                loadTiming();

                //加载发酵罐
                mFermentList = FermentData.GetList();
                mFermentShowList.Clear();
                // With no fermenters the list is hidden and the tick has none to poll.
                if (mFermentList.Count > 0) {
                    foreach (var item in mFermentList) {
                        var showItem = new FermentShowInfo { Data = item };
                        mFermentShowList.Add(showItem);
                    }
                    vFermentList.ItemsSource = null;
                    vFermentList.ItemsSource = mFermentShowList;
                } else {
                    vFermentList.Visibility = Visibility.Collapsed;
                }
            };

            //释放定时器
            this.Unloaded += (w, t) => {
                // Stopping the timer ends polling while the page is off screen.
                if (mTimer != null) {
                    mTimer.Stop();
                }
            };

            //打开定时窗口
            vTimingWin.Click += (w, t) => {
                try {
                    TimingWin win = new TimingWin();
                    // The modal timing window raises DataChanged after each save or delete, and
                    // the timing list is rebuilt then.
                    win.DataChanged += () => {
                        loadTiming();
                    };
                    win.ShowDialog();
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            };

            //更改发酵罐
            vPartitionFerment.SelectionChanged += (w, t) => {
                try {
                    // A write happens only when the chosen fermenter differs from the partition's
                    // current FermentId, so a selection that matches it does not save.
                    if (vPartitionFerment.SelectedIndex > -1
                        && mPartitionFerment[vPartitionFerment.SelectedIndex].Id != mPartitionList[vPartitionList.SelectedIndex].FermentId) {
                        mPartitionList[vPartitionList.SelectedIndex].FermentId = mPartitionFerment[vPartitionFerment.SelectedIndex].Id;
                        // The change is kept in mPartitionList and persisted at once.
                        PartitionData.ToEdit(mPartitionList[vPartitionList.SelectedIndex]);
                    }
                } catch (Exception) {
                } 
            };

            //料槽命令
            TroughOpenCommand = new RelayCommand<TroughInfo>((data) => {
                try {
                    if (vPartitionList.SelectedIndex > -1) {
                        var item = mPartitionList[vPartitionList.SelectedIndex];

                        // CtrlWater is read as it already stands and is not changed here; when it is
                        // false, feed and water are shut before the zone is saved.
                        if (!data.CtrlWater) {
                            //关闭则关闭控料控水
                            TroughManager.CloseFeed(item.No, data.No);
                            TroughManager.CloseWater(item.No, data.No);
                        }
                        // The partition is saved whatever the value of CtrlWater.
                        PartitionData.ToEdit(item);
                        // The log verb follows the same CtrlWater flag.
                        LogData.Add(string.Format("{0}分区{1}料槽{2}自动", data.CtrlWater ? "打开" : "关闭", item.No, data.No));
                    }
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            });
            TroughFeedCommand = new RelayCommand<TroughInfo>((data) => {
                try {
                    // Feed, water and fermenter start/stop refuse to act while NetManager.IsKey is
                    // false; the dialog and fault commands do not check it.
                    if (!NetManager.IsKey) {
                        Toast.Show("未注册");
                        return;
                    }
                    if (vPartitionList.SelectedIndex > -1) {
                        var item = mPartitionList[vPartitionList.SelectedIndex];
                        // Toggles on the live state: an open feed is closed, anything else is
                        // opened, and each action is logged with partition and trough numbers.
                        if (TroughManager.IsFeed(item.No, data.No)) {
                            TroughManager.CloseFeed(item.No, data.No);
                            LogData.Add(string.Format("关闭分区{0}料槽{1}饲料", item.No, data.No));
                        } else {
                            TroughManager.OpenFeed(item.No, data.No);
                            LogData.Add(string.Format("打开分区{0}料槽{1}饲料", item.No, data.No));
                        }
                    }
                } catch (Exception) {
                    
                }
            });
            TroughCtrlCommand = new RelayCommand<TroughInfo>((data) => {
                try {
                    if (vPartitionList.SelectedIndex > -1) {
                        var item = mPartitionList[vPartitionList.SelectedIndex];
                        TroughCtrl win = new TroughCtrl();
                        // The dialog receives both the partition and the trough, since troughs are
                        // addressed by partition No plus trough No.
                        win.SetData(item, data);
                        win.ShowDialog();
                    }
                } catch (Exception) {
                    
                }
            });
            TroughWaterCommand = new RelayCommand<TroughInfo>((data) => {
                try {
                    if (!NetManager.IsKey) {
                        Toast.Show("未注册");
                        return;
                    }
                    if (vPartitionList.SelectedIndex > -1) {
                        var item = mPartitionList[vPartitionList.SelectedIndex];
                        // Same toggle as feed, using the water state.
                        if (TroughManager.IsWater(item.No, data.No)) {
                            TroughManager.CloseWater(item.No, data.No);
                            LogData.Add(string.Format("关闭分区{0}料槽{1}水", item.No, data.No));
                        } else {
                            TroughManager.OpenWater(item.No, data.No);
                            LogData.Add(string.Format("打开分区{0}料槽{1}水", item.No, data.No));
                        }
                    }
                } catch (Exception) {
                    
                }
            });
            FaultCommand = new RelayCommand<TroughInfo>((data) => {
                try {
                    if (vPartitionList.SelectedIndex > -1) {
                        var item = mPartitionList[vPartitionList.SelectedIndex];
                        TroughFault win = new TroughFault();
                        win.SetData(item, data);
                        win.ShowDialog();
                    }
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            });
            //定时命令
            TimingEndCommand = new RelayCommand<TimingManager.TimingTaskInfo>((data) => {
                try {
                    if (Choose.Show("停止当前定时？") == MessageBoxResult.OK) {
                        TimingManager.ToEnd(data);
                        // StartTime is in minutes, so 450 is logged as 07:30 through the D2
                        // padding.
                        LogData.Add(string.Format("结束{0:D2}:{1:D2}定时", data.Data.StartTime / 60, data.Data.StartTime % 60));
                    }
                } catch (Exception) {
                    
                }
            });

            //发酵罐命令
            FermentWorkCommand = new RelayCommand<FermentModel>((data) => {
                try {
                    if (!NetManager.IsKey) {
                        Toast.Show("未注册");
                        return;
                    }

                    // Starts or stops depending on whether the fermenter is working now.
                    if (FermentManager.IsWork(data.Id)) {
                        FermentManager.StopFerment(data.Id);
                        LogData.Add(string.Format("停止发酵罐{0}", data.No));
                    } else {
                        FermentManager.StartFerment(data.Id);
                        LogData.Add(string.Format("启动发酵罐{0}", data.No));
                    }
                } catch (Exception) {
                    
                }
            });
            FermentFaultCommand = new RelayCommand<FermentModel>((data) => {
                try {
                    FermentFault win = new FermentFault();
                    win.SetData(data);
                    win.ShowDialog();
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            });
            FermentCtrlCommand = new RelayCommand<FermentModel>((data) => {
                try {
                    FermentCtrl win = new FermentCtrl();
                    win.SetData(data);
                    win.ShowDialog();
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            });
        }

        /// <summary>
        /// Timing row for the list; PartitionNo turns the stored PartitionId into the partition
        /// numbers shown.
        /// </summary>
        public class TimingShowInfo {
            public TimingShowInfo() {
                PartitionNo = new List<int>();
            }

            public TimingModel Data { get; set; }
            public List<int> PartitionNo { get; set; }

            /// <summary>
            /// Collects the No of each partition whose Id equals PartitionId; with PartitionId 0,
            /// or no match, the list stays empty.
            /// </summary>
            public void ToPartitionNo(List<PartitionModel> mPartitionList) {
                this.PartitionNo.Clear();
                foreach (var item in mPartitionList) {
                    if (this.Data.PartitionId == item.Id) {
                        this.PartitionNo.Add(item.No);
                    }
                }
            }
        }

        /// <summary>
        /// Trough row whose state flags are written by the tick through SetProperty under each
        /// property's name.
        /// </summary>
        public class TroughShowInfo : InfoNotify {
            public TroughInfo Data { get; set; }
            public bool IsFeed { get { return mIsFeed; } set { SetProperty(ref mIsFeed, value, "IsFeed"); } }
            public bool IsWater { get { return mIsWater; } set { SetProperty(ref mIsWater, value, "IsWater"); } }
            public bool IsLevel { get { return mIsLevel; } set { SetProperty(ref mIsLevel, value, "IsLevel"); } }
            public Visibility FaultStatus { get { return mFaultStatus; } set { SetProperty(ref mFaultStatus, value, "FaultStatus"); } }
            private bool mIsFeed;
            private bool mIsWater;
            private bool mIsLevel;
            private Visibility mFaultStatus;
        }

        /// <summary>
        /// Fermenter row filled by getFermentStatus on every tick.
        /// </summary>
        public class FermentShowInfo : InfoNotify {
            public FermentModel Data { get; set; }
            public bool IsOut { get { return mIsOut; } set { SetProperty(ref mIsOut, value, "IsOut"); } }
            public bool IsPump { get { return mIsPump; } set { SetProperty(ref mIsPump, value, "IsPump"); } }
            public bool IsWork { get { return mIsWork; } set { SetProperty(ref mIsWork, value, "IsWork"); } }
            public Visibility FaultStatus { get { return mFaultStatus; } set { SetProperty(ref mFaultStatus, value, "FaultStatus"); }  }
            private bool mIsOut;
            private bool mIsPump;
            private bool mIsWork;
            private Visibility mFaultStatus;
        }

        /// <summary>
        /// Partition row carrying the count of troughs in fault.
        /// </summary>
        public class PartitionShowInfo : InfoNotify {
            public PartitionModel Data { get; set; }
            public Visibility FaultStatus { get { return mFaultStatus; } set { SetProperty(ref mFaultStatus, value, "FaultStatus"); } }
            public int FaultNum { get { return mFaultNum; } set { SetProperty(ref mFaultNum, value, "FaultNum"); } }
            /// <summary>
            /// Collapsed by default, so no fault marker shows before the first poll.
            /// </summary>
            private Visibility mFaultStatus = Visibility.Collapsed;
            private int mFaultNum;
        }

        /***************************************
         *                                     * 
         *                 数据加载            *
         *                                     * 
         ***************************************/
        //加载定时列表
        private void loadTiming() {
            // Needs mPartitionList loaded, because each row looks up its partition numbers in it.
            mTimingList.Clear();
            foreach (var item in TimingData.GetList()) {
                TimingShowInfo showItem = new TimingShowInfo { Data = item };
                showItem.ToPartitionNo(mPartitionList);
                mTimingList.Add(showItem);
            }
            vTimingList.ItemsSource = null;
            vTimingList.ItemsSource = mTimingList;
        }
        /// <summary>
        /// Counts the faulted troughs of every partition, not only the selected one; e.g. 2 faulted
        /// troughs give FaultNum 2 and a visible marker, none gives 0 and a collapsed marker.
        /// </summary>
        private void getPartitionStatus() {
            foreach (var item in mPartitionShowList) {
                int faultNum = 0;
                foreach (var trough in item.Data.TroughList) {
                    if (TroughManager.IsFault(item.Data.No, trough.No)) {
                        faultNum++;
                    }
                }
                item.FaultNum = faultNum;
                item.FaultStatus = faultNum > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        //获取料槽状态
        private void getTroughStatus() {
            try {
                // Uses the partition selected now, which matches the trough list because a pending
                // change is rebuilt earlier in the same tick.
                if (vPartitionList.SelectedIndex > -1) {
                    var item = mPartitionList[vPartitionList.SelectedIndex];
                    foreach (var trough in mTroughList) {
                        trough.IsFeed = TroughManager.IsFeed(item.No, trough.Data.No);
                        trough.IsWater = TroughManager.IsWater(item.No, trough.Data.No);
                        trough.IsLevel = TroughManager.IsWaterLevel(item.No, trough.Data.No);
                        trough.FaultStatus = TroughManager.IsFault(item.No, trough.Data.No) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            } catch (Exception) {
                
            }
        }
        //获取发酵罐状态
        private void getFermentStatus() {
            // An exception for one fermenter ends the loop, so the fermenters after it keep their
            // old values until a later tick.
            try {
                foreach (var ferment in mFermentShowList) {
                    ferment.IsWork = FermentManager.IsWork(ferment.Data.Id);
                    ferment.FaultStatus = FermentManager.IsFault(ferment.Data.Id) ? Visibility.Visible : Visibility.Collapsed;

                    // Output and pump states are read from the I/O device named by the fermenter's
                    // ComId, at its Addr and channel numbers.
                    var device = DeviceManager.GetIo(ferment.Data.ComId);
                    ferment.IsOut = device.GetNumStatus(ferment.Data.Addr, ferment.Data.OutNum);
                    ferment.IsPump = device.GetNumStatus(ferment.Data.Addr, ferment.Data.PumpNum);
                }
            } catch (Exception) {

            }
        }


        /***************************************
         *                                     * 
         *                 命令                *
         *                                     * 
         ***************************************/
        //料槽命令
        public ICommand TroughOpenCommand { get; private set; }
        /// <summary>
        /// Set once in init and never replaced, so bindings made at load time stay valid.
        /// </summary>
        public ICommand TroughFeedCommand { get; private set; }
        public ICommand TroughWaterCommand { get; private set; }
        public ICommand TroughCtrlCommand { get; private set; }
        public ICommand FaultCommand { get; private set; }
        //定时命令
        public ICommand TimingEndCommand { get; private set; }
        //发酵罐命令
        public ICommand FermentWorkCommand { get; private set; }
        /// <summary>
        /// Fault and control dialogs work on the fermenter model passed by the binding and do not
        /// check registration.
        /// </summary>
        public ICommand FermentFaultCommand { get; private set; }
        public ICommand FermentCtrlCommand { get; private set; }
    }
}
