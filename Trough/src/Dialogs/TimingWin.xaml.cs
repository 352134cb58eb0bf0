/*
 * Edits the stored list of timed runs in a draggable dialog. loadData fetches the list and selects
 * a row; the selection handler copies that row into mData, and dataToView fills the controls from
 * it. Save writes the controls back into mData, stores it, updates TimingManager, raises
 * DataChanged and reloads. Every handler shares mData (the record being edited) and mSelectedId
 * (the Id to reselect after a reload).
 */
using FtData;
using FtData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Trough.Dialogs
{
    /// <summary>
    /// TimingWin.xaml 的交互逻辑
    /// </summary>
    public partial class TimingWin : Window {
        /// <summary>
        /// Rows bound to vList; SelectedIndex indexes straight into this list, so it must stay the
        /// bound instance.
        /// </summary>
        private List<TimingModel> mTimingList;
        private List<PartitionModel> mPartitionList;
        public event System.Action DataChanged;
        /// <summary>
        /// Id to reselect after loadData; 0 makes loadData fall back to the first row.
        /// </summary>
        private int mSelectedId;
        /// <summary>
        /// Record shown in the editor; Save does nothing while it is null.
        /// </summary>
        private TimingModel mData;

        public TimingWin() {
            InitializeComponent();

            //初始化列表
            vList.Items.Clear();
            vPartition.Items.Clear();

            // Insertion order fixes the index saved as Operation: first entry 0, second 1.
            vOperation.Items.Add("控料");
            vOperation.Items.Add("控水");

            vHour.SetConfig(0, 23, 0);
            vMinite.SetConfig(0, 59, 0);
            vRun.SetConfig(1, 999, 0);


            vTop.MouseLeftButtonDown += (w, t) => { DragMove(); };
            vClose.Click += (w, t) => { this.Close(); };

            this.Loaded += (w, t) => {
                // Partitions are loaded before loadData because dataToView marks them against
                // mData.PartitionId.
                mPartitionList = FtData.PartitionData.GetList();

                loadData();
            };

            //保存
            vSave.Click += (w, t) => {
                try {
                    if (mData == null) {
                        return;
                    }
                    int hour = int.Parse(vHour.Content.ToString());
                    int minite = int.Parse(vMinite.Content.ToString());

                    mData.Operation = vOperation.SelectedIndex;
                    // Minutes since midnight: 07:30 gives 7 * 60 + 30 = 450.
                    mData.StartTime = hour * 60 + minite;
                    // Start 1400 with run 90 sums to 1490, above 1440, so EndTime is 50; start
                    // 1380 with run 60 gives exactly 1440, which is kept.
                    int run = int.Parse(vRun.Content.ToString());
                    // The end wraps past midnight, as in TimingSave.
                    if (mData.StartTime + run > 1440) mData.EndTime = mData.StartTime + run - 1440;
                    else mData.EndTime = mData.StartTime + run;

                    List<int> partitionList = new List<int>();
                    foreach (var item in mPartitionList) {
                        if (item.IsSelected) {
                            partitionList.Add(item.Id);
                        }
                    }
                    // Only the first ticked partition is stored; with none ticked, FirstOrDefault
                    // yields 0.
                    mData.PartitionId = partitionList.FirstOrDefault();
                    if (mData.Id > 0) {
                        FtData.TimingData.ToEdit(mData);
                    } else {
                        // The returned value becomes mSelectedId, so loadData reselects the new
                        // row by Id.
                        mSelectedId = FtData.TimingData.ToAdd(mData);
                    }
                    FtCore.TimingManager.Update();
                    if (DataChanged != null) {
                        DataChanged();
                    }
                    // Reloading reselects the row, and SelectionChanged then replaces mData with
                    // the freshly loaded copy.
                    loadData();
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            };

            //选择变更
            vList.SelectionChanged += (w, t) => {
                try {
                    // Clearing ItemsSource in loadData raises this with index -1, which is
                    // skipped.
                    if (vList.SelectedIndex > -1) {
                        mData = mTimingList[vList.SelectedIndex];
                        mSelectedId = mData.Id;

                        dataToView();
                    }
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            };
            vAdd.Click += (w, t) => {
                try {
                    // A blank model has Id 0, so dataToView shows the add title and hides delete,
                    // and Save takes the add path.
                    mData = new TimingModel();
                    mSelectedId = 0;

                    dataToView();
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            };

            vDel.Click += (w, t) => {
                try {
                    if (vList.SelectedIndex > -1) {
                        if (TtUI.Choose.Show("确认删除？") == MessageBoxResult.OK) {
                            // Zeroing the Id afterwards makes loadData select the first remaining
                            // row.
                            TimingData.ToDelete(mSelectedId);
                            mSelectedId = 0;

                            FtCore.TimingManager.Update();
                            if (DataChanged != null) {
                                DataChanged();
                            }
                            loadData();
                        }
                    } else {
                        TtUI.Toast.Show("未选择");                        
                    }
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            };
        }


        private void loadData() {
            mTimingList = TimingData.GetList();
            vList.ItemsSource = null;
            vList.ItemsSource = mTimingList;
            // If the remembered Id is gone, no row is selected and mData keeps its earlier value.
            if (mSelectedId > 0) {
                for (int i = 0; i < mTimingList.Count; i++) {
                    if (mTimingList[i].Id == mSelectedId) {
                        vList.SelectedIndex = i;
                        break;
                    }
                }
            } else if (mTimingList.Count > 0) {
                vList.SelectedIndex = 0;
            }

            // An empty store leaves nothing to select, so a blank record is shown for adding.
            if (mTimingList.Count == 0) {
                mData = new TimingModel();
                dataToView();
            }            
        }

        private void dataToView() {
            if (mData.Id > 0) {
                vTitle.Content = "编辑定时";
                vDel.Visibility = Visibility.Visible;
            } else {
                vTitle.Content = "新增定时";
                vDel.Visibility = Visibility.Collapsed;
            }
            int hour = mData.StartTime / 60;
            int minite = mData.StartTime % 60;

            vHour.Content = hour;
            vMinite.Content = minite;
            vOperation.SelectedIndex = mData.Operation;
            // Undoes the midnight wrap: end 50 before start 1400 gives 50 + 1440 - 1400 = 90.
            if (mData.EndTime < mData.StartTime) vRun.Content = mData.EndTime + 1440 - mData.StartTime;
            else vRun.Content = mData.EndTime - mData.StartTime;

            // Only partitions whose Id equals PartitionId are ticked; rebinding makes the list
            // show the changed flags.
            foreach (var item in mPartitionList) {
                if (mData.PartitionId == item.Id) {
                    item.IsSelected = true;
                } else {
                    item.IsSelected = false;
                }
            }
            vPartition.ItemsSource = null;
            vPartition.ItemsSource = mPartitionList;
        }
    }
}
