/*
 * Drives a WPF control page for partitions of troughs, their feed and water timings, fermentation
 * carts and custom IO switches. Each time the page loads, it reads partitions, carts and switches
 * from FtData and starts a 200 ms DispatcherTimer whose ticks call UpdateView. Event handlers and
 * dialogs do not reload lists themselves; they set the change flags mChangePartition,
 * mChangeFeedTiming or mChangeWaterTiming. The next tick rebuilds whatever those flags name and
 * then polls FtCore managers for live trough, cart, timing and switch state. Bound commands act on
 * the partition selected in vPartitionList, using its index into mPartitionList, and each action
 * is written to FtData.LogData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Input;

namespace Trough.Pages
{
    public partial class CtrlPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created and started on each Loaded and stopped on Unloaded, so polling only runs while
        /// the page is shown.
        /// </summary>
        DispatcherTimer mTimer; // 定时器

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and raises PropertyChanged only when the value differs under
        /// EqualityComparer&lt;T&gt;.Default, returning whether it changed; for example setting
        /// PartitionSub to 1 twice notifies once and the second call returns false.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Wraps one fermentation cart for display: Data holds the stored model, and the flags are
        /// refreshed from FtCore on every timer tick by getFermentStatus.
        /// </summary>
        public class FermentShowInfo : Custom.InfoNotify
        {
            private bool mIsOut;
            private bool mIsPump;
            private bool mIsWork;

            private Visibility mFaultStatus;

            private bool mIsFlow;
            private bool mIsPressure;
            private string mFlow;
            private string mPressure;

            private bool mDemoMode = false;
            private double mDemoPh = 0;

            /// <summary>
            /// The stored cart model; commands receive this model, not the wrapper.
            /// </summary>
            public FtData.Models.FermentModel Data { get; set; }
            public bool IsOut
            {
                get
                {
                    return mIsOut;
                }
                set
                {
                    SetProperty(ref mIsOut, value);
                }
            }
            public bool IsPump
            {
                get
                {
                    return mIsPump;
                }
                set
                {
                    SetProperty(ref mIsPump, value);
                }
            }
            public bool IsWork
            {
                get
                {
                    return mIsWork;
                }
                set
                {
                    SetProperty(ref mIsWork, value);
                }
            }
            public Visibility FaultStatus
            {
                get
                {
                    return mFaultStatus;
                }
                set
                {
                    SetProperty(ref mFaultStatus, value);
                }
            }
            public bool DemoMode
            {
                get
                {
                    return mDemoMode;
                }
                set
                {
                    SetProperty(ref mDemoMode, value);
                }
            }
            public double DemoPh
            {
                get
                {
                    return mDemoPh;
                }
                set
                {
                    SetProperty(ref mDemoPh, value);
                }
            }
        }

        /// <summary>
        /// Wraps one partition with a fault count and fault badge that getPartitionStatus
        /// recomputes on each tick from the partition's troughs.
        /// </summary>
        public class PartitionShowInfo : Custom.InfoNotify
        {
            public FtData.Models.PartitionModel Data { get; set; }

            /// <summary>
            /// Starts collapsed so no badge shows before the first status poll.
            /// </summary>
            private Visibility mFaultStatus = Visibility.Collapsed;
            

            public Visibility FaultStatus
            {
                get
                {
                    return mFaultStatus;
                }
                set
                {
                    SetProperty(ref mFaultStatus, value);
                }
            }

            /// <summary>
            /// Number of troughs in this partition that FtCore.TroughManager reports as faulted.
            /// </summary>
            private int mFaultNum;


            public int FaultNum
            {
                get
                {
                    return mFaultNum;
                }
                set
                {
                    SetProperty(ref mFaultNum, value);
                }
            }
        }

        /// <summary>
        /// Wraps one trough of the selected partition; the feed, water, level and fault flags are
        /// overwritten by getTroughStatus on each tick.
        /// </summary>
        public class TroughShowInfo : Custom.InfoNotify
        {
            private bool mIsFeed;
            private bool mIsWater;
            private bool mIsWaterLevel;
            private bool mIsFeedLevel;

            private Visibility mFaultStatus;

            public FtData.Models.TroughInfo Data { get; set; }
            public bool IsFeed
            {
                get
                {
                    return mIsFeed;
                }
                set
                {
                    SetProperty(ref mIsFeed, value);
                }
            }
            public bool IsWater
            {
                get
                {
                    return mIsWater;
                }
                set
                {
                    SetProperty(ref mIsWater, value);
                }
            }
            public bool IsWaterLevel
            {
                get
                {
                    return mIsWaterLevel;
                }
                set
                {
                    SetProperty(ref mIsWaterLevel, value);
                }
            }
            public bool IsFeedLevel
            {
                get
                {
                    return mIsFeedLevel;
                }
                set
                {
                    SetProperty(ref mIsFeedLevel, value);
                }
            }
            public Visibility FaultStatus
            {
                get
                {
                    return mFaultStatus;
                }
                set
                {
                    SetProperty(ref mFaultStatus, value);
                }
            }
        }

        /// <summary>
        /// Wraps one timing entry; IsWork mirrors FtCore.TimingManager's work info for Data.Id and
        /// is refreshed by updateTiming.
        /// </summary>
        public class TimingShowInfo : Custom.InfoNotify
        {
            private bool mIsWork;

            public FtData.Models.TimingModel Data { get; set; }

            public bool IsWork
            {
                get
                {
                    return mIsWork;
                }
                set
                {
                    SetProperty(ref mIsWork, value);
                }
            }
        }

        /// <summary>
        /// Wraps one custom switch; IsOn is the live output state read from its IO device on each
        /// tick.
        /// </summary>
        public class CustomSwitchShowInfo : Custom.InfoNotify
        {
            private bool mIsOn;

            public FtData.Models.CustomSwitchModel Data { get; set; }

            public bool IsOn
            {
                get
                {
                    return mIsOn;
                }
                set
                {
                    SetProperty(ref mIsOn, value);
                }
            }
        }

        /// <summary>
        /// Built in the same order as mFermentList and mPartitionList, so a row index in
        /// vFermentList or vPartitionList is also an index into those model lists, which the
        /// handlers rely on.
        /// </summary>
        private List<FermentShowInfo> mFermentShowList = new List<FermentShowInfo>();// 发酵车显示列表
        private List<PartitionShowInfo> mPartitionShowList = new List<PartitionShowInfo>();// 分区显示列表


        /// <summary>
        /// Carts that the selected partition lists in its FermentList, in mFermentList order; item
        /// i here is item i + 1 in vPartitionFerment, because item 0 there is the no-source entry.
        /// </summary>
        private List<FtData.Models.FermentModel> mPartitionFerment = new List<FtData.Models.FermentModel>();// 当前分区水源

        /// <summary>
        /// Rebuilt only when mChangePartition is handled, so it holds troughs of the currently
        /// selected partition.
        /// </summary>
        private List<TroughShowInfo> mTroughList = new List<TroughShowInfo>();// 料槽列表

        private List<TimingShowInfo> mFeedTimingList = new List<TimingShowInfo>();// 饲料定时
        private List<TimingShowInfo> mWaterTimingList = new List<TimingShowInfo>();// 补水定时

        private List<CustomSwitchShowInfo> mCustomSwitchShowList = new List<CustomSwitchShowInfo>();// 自定义开关

        /// <summary>
        /// Null until the page's first Loaded event; everything that reads it runs after that point
        /// or via the timer started there.
        /// </summary>
        private List<FtData.Models.FermentModel> mFermentList;// 发酵车列表

        private List<FtData.Models.PartitionModel> mPartitionList;// 分区列表

        /// <summary>
        /// Dirty flags set by UI events and dialogs and cleared by UpdateView after it reloads the
        /// matching list on the next tick.
        /// </summary>
        private bool mChangePartition;
        private bool mChangeFeedTiming;
        private bool mChangeWaterTiming;

        private int mPartitionSub = 0;
        /// <summary>
        /// Set to 0 by the trough tab and 1 by the timing tab.
        /// </summary>
        public int PartitionSub
        {
            get
            {
                return mPartitionSub;
            }
            set
            {
                SetProperty(ref mPartitionSub, value);
            }
        }

        //料槽饲料喂养回调
        public ICommand TroughCtrlFeedCommand
        {
            get;
            private set;
        }
        //料槽补水喂养回调
        public ICommand TroughCtrlWaterCommand
        {
            get;
            private set;
        }
        //料槽饲料开关回调
        public ICommand TroughFeedCommand
        {
            get;
            private set;
        }
        //料槽补水开关回调
        public ICommand TroughWaterCommand
        {
            get;
            private set;
        }
        //料槽控制回调
        public ICommand TroughCtrlCommand
        {
            get;
            private set;
        }

        //料槽暂停回调
        public ICommand FaultCommand
        {
            get;
            private set;
        }

        //定时编辑回调
        public ICommand TimingEditCommand
        {
            get;
            private set;
        }
        //定时删除回调
        public ICommand TimingDelCommand
        {
            get;
            private set;
        }

        //发酵车启动停止回调
        public ICommand FermentWorkCommand
        {
            get;
            private set;
        }
        //发酵车故障回调
        public ICommand FermentFaultCommand
        {
            get;
            private set;
        }
        //发酵车控制回调
        public ICommand FermentCtrlCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Opens the signal dialog for a cart, when the cart has a sensor or drive configured.
        /// </summary>
        public ICommand FermentInfoCommand
        {
            get;
            private set;
        }

        //自定义开关
        public ICommand CustomSwitchToggleCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// DataContext is set to the page itself so bindings resolve against its public commands
        /// and PartitionSub; init then wires every handler before the page is loaded.
        /// </summary>
        public CtrlPage()
        {
            this.InitializeComponent();
            DataContext = this;
            init();
        }

        //初始化
        void init()
        {
            // Lists are cleared first because WPF refuses to set ItemsSource on an ItemsControl
            // whose Items collection still holds entries.
            vPartitionList.Items.Clear();
            vTroughList.Items.Clear();
            vFeedTimingList.Items.Clear();
            vWaterTimingList.Items.Clear();
            vFermentList.Items.Clear();
            vCustomSwitchList.Items.Clear();

            // Runs on each load: starts polling, reloads partitions, switches and carts from
            // storage, then refreshes the view once without waiting for the first tick.
            Loaded += (w, t) =>
            {
                //启动定时器
                mTimer = new System.Windows.Threading.DispatcherTimer();
                // 200 ms interval, so the view polls device state five times a second.
                mTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 200);
                mTimer.Tick += (s,e) =>
                {
                    UpdateView();
                };
                mTimer.Start();

                //加载分区数据
                mPartitionList = FtData.PartitionData.GetList();
                mPartitionShowList.Clear();
                foreach(var item in mPartitionList)
                {
                    mPartitionShowList.Add(new PartitionShowInfo() { Data = item });
                }
                // Nulling ItemsSource before reassigning forces the control to re-read the plain
                // List, which raises no change notifications of its own.
                vPartitionList.ItemsSource = null;
                vPartitionList.ItemsSource = mPartitionShowList;
                // Selecting the first partition fires SelectionChanged when the list is non-empty,
                // which sets all three change flags so the UpdateView call below builds troughs
                // and timings for it.
                vPartitionList.SelectedIndex = 0;

                //加载自定义开关
                loadCustomSwitch();


                //加载发酵设备
                mFermentList = FtData.FermentData.GetList();
                mFermentShowList.Clear();
                // 发酵设备
                if (mFermentList.Count > 0)
                {
                    // A cart without a CustomName gets a default built from its No; the name is
                    // set on the shared model, so logs and the source selector use it too.
                    foreach (var fr in mFermentList)
                    {
                        if (string.IsNullOrEmpty(fr.CustomName))
                        {
                            fr.CustomName = string.Format("水源{0}", fr.No);
                        }
                        FermentShowInfo info = new FermentShowInfo() { Data = fr };
                        mFermentShowList.Add(info);
                    }
                    vFermentList.ItemsSource = null;
                    vFermentList.ItemsSource = mFermentShowList;
                }
                else
                {
                    vFermentList.Visibility = Visibility.Collapsed;
                }

                // Processes the change flags set by the initial selection right away.
                UpdateView();
            };

            // Stopping the timer on unload ends polling; a fresh timer is made on the next Loaded.
            Unloaded += (w, t) =>
            {
                if(mTimer != null)
                {
                    mTimer.Stop();
                }
            };

            // Tab clicks only switch PartitionSub; no data is reloaded.
            vTroughTab.Click += (s, e) => { PartitionSub = 0; };
            vTimingTab.Click += (s, e) => { PartitionSub = 1; };
            // Changing partition marks troughs, source selector and both timing lists for rebuild
            // on the next tick rather than rebuilding here.
            vPartitionList.SelectionChanged += (s, e) => 
            { 
                mChangePartition = true;
                mChangeFeedTiming = true;
                mChangeWaterTiming = true;
            };

            // 添加饲料定时
            vFeedTimingAdd.Click += (w, t) =>
            {
                try
                {
                    // With no partition selected (index -1) the click does nothing.
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var data = mPartitionList[vPartitionList.SelectedIndex];
                        Dialogs.TimingSave dlg = new Dialogs.TimingSave();
                        // OPERATION_FEED marks a feed timing. The same value selects feed timings
                        // in loadFeedTiming and in the delete handler.
                        dlg.SetData(new FtData.Models.TimingModel() { Operation = FtData.TimingData.OPERATION_FEED, PartitionId = data.Id }, data);
                        // When the dialog reports a change, the feed list is marked for reload and
                        // the dialog closes; ShowDialog below blocks until then.
                        dlg.DataChanged += () =>
                        {
                            mChangeFeedTiming = true;
                            dlg.Close();
                        };
                        dlg.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            };
            // 添加补水定时
            vWaterTimingAdd.Click += (w, t) =>
            {
                try
                {
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var data = mPartitionList[vPartitionList.SelectedIndex];
                        Dialogs.TimingSave dlg = new Dialogs.TimingSave();
                        // OPERATION_WATER marks a water timing, matching loadWaterTiming.
                        dlg.SetData(new FtData.Models.TimingModel() { Operation = FtData.TimingData.OPERATION_WATER, PartitionId = data.Id }, data);
                        dlg.DataChanged += () =>
                        {
                            mChangeWaterTiming = true;
                            dlg.Close();
                        };
                        dlg.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            };

            // 连通水源
            vPartitionFerment.SelectionChanged += (w, t) =>
            {
                // Maps the selector index back to a cart: index 0 clears the link with FermentId
                // 0, index i > 0 links mPartitionFerment[i - 1]. For example, with carts 3 and 7
                // listed, picking index 2 sets FermentId to 7. A write happens only when the value
                // differs, so the SelectedIndex set by UpdateView, which matches the stored
                // FermentId, does not save again; an index of -1 after Items.Clear matches neither
                // branch.
                try
                {
                    // 选中水源
                    if (vPartitionFerment.SelectedIndex > 0)
                    {
                        //分区更改绑定水源
                        if (mPartitionFerment[vPartitionFerment.SelectedIndex - 1].Id !=
                            mPartitionList[vPartitionList.SelectedIndex].FermentId)
                        {
                            // The partition model is changed in memory first and then saved whole
                            // with ToEdit.
                            mPartitionList[vPartitionList.SelectedIndex].FermentId = mPartitionFerment[vPartitionFerment.SelectedIndex - 1].Id;
                            FtData.PartitionData.ToEdit(mPartitionList[vPartitionList.SelectedIndex]);
                        }
                    }
                    // 没选水源
                    else if (vPartitionFerment.SelectedIndex == 0)
                    {
                        // 分区更改绑定水源
                        if (mPartitionList[vPartitionList.SelectedIndex].FermentId != 0)
                        {
                            mPartitionList[vPartitionList.SelectedIndex].FermentId = 0;
                            FtData.PartitionData.ToEdit(mPartitionList[vPartitionList.SelectedIndex]);
                        }
                    }
                }
                catch (Exception) { }
            };

            // Records a change to the trough's feed control setting: the selected partition is
            // saved and the new CtrlFeed state is logged.
            TroughCtrlFeedCommand = new Trough.Custom.RelayCommand<FtData.Models.TroughInfo>((data) =>
            {
                try
                {
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];
                        FtData.PartitionData.ToEdit(pdata);
                        FtData.LogData.Add(string.Format("{0}分区{1}料槽{2}控料", data.CtrlFeed ? "打开" : "关闭", pdata.No, data.No));

                        // Turning feed control off also closes the trough's feed output, so it
                        // does not stay open.
                        if (!data.CtrlFeed)
                        {
                            FtCore.TroughManager.CloseFeed(pdata.No, data.No);
                        }
                    }
                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            // Same as the feed-control command, for the trough's CtrlWater setting.
            TroughCtrlWaterCommand = new Trough.Custom.RelayCommand<FtData.Models.TroughInfo>((data) =>
            {
                try
                {
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];
                        FtData.PartitionData.ToEdit(pdata);
                        FtData.LogData.Add(string.Format("{0}分区{1}料槽{2}自动", data.CtrlWater ? "打开" : "关闭", pdata.No, data.No));

                        if (!data.CtrlWater)
                        {
                            // Before the outlet closes, each cart in mFermentList that would have
                            // no other open trough outlet in its partitions is stopped; the trough
                            // being closed is excluded from the check via notPNo and notNo.
                            foreach(var fr in mFermentList)
                            {
                                if(!isWaterOpenOfFerment(fr.Id, pdata.No, data.No))
                                {
                                    // 先停发酵车
                                    FtCore.FermentManager.StopFerment(fr.Id);
                                }
                            }

                            FtCore.TroughManager.CloseWater(pdata.No, data.No);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            // Toggles a trough's feed output by hand; refused without registration, while CtrlFeed
            // is on, or while the feed port is resetting, each with a toast.
            TroughFeedCommand = new Trough.Custom.RelayCommand<FtData.Models.TroughInfo>((data) =>
            {
                try
                {
                    if (!FtCore.NetManager.IsKey)
                    {
                        TtUI.Toast.Show("未注册");
                        return;
                    }
                    if (data.CtrlFeed)
                    {
                        TtUI.Toast.Show("已控料");
                        return;
                    }
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];

                        // The reset check comes before the state query so a port that is still
                        // resetting is not toggled.
                        if (FtCore.TroughManager.IsFeedInit(pdata.No, data.No))
                        {
                            TtUI.Toast.Show("料口正在复位");
                            return;
                        }

                        // 查询饲料当前状态
                        if (FtCore.TroughManager.IsFeed(pdata.No, data.No))
                        {
                            // The toggle direction comes from the live state in TroughManager, not
                            // from the view's IsFeed, which may be up to one tick old.
                            FtCore.TroughManager.CloseFeed(pdata.No, data.No);
                            FtData.LogData.Add(string.Format("关闭分区{0}料槽{1}饲料", pdata.No, data.No));
                        }
                        else
                        {
                            FtCore.TroughManager.OpenFeed(pdata.No, data.No);
                            FtData.LogData.Add(string.Format("打开分区{0}料槽{1}饲料", pdata.No, data.No));
                        }
                    }
                }
                catch (Exception) { }
            });

            // Opens the trough control dialog for the selected partition and trough; errors are
            // swallowed.
            TroughCtrlCommand = new Trough.Custom.RelayCommand<FtData.Models.TroughInfo>((data) =>
            {
                try
                {
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];
                        Dialogs.TroughCtrl dlg = new Dialogs.TroughCtrl();
                        dlg.SetData(pdata, data);
                        dlg.ShowDialog();
                    }
                }
                catch (Exception) { }
            });

            //料槽喂水
            TroughWaterCommand = new Trough.Custom.RelayCommand<FtData.Models.TroughInfo>((data) =>
            {
                // Manual water toggle; it has the same registration and control-mode guards as the
                // feed toggle.
                try
                {
                    if (!FtCore.NetManager.IsKey)
                    {
                        TtUI.Toast.Show("未注册");
                        return;
                    }
                    if (data.CtrlWater)
                    {
                        TtUI.Toast.Show("已控水");
                        return;
                    }
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];
                        // 查询补水当前状态
                        if (FtCore.TroughManager.IsWater(pdata.No, data.No))
                        {
                            // Closing works like the water-control command: carts left with no
                            // other open outlet are stopped before this outlet closes, which keeps
                            // the rule FermentWorkCommand enforces on start.
                            foreach (var fr in mFermentList)
                            {
                                if (!isWaterOpenOfFerment(fr.Id, pdata.No, data.No))
                                {
                                    // 先停发酵车
                                    FtCore.FermentManager.StopFerment(fr.Id);
                                }
                            }

                            FtCore.TroughManager.CloseWater(pdata.No, data.No);
                            FtData.LogData.Add(string.Format("关闭分区{0}料槽{1}水", pdata.No, data.No));
                        }
                        else
                        {
                            // Opening has no cart side effects; carts are started separately
                            // through FermentWorkCommand.
                            FtCore.TroughManager.OpenWater(pdata.No, data.No);
                            FtData.LogData.Add(string.Format("打开分区{0}料槽{1}水", pdata.No, data.No));
                        }
                    }
                }
                catch (Exception) { }
            });

            // 料槽暂停
            FaultCommand = new Trough.Custom.RelayCommand<FtData.Models.TroughInfo>((data) =>
            {
                // Opens the trough fault dialog for the selected partition and trough.
                try
                {
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];
                        Dialogs.TroughFault dlg = new Dialogs.TroughFault();
                        dlg.SetData(pdata, data);
                        dlg.ShowDialog();
                    }
                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            // 编辑定时
            TimingEditCommand = new Trough.Custom.RelayCommand<FtData.Models.TimingModel>((data) =>
            {
                // Edits an existing timing in the dialog; on change the matching list is flagged
                // for reload on the next tick.
                try
                {
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        var pdata = mPartitionList[vPartitionList.SelectedIndex];

                        Dialogs.TimingSave dlg = new Dialogs.TimingSave();
                        dlg.SetData(data, pdata);
                        dlg.DataChanged += () =>
                        {
                            if(data.Operation == FtData.TimingData.OPERATION_FEED)
                            {
                                mChangeFeedTiming = true;
                            }
                            else if(PartitionSub == 1)
                            {
                                mChangeWaterTiming = true;
                            }
                            dlg.Close();
                        };
                        dlg.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            // 删除定时
            TimingDelCommand = new Trough.Custom.RelayCommand<FtData.Models.TimingModel>((data) =>
            {
                try
                {
                    // Nothing is deleted unless the confirmation returns OK.
                    if (TtUI.Choose.Show("确认删除？") == MessageBoxResult.OK)
                    {
                        // The scheduler is refreshed after the delete, so it stops using the
                        // removed timing. Only the list matching the timing's Operation is
                        // reloaded.
                        FtData.TimingData.ToDelete(data.Id);
                        FtCore.TimingManager.Update();
                        if (data.Operation == FtData.TimingData.OPERATION_FEED)
                        {
                            mChangeFeedTiming = true;
                        }
                        else if (data.Operation == FtData.TimingData.OPERATION_WATER)
                        {
                            mChangeWaterTiming = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            //发酵车启动
            FermentWorkCommand = new Trough.Custom.RelayCommand<FtData.Models.FermentModel>((data) =>
            {
                try
                {
                    // Toggles a cart on or off by its current state in FermentManager, after
                    // checking registration.
                    if (!FtCore.NetManager.IsKey)
                    {
                        TtUI.Toast.Show("未注册");
                        return;
                    }
                    //判断是否启动
                    if (FtCore.FermentManager.IsWork(data.Id))
                    {
                        // Stopping needs no further check.
                        FtCore.FermentManager.StopFerment(data.Id);
                        FtData.LogData.Add(string.Format("停止{0}", data.CustomName));
                    }
                    else
                    {
                        // A cart starts only with at least one open trough outlet in a partition
                        // that lists it; stopping is always allowed.
                        if (!isWaterOpenOfFerment(data.Id))
                        {
                            TtUI.Toast.Show("未打开料槽下水口");
                            return;
                        }
                        // Reached only when isWaterOpenOfFerment found an open outlet in a
                        // partition that lists this cart.
                        FtCore.FermentManager.StartFerment(data.Id);
                        FtData.LogData.Add(string.Format("启动{0}", data.CustomName));
                    }
                }
                catch (Exception) { }
            });

            //发酵车故障
            FermentFaultCommand = new Trough.Custom.RelayCommand<FtData.Models.FermentModel>((data) =>
            {
                try
                {
                    // Fault and control dialogs are opened for the cart model with no
                    // precondition.
                    Dialogs.FermentFault dlg = new Dialogs.FermentFault();
                    dlg.SetData(data);
                    dlg.ShowDialog();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            //发酵车控制
            FermentCtrlCommand = new Trough.Custom.RelayCommand<FtData.Models.FermentModel>((data) =>
            {
                try
                {
                    Dialogs.FermentCtrl dlg = new Dialogs.FermentCtrl();
                    dlg.SetData(data);
                    dlg.ShowDialog();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            FermentInfoCommand = new Trough.Custom.RelayCommand<FtData.Models.FermentModel>((data) =>
            {
                try
                {
                    // One signal dialog shows the cart's flow, pressure and stirring drive, so it
                    // opens once when the cart has a sensor or a drive.
                    if((data.SignalId > 0 && (data.FlowAddr > 0 || data.PressureAddr > 0))
                        || (data.SubId > 0 && data.VfdAddr > 0))
                    {
                        Dialogs.FermentSignal dlg = new Dialogs.FermentSignal();
                        dlg.SetData(data);
                        dlg.ShowDialog();
                    }
                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });

            // 自定义开关
            CustomSwitchToggleCommand = new Trough.Custom.RelayCommand<FtData.Models.CustomSwitchModel>((data) =>
            {
                try
                {
                    // Toggles a custom switch by reading the current output of its IO channel and
                    // writing the opposite.
                    if (!FtCore.NetManager.IsKey)
                    {
                        TtUI.Toast.Show("未注册");
                        return;
                    }

                    // The IO device is found by the switch's ComId, and the channel is addressed
                    // by Addr and Num.
                    var device = FtCore.DeviceManager.GetIo(data.ComId);

                    // 判断开关状态
                    if (device.GetNumStatus(data.Addr, data.Num))
                    {
                        // Reads and writes go to the device directly; the view's IsOn catches up
                        // on the next tick via getCustomSwitchStatus.
                        device.CloseNum(data.Addr, data.Num);
                        FtData.LogData.Add(string.Format("关闭自定义开关{0}({1})", data.Num, data.Name));
                    }
                    else
                    {
                        device.OpenNum(data.Addr, data.Num);
                        FtData.LogData.Add(string.Format("打开自定义开关{0}({1})", data.Num, data.Name));
                    }
                }
                catch (Exception) { }
            });
        }

        //更新视图
        void UpdateView()
        {
            // Runs on every timer tick: pending reloads first, then status polling, then
            // rebinding. All steps share one try, so an exception skips the rest of that tick, and
            // a flag is cleared only after its reload succeeds, so a failed reload is retried on
            // the next tick.
            try
            {
                if (mChangePartition)
                {
                    // With no selection the flag is still cleared, leaving the previous trough
                    // list in place.
                    if (vPartitionList.SelectedIndex > -1)
                    {
                        mTroughList.Clear();

                        // Rebuilds the trough wrappers and the source selector from the newly
                        // selected partition.
                        var selectedData = mPartitionList[vPartitionList.SelectedIndex];

                        foreach (var item in mPartitionList[vPartitionList.SelectedIndex].TroughList)
                        {
                            mTroughList.Add(new TroughShowInfo() { Data = item });
                        }

                        mPartitionFerment.Clear();
                        // The selector is filled through Items, not ItemsSource, with a fixed
                        // no-source entry at index 0.
                        vPartitionFerment.Items.Clear();
                        int selIndex = 0;
                        vPartitionFerment.Items.Add("不连水源");
                        int ifIndex = 0;
                        foreach (var fr in mFermentList)
                        {
                            if (selectedData.FermentList.Contains(fr.Id))
                            {
                                mPartitionFerment.Add(fr);
                                vPartitionFerment.Items.Add(fr.CustomName);
                                ifIndex++;
                                // ifIndex counts listed carts from 1, so selIndex is the combo
                                // index of the linked cart; for example with carts 3 and 7 listed
                                // and FermentId 7, selIndex ends as 2. If no listed cart matches,
                                // it stays 0, the no-source entry.
                                if (fr.Id == selectedData.FermentId)
                                {
                                    selIndex = ifIndex;
                                }
                            }
                        }
                        // The selector is hidden when the partition lists no carts, since there
                        // would be only the no-source entry.
                        if (mPartitionFerment.Count > 0)
                        {
                            vPartitionFerment.Visibility = Visibility.Visible;
                            vPartitionFerment.SelectedIndex = selIndex;
                        }
                        else
                        {
                            vPartitionFerment.Visibility = Visibility.Collapsed;
                        }

                        // Nulling here makes the assignment after polling re-read the rebuilt
                        // trough list instead of keeping the old rows for the same List reference.
                        vTroughList.ItemsSource = null;
                    }
                    mChangePartition = false;
                }
                if (mChangeFeedTiming)
                {
                    loadFeedTiming();
                    mChangeFeedTiming = false;
                }
                if (mChangeWaterTiming)
                {
                    loadWaterTiming();
                    mChangeWaterTiming = false;
                }

                // Polling writes into the wrapper objects, whose properties notify only on change,
                // so unchanged state causes no UI updates.
                updateTiming();
                getPartitionStatus();
                getTroughStatus();
                // ItemsSource is reassigned each tick; without the null set during a partition
                // change, assigning the same List leaves the existing rows as they are.
                vTroughList.ItemsSource = mTroughList;
                getFermentStatus();
                vFermentList.ItemsSource = mFermentShowList;

                getCustomSwitchStatus();
                vCustomSwitchList.ItemsSource = mCustomSwitchShowList;
            }
            catch (Exception) { }
        }

        //加载定时
        void loadFeedTiming()
        {
            // Does nothing without a selected partition. The list is cleared and reloaded from
            // storage for the selected partition with OPERATION_FEED.
            if (vPartitionList.SelectedIndex > -1)
            {
                // Loads timings stored for the partition's Id with OPERATION_FEED, replacing the
                // previous entries.
                var pdata = mPartitionList[vPartitionList.SelectedIndex];
                mFeedTimingList.Clear();
                var templist = FtData.TimingData.GetListByPartition(pdata.Id, FtData.TimingData.OPERATION_FEED);
                foreach (var item in templist)
                {
                    TimingShowInfo info = new TimingShowInfo() { Data = item };
                    mFeedTimingList.Add(info);
                }
                vFeedTimingList.ItemsSource = null;
                vFeedTimingList.ItemsSource = mFeedTimingList;
            }
        }
        /// <summary>
        /// Same as loadFeedTiming, for OPERATION_WATER timings.
        /// </summary>
        void loadWaterTiming()
        {
            // Same as loadFeedTiming, for OPERATION_WATER timings.
            if (vPartitionList.SelectedIndex > -1)
            {
                var pdata = mPartitionList[vPartitionList.SelectedIndex];
                mWaterTimingList.Clear();
                var templist = FtData.TimingData.GetListByPartition(pdata.Id, FtData.TimingData.OPERATION_WATER);
                foreach (var item in templist)
                {
                    TimingShowInfo info = new TimingShowInfo() { Data = item };
                    mWaterTimingList.Add(info);
                }
                vWaterTimingList.ItemsSource = null;
                vWaterTimingList.ItemsSource = mWaterTimingList;
            }
        }

        // 获取分区状态
        void getPartitionStatus()
        {
            // Covers every partition, not only the selected one, so the fault badges stay current
            // across the whole partition list.
            foreach (var tp in mPartitionShowList)
            {
                int faultNum = 0;
                foreach(var tg in tp.Data.TroughList)
                {
                    if (FtCore.TroughManager.IsFault(tp.Data.No, tg.No))
                    {
                        faultNum++;
                    }
                }
                // For example, a partition with 2 of 5 troughs faulted gets FaultNum 2 and a
                // visible badge; a partition with an empty TroughList gets 0 and a collapsed
                // badge.
                tp.FaultNum = faultNum;
                tp.FaultStatus = faultNum > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        //获取料槽状态
        void getTroughStatus()
        {
            try
            {
                // Only the troughs of the selected partition are polled, addressed by partition No
                // and trough No.
                if (vPartitionList.SelectedIndex > -1)
                {
                    var pdata = mPartitionList[vPartitionList.SelectedIndex];
                    foreach (var item in mTroughList)
                    {
                        // Five manager queries per trough on every tick.
                        item.IsFeed = FtCore.TroughManager.IsFeed(pdata.No, item.Data.No);
                        item.IsWater = FtCore.TroughManager.IsWater(pdata.No, item.Data.No);
                        item.IsWaterLevel = FtCore.TroughManager.IsWaterLevel(pdata.No, item.Data.No);
                        item.IsFeedLevel = FtCore.TroughManager.IsFeedLevel(pdata.No, item.Data.No);
                        item.FaultStatus = FtCore.TroughManager.IsFault(pdata.No, item.Data.No) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            catch (Exception) { }
        }

        //获取发酵车状态
        void getFermentStatus()
        {
            try
            {
                foreach (var fr in mFermentShowList)
                {
                    // Demo mode and demo pH are global in CoreManager and copied onto every cart
                    // row.
                    fr.DemoMode = FtCore.CoreManager.DemoMode;
                    fr.DemoPh = FtCore.CoreManager.DemoParams.Ph;

                    fr.IsWork = FtCore.FermentManager.IsWork(fr.Data.Id);
                    // A cart shows a fault if either its own fault or its sub fault is set.
                    fr.FaultStatus = FtCore.FermentManager.IsFault(fr.Data.Id) || FtCore.FermentManager.IsSubFault(fr.Data.Id) ? Visibility.Visible : Visibility.Collapsed;

                    var device=FtCore.DeviceManager.GetIo(fr.Data.ComId);

                    // Output and pump state come from the cart's IO device channels OutNum and
                    // PumpNum at Addr.
                    fr.IsOut = device.GetNumStatus(fr.Data.Addr, fr.Data.OutNum);
                    fr.IsPump = device.GetNumStatus(fr.Data.Addr, fr.Data.PumpNum);
                }
            }
            catch (Exception) { }
        }

        //更新定时
        void updateTiming()
        {
            try
            {
                // Both timing lists are refreshed from TimingManager by timing Id, whether or not
                // the timing tab is showing.
                foreach(var item in mFeedTimingList)
                {
                    item.IsWork = FtCore.TimingManager.GetWorkInfo(item.Data.Id).IsWork;
                }
                foreach (var item in mWaterTimingList)
                {
                    item.IsWork = FtCore.TimingManager.GetWorkInfo(item.Data.Id).IsWork;
                }
            }
            catch (Exception) { }
        }

        //加载自定义开关
        void loadCustomSwitch()
        {
            // Called once per Loaded; switch definitions are not reloaded by the timer, only their
            // on/off state.
            mCustomSwitchShowList.Clear();
            var templist = FtData.CustomSwitchData.GetList();
            foreach (var item in templist)
            {
                CustomSwitchShowInfo info = new CustomSwitchShowInfo() { Data = item };
                mCustomSwitchShowList.Add(info);
            }
            // Nulling and reassigning makes the control re-read the rebuilt List.
            vCustomSwitchList.ItemsSource = null;
            vCustomSwitchList.ItemsSource = mCustomSwitchShowList;
        }

        // 获取自定义开关状态
        void getCustomSwitchStatus()
        {
            // Each switch's state is read from its IO device, so IsOn reflects the hardware, not
            // the last command.
            foreach (var item in mCustomSwitchShowList)
            {
                item.IsOn = FtCore.DeviceManager.GetIo(item.Data.ComId).GetNumStatus(item.Data.Addr, item.Data.Num);
            }
        }

        // 查询水源是否打开
        bool isWaterOpenOfFerment(int id, int notPNo = 0, int notNo = 0)
        {
            // Returns true when some partition that lists cart id has a trough with its water
            // outlet open, skipping the trough given by notPNo and notNo. For example, if cart 5
            // is listed in partitions 1 and 2 and only partition 1 trough 3 is open, a call with
            // (5, 1, 3) returns false.
            bool open = false;
            foreach(var tp in mPartitionList)
            {
                // Partitions not listing the cart are skipped whatever their outlets show.
                if (tp.FermentList.Contains(id))
                {
                    foreach(var tr in tp.TroughList)
                    {
                        // The skip needs both numbers to match, so a trough with the same No in
                        // another partition still counts.
                        if (tp.No == notPNo && tr.No == notNo) continue;
                        // 判断该料槽的下水口是否打开
                        if (FtCore.TroughManager.IsWater(tp.No, tr.No))
                        {
                            open = true;
                            break;
                        }
                    }
                }
                // Stops scanning partitions at the first open outlet.
                if (open) break;
            }
            return open;
        }
    }
}
