/*
 * A single background thread, started by Start, wakes about once a second and, while holding
 * mLock, first reloads the schedules if asked and then moves each schedule between idle, working
 * and ended by the current minute of the day. start, work and end never write outputs themselves:
 * they set the wanted gate and valve states through TroughManager, whose own loop applies them,
 * and water runs also start or stop the zone's ferment source through FermentManager. Every start
 * and end bumps mWorkVersion, which Pull compares per caller so a screen can tell when Work has
 * changed. GetWorkInfo, Work and ToEnd take the same lock, so they never see a pass half done.
 */
using FtData;
using FtData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FtCore
{
    /// <summary>
    /// Runs each schedule once a day for its zone, from StartTime to EndTime in minutes since
    /// midnight, on a 1 s loop. A run opens the zone's troughs through TroughManager, closes them
    /// at the end and leaves a run record.
    /// </summary>
    public class TimingManager
    {
        /// <summary>
        /// Keyed by schedule Id; load builds a new dictionary and swaps it in, keeping the info
        /// objects of ids that remain.
        /// </summary>
        private static Dictionary<int, TimingTaskInfo> mTasks = new Dictionary<int, TimingTaskInfo>();
        /// <summary>
        /// Zones as last read by load or start; end searches it for other zones still drawing on
        /// the same source.
        /// </summary>
        private static List<PartitionModel> mPartitions = new List<PartitionModel>();
        private static Thread mThread;
        private static bool mIsRun;
        private static bool mToStop;
        /// <summary>
        /// True at first so the first pass loads the schedules.
        /// </summary>
        private static bool mUpdate = true;
        /// <summary>
        /// Seconds between reopen checks for water runs, read from configuration on each load.
        /// </summary>
        private static int mWaterGap;
        /// <summary>
        /// Bumped on every start and end, and read only by Pull.
        /// </summary>
        private static int mWorkVersion;
        /// <summary>
        /// The last mWorkVersion handed to each caller name; guarded by its own lock, not by mLock.
        /// </summary>
        private static Dictionary<string, int> mPulled = new Dictionary<string, int>();
        private static readonly object mLock = new object();

        /// <summary>
        /// Run state for one schedule, kept across reloads while its id still exists.
        /// </summary>
        public class TimingTaskInfo
        {
            public TimingModel Data { get; set; }

            /// <summary>
            /// True from a start that found its zone until end; the loop calls work or end only for
            /// such infos.
            /// </summary>
            public bool IsWork { get; set; }

            /// <summary>
            /// 实际开始时间
            /// </summary>
            public DateTime Start { get; set; }

            /// <summary>
            /// 开始时的分区数据
            /// </summary>
            public PartitionModel Partition { get; set; }

            /// <summary>
            /// Set when a run was ended before its window passed, so it does not start again.
            /// </summary>
            public bool IsEnd { get; set; }

            /// <summary>
            /// Last time a water run passed its reopen check; start sets it, so the first reopen
            /// comes one gap after the start.
            /// </summary>
            public DateTime WaterTime { get; set; }
        }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    lock (mLock)
                    {
                        // load runs inside the lock, so no caller sees mTasks half rebuilt.
                        if (mUpdate)
                        {
                            load();
                            mUpdate = false;
                        }
                        DateTime now = DateTime.Now;
                        // For example 13:05 gives 785; seconds are dropped, so windows are checked
                        // to the whole minute.
                        int minute = now.Hour * 60 + now.Minute;
                        foreach (TimingTaskInfo info in mTasks.Values)
                        {
                            if (!mIsRun)
                                break;
                            bool inTime = isInTime(info.Data, minute);
                            // A working run is driven while inside its window and ended on leaving
                            // it; an idle one clears IsEnd once outside, which lets a run stopped
                            // by ToEnd start again the next day, and inside its window it starts
                            // unless IsEnd is set.
                            if (info.IsWork)
                            {
                                if (inTime)
                                    work(info);
                                else
                                    end(info);
                            }
                            else if (!inTime)
                                info.IsEnd = false;
                            else if (!info.IsEnd)
                                start(info);
                        }
                    }
                }
                catch (Exception) { }
                // An exception ends the current pass early and is dropped; the next pass tries
                // again a second later. Stop is honoured only here, after a full pass, so IsRun
                // stays true until then.
                if (mToStop)
                    mIsRun = false;
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Running schedules keep their run; a running one that was deleted is ended.
        /// </summary>
        private static void load()
        {
            // A value that does not parse throws before mUpdate is cleared, so the whole reload is
            // tried again on the next pass.
            mWaterGap = int.Parse(ConfigData.GetOne(ConfigData.WATER_GAP));
            mPartitions = PartitionData.GetList();
            Dictionary<int, TimingTaskInfo> tasks = new Dictionary<int, TimingTaskInfo>();
            foreach (TimingModel data in TimingData.GetList())
            {
                TimingTaskInfo info;
                // Reusing the old info keeps IsWork, Start and Partition, so a run in progress
                // carries on; only Data is replaced.
                if (!mTasks.TryGetValue(data.Id, out info))
                    info = new TimingTaskInfo();
                info.Data = data;
                tasks[data.Id] = info;
            }
            // A deleted schedule is only in the old mTasks, so a running one is ended here with
            // its old Data and the zone saved at its start.
            foreach (TimingTaskInfo info in mTasks.Values)
            {
                if (info.IsWork && !tasks.ContainsKey(info.Data.Id))
                    end(info);
            }
            mTasks = tasks;
        }

        /// <summary>
        /// An EndTime below its StartTime runs past midnight.
        /// </summary>
        private static bool isInTime(TimingModel data, int minute)
        {
            // With StartTime 1320 and EndTime 120, minutes 1380 and 60 are inside and 600 is not;
            // equal start and end give an empty window.
            if (data.EndTime >= data.StartTime)
                return minute >= data.StartTime && minute < data.EndTime;
            return minute >= data.StartTime || minute < data.EndTime;
        }

        private static void start(TimingTaskInfo info)
        {
            // The zone is read again, so trough settings saved since the last load take effect.
            mPartitions = PartitionData.GetList();
            PartitionModel partition = mPartitions.FirstOrDefault(p => p.Id == info.Data.PartitionId);
            // If the zone is not found the info stays idle, and start is tried again on every pass
            // inside the window.
            if (partition == null)
                return;
            // This zone object is what work and end use, so the run keeps the troughs it started
            // with even if the zones are reloaded.
            info.Partition = partition;
            info.Start = DateTime.Now;
            info.WaterTime = DateTime.Now;
            info.IsWork = true;
            foreach (TroughInfo trough in partition.TroughList)
            {
                // Only troughs flagged for the schedule's operation are opened; an operation that
                // is neither value opens nothing yet still marks the run as working.
                if (info.Data.Operation == TimingData.OPERATION_FEED && trough.CtrlFeed)
                    TroughManager.OpenFeed(partition.No, trough.No);
                else if (info.Data.Operation == TimingData.OPERATION_WATER && trough.CtrlWater)
                    TroughManager.OpenWater(partition.No, trough.No);
            }
            if (info.Data.Operation == TimingData.OPERATION_WATER && partition.FermentId > 0)
                FermentManager.StartFerment(partition.FermentId);
            ++mWorkVersion;
        }

        /// <summary>
        /// A trough whose level reads on is closed; for water, one that reads off again is reopened
        /// every WATER_GAP seconds.
        /// </summary>
        private static void work(TimingTaskInfo info)
        {
            PartitionModel partition = info.Partition;
            // With a gap of 30 and WaterTime 10:00:00, reopen stays false until a pass after
            // 10:00:30, which then moves WaterTime on to that pass.
            bool reopen = info.WaterTime.AddSeconds(mWaterGap) < DateTime.Now;
            if (reopen)
                info.WaterTime = DateTime.Now;
            foreach (TroughInfo trough in partition.TroughList)
            {
                if (info.Data.Operation == TimingData.OPERATION_FEED && trough.CtrlFeed)
                {
                    // A feed trough is closed once its level input reads on, and it is not opened
                    // again during this run.
                    if (TroughManager.IsFeed(partition.No, trough.No) && TroughManager.IsFeedLevel(partition.No, trough.No))
                        TroughManager.CloseFeed(partition.No, trough.No);
                }
                else if (info.Data.Operation == TimingData.OPERATION_WATER && trough.CtrlWater)
                {
                    // The level is read first; an open valve closes on level, a closed one reopens
                    // only on a reopen pass and only while the level is off.
                    bool level = TroughManager.IsWaterLevel(partition.No, trough.No);
                    if (TroughManager.IsWater(partition.No, trough.No))
                    {
                        if (level)
                            TroughManager.CloseWater(partition.No, trough.No);
                    }
                    else if (reopen && !level)
                        TroughManager.OpenWater(partition.No, trough.No);
                }
            }
        }

        private static void end(TimingTaskInfo info)
        {
            // The zone saved by start is used, so a trough removed from the zone since then is
            // still closed.
            PartitionModel partition = info.Partition;
            info.IsWork = false;
            foreach (TroughInfo trough in partition.TroughList)
            {
                if (info.Data.Operation == TimingData.OPERATION_FEED && trough.CtrlFeed)
                    TroughManager.CloseFeed(partition.No, trough.No);
                else if (info.Data.Operation == TimingData.OPERATION_WATER && trough.CtrlWater)
                    TroughManager.CloseWater(partition.No, trough.No);
            }
            if (info.Data.Operation == TimingData.OPERATION_WATER && partition.FermentId > 0)
            {
                // 其他分区仍在用该水源出水时不停
                bool used = mPartitions.Any(p => p.Id != partition.Id && p.FermentList.Contains(partition.FermentId)
                    && p.TroughList.Any(t => TroughManager.IsWater(p.No, t.No)));
                // IsWater is TroughManager's wanted state, so another zone counts as using the
                // source as soon as its valves are asked to open.
                if (!used)
                    FermentManager.StopFerment(partition.FermentId);
            }
            ++mWorkVersion;
            // The record takes the schedule, the actual start time and the zone saved at start; it
            // is written alike for ends by the window, by deletion and by ToEnd.
            TimingRecordData.ToAdd(info.Data, info.Start, partition);
        }

        public static void Start()
        {
            // Calling Start while the loop runs does nothing; each real start makes a new thread.
            if (mIsRun)
                return;
            mIsRun = true;
            mToStop = false;
            mThread = new Thread(new ThreadStart(task));
            mThread.Start();
        }

        public static void Stop()
        {
            // Only sets a flag; the loop finishes its current pass first.
            mToStop = true;
        }

        public static bool IsRun()
        {
            return mIsRun;
        }

        /// <summary>
        /// Schedules, zones and WATER_GAP are reloaded on the loop's next pass.
        /// </summary>
        public static void Update()
        {
            // Not locked; the flag is read on the next pass.
            mUpdate = true;
        }

        /// <summary>
        /// An idle info for an unknown id.
        /// </summary>
        public static TimingTaskInfo GetWorkInfo(int id)
        {
            lock (mLock)
            {
                TimingTaskInfo info;
                // The returned info is the one the loop updates, not a copy.
                if (mTasks.TryGetValue(id, out info))
                    return info;
            }
            return new TimingTaskInfo();
        }

        /// <summary>
        /// 正在运行的定时
        /// </summary>
        public static List<TimingTaskInfo> Work
        {
            get
            {
                lock (mLock)
                {
                    // The list is new, but its items are the live infos.
                    return mTasks.Values.Where(t => t.IsWork).ToList();
                }
            }
        }

        /// <summary>
        /// True once for each caller name after each change of Work.
        /// </summary>
        public static bool Pull(string name)
        {
            lock (mPulled)
            {
                int seen;
                // A name not seen before reads 0, so it gets true unless no run has started or
                // ended yet. For example, with version 6 and a name that last saw 5, the call
                // gives true and stores 6, and the next call gives false.
                mPulled.TryGetValue(name, out seen);
                mPulled[name] = mWorkVersion;
                return seen != mWorkVersion;
            }
        }

        /// <summary>
        /// Ends the run at once; it does not start again before its window has passed.
        /// </summary>
        public static void ToEnd(TimingTaskInfo info)
        {
            lock (mLock)
            {
                // An info that is not working is left as it is, so a second ToEnd has no further
                // effect.
                if (info.IsWork)
                {
                    info.IsEnd = true;
                    end(info);
                }
            }
        }
    }
}
