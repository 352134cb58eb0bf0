/*
 * Edits partition records and their trough lists. The Loaded handler fills mCom and mFermentList
 * before loadData runs, because dataToView reads both lists by position and id. Choosing a row in
 * vList makes mData point at that list element, and dataToView copies it into the controls. The
 * count, select-all, address and feed-time handlers change mData.TroughList in place. Save copies
 * the number, control and ferment choices back into mData, stores it as an edit or an add, logs it
 * as JSON, refreshes NodeManager and TroughManager, and calls loadData, which reselects the row
 * whose Id is in mSelectedId.
 */
using FtCore;
using FtData;
using FtData.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TtUI;

namespace Trough.Pages
{
    public partial class SettingPartitionPage : UserControl
    {
        public SettingPartitionPage()
        {
            InitializeComponent();
            vFerment.Items.Clear();
            // Resizes mData.TroughList to the entered count t. For example, going from 3 to 5
            // appends troughs No 4 and 5 with the defaults below, and going from 5 to 2 removes
            // the last three. An equal count changes nothing, and any exception is swallowed.
            vNum.CustomHandle += (w, t) =>
            {
                try
                {
                    int n = (int)t;
                    if (n > mData.TroughList.Count)
                    {
                        // New troughs are numbered from the current count plus one, and all of
                        // them get the same default address, points, levels and 20 feed seconds,
                        // whatever their position.
                        for (int i = mData.TroughList.Count; i < n; i++)
                        {
                            mData.TroughList.Add(new TroughInfo
                            {
                                No = i + 1,
                                Addr = 1,
                                FeedOpen = 1,
                                FeedClose = 2,
                                WaterOpen = 3,
                                WaterClose = 4,
                                FeedLevel = 1,
                                WaterLevel = 2,
                                FeedSeconds = 20
                            });
                        }
                        // ItemsSource is set to null first because assigning the same List
                        // instance again is not a property change, so the grid would not redraw. A
                        // plain List also raises no collection-change events.
                        vTrough.ItemsSource = null;
                        vTrough.ItemsSource = mData.TroughList;
                    }
                    else if (n < mData.TroughList.Count)
                    {
                        mData.TroughList.RemoveRange(n, mData.TroughList.Count - n);
                        vTrough.ItemsSource = null;
                        vTrough.ItemsSource = mData.TroughList;
                    }
                }
                catch (Exception)
                {
                }
            };
            this.Loaded += (w, t) =>
            {
                // Sets the allowed count to 0–999 and the partition number to 1–999.
                vNum.SetConfig(0, 999, 0);
                vNo.SetConfig(1, 999, 0);
                // 获取分控列表
                mCom = ComData.GetList(0);
                foreach (ComModel i in mCom)
                {
                    vComId.Items.Add(string.Format("通讯{0}", i.No));
                }
                // 系统发酵池
                mFermentList = FermentData.GetList();
                foreach (FermentModel i in mFermentList)
                {
                    // Unnamed ferment entries get a display name in memory only.
                    if (string.IsNullOrEmpty(i.CustomName))
                    {
                        i.CustomName = string.Format("水源{0}", i.No);
                    }
                }
                // Runs only after mCom and mFermentList are set, because selecting a row inside
                // loadData calls dataToView, which reads both.
                loadData();
            };
            // UI按键
            vSave.Click += (w, t) =>
            {
                // Checks run in order: a number of 0 is rejected, a number that
                // PartitionData.IsNoExist reports for this record's Id is rejected, and a missing
                // control selection is rejected. Each rejection shows a toast and writes nothing.
                if (mData == null) return;
                // 保存
                int No = int.Parse(vNo.Content.ToString());
                if(No == 0)
                {
                    Toast.Show("请选择编号");
                    return;
                }
                if(PartitionData.IsNoExist(mData.Id, No))
                {
                    Toast.Show("编号已存在");
                    return;
                }
                if (vComId.SelectedIndex == -1)
                {
                    Toast.Show("未选择分控");
                    return;
                }
                // No, ComId and Num are written to mData only after every check has passed.
                mData.No = No;
                mData.ComId = mCom[vComId.SelectedIndex].Id;
                mData.Num = int.Parse(vNum.Content.ToString());
                List<int> list = new List<int>();
                // Chooses FermentId. The current FermentId is kept if it is still checked;
                // otherwise the first checked id is used; with nothing checked it is 0. For
                // example, a current id of 7 with checked [3,7] stays 7, checked [3,5] gives 3,
                // and no checks gives 0.
                int bfFermentId = 0;
                foreach(FermentModel i in mFermentList)
                {
                    if (i.IsSelected)
                    {
                        list.Add(i.Id);
                        if(i.Id == mData.FermentId)
                        {
                            bfFermentId = i.Id;
                        }
                    }
                }
                mData.FermentList = list;
                if(bfFermentId == 0 && list.Count>0)
                {
                    bfFermentId = list[0];
                }
                mData.FermentId = bfFermentId;
                // A positive Id marks a stored record. Any other Id is added as new.
                if (mData.Id > 0)
                {
                    PartitionData.ToEdit(mData);
                    LogData.Add("保存分区", JsonConvert.SerializeObject(mData));
                }
                else
                {
                    // The Id returned by ToAdd is kept so that loadData reselects the new row.
                    mSelectedId = PartitionData.ToAdd(mData);
                    LogData.Add("新增分区", JsonConvert.SerializeObject(mData));
                }
                Toast.Show("保存成功");
                NodeManager.UpdateNode();
                TroughManager.Update();
                loadData();
            };
            vList.SelectionChanged += (w, t) =>
            {
                if (vList.SelectedIndex > -1)
                {
                    // mData is the list element itself, not a copy, so edits change the loaded
                    // object until loadData fetches the list again. ToObject is called before
                    // dataToView reads TroughList and FermentList.
                    mData = mList[vList.SelectedIndex];
                    mData.ToObject();
                    mSelectedId = mData.Id;
                    dataToView();
                }
            };
            vAdd.Click += (w, t) =>
            {
                try
                {
                    mData = new PartitionModel();
                    mData.ToObject();
                    dataToView();
                    // Clearing the selection fires SelectionChanged, but that handler ignores -1,
                    // so the blank model stays in mData.
                    vList.SelectedIndex = -1;
                }
                catch (Exception)
                {
                }
            };
            vDel.Click += (w, t) =>
            {
                try
                {
                    // Deletes the record whose Id is in mSelectedId, after a CanDel check and a
                    // confirmation. mSelectedId is reset to 0 so that loadData selects the first
                    // row.
                    if (vList.SelectedIndex > -1)
                    {
                        if (!PartitionData.CanDel(mSelectedId))
                        {
                            Toast.Show("有关联数据，无法删除！");
                            return;
                        }
                        if (Choose.Show("确认删除？") == MessageBoxResult.OK)
                        {
                            PartitionData.ToDelete(mSelectedId);
                            LogData.Add("删除分区", JsonConvert.SerializeObject(mData));
                            mSelectedId = 0;
                            loadData();
                        }
                    }
                    else
                    {
                        Toast.Show("未选择分区");
                    }
                }
                catch (Exception)
                {
                }
            };
            vAll.Click += (w, t) =>
            {
                // Sets every trough's IsSelected to the select-all box's state, then rebinds so
                // the row checkboxes redraw.
                if (vAll.IsChecked == true)
                {
                    foreach (TroughInfo i in mData.TroughList)
                    {
                        i.IsSelected = true;
                    }
                }
                else
                {
                    foreach (TroughInfo i in mData.TroughList)
                    {
                        i.IsSelected = false;
                    }
                }
                vTrough.ItemsSource = null;
                vTrough.ItemsSource = mData.TroughList;
            };
            vAddr.Click += (w, t) =>
            {
                try
                {
                    // Needs at least one selected trough before it opens the number pad.
                    bool find = false;
                    foreach (TroughInfo i in mData.TroughList)
                    {
                        if (i.IsSelected)
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        Toast.Show("未选择");
                        return;
                    }
                    // Gives each selected trough address n and renumbers its points with counters
                    // that start at 1 on each run and follow list order. For example, with two
                    // troughs selected, the first gets feed 1/2, water 3/4, water level 1 and feed
                    // level 2. The second gets 5/6, 7/8, 3 and 4. Unselected troughs are left
                    // unchanged.
                    setNumKey(0, 1, 99, (s, e) =>
                    {
                        int n = (int)e;
                        int x = 1;
                        int x_l = 1;
                        foreach (TroughInfo i in mData.TroughList)
                        {
                            if (i.IsSelected)
                            {
                                i.Addr = n;
                                i.FeedOpen = x++;
                                i.FeedClose = x++;
                                i.WaterOpen = x++;
                                i.WaterClose = x++;
                                i.WaterLevel = x_l++;
                                i.FeedLevel = x_l++;
                            }
                        }
                        vTrough.ItemsSource = null;
                        vTrough.ItemsSource = mData.TroughList;
                    }); ;
                }
                catch (Exception)
                {
                }
            };
            vFeedSeconds.Click += (w, t) =>
            {
                try
                {
                    bool find = false;
                    foreach (TroughInfo i in mData.TroughList)
                    {
                        if (i.IsSelected)
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        Toast.Show("未选择");
                        return;
                    }
                    // Sets the entered value, from 1 to 99, as FeedSeconds on every selected
                    // trough.
                    setNumKey(0, 1, 99, (s, e) =>
                    {
                        int n = (int)e;
                        foreach (TroughInfo i in mData.TroughList)
                        {
                            if (i.IsSelected)
                            {
                                i.FeedSeconds = n;
                            }
                        }
                        vTrough.ItemsSource = null;
                        vTrough.ItemsSource = mData.TroughList;
                    }); ;
                }
                catch (Exception)
                {
                }
            };
        }
        /// <summary>
        /// mList holds the last list loaded, mData is the model shown in the form, and mSelectedId
        /// is the Id to reselect after a reload, with 0 meaning none.
        /// </summary>
        private List<PartitionModel> mList;
        private PartitionModel mData;
        private int mSelectedId;

        private List<ComModel> mCom;
        private List<FermentModel> mFermentList;

        /// <summary>
        /// Clears select-all, fetches the list again and selects a row. It picks the row matching
        /// mSelectedId, or the first row when mSelectedId is 0. Selecting a row fires
        /// SelectionChanged, which does the dataToView call. With an empty list, a fresh model is
        /// shown directly.
        /// </summary>
        private void loadData()
        {
            vAll.IsChecked = false;
            mList = PartitionData.GetList();
            vList.ItemsSource = null;
            vList.ItemsSource = mList;
            if (mSelectedId > 0)
            {
                for (int i = 0; i < mList.Count; i++)
                {
                    if (mList[i].Id == mSelectedId)
                    {
                        vList.SelectedIndex = i;
                        break;
                    }
                }
            }
            else if (mList.Count > 0)
            {
                vList.SelectedIndex = 0;
            }
            if (mList.Count == 0)
            {
                mData = new PartitionModel();
                mData.ToObject();
                dataToView();
            }
        }

        private void dataToView()
        {
            if (mData.Id > 0)
            {
                vTitle.Content = "编辑分区";
            }
            else
            {
                vTitle.Content = "新增分区";
            }
            vNo.Content = mData.No;
            // Finds the combo position whose control Id matches mData.ComId, and falls back to the
            // first entry when none matches, as for a new model.
            vComId.SelectedIndex = -1;
            for (int i = 0; i < mCom.Count; i++)
            {
                if (mCom[i].Id == mData.ComId)
                {
                    vComId.SelectedIndex = i;
                    break;
                }
            }
            if (vComId.SelectedIndex == -1)
            {
                vComId.SelectedIndex = 0;
            }
            vNum.Content = mData.Num;
            vTrough.ItemsSource = null;
            vTrough.ItemsSource = mData.TroughList;

            // The same FermentModel objects are reused for every record, so each flag is set
            // explicitly. Otherwise ticks from the previous record would remain.
            foreach(FermentModel i in mFermentList)
            {
                if (mData.FermentList.Contains(i.Id))
                {
                    i.IsSelected = true;
                }
                else
                {
                    i.IsSelected = false;
                }
            }
            vFerment.ItemsSource = null;
            vFerment.ItemsSource = mFermentList;
        }

        /// <summary>
        /// Opens a modal number pad that starts at 0 and is limited by place, min and max. When OK
        /// is pressed the callback runs with the value and then the pad closes.
        /// </summary>
        private void setNumKey(int place, double min, double max, Action<Control, double> action)
        {
            NumKey numKey = new NumKey();
            numKey.SetNum(0);
            numKey.SetPlace(place);
            numKey.SetMin(min);
            numKey.SetMax(max);
            numKey.Ok += (s, e) =>
            {
                action?.Invoke(s, e);
                numKey.Close();
            };
            numKey.ShowDialog();
        }

        /// <summary>
        /// Handles a row checkbox whose Tag holds its TroughInfo. After the change, select-all is
        /// ticked only if every trough is selected.
        /// </summary>
        private void xCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                TroughInfo data = cb.Tag as TroughInfo;
                data.IsSelected = cb.IsChecked.Value;
                bool all = true;
                foreach(TroughInfo i in mData.TroughList)
                {
                    if (!i.IsSelected)
                    {
                        all = false;
                        break;
                    }
                }
                vAll.IsChecked = all;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The per-field handlers each take the row's TroughInfo from the button Tag and store the
        /// entered value cast to int, which truncates any fraction.
        /// </summary>
        private void xAddr_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.Addr = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        private void xFeedOpen_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.FeedOpen = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        private void xFeedClose_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.FeedClose = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This handler sets WaterLevel.
        /// </summary>
        private void xLevelNum_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.WaterLevel = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        private void xWaterOpen_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.WaterOpen = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        private void xWaterClose_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.WaterClose = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        private void xFeedLevel_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.FeedLevel = (int)arg2;
            }
            catch (Exception)
            {
            }
        }

        private void xFeedSeconds_CustomHandle(Button arg1, double arg2)
        {
            try
            {
                TroughInfo data = arg1.Tag as TroughInfo;
                data.FeedSeconds = (int)arg2;
            }
            catch (Exception)
            {
            }
        }
    }
}
