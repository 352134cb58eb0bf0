/*
 * Shows the communication configurations from ComData in a list and exposes edit, debug and delete
 * commands that take the row's ComModel. Adding and editing both open a ComSave dialog, and its
 * Changed event reloads the list. Deleting is checked, confirmed, logged as JSON and then followed
 * by a reload, so the list is always refetched rather than patched.
 */
using System.Windows.Controls;
using Trough.Dialogs;
using System.Windows.Input;
using Trough.Custom;
using FtData.Models;
using System.Collections.Generic;
using System;
using FtData;
using TtUI;
using System.Windows;
using Newtonsoft.Json;

namespace Trough.Pages
{
	/// <summary>
	/// SettingComPage.xaml 的交互逻辑
	/// </summary>
	public partial class SettingComPage : UserControl
	{
		public ICommand EditCommand { get; }
		public ICommand DebugCommand { get; }
		public ICommand DeleteCommand { get; }
		List<ComModel> mList;
		public SettingComPage()
		{
			InitializeComponent();
			// Bindings inside the list resolve against the page, which is where the three command
			// properties live.
			vList.DataContext = this;
			Loaded += (w, t) =>
			{
				// WPF throws when ItemsSource is set while Items still holds entries, so they are
				// cleared before loadData assigns it.
				vList.Items.Clear();
				loadData();
			};
			vAdd.Click += (w, t) =>
			{
				try
				{
					var dlg = new ComSave();
					dlg.Changed += () => { loadData(); };
					// A fresh ComModel makes the same dialog act as an add form.
					dlg.SetData(new ComModel());
					dlg.ShowDialog();
				}
				catch (Exception e)
				{
					TtUI.Toast.Show(e.Message);
				}
			};
			EditCommand = new RelayCommand<ComModel>(data =>
			{
				try
				{
					var dlg = new ComSave();
					dlg.Changed += () => { loadData(); };
					dlg.SetData(data);
					dlg.ShowDialog();
				}
				catch (Exception e)
				{
					TtUI.Toast.Show(e.Message);
				}
			});
			DebugCommand = new RelayCommand<ComModel>(data =>
			{
				try
				{
					// Only the three known kinds open a debug dialog; any other value does
					// nothing.
					if (data.Kind == ComData.KIND_SIGNAL)
					{
						var dlg = new SignalDebug();
						dlg.SetData(data);
						dlg.ShowDialog();
					}
					else if (data.Kind == ComData.KIND_CTRL)
					{
						var dlg = new ZsDebug();
						dlg.SetData(data);
						dlg.ShowDialog();
					}
					else if (data.Kind == ComData.KIND_SUB)
					{
						var dlg = new SubDebug();
						dlg.SetData(data);
						dlg.ShowDialog();
					}
				}
				catch (Exception e)
				{
					TtUI.Toast.Show(e.Message);
				}
			});
			DeleteCommand = new RelayCommand<ComModel>(data =>
			{
				try
				{
					// Configurations that something still depends on are refused before the user
					// is asked to confirm.
					if (!ComData.CanDel(data.Id))
					{
						TtUI.Toast.Show("有关联配置，无法删除！");
						return;
					}
					if (Choose.Show("确认删除？") == MessageBoxResult.OK)
					{
						ComData.ToDelete(data.Id);
						// The log is written only after the delete call returns without throwing.
						LogData.Add("删除通讯", JsonConvert.SerializeObject(data));
						loadData();
					}
				}
				catch (Exception e)
				{
					TtUI.Toast.Show(e.Message);
				}
			});
		}
		private void loadData()
		{
			mList = ComData.GetList(-1);
			// Clearing the source first makes the control drop its current items and rebind to the
			// new list.
			vList.ItemsSource = null;
			vList.ItemsSource = mList;
		}
	}
}
