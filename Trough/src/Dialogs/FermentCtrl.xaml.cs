/*
 * Lets an operator toggle a ferment's out channel and its pump from a window that mirrors their
 * live state. SetData stores the model and draws once. After Loaded, a one-second DispatcherTimer
 * calls freshView on the UI thread until the window closes. The vOut handler flips the OutNum
 * channel of the IO at Addr. The vPump handler switches the pump IO channel and the Vfd together.
 * freshView uses the same rule as the pump handler to decide what counts as running, so the
 * checkmarks match what a click will toggle.
 */
using FtCore;
using FtData.Models;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Trough.Dialogs
{
    /// <summary>
    /// FermentCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class FermentCtrl : Window
    {

        private FermentModel mData;

        /// <summary>
        /// Created in Loaded rather than in the constructor; the Closed handler stops it so ticks
        /// end with the window.
        /// </summary>
        private DispatcherTimer mTimer;

        public FermentCtrl()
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

            this.Loaded += (w, t) =>
            {
                mTimer = new DispatcherTimer();
                mTimer.Interval = new TimeSpan(0, 0, 1);
                mTimer.Tick += (c, r) =>
                {
                    try
                    {
                        // An exception in one refresh is dropped, so the timer keeps running and
                        // the next tick tries again.
                        freshView();
                    }
                    catch (Exception e)
                    {
                    }
                };
                mTimer.Start();
            };

            this.Closed += (w, t) =>
            {
                mTimer.Stop();
            };

            vOut.Click += (w, t) =>
            {
                // 出发酵室
                if (DeviceManager.GetIo(mData.ComId).GetNumStatus(mData.Addr, mData.OutNum))
                {
                    // The handler reads the live channel state rather than the button's IsChecked,
                    // so each click inverts what the device reports.
                    DeviceManager.GetIo(mData.ComId).CloseNum(mData.Addr, mData.OutNum);
                }
                else
                {
                    DeviceManager.GetIo(mData.ComId).OpenNum(mData.Addr, mData.OutNum);
                }
            };

            vPump.Click += (w, t) =>
            {
                // 泵
                bool isPump = false;
                bool hasPumpIo = false;
                // A pump IO channel counts only when both Addr and PumpNum are positive. Its state
                // before the click also sets which way the Vfd is switched below.
                if (mData.Addr > 0 && mData.PumpNum > 0)
                {
                    hasPumpIo = true;
                    isPump = DeviceManager.GetIo(mData.ComId).GetNumStatus(mData.Addr, mData.PumpNum);
                    if (isPump)
                    {
                        DeviceManager.GetIo(mData.ComId).CloseNum(mData.Addr, mData.PumpNum);
                    }
                    else
                    {
                        DeviceManager.GetIo(mData.ComId).OpenNum(mData.Addr, mData.PumpNum);
                    }
                }

                // 变频器
                if (mData.SubId > 0 && mData.VfdAddr > 0)
                {
                    // Without a pump IO channel, the Vfd counts as running when it reports a speed
                    // above 0. For example, a speed of 30 counts as running, so this click brakes
                    // it.
                    if (!hasPumpIo)
                    {
                        isPump = DeviceManager.GetVfd(mData.SubId).GetSpeed(mData.VfdAddr) > 0;
                    }

                    if (isPump)
                    {
                        DeviceManager.GetVfd(mData.SubId).InertiaBrake(mData.VfdAddr);
                    }
                    else
                    {
                        // Starting needs a positive VfdSpeed. With VfdSpeed 0, a stopped Vfd stays
                        // stopped and only the IO channel, if there is one, switches.
                        if (mData.VfdSpeed > 0)
                        {
                            DeviceManager.GetVfd(mData.SubId).SpeedRun(mData.VfdAddr, mData.VfdSpeed);
                        }
                    }
                }
            };
        }

        public void SetData(FermentModel ferment)
        {
            mData = ferment;
            vTitle.Text = mData.CustomName;
            freshView();
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        private void freshView()
        {
            vOut.IsChecked = DeviceManager.GetIo(mData.ComId).GetNumStatus(mData.Addr, mData.OutNum);

            // 泵
            bool isPump = false;
            bool hasPumpIo = false;
            if (mData.Addr > 0 && mData.PumpNum > 0)
            {
                hasPumpIo = true;
                isPump = DeviceManager.GetIo(mData.ComId).GetNumStatus(mData.Addr, mData.PumpNum);
            }

            // 变频器
            if (mData.SubId > 0 && mData.VfdAddr > 0 && !hasPumpIo)
            {
                isPump = DeviceManager.GetVfd(mData.SubId).GetSpeed(mData.VfdAddr) > 0;
            }

            vPump.IsChecked = isPump;
        }
    }
}
