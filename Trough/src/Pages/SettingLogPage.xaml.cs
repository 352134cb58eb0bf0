/*
 * Pages through the log entries twenty at a time, and the previous and next buttons keep the page
 * between 1 and the last page before reloading.
 */
using System.Windows;
using System.Windows.Controls;
using Trough.Dialogs;

namespace Trough.Pages
{
	/// <summary>
	/// SettingLogPage.xaml 的交互逻辑
	/// </summary>
	public partial class SettingLogPage : UserControl
	{
		int mPage = 1;
		int mTotalPage = 0;
		const int SIZE = 20;
		public SettingLogPage()
		{
			InitializeComponent();
			vList.Items.Clear();
			Loaded += (w, t) =>
			{
				loadData();
			};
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
		}
		private void loadData()
		{
			int count;
			var list = FtData.LogData.GetPage(mPage, SIZE, out count);
			// Gives ceiling division, for example 45 entries: 44/20+1 = 3 pages; with 0 entries,
			// -1/20 truncates to 0, giving 1 page.
			mTotalPage = (count - 1) / SIZE + 1;
			vPage.Text = string.Format("{0}/{1}", mPage, mTotalPage);
			vList.ItemsSource = null;
			vList.ItemsSource = list;
		}
	}
}
