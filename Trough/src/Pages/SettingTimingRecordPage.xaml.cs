/*
 * Shows stored timing records 20 per page, with previous and next paging. Selecting a record binds
 * its partition's trough list to the lower grid.
 */
using FtCore;
using FtData;
using FtData.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Trough.Pages
{
    /// <summary>
    /// SettingTimingRecordPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingTimingRecordPage : UserControl
    {
        private List<TimingRecordModel> mList;
        private int mPage = 1;
        private const int SIZE = 20;
        private int mTotalPage = 0;

        public SettingTimingRecordPage()
        {
            InitializeComponent();
            vList.Items.Clear();
            vTroughList.Items.Clear();
            // UI
            this.Loaded += (w, t) => {
                loadData();
            };
            // Paging is clamped to the range 1 to mTotalPage, and the page is reloaded even when
            // it does not move.
            vPre.Click += (w, t) =>
            {
                if (mPage > 1)
                {
                    mPage--;
                }
                loadData();
            };
            vNext.Click += (w, t) =>
            {
                if (mPage < mTotalPage)
                {
                    mPage++;
                }
                loadData();
            };
            vList.SelectionChanged += (w, t) =>
            {
                if(vList.SelectedIndex>-1)
                {
                    TimingRecordModel data = mList[vList.SelectedIndex];
                    vTroughList.ItemsSource = null;
                    vTroughList.ItemsSource = data.Partition.TroughList;
                }
            };
        }

        private void loadData()
        {
            int count;
            mList = TimingRecordData.GetPage(mPage, SIZE, out count);
            // Rounds up to whole pages. For example, 45 records give 44/20+1 = 3 pages, and 0
            // records give -1/20+1 = 1, because C# integer division truncates toward zero.
            mTotalPage = (count - 1) / SIZE + 1;
            vPage.Text = $"{mPage}/{mTotalPage}";
            if (mList.Count > 0)
            {
                vList.ItemsSource = mList;
                // Selecting index 0 fires SelectionChanged, so the first record's troughs appear
                // without a click.
                vList.SelectedIndex = 0;
            }
            else
            {
                vList.ItemsSource = null;
            }
        }
    }
}
