/*
 * Debug window for the IO device on one port. Three InputButtons hold an address, a number and a
 * new address, and each action button parses them back from the button Content and calls the
 * device that DeviceManager.GetIo returns for mData.Id. SetData has to run before any action so
 * that mData holds the port model. Every action catches its own exceptions and reports them with a
 * toast, so a bad entry or a device error does not escape the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TtUI;
using FtData;
using FtData.Models;
using FtCore;
using Newtonsoft.Json.Linq;

namespace Trough.Dialogs
{
    /// <summary>
    /// ZsDebug.xaml 的交互逻辑
    /// </summary>
    public partial class ZsDebug : Window
    {
        /// <summary>
        /// Port model given by SetData; its Id picks the device and its Com is shown in vCom.
        /// </summary>
        private ComModel mData;
        public ZsDebug()
        {
            InitializeComponent();

            // Each input accepts whole numbers from 1 to 99 (zero decimal places), so the
            // int.Parse calls below normally get text such as "12".
            vAddr.SetConfig(1, 99, 0);
            vNum.SetConfig(1, 99, 0);
            vNewAddr.SetConfig(1, 99, 0);

            vOpenNum.Click += (w, t) =>
            {
                try
                {
                    // Parsing throws into the catch when a button's Content is not a whole number.
                    int addr = int.Parse(vAddr.Content.ToString());
                    int num = int.Parse(vNum.Content.ToString());
                    // A null mData, a failed parse or a failing device call shows a failure toast.
                    if (!DeviceManager.GetIo(mData.Id).OpenNum(addr, num))
                    {
                        Toast.Show("操作失败");
                    }
                }
                catch (Exception)
                {
                    // The same toast as a false return, so the user sees one message for both
                    // kinds of failure.
                    Toast.Show("操作失败");
                }
            };
            // Takes the same two inputs as the open action and sends them to CloseNum.
            vCloseNum.Click += (w, t) =>
            {
                try
                {
                    int addr = int.Parse(vAddr.Content.ToString());
                    int num = int.Parse(vNum.Content.ToString());
                    if (!DeviceManager.GetIo(mData.Id).CloseNum(addr, num))
                    {
                        Toast.Show("操作失败");
                    }
                }
                catch (Exception)
                {
                    Toast.Show("操作失败");
                }
            };
            vClose.Click += (w, t) =>
            {
                Close();
            };
            vTop.MouseLeftButtonDown += (w, t) =>
            {
                // DragMove lets the user move the window by holding the left mouse button on vTop.
                this.DragMove();
            };
            // Only the address is read here; vNum plays no part in the all-on and all-off actions.
            vOpenAllNum.Click += (w, t) =>
            {
                try
                {
                    int addr = int.Parse(vAddr.Content.ToString());
                    if (!DeviceManager.GetIo(mData.Id).OpenAllNum(addr))
                    {
                        Toast.Show("操作失败");
                    }
                }
                catch (Exception)
                {
                    Toast.Show("操作失败");
                }
            };
            vCloseAllNum.Click += (w, t) =>
            {
                try
                {
                    int addr = int.Parse(vAddr.Content.ToString());
                    if (!DeviceManager.GetIo(mData.Id).CloseAllNum(addr))
                    {
                        Toast.Show("操作失败");
                    }
                }
                catch (Exception)
                {
                    Toast.Show("操作失败");
                }
            };
            vSetAddr.Click += (w, t) =>
            {
                try
                {
                    // vAddr is the device's current address and vNewAddr the one to assign to it.
                    int addr = int.Parse(vAddr.Content.ToString());
                    int newAddr = int.Parse(vNewAddr.Content.ToString());
                    // The "as" cast gives null when the device for this port is not a Zs, and the
                    // call below then throws into the catch, which shows the failure toast.
                    PriteZo.Zs zs = DeviceManager.GetIo(mData.Id) as PriteZo.Zs;
                    // The toast follows SetAddr's result; the address field still shows the old
                    // address afterwards.
                    if (zs.SetAddr(addr, newAddr))
                    {
                        Toast.Show("设置成功");
                    }
                    else
                    {
                        Toast.Show("设置失败");
                    }
                }
                catch (Exception)
                {
                    Toast.Show("设置失败");
                }
            };
        }
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="data"></param>
        public void SetData(ComModel data)
        {
            // The field is set before vCom is updated, so a null argument leaves mData null and
            // throws at the Com read.
            mData = data;
            vCom.Text = $"串口：{mData.Com}";
        }
    }
}
