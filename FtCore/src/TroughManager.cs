/*
 * Keeps one TroughTaskInfo per trough, found by zone number and then trough number and rebuilt by
 * load from PartitionData. The public Open and Close methods only flip the wanted IsFeed and
 * IsWater flags. On each pass the loop skips troughs whose node is faulted; for the rest,
 * driveFeed estimates the gate position from how long an output has been on and switches the open
 * and close outputs, and driveWater switches the valve outputs until a write succeeds. mLocks
 * counts writes under way on each port for IsLocked. Start forces a reload and, when configured,
 * one reset that drives each loaded gate shut over its full travel.
 */
using FtData;
using FtData.Models;
using PriteZo;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FtCore
{
    /// <summary>
    /// Drives each trough's feed gate and water valve on a 200 ms loop. Callers only set the wanted
    /// state; the outputs change on the loop's next pass, and never on a faulted node.
    /// </summary>
    public class TroughManager
    {
        /// <summary>
        /// Motion is also a direction sign: driveFeed adds Motion times the elapsed seconds to
        /// FeedLocation.
        /// </summary>
        public const int MOTION_STOP = 0;
        public const int MOTION_OPEN = 1;
        public const int MOTION_CLOSE = -1;
        /// <summary>
        /// Zone number to trough number to state; replaced as a whole by load.
        /// </summary>
        private static Dictionary<int, Dictionary<int, TroughTaskInfo>> mTroughs = new Dictionary<int, Dictionary<int, TroughTaskInfo>>();
        private static Thread mThread;
        private static bool mIsRun;
        private static bool mToStop;
        private static bool mUpdate = true;
        /// <summary>
        /// Set by Start and cleared by the next load that completes, so the reset happens at most
        /// once per Start.
        /// </summary>
        private static bool mFeedReset;
        /// <summary>
        /// Seconds the close output stays on after the gate is reckoned shut, read from
        /// configuration on each load.
        /// </summary>
        private static double mCloseDelay;
        /// <summary>
        /// Per-port count of output writes in progress, as in FermentManager.
        /// </summary>
        private static Dictionary<int, int> mLocks = new Dictionary<int, int>();

        /// <summary>
        /// State for one trough; it lives on across reloads while its zone and trough numbers stay
        /// the same.
        /// </summary>
        public class TroughTaskInfo
        {
            public PartitionModel Partition { get; set; }

            public TroughInfo Data { get; set; }

            /// <summary>
            /// Wanted feed state set by callers; driveFeed moves the gate to match it.
            /// </summary>
            public bool IsFeed { get; set; }

            /// <summary>
            /// True while the start reset drives the gate shut; IsFeed is ignored until the reset
            /// ends.
            /// </summary>
            public bool IsFeedInit { get; set; }

            /// <summary>
            /// Gate position in seconds of travel from shut; below 0 while the close delay runs.
            /// </summary>
            public double FeedLocation { get; set; }

            /// <summary>
            /// The motion last written to the outputs; it changes only when that write succeeds.
            /// </summary>
            public int Motion { get; set; }

            /// <summary>
            /// When FeedLocation was last advanced.
            /// </summary>
            public DateTime MotionTime { get; set; }

            /// <summary>
            /// Wanted valve state set by callers.
            /// </summary>
            public bool IsWater { get; set; }

            /// <summary>
            /// The valve state last written; null until the first write succeeds, so the first pass
            /// always writes.
            /// </summary>
            public bool? WaterApplied { get; set; }
        }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    if (mUpdate)
                    {
                        load();
                        mUpdate = false;
                    }
                    foreach (Dictionary<int, TroughTaskInfo> partition in mTroughs.Values)
                    {
                        foreach (TroughTaskInfo info in partition.Values)
                        {
                            if (!mIsRun)
                                break;
                            // While a node is faulted its outputs are not written and MotionTime
                            // keeps moving, so the faulted time is not counted as gate travel once
                            // it recovers.
                            if (isNodeFault(info))
                            {
                                info.MotionTime = DateTime.Now;
                                continue;
                            }
                            OutInput io = DeviceManager.GetIo(info.Partition.ComId);
                            // load adds a key for each port, so the increment finds one; the
                            // finally brings the count back down even if a write throws.
                            ++mLocks[info.Partition.ComId];
                            try
                            {
                                driveFeed(io, info);
                                driveWater(io, info);
                            }
                            finally
                            {
                                --mLocks[info.Partition.ComId];
                            }
                        }
                    }
                }
                catch (Exception) { }
                // An exception drops the rest of the pass; Stop takes effect only after a full
                // pass.
                if (mToStop)
                    mIsRun = false;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Rebuilds the entries from the zones; a trough that is still there keeps its state.
        /// </summary>
        private static void load()
        {
            // A parse failure throws before mUpdate and mFeedReset are cleared, so the reload and
            // any pending reset are tried again on the next pass.
            mCloseDelay = double.Parse(ConfigData.GetOne(ConfigData.FEED_CLOSE_DELAY));
            // The reset needs both a Start since the last load and the START_FEED_RESET setting.
            bool reset = mFeedReset && bool.Parse(ConfigData.GetOne(ConfigData.START_FEED_RESET));
            Dictionary<int, Dictionary<int, TroughTaskInfo>> troughs = new Dictionary<int, Dictionary<int, TroughTaskInfo>>();
            foreach (PartitionModel partition in PartitionData.GetList())
            {
                if (!mLocks.ContainsKey(partition.ComId))
                    mLocks[partition.ComId] = 0;
                troughs[partition.No] = new Dictionary<int, TroughTaskInfo>();
                foreach (TroughInfo trough in partition.TroughList)
                {
                    // find still reads the old mTroughs, so a known trough keeps its state; a new
                    // one starts reckoned shut with the close delay already spent, so it gets no
                    // closing pulse.
                    TroughTaskInfo info = find(partition.No, trough.No) ?? new TroughTaskInfo()
                    {
                        FeedLocation = -mCloseDelay,
                        MotionTime = DateTime.Now
                    };
                    info.Partition = partition;
                    info.Data = trough;
                    if (reset)
                    {
                        // The gate may stand anywhere: it is driven shut over its whole travel.
                        info.IsFeedInit = true;
                        // With FeedLocation at FeedSeconds, driveFeed closes for FeedSeconds plus
                        // the close delay, such as 10 + 2 = 12 s, wherever the gate really stands.
                        info.FeedLocation = trough.FeedSeconds;
                    }
                    troughs[partition.No][trough.No] = info;
                }
            }
            mTroughs = troughs;
            mFeedReset = false;
        }

        private static bool isNodeFault(TroughTaskInfo info)
        {
            try
            {
                // A failed lookup counts as a fault, so the trough is skipped rather than written.
                return NodeManager.IsFault(info.Partition.ComId, info.Data.Addr);
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Moves the gate toward its wanted place: open to FeedSeconds, or shut to 0 and on for the
        /// close delay. While the reset runs the gate is only driven shut.
        /// </summary>
        private static void driveFeed(OutInput io, TroughTaskInfo info)
        {
            DateTime now = DateTime.Now;
            double last = info.FeedLocation;
            // Example with FeedSeconds 10 and a close delay of 2: a shut gate sits at -2; when
            // IsFeed is set it is clamped to 0 and opens, each 200 ms pass adds about 0.2, and at
            // 10 it stops; once IsFeed is cleared it closes from 10 down to -2, about 12 s, and
            // stops.
            info.FeedLocation += info.Motion * (now - info.MotionTime).TotalSeconds;
            info.MotionTime = now;
            int motion = MOTION_STOP;
            if (info.IsFeed && !info.IsFeedInit)
            {
                double target = info.Data.FeedSeconds;
                // A gate that passed its opening in this pass stops there.
                if ((last - target) * (info.FeedLocation - target) <= 0 && last != target)
                    info.FeedLocation = target;
                // A negative location only means the close delay ran; opening counts from 0.
                if (info.FeedLocation < 0)
                    info.FeedLocation = 0;
                if (info.FeedLocation < target)
                    motion = MOTION_OPEN;
                else if (info.FeedLocation > target)
                    motion = MOTION_CLOSE;
            }
            else if (info.FeedLocation > -mCloseDelay)
            {
                // Not wanted, or resetting: closing goes on until the location is the close delay
                // past 0.
                motion = MOTION_CLOSE;
            }
            else
            {
                // Overshoot below the delay is dropped, and the reset ends once the gate is fully
                // shut.
                info.FeedLocation = -mCloseDelay;
                info.IsFeedInit = false;
            }
            // Nothing is written while the motion is unchanged, so outputs change only on a switch
            // of motion.
            if (motion == info.Motion)
                return;
            // The output now on: FeedOpen while opening, FeedClose otherwise.
            int driving = info.Motion == MOTION_OPEN ? info.Data.FeedOpen : info.Data.FeedClose;
            if (motion == MOTION_STOP)
            {
                // If the write fails, Motion is kept, the position keeps advancing with it, and
                // the stop is tried again on the next pass.
                if (io.CloseNum(info.Data.Addr, driving))
                    info.Motion = motion;
                return;
            }
            int other = motion == MOTION_OPEN ? info.Data.FeedClose : info.Data.FeedOpen;
            int drive = motion == MOTION_OPEN ? info.Data.FeedOpen : info.Data.FeedClose;
            // The opposite output is switched off first and the wanted one is switched on only if
            // that succeeds, so this code never asks for both at once.
            if (io.CloseNum(info.Data.Addr, other) && io.OpenNum(info.Data.Addr, drive))
                info.Motion = motion;
        }

        private static void driveWater(OutInput io, TroughTaskInfo info)
        {
            bool water = info.IsWater;
            // null never equals true or false, so the first pass always writes.
            if (info.WaterApplied == water)
                return;
            bool succ;
            // Each direction switches its opposite output off before its own on; on failure
            // nothing is recorded and the pair is written again on the next pass.
            if (water)
                succ = io.CloseNum(info.Data.Addr, info.Data.WaterClose) && io.OpenNum(info.Data.Addr, info.Data.WaterOpen);
            else
                succ = io.CloseNum(info.Data.Addr, info.Data.WaterOpen) && io.OpenNum(info.Data.Addr, info.Data.WaterClose);
            if (succ)
                info.WaterApplied = water;
        }

        private static TroughTaskInfo find(int partitionNo, int troughNo)
        {
            Dictionary<int, TroughTaskInfo> partition;
            TroughTaskInfo info;
            // null for an unknown zone or trough; the setters below then do nothing and the
            // getters give false or 0.
            if (mTroughs.TryGetValue(partitionNo, out partition) && partition.TryGetValue(troughNo, out info))
                return info;
            return null;
        }

        public static void Start()
        {
            if (mIsRun)
                return;
            mIsRun = true;
            mToStop = false;
            // The flag is consumed by the load this forces on the loop's first pass.
            mFeedReset = true;
            mUpdate = true;
            mThread = new Thread(new ThreadStart(task));
            mThread.Start();
        }

        public static void Stop()
        {
            mToStop = true;
        }

        public static bool IsRun()
        {
            return mIsRun;
        }

        /// <summary>
        /// The zones are reloaded on the loop's next pass.
        /// </summary>
        public static void Update()
        {
            mUpdate = true;
        }

        public static bool IsLocked(int comId)
        {
            // True only while the loop is writing to that port; an unknown port gives false.
            return mLocks.ContainsKey(comId) && mLocks[comId] > 0;
        }

        public static void OpenFeed(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            if (info != null)
                info.IsFeed = true;
        }

        public static void CloseFeed(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            if (info != null)
                info.IsFeed = false;
        }

        public static bool IsFeed(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            return info != null && info.IsFeed;
        }

        public static bool IsFeedInit(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            return info != null && info.IsFeedInit;
        }

        public static double GetFeedLocation(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            // The negative close-delay part shows as 0, so callers see values from 0 to
            // FeedSeconds.
            return info == null ? 0 : Math.Max(0, info.FeedLocation);
        }

        /// <summary>
        /// An open gate moves to the new opening on the next pass.
        /// </summary>
        public static void UpdateFeedSecond(int partitionNo, int troughNo, int seconds)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            // Only the TroughInfo held here changes; the next load replaces it with the one read
            // from PartitionData.
            if (info != null)
                info.Data.FeedSeconds = seconds;
        }

        public static void OpenWater(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            if (info != null)
                info.IsWater = true;
        }

        public static void CloseWater(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            if (info != null)
                info.IsWater = false;
        }

        public static bool IsWater(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            return info != null && info.IsWater;
        }

        public static bool IsFeedLevel(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            // The input is read from the device on each call, and any failure reads as off.
            return info != null && getInput(info, info.Data.FeedLevel);
        }

        public static bool IsWaterLevel(int partitionNo, int troughNo)
        {
            TroughTaskInfo info = find(partitionNo, troughNo);
            return info != null && getInput(info, info.Data.WaterLevel);
        }

        private static bool getInput(TroughTaskInfo info, int num)
        {
            try
            {
                return DeviceManager.GetIo(info.Partition.ComId).GetInputStatus(info.Data.Addr, num);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// True when the port is down, the module reports a fault, or the node has not answered its
        /// first command yet or has been stopped. Unknown troughs and lookup failures give false.
        /// </summary>
        public static bool IsFault(int partitionNo, int troughNo)
        {
            try
            {
                TroughTaskInfo info = find(partitionNo, troughNo);
                if (info == null)
                    return false;
                Com io = DeviceManager.GetIo(info.Partition.ComId);
                NodeTask.NodeInfo node = NodeManager.GetNode(info.Partition.ComId, info.Data.Addr);
                if (!io.IsConnect || (io as OutInput).IsFault(info.Data.Addr) || !node.IsShake || node.IsStop)
                    return true;
            }
            catch (Exception) { }
            return false;
        }
    }
}
