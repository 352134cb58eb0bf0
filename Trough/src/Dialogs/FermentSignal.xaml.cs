/*
 * Shows live readings for one ferment: the Vfd speed, plus pressure and flow from a signal
 * collector. Each line is hidden when the model lacks the ids or addresses it needs. SetData
 * stores the model and draws once. After Loaded, a one-second DispatcherTimer redraws until the
 * window closes, and an exception from a redraw is dropped so the next tick tries again. freshView
 * looks up the Vfd by SubId and the collector by SignalId on every pass, so it shows the current
 * devices rather than copies taken when the window opened.
 */
using System;
using System.Windows;
using FtCore;
using PriteZo;
using FtData.Models;
using System.Windows.Threading;

namespace Trough.Dialogs
{
    /// <summary>
    /// FermentSignal.xaml 的交互逻辑
    /// </summary>
    public partial class FermentSignal : Window
    {

        private FermentModel mData;

        private DispatcherTimer mTimer;

        public FermentSignal()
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
                    // Created in Loaded and stopped in the Closed handler, so refreshing ends with
                    // the window.
                    mTimer = new DispatcherTimer();
                    mTimer.Interval = new TimeSpan(0, 0, 1);
                    mTimer.Tick += (c, r) =>
                    {
                        try
                        {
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
        }

        public void SetData(FermentModel ferment)
        {
            mData = ferment;
            vTitle.Text = mData.CustomName;
            freshView();
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void freshView()
        {
            // The Vfd line needs both SubId and VfdAddr to be positive; for example, SubId 2 with
            // VfdAddr 0 hides it.
            if (mData.SubId > 0 && mData.VfdAddr > 0)
            {
                vVfd.Visibility = Visibility.Visible;
                var vfd = DeviceManager.GetVfd(mData.SubId);
                vVfd.Text = string.Format("变频器：{0}HZ", vfd.GetSpeed(mData.VfdAddr));
            }
            else
            {
                vVfd.Visibility = Visibility.Collapsed;
            }

            if (mData.SignalId > 0 && mData.PressureAddr > 0)
            {
                SignalCollecter signal = DeviceManager.GetSignal(mData.SignalId);
                vPressure.Visibility = Visibility.Visible;
                // A value is shown only when the address has an entry with STATE_NORMAL; otherwise
                // a dash is shown.
                if (signal.StatusDict.ContainsKey(mData.PressureAddr) && signal.StatusDict[mData.PressureAddr].State == SignalCollecter.SignalStatus.STATE_NORMAL)
                {
                    // Data[0] holds the reading, shown with three decimals, so 0.1234 is shown as
                    // 0.123.
                    vPressure.Text = string.Format("压力：{0:f3}MPa", signal.StatusDict[mData.PressureAddr].Data[0]);
                }
                else
                {
                    vPressure.Text = "压力：--";
                }
            }
            else
            {
                vPressure.Visibility = Visibility.Collapsed;
            }

            // Pressure and flow share SignalId but each needs its own address, so one line can
            // show while the other is hidden.
            if (mData.SignalId > 0 && mData.FlowAddr > 0)
            {
                SignalCollecter signal = DeviceManager.GetSignal(mData.SignalId);
                vFlow.Visibility = Visibility.Visible;
                if (signal.StatusDict.ContainsKey(mData.FlowAddr) && signal.StatusDict[mData.FlowAddr].State == SignalCollecter.SignalStatus.STATE_NORMAL)
                {
                    // The value comes from Data[0] with two decimals, so 3.14159 is shown as 3.14.
                    // The unit comes from Data[5], cast to int and passed to
                    // ViewHelper.GetFlowUnit.
                    vFlow.Text = string.Format("流速：{0:f2}{1}", signal.StatusDict[mData.FlowAddr].Data[0], ViewHelper.GetFlowUnit((int)signal.StatusDict[mData.FlowAddr].Data[5]));
                }
                else
                {
                    vFlow.Text = "流速：--";
                }
            }
            else
            {
                vFlow.Visibility = Visibility.Collapsed;
            }
        }
    }
}
