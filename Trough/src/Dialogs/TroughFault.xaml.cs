/*
 * Lists the faults of one trough's control node and offers to restart the node if it is stopped.
 * freshView rebuilds the list from the IO device's connection and fault state and from the node's
 * handshake and stop flags. SetData and the start button both trigger a rebuild.
 */
using FtData.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FtCore;

namespace Trough.Dialogs
{
    /// <summary>
    /// TroughFault.xaml 的交互逻辑
    /// </summary>
    public partial class TroughFault : Window
    {
        public TroughFault()
        {
            InitializeComponent();

            vList.Items.Clear();

            vTop.MouseLeftButtonDown += (w, t) => { this.DragMove(); };
            vClose.Click += (w, t) => { this.Close(); };

            vStartNode.Click += (w, t) =>
            {
                try
                {
                    // After the node is started, the list is rebuilt so a cleared stop fault
                    // disappears.
                    NodeManager.StartNode(mPartition.ComId, mData.Addr);

                    freshView();
                }
                catch (Exception)
                { }
            };
        }

        public void SetData(PartitionModel partition, TroughInfo trough)
        {
            mPartition = partition;
            mData = trough;

            freshView();
        }

        private void freshView()
        {
            // The same list instance is cleared and refilled on every refresh.
            mFault.Clear();

            var com = DeviceManager.GetIo(mPartition.ComId);
            // When the device is not connected, the per-address communication check is skipped.
            if (!com.IsConnect) mFault.Add("控制连接错误");
            else if (com.IsFault(mData.Addr)) mFault.Add("控制通讯错误");

            var node = NodeManager.GetNode(mPartition.ComId, mData.Addr);
            if (!node.IsShake) mFault.Add("控制未初始化");

            if (node.IsStop) mFault.Add("控制已停用");
            else vStartNode.Visibility = System.Windows.Visibility.Hidden;

            // Setting ItemsSource to null first makes the list re-read the refilled instance;
            // assigning the same reference again would not refresh it.
            vList.ItemsSource = null;
            vList.ItemsSource = mFault;
        }

        private PartitionModel mPartition;

        private TroughInfo mData;

        private List<string> mFault = new List<string>();
    }
}
