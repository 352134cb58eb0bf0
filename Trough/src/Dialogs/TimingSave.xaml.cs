/*
 * Edits one timing entry for a partition as a start time plus a run length, both entered as hours
 * and minutes. Both are stored as minutes since midnight, and an end time past midnight wraps into
 * the next day. SetData must be called before the window is shown, because the Loaded handler
 * reads both models to fill the pickers. Save writes the record through TimingData, refreshes
 * TimingManager and then raises DataChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FtCore;
using FtData;
using FtData.Models;
using TtUI;

namespace Trough.Dialogs
{
    /// <summary>
    /// TimingSave.xaml 的交互逻辑
    /// </summary>
    public partial class TimingSave : Window
    {

        /// <summary>
        /// Raised only after a save has been written and TimingManager has been updated.
        /// </summary>
        public event Action DataChanged;

        private TimingModel mData;

        private PartitionModel mPartition;

        public TimingSave()
        {
            InitializeComponent();

            vStartHour.SetConfig(0, 23, 0);

            vStartMinite.SetConfig(0, 59, 0);

            vRunHour.SetConfig(0, 23, 0);

            vRunMinite.SetConfig(0, 59, 0);

            vTop.MouseLeftButtonDown += (w, t) => { this.DragMove(); };
            vClose.Click += (w, t) => { this.Close(); };


            // The view is filled on Loaded rather than in SetData, so the data set before showing
            // is what appears.
            Loaded += (w, t) => { dataToView(); };

            vSave.Click += (w, t) =>
            {
                try
                {
                    if (mData == null) return;

                    int startHour = int.Parse(vStartHour.Content.ToString());
                    int startMin = int.Parse(vStartMinite.Content.ToString());
                    // Minutes since midnight; for example, 08:30 gives 8*60+30 = 510.
                    int startTime = startHour * 60 + startMin;

                    int runHour = int.Parse(vRunHour.Content.ToString());
                    int runMin = int.Parse(vRunMinite.Content.ToString());
                    int runTime = runHour * 60 + runMin;

                    // A zero-length run is rejected before any field of the model is changed.
                    if (runTime == 0)
                    {
                        Toast.Show("运行时长不能为0");
                        return;
                    }

                    mData.StartTime = startTime;

                    // Start 23:00 (1380) with a 120-minute run gives 1500, which is over 1440, so
                    // EndTime becomes 60 (01:00). A sum of exactly 1440 is kept as 1440.
                    if (startTime + runTime > 1440) mData.EndTime = startTime + runTime - 1440;
                    else mData.EndTime = startTime + runTime;

                    // A positive Id means an existing record. Otherwise the new Id from ToAdd is
                    // stored, so a second save edits the record instead of adding another.
                    if (mData.Id > 0) TimingData.ToEdit(mData);
                    else mData.Id = TimingData.ToAdd(mData);

                    TimingManager.Update();


                    if (this.DataChanged != null) this.DataChanged();
                }
                catch (Exception terr)
                {
                    MessageBox.Show(terr.Message);
                    return;
                }
            };


        }

        public void SetData(TimingModel data, PartitionModel partition)
        {
            mData = data;
            mPartition = partition;
        }

        private void dataToView()
        {
            vTitle.Text = string.Format("{0}-分区{1}", ViewHelper.GetTimingOperation(mData.Operation), mPartition.No);

            // The action label reflects whether the record already has an Id.
            if (mData.Id > 0) vFunc.Content = "编辑";
            else vFunc.Content = "新增";

            int startHour = mData.StartTime / 60;
            int startMin = mData.StartTime % 60;

            vStartHour.Content = startHour;
            vStartMinite.Content = startMin;

            int runTime = 0;
            // This undoes the wrap used on save: start 1380 and end 60 give 60+1440-1380 = 120,
            // which is 2 h 0 min. An end equal to the start gives 0.
            if (mData.EndTime < mData.StartTime) runTime = mData.EndTime + 1440 - mData.StartTime;
            else runTime = mData.EndTime - mData.StartTime;

            int runHour = runTime / 60;
            int runMin = runTime % 60;

            vRunHour.Content = runHour;
            vRunMinite.Content = runMin;
        }
    }

}
