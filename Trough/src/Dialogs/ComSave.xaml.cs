/*
 * Shows a draggable dialog that edits an existing serial-port communication record or creates a
 * new one. The caller must pass the record through SetData before the window loads, because the
 * Loaded handler copies its number, kind and port into the controls. On save, the number is
 * checked, the record is updated or added through ComData, and the change is logged as JSON. The
 * devices are then refreshed with DeviceManager.UpdateCom, the dialog closes, and Changed is
 * raised.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using FtCore;
using FtData;
using FtData.Models;
using Newtonsoft.Json;
using TtUI;

namespace Trough.Dialogs
{
    /// <summary>
    /// ComSave.xaml 的交互逻辑
    /// </summary>
    public partial class ComSave : Window
    {
        ComModel mData = null;

        public event Action Changed;

        public ComSave()
        {
            InitializeComponent();
            vNo.SetConfig(1, 999, 0);
            // The index is the stored Kind.
            for (int i = 0; i < 3; i++)
            {
                vKind.Items.Add(ViewHelper.GetComKind(i));
            }

            vTop.MouseLeftButtonDown += new MouseButtonEventHandler((object w, MouseButtonEventArgs t) =>
            {
                DragMove();
            });

            vClose.Click += new RoutedEventHandler((object w, RoutedEventArgs t) =>
            {
                Close();
            });

            Loaded += new RoutedEventHandler((object w, RoutedEventArgs t) =>
            {
                // The port list is filled before the stored port name is written into the box.
                freshCom();

                vNo.Content = mData.No;
                vKind.SelectedIndex = mData.Kind;
                vCom.Text = mData.Com;
            });

            vSave.Click += new RoutedEventHandler((object w, RoutedEventArgs t) =>
            {
                if (mData == null)
                {
                    return;
                }

                // A number of zero means none was chosen, so saving stops with a toast.
                int n = int.Parse(vNo.Content.ToString());
                if (n == 0)
                {
                    Toast.Show("请选择编号");
                    return;
                }
                // The record's own Id goes to the check along with the new number.
                if (ComData.IsNoExist(mData.Id, n))
                {
                    Toast.Show("编号已存在");
                    return;
                }

                mData.No = n;
                mData.Com = vCom.Text;
                mData.Kind = vKind.SelectedIndex;

                // An Id above zero marks a stored record; zero or below is new, the same rule
                // SetData uses to set the title.
                if (mData.Id > 0)
                {
                    ComData.ToEdit(mData);
                    LogData.Add("保存通讯", JsonConvert.SerializeObject(mData));
                }
                else
                {
                    ComData.ToAdd(mData);
                    LogData.Add("新增通讯", JsonConvert.SerializeObject(mData));
                }

                DeviceManager.UpdateCom();
                Close();
                // Changed fires only after Close, so listeners run with the dialog already shut.
                Changed?.Invoke();
            });

            // The port list is rebuilt on every open, so ports attached after loading appear.
            vCom.DropDownOpened += new EventHandler((object w, EventArgs t) =>
            {
                freshCom();
            });
        }

        public void SetData(ComModel data)
        {
            mData = data;

            if (mData.Id <= 0)
            {
                vTitle.Text = "新增通讯";
            }
        }

        void freshCom()
        {
            vCom.Items.Clear();
            // The empty first entry lets the user pick no port.
            vCom.Items.Add("");
            foreach (string s in SerialPort.GetPortNames())
            {
                vCom.Items.Add(s);
            }
        }
    }
}
