/*
 * Shows a pressure or flow reading from a signal device at a chosen address, and can move a
 * pressure sensor to a new address. The buttons do nothing until SetData supplies the port model.
 * Each read button first asks the device for a value at the address. It then looks up that address
 * in StatusDict and shows either a port or timeout message or the returned numbers.
 */
using FtData.Models;
using System.Windows;
using System.Windows.Controls;
using FtCore;
using TtUI;

namespace Trough.Dialogs
{
    /// <summary>
    /// SignalDebug.xaml 的交互逻辑
    /// </summary>
    public partial class SignalDebug : Window
    {
        public SignalDebug()
        {
            InitializeComponent();
            // vAddr sets the device address for all three buttons, and only the address-change
            // button reads vNewAddr.
            vAddr.SetConfig(1, 99, 0);
            vNewAddr.SetConfig(1, 99, 0);

            vClose.Click += (w, t) => { this.Close(); };
            vTop.MouseLeftButtonDown += (w, t) => { this.DragMove(); };

            vPressure.Click += (w, t) =>
            {
                // SetData has not been called yet, so the click is ignored.
                if (mData == null) return;

                int addr = int.Parse(vAddr.Content.ToString());

                var com = DeviceManager.GetSignal(mData.Id);
                // GetPressure does not return the reading. The result is read back from StatusDict
                // under the same address, and if there is no entry nothing is shown at all.
                com.GetPressure(addr);
                if (com.StatusDict.ContainsKey(addr))
                {
                    // When the state is valid, Data[0] is shown as MPa to three decimals; for
                    // example, 0.25 shows as "压力0.250MPa".
                    var td = com.StatusDict[addr];
                    // Any state other than STATE_COM and STATE_TIMEOUT is treated as valid data.
                    if (td.State == PriteZo.SignalCollecter.SignalStatus.STATE_COM)
                    {
                        Toast.Show("串口未连接");
                        return;
                    }
                    else if (td.State == PriteZo.SignalCollecter.SignalStatus.STATE_TIMEOUT)
                    {
                        Toast.Show("读取超时");
                        return;
                    }
                    else vData.Text = string.Format("压力{0:f3}MPa", td.Data[0]);
                }
            };

            vSetPressure.Click += (w, t) =>
            {
                if (mData == null) return;

                int addr = int.Parse(vAddr.Content.ToString());
                int newAddr = int.Parse(vNewAddr.Content.ToString());
                // SetPressureAddr reports success as a bool, and the toast only reflects that
                // result.
                if (DeviceManager.GetSignal(mData.Id).SetPressureAddr(addr, newAddr))
                {
                    Toast.Show("设置成功");
                }
                else
                {
                    Toast.Show("设置失败");
                }
            };

            vFlow.Click += (w, t) =>
            {
                if (mData == null) return;

                int addr = int.Parse(vAddr.Content.ToString());

                var com = DeviceManager.GetSignal(mData.Id);
                com.GetFlow(addr);
                if (com.StatusDict.ContainsKey(addr))
                {
                    // A flow reading fills Data[0..4], shown in order as instantaneous flow,
                    // velocity, percentage, forward total and reverse total.
                    var td = com.StatusDict[addr];
                    if (td.State == PriteZo.SignalCollecter.SignalStatus.STATE_COM)
                    {
                        Toast.Show("串口未连接");
                        return;
                    }
                    else if (td.State == PriteZo.SignalCollecter.SignalStatus.STATE_TIMEOUT)
                    {
                        Toast.Show("读取超时");
                        return;
                    }
                    else vData.Text = string.Format("瞬时流量{0}，瞬时流速{1}，百分比{2}，\n正向累积{3}，反向累积{4}。", 
                        td.Data[0], td.Data[1], td.Data[2], td.Data[3], td.Data[4]);
                }
            };
        }

        /// <summary>
        /// The model is stored for the button handlers, and its port name is shown in the header.
        /// </summary>
        public void SetData(ComModel data)
        {
            mData = data;

            vCom.Text = string.Format("串口：{0}", mData.Com);
        }

        private ComModel mData;
    }
}
