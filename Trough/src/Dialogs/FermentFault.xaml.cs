/*
 * Lists the faults of one ferment's control node and lets the operator restart a stopped node.
 * SetData stores the model and builds the list. freshView clears mFault, collects messages about
 * the IO link, the node and the Vfd, and then rebinds vList. After a successful restart the list
 * is rebuilt from the node's new state.
 */
using System;
using System.Windows;
using FtCore;
using PriteZo;
using FtData.Models;
using System.Collections.Generic;

namespace Trough.Dialogs
{
    /// <summary>
    /// FermentFault.xaml 的交互逻辑
    /// </summary>
    public partial class FermentFault : Window
    {

        private FermentModel mData;

        private List<string> mFault = new List<string>();

        public FermentFault()
        {
            InitializeComponent();
            vList.Items.Clear();

            vTop.MouseLeftButtonDown += (w, t) =>
            {
                this.DragMove();
            };

            vClose.Click += (w, t) =>
            {
                this.Close();
            };

            // A failed restart shows its error and leaves the list as it was.
            vStartNode.Click += (w, t) =>
                {
                    try
                    {
                        NodeManager.StartNode(mData.ComId, mData.Addr);
                        freshView();
                    }
                    catch (Exception ex)
                    {
                        TtUI.Toast.Show(ex.Message);
                    }
                };
        }

        public void SetData(FermentModel data)
        {
            mData = data;
            freshView();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void freshView()
        {
            mFault.Clear();

            // The cast throws InvalidCastException if the IO object is not a Com. When the link is
            // down, only that message is added, because IsFault is asked only while the link is
            // up.
            if (!((Com)DeviceManager.GetIo(mData.ComId)).IsConnect)
            {
                mFault.Add("控制连接错误");
            }
            else if (DeviceManager.GetIo(mData.ComId).IsFault(mData.Addr))
            {
                mFault.Add("控制通讯错误");
            }

            var node = NodeManager.GetNode(mData.ComId, mData.Addr);
            if (!node.IsShake)
            {
                mFault.Add("控制未初始化");
            }
            // The restart button is collapsed as soon as a refresh finds the node not stopped.
            if (node.IsStop)
            {
                mFault.Add("控制已停用");
            }
            else
            {
                vStartNode.Visibility = Visibility.Collapsed;
            }

            if (FermentManager.IsSubFault(mData.Id))
            {
                mFault.Add("变频器通讯错误");
            }

            // Clearing ItemsSource first forces vList to rebind. The same mFault instance is
            // reused, and a plain List raises no change notifications.
            vList.ItemsSource = null;
            vList.ItemsSource = mFault;
        }
    }
}
