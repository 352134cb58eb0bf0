/*
 * Sends manual commands to a Vfd on one com port. SetData stores the ComModel and shows its Com.
 * Each button parses the vAddr input, looks up the Vfd by the model's Id and writes the outcome
 * into vData. Run passes the vSpeed input as the speed, Stop calls InertiaBrake, and the error
 * button reads the error state before reporting it. The buttons do nothing until SetData has
 * stored a model.
 */
using FtCore;
using FtData.Models;
using System;
using System.Windows;

namespace Trough.Dialogs
{
    /// <summary>
    /// SubDebug.xaml 的交互逻辑
    /// </summary>
    public partial class SubDebug : Window
    {
        private ComModel mData;

        public SubDebug()
        {
            InitializeComponent();
            vAddr.SetConfig(1, 99, 0);
            vSpeed.SetConfig(1, 99, 0);

            vClose.Click += (w, t) =>
            {
                this.Close();
            };
            vTop.MouseLeftButtonDown += (w, t) =>
            {
                this.DragMove();
            };

            vRunVfd.Click += (w, t) =>
            {
                try
                {
                    if (mData == null)
                    {
                        return;
                    }

                    int addr = int.Parse(vAddr.Content.ToString());
                    // The bool returned by SpeedRun picks the message. A parse or lookup exception
                    // shows the same failure text, so vData does not tell the two cases apart.
                    if (DeviceManager.GetVfd(mData.Id).SpeedRun(addr, int.Parse(vSpeed.Content.ToString())))
                    {
                        vData.Text = "运行成功";
                    }
                    else
                    {
                        vData.Text = "运行失败";
                    }
                }
                catch (Exception e)
                {
                    vData.Text = "运行失败";
                }
            };

            vStopVfd.Click += (w, t) =>
            {
                try
                {
                    if (mData == null)
                    {
                        return;
                    }

                    int addr = int.Parse(vAddr.Content.ToString());

                    // InertiaBrake's bool result sets the text, and an exception shows the same
                    // failure message.
                    if (DeviceManager.GetVfd(mData.Id).InertiaBrake(addr))
                    {
                        vData.Text = "停止成功";
                    }
                    else
                    {
                        vData.Text = "停止失败";
                    }
                }
                catch (Exception e)
                {
                    vData.Text = "停止失败";
                }
            };

            vVfdError.Click += (w, t) =>
                {
                    if (mData == null)
                    {
                        return;
                    }
                    int addr = int.Parse(vAddr.Content.ToString());
                    var vfd = DeviceManager.GetVfd(mData.Id);
                    // GetError returning false shows the communication-failure text. IsError is
                    // asked only after GetError returns true, and its result chooses between the
                    // error and no-error messages.
                    if (vfd.GetError(addr))
                    {
                        if (vfd.IsError(addr))
                        {
                            vData.Text = "变频器出错，查看变频器！";
                        }
                        else
                        {
                            vData.Text = "无出错";
                        }
                    }
                    else
                    {
                        vData.Text = "通讯失败";
                    }
                };
        }

        public void SetData(ComModel data)
        {
            mData = data;
            // mData.Id is the key each button later passes to DeviceManager.GetVfd.
            vCom.Text = string.Format("串口：{0}", mData.Com);
        }
    }
}
