/*
 * Lets an operator switch a trough's feed-open and feed-close outputs on an IO device by hand, and
 * edit the trough's feed seconds. Turning an output on starts a countdown, taken from vCorrectFeed
 * at that moment. A 200 ms timer switches the output off once the countdown has passed. The same
 * timer redraws the toggles from the device's actual output state. Closing the window switches off
 * any output whose countdown is still running. SetData must be called before the window loads,
 * because the timer and every handler read mPartition and mData.
 */
using FtData;
using FtData.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using FtCore;
using System.Windows.Threading;

namespace Trough.Dialogs
{
    /// <summary>
    /// TroughCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class TroughCtrl : Window
    {
        public TroughCtrl()
        {
            InitializeComponent();

            vTop.MouseLeftButtonDown += (w, t) => { this.DragMove(); };
            vClose.Click += (w, t) => { this.Close(); };

            vFeedSeconds.SetConfig(0, 36, 0);
            // The value picked in vCorrectFeed is used as the number of seconds an output stays on
            // after being switched on here.
            vCorrectFeed.SetConfig(0, 10, 1);

            Loaded += (w, t) =>
            {
                mTimer = new DispatcherTimer();
                // Because the interval is 200 ms, an output may be switched off up to about 0.2 s
                // after its countdown ends.
                mTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                mTimer.Tick += (c, r) =>
                {
                    // Exceptions are swallowed so that a failed device call in one tick does not
                    // stop later ticks.
                    try
                    {
                        // For example, an output opened at 10:00:00 with 3 seconds is closed on
                        // the first tick after 10:00:03.
                        if (mOpenFeed && mOpenStartTime.AddSeconds(mOpenSecond) < DateTime.Now)
                        {
                            DeviceManager.GetIo(mPartition.ComId).
                                CloseNum(mData.Addr, mData.FeedOpen);
                            mOpenFeed = false;
                        }

                        if (mCloseFeed && mCloseStartTime.AddSeconds(mCloseSecond) < DateTime.Now)
                        {
                            DeviceManager.GetIo(mPartition.ComId).
                                CloseNum(mData.Addr, mData.FeedClose);
                            mCloseFeed = false;
                        }

                        // The toggles show the device's real output state, so they also follow
                        // changes made elsewhere.
                        freshView();
                    }
                    catch (Exception) { }
                };
                mTimer.Start();

                // The feed-location row shows only in test mode; otherwise it is hidden and the
                // window is made 40 units shorter to drop it.
                if (!CoreManager.IsTestMode)
                {
                    vFeedLocation.Visibility = System.Windows.Visibility.Hidden;
                    Height -= 40;
                }
            };

            Closed += (w, t) =>
            {
                mTimer.Stop();
                // Only outputs still inside their countdown are switched off here. An output the
                // user already turned off has its flag cleared already.
                if (mOpenFeed)
                {
                    DeviceManager.GetIo(mPartition.ComId).
                        CloseNum(mData.Addr, mData.FeedOpen);
                }

                if (mCloseFeed)
                {
                    DeviceManager.GetIo(mPartition.ComId).
                        CloseNum(mData.Addr, mData.FeedClose);
                }
            };

            vFeedOpen.Click += (w, t) =>
            {
                // The toggle decision uses the device's current status, not the button's checked
                // state. An output that is on is switched off and its countdown cancelled; one
                // that is off is switched on and a new countdown starts.
                if (DeviceManager.GetIo(mPartition.ComId).
                    GetNumStatus(mData.Addr, mData.FeedOpen))
                {
                    DeviceManager.GetIo(mPartition.ComId).
                        CloseNum(mData.Addr, mData.FeedOpen);
                    mOpenFeed = false;
                }
                else
                {
                    DeviceManager.GetIo(mPartition.ComId).
                        OpenNum(mData.Addr, mData.FeedOpen);
                    mOpenFeed = true;
                    mOpenStartTime = DateTime.Now;
                    // The duration is captured now, so changing vCorrectFeed later does not change
                    // a countdown already running.
                    mOpenSecond = double.Parse(vCorrectFeed.Content.ToString());
                }


            };


            // This mirrors the feed-open handler, using the feed-close output and its own flag,
            // start time and duration.
            vFeedClose.Click += (w, t) =>
            {
                if (DeviceManager.GetIo(mPartition.ComId).
                    GetNumStatus(mData.Addr, mData.FeedClose))
                {
                    DeviceManager.GetIo(mPartition.ComId).
                        CloseNum(mData.Addr, mData.FeedClose);
                    mCloseFeed = false;
                }
                else
                {
                    DeviceManager.GetIo(mPartition.ComId).
                        OpenNum(mData.Addr, mData.FeedClose);
                    mCloseFeed = true;
                    mCloseStartTime = DateTime.Now;
                    mCloseSecond = double.Parse(vCorrectFeed.Content.ToString());
                }
            };

            vFeedSeconds.CustomHandle += (w, t) =>
            {
                if (mData != null)
                {
                    // The picker's new value is stored as whole seconds. The partition record is
                    // then saved, and the value is passed to TroughManager by partition and trough
                    // number.
                    mData.FeedSeconds = (int)t;

                    PartitionData.ToEdit(mPartition);

                    TroughManager.UpdateFeedSecond(mPartition.No, mData.No,
                        mData.FeedSeconds);
                }
            };
        }

        /// <summary>
        /// Sets the title and feed seconds, then reads the device once so the toggles are correct
        /// before the first timer tick.
        /// </summary>
        public void SetData(PartitionModel partition, TroughInfo trough)
        {
            mPartition = partition;
            mData = trough;

            vTitle.Text = string.Format("分区{0}-料槽{1}", mPartition.No, mData.No);

            vFeedSeconds.Content = mData.FeedSeconds;

            freshView();
        }

        private void freshView()
        {
            vFeedOpen.IsChecked = DeviceManager.GetIo(mPartition.ComId).
                GetNumStatus(mData.Addr, mData.FeedOpen);

            vFeedClose.IsChecked = DeviceManager.GetIo(mPartition.ComId).
                GetNumStatus(mData.Addr, mData.FeedClose);

            vFeedLocation.Text = string.Format("料口位置：{0:f2}秒",
                FtCore.TroughManager.GetFeedLocation(mPartition.No, mData.No));
        }

        private PartitionModel mPartition;

        private TroughInfo mData;

        private DispatcherTimer mTimer;

        /// <summary>
        /// This flag is true while the feed-open output is on under a countdown, and the start time
        /// and duration below fix when the timer closes it. The three mCloseFeed fields do the same
        /// for the feed-close output.
        /// </summary>
        private bool mOpenFeed = false;
        private DateTime mOpenStartTime;
        private double mOpenSecond;

        private bool mCloseFeed = false;
        private DateTime mCloseStartTime;
        private double mCloseSecond;
    }
}
