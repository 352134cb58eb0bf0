/*
 * Runs the outlet-and-pump sequence of each fermentation tank and watches its pressure and flow
 * sensors, all on one thread that passes over the tanks every 200 ms. StartFerment and StopFerment
 * only set flags on a tank. The thread turns those flags into timed output switching on the tank's
 * I/O module and, if one is configured, drive commands. A pressure above its limit or a flow below
 * its limit that lasts longer than the tank's abnormal time latches a fault, and the fault stops
 * the tank. While the thread writes outputs on a port it raises a per-port counter that IsLocked
 * reports, so that port's node poller waits. No tank is switched until NetManager reports IsKey.
 */
using FtData;
using FtData.Models;
using PriteZo;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FtCore
{
    public class FermentManager
    {
        /// <summary>
        /// Step values used by the sequence below: STEP_START starts a transition, STEP_OUT waits
        /// before closing the outlet, STEP_PUMP waits before starting the pump, STEP_END is done.
        /// </summary>
        public const int STEP_START = 0;
        public const int STEP_OUT = 1;
        public const int STEP_PUMP = 2;
        public const int STEP_END = 3;
        /// <summary>
        /// Keyed by tank id. A reload replaces the whole dictionary with fresh entries, which drops
        /// every run flag, step and latched fault.
        /// </summary>
        private static Dictionary<int, FermentTaskInfo> mFerment = new Dictionary<int, FermentTaskInfo>();
        private static Thread mThread;
        private static bool mIsRun;
        private static bool mToStop;
        /// <summary>
        /// Starts true so that the first pass loads the tanks.
        /// </summary>
        private static bool mUpdate = true;
        /// <summary>
        /// Per-port count of output writes in progress. A reload creates an entry for each port
        /// used by a tank, and nothing removes one.
        /// </summary>
        private static Dictionary<int, int> mLocks = new Dictionary<int, int>();

        public class FermentTaskInfo
        {
            public FermentModel Data { get; set; }

            /// <summary>
            /// IsWork is the requested state set by StartFerment and StopFerment. ToWork means a
            /// start or stop sequence is still under way. UpdateWork asks the thread to begin a new
            /// sequence on its next pass.
            /// </summary>
            public bool IsWork { get; set; }

            public bool ToWork { get; set; }

            public bool UpdateWork { get; set; }

            public int Step { get; set; }

            /// <summary>
            /// Deadline of the current waiting step. The step advances on the first pass after this
            /// time.
            /// </summary>
            public DateTime NextTime { get; set; }

            /// <summary>
            /// PressureOver marks an abnormal reading and PressureTime records when it began.
            /// PressureFault is the latched result, and only a reload clears it. The three flow
            /// fields work the same way.
            /// </summary>
            public bool PressureOver { get; set; }

            public DateTime PressureTime { get; set; }

            public bool PressureFault { get; set; }

            public bool FlowOver { get; set; }

            public DateTime FlowTime { get; set; }

            public bool FlowFault { get; set; }
        }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    // Before reloading, every loaded tank's drive is braked and its pump and
                    // outlet are closed, so no output stays on for a tank whose settings may have
                    // changed. A failure on one tank is swallowed so that the other tanks are
                    // still shut.
                    if (mUpdate)
                    {
                        foreach (KeyValuePair<int, FermentTaskInfo> ferment in mFerment)
                        {
                            FermentModel data = ferment.Value.Data;
                            ++mLocks[data.ComId];
                            try
                            {
                                OutInput outInput = DeviceManager.GetIo(data.ComId);
                                if (data.SubId > 0 && data.VfdAddr > 0)
                                    DeviceManager.GetVfd(data.SubId).InertiaBrake(data.VfdAddr);
                                outInput.CloseNum(data.Addr, data.PumpNum);
                                if (data.OutNum > 0)
                                    outInput.CloseNum(data.Addr, data.OutNum);
                            }
                            catch (Exception) { }
                            finally
                            {
                                --mLocks[data.ComId];
                            }
                        }
                        // The new set is built aside and then swapped in, so readers see either
                        // the old tanks or the complete new set.
                        Dictionary<int, FermentTaskInfo> ferments = new Dictionary<int, FermentTaskInfo>();
                        foreach (FermentModel data in FermentData.GetList())
                        {
                            // Makes sure every port in use has a counter before any increment on
                            // it.
                            if (!mLocks.ContainsKey(data.ComId))
                                mLocks[data.ComId] = 0;
                            ferments.Add(data.Id, new FermentTaskInfo()
                            {
                                Data = data
                            });
                        }
                        mFerment = ferments;
                        mUpdate = false;
                    }
                    // Until the licence key is accepted, no tank is checked or switched, and the
                    // loop only sleeps.
                    if (!NetManager.IsKey)
                    {
                        Thread.Sleep(200);
                    }
                    else
                    {
                        foreach (KeyValuePair<int, FermentTaskInfo> ferment in mFerment)
                        {
                            try
                            {
                                if (!mIsRun)
                                    break;
                                FermentTaskInfo ftask = ferment.Value;
                                // A node that has not passed its first close-all or has failed
                                // queries is left alone. Only a drive that still reports speed
                                // above zero is braked, and the sequence does not advance.
                                if (NodeManager.IsFault(ftask.Data.ComId, ftask.Data.Addr))
                                {
                                    if (ftask.Data.SubId > 0 && ftask.Data.VfdAddr > 0 && DeviceManager.GetVfd(ftask.Data.SubId).GetSpeed(ftask.Data.VfdAddr) > 0)
                                        DeviceManager.GetVfd(ftask.Data.SubId).InertiaBrake(ftask.Data.VfdAddr);
                                }
                                else
                                {
                                    OutInput outInput = DeviceManager.GetIo(ftask.Data.ComId);
                                    if (!ftask.PressureFault && !ftask.FlowFault)
                                    {
                                        // Sensor checks run only when the tank has a collector and
                                        // at least one of a pressure or flow address.
                                        if (ftask.Data.SignalId > 0 && (ftask.Data.PressureAddr > 0 || ftask.Data.FlowAddr > 0))
                                        {
                                            SignalCollecter signal = DeviceManager.GetSignal(ftask.Data.SignalId);
                                            // Readings are judged only while the tank should run
                                            // and the module reports its pump output on. Otherwise
                                            // both Over flags are reset, so start-up time does not
                                            // count toward a fault.
                                            if (ftask.IsWork && outInput.GetNumStatus(ftask.Data.Addr, ftask.Data.PumpNum))
                                            {
                                                if (ftask.Data.PressureAddr > 0)
                                                {
                                                    bool abnormal = false;
                                                    // A missing sensor entry, or one whose state is not
                                                    // normal, counts as abnormal just like a reading
                                                    // above PressureValue. Only the first data value is
                                                    // compared.
                                                    if (signal.StatusDict.ContainsKey(ftask.Data.PressureAddr) && signal.StatusDict[ftask.Data.PressureAddr].State == SignalCollecter.SignalStatus.STATE_NORMAL)
                                                    {
                                                        if (signal.StatusDict[ftask.Data.PressureAddr].Data[0] > ftask.Data.PressureValue)
                                                            abnormal = true;
                                                    }
                                                    else
                                                        abnormal = true;
                                                    if (abnormal)
                                                    {
                                                        if (ftask.PressureOver)
                                                        {
                                                            // Example: with AbnormalTime 10 and an abnormal
                                                            // reading first seen at t=0, PressureTime is set to
                                                            // 0 and the fault latches on the first pass after
                                                            // t=10 s. One good reading in between clears
                                                            // PressureOver and restarts the wait.
                                                            if (ftask.PressureTime.AddSeconds(ftask.Data.AbnormalTime) < DateTime.Now)
                                                                ftask.PressureFault = true;
                                                        }
                                                        else
                                                        {
                                                            ftask.PressureOver = true;
                                                            ftask.PressureTime = DateTime.Now;
                                                        }
                                                    }
                                                    else
                                                        ftask.PressureOver = false;
                                                }
                                                if (ftask.Data.FlowAddr > 0)
                                                {
                                                    bool abnormal = false;
                                                    if (signal.StatusDict.ContainsKey(ftask.Data.FlowAddr) && signal.StatusDict[ftask.Data.FlowAddr].State == SignalCollecter.SignalStatus.STATE_NORMAL)
                                                    {
                                                        // Flow is abnormal when it is below FlowValue, the
                                                        // opposite of the pressure test.
                                                        if (signal.StatusDict[ftask.Data.FlowAddr].Data[0] < ftask.Data.FlowValue)
                                                            abnormal = true;
                                                    }
                                                    else
                                                        abnormal = true;
                                                    if (abnormal)
                                                    {
                                                        if (ftask.FlowOver)
                                                        {
                                                            if (ftask.FlowTime.AddSeconds(ftask.Data.AbnormalTime) < DateTime.Now)
                                                                ftask.FlowFault = true;
                                                        }
                                                        else
                                                        {
                                                            ftask.FlowOver = true;
                                                            ftask.FlowTime = DateTime.Now;
                                                        }
                                                    }
                                                    else
                                                        ftask.FlowOver = false;
                                                }
                                            }
                                            else
                                            {
                                                ftask.PressureOver = false;
                                                ftask.FlowOver = false;
                                            }
                                        }
                                    }
                                    else if (ftask.IsWork)
                                    {
                                        // A latched fault on a working tank turns it into a stop
                                        // request, and the stop sequence runs in this same pass.
                                        // Once the tank is stopped, it is skipped on later passes
                                        // unless a sequence is still running.
                                        ftask.IsWork = false;
                                        ftask.UpdateWork = true;
                                    }
                                    else if (!ftask.ToWork)
                                        continue;
                                    // A start or stop request restarts the sequence from STEP_START,
                                    // even in the middle of an earlier transition.
                                    if (ftask.UpdateWork)
                                    {
                                        // ToWork keeps the sequence alive across passes until it
                                        // reaches STEP_END.
                                        ftask.ToWork = true;
                                        ftask.Step = STEP_START;
                                        ftask.UpdateWork = false;
                                    }
                                    if (ftask.ToWork)
                                    {
                                        if (ftask.IsWork)
                                        {
                                            // Start order: open the outlet, wait OutTime seconds, then
                                            // start the pump and drive, so the pump never runs against
                                            // a closed outlet. STEP_PUMP is reached even when OutNum
                                            // is 0, which still waits OutTime.
                                            if (ftask.Step == STEP_START)
                                            {
                                                // Raising the counter makes this port's node poller
                                                // wait. The finally block lowers it even if the
                                                // write throws, and the per-tank catch then leaves
                                                // the step at STEP_START, so the write is retried on
                                                // the next pass.
                                                ++mLocks[ftask.Data.ComId];
                                                try
                                                {
                                                    if (ftask.Data.OutNum > 0)
                                                        outInput.OpenNum(ftask.Data.Addr, ftask.Data.OutNum);
                                                }
                                                finally
                                                {
                                                    --mLocks[ftask.Data.ComId];
                                                }
                                                // Example: with OutTime 5 the pump starts on the
                                                // first pass at least 5 s later, which is up to one
                                                // 200 ms pass after the deadline.
                                                ftask.NextTime = DateTime.Now.AddSeconds(ftask.Data.OutTime);
                                                ftask.Step = STEP_PUMP;
                                            }
                                            else if (ftask.Step == STEP_PUMP && ftask.NextTime < DateTime.Now)
                                            {
                                                ++mLocks[ftask.Data.ComId];
                                                try
                                                {
                                                    // If this write throws, the step stays at STEP_PUMP
                                                    // and the pump is retried on the next pass.
                                                    outInput.OpenNum(ftask.Data.Addr, ftask.Data.PumpNum);
                                                    if (ftask.Data.SubId > 0 && ftask.Data.VfdAddr > 0 && ftask.Data.VfdSpeed > 0)
                                                        DeviceManager.GetVfd(ftask.Data.SubId).SpeedRun(ftask.Data.VfdAddr, ftask.Data.VfdSpeed);
                                                }
                                                finally
                                                {
                                                    --mLocks[ftask.Data.ComId];
                                                }
                                                ftask.Step = STEP_END;
                                            }
                                        }
                                        else if (ftask.Step == STEP_START)
                                        {
                                            // A pump output shared with another running tank on the
                                            // same module is left on. The sequence then ends without
                                            // touching the outlet.
                                            if (canClose(ftask.Data.Id, ftask.Data.PumpNum))
                                            {
                                                ++mLocks[ftask.Data.ComId];
                                                try
                                                {
                                                    // The drive is braked before the pump output is
                                                    // closed.
                                                    if (ftask.Data.SubId > 0 && ftask.Data.VfdAddr > 0)
                                                        DeviceManager.GetVfd(ftask.Data.SubId).InertiaBrake(ftask.Data.VfdAddr);
                                                    outInput.CloseNum(ftask.Data.Addr, ftask.Data.PumpNum);
                                                }
                                                finally
                                                {
                                                    --mLocks[ftask.Data.ComId];
                                                }
                                                if (ftask.Data.OutNum > 0)
                                                {
                                                    // The outlet closes OutTime seconds after the pump,
                                                    // which mirrors the start order.
                                                    ftask.NextTime = DateTime.Now.AddSeconds(ftask.Data.OutTime);
                                                    ftask.Step = STEP_OUT;
                                                }
                                                else
                                                    ftask.Step = STEP_END;
                                            }
                                            else
                                                ftask.Step = STEP_END;
                                        }
                                        else if (ftask.Step == STEP_OUT && ftask.NextTime < DateTime.Now)
                                        {
                                            // The outlet is left open if another working tank on
                                            // the same module uses this number. The sequence ends
                                            // either way.
                                            if (canClose(ftask.Data.Id, ftask.Data.OutNum))
                                            {
                                                ++mLocks[ftask.Data.ComId];
                                                try
                                                {
                                                    outInput.CloseNum(ftask.Data.Addr, ftask.Data.OutNum);
                                                }
                                                finally
                                                {
                                                    --mLocks[ftask.Data.ComId];
                                                }
                                            }
                                            ftask.Step = STEP_END;
                                        }
                                        // ToWork is cleared only here, so the tank keeps being
                                        // visited for its sequence until the last step is done.
                                        if (ftask.Step == STEP_END)
                                            ftask.ToWork = false;
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch (Exception) { }
                // The thread ends after a full pass and does not close any output itself.
                // CoreManager.Stop waits for mIsRun to clear before NodeManager.Stop closes the
                // outputs.
                if (mToStop)
                    mIsRun = false;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// True when no other running tank on the same module uses this output number as its pump
        /// or its outlet. Throws if id is not loaded.
        /// </summary>
        private static bool canClose(int id, int num)
        {
            // Example: tanks A and B are both on port 1, address 3, and B is working with PumpNum
            // 2. Then canClose(A, 2) is false, and it would also be false if 2 were B's OutNum.
            // IsWork is the requested state, so a tank asked to start counts before its outputs
            // are opened.
            bool free = true;
            FermentTaskInfo fermentTaskInfo = mFerment[id];
            foreach (KeyValuePair<int, FermentTaskInfo> ferment in mFerment)
            {
                if (ferment.Value.Data.Id != id && ferment.Value.IsWork && ferment.Value.Data.ComId == fermentTaskInfo.Data.ComId && ferment.Value.Data.Addr == fermentTaskInfo.Data.Addr && (ferment.Value.Data.OutNum == num || ferment.Value.Data.PumpNum == num))
                {
                    free = false;
                    break;
                }
            }
            return free;
        }

        public static void Start()
        {
            // Prevents a second worker thread while one is still marked as running.
            if (mIsRun)
                return;
            mIsRun = true;
            mToStop = false;
            mThread = new Thread(new ThreadStart(task));
            mThread.Start();
        }

        public static void Stop()
        {
            // Only requests a stop. The thread exits after its current pass, and IsRun turns false
            // then.
            mToStop = true;
        }

        public static bool IsRun()
        {
            return mIsRun;
        }

        public static void StartFerment(int id)
        {
            try
            {
                // A start is ignored while the tank's module or node is faulted. An unknown id
                // throws inside and is swallowed.
                if (IsFault(id))
                    return;
                // Starting a tank that is already working does nothing, so a running sequence is
                // not restarted.
                if (!mFerment[id].IsWork)
                {
                    mFerment[id].IsWork = true;
                    mFerment[id].UpdateWork = true;
                }
            }
            catch (Exception) { }
        }

        public static void StopFerment(int id)
        {
            try
            {
                // Uses the same module and node fault test, so a stop is ignored while that fault
                // lasts. Latched pressure and flow faults are handled by the thread instead.
                if (IsFault(id))
                    return;
                if (mFerment[id].IsWork)
                {
                    mFerment[id].IsWork = false;
                    mFerment[id].UpdateWork = true;
                }
            }
            catch (Exception) { }
        }

        public static bool IsWork(int id)
        {
            try
            {
                // An unknown id gives false.
                return mFerment[id].IsWork;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// True when the module is disconnected, reports a fault at the tank's address, has not
        /// passed its first close-all, or has been stopped after repeated failures. Any exception,
        /// such as an unknown tank, port or node, gives false.
        /// </summary>
        public static bool IsFault(int id)
        {
            try
            {
                FermentModel data = mFerment[id].Data;
                OutInput io = DeviceManager.GetIo(data.ComId);
                NodeTask.NodeInfo node = NodeManager.GetNode(data.ComId, data.Addr);
                if (!io.IsConnect || io.IsFault(data.Addr) || !node.IsShake || node.IsStop)
                    return true;
            }
            catch (Exception) { }
            return false;
        }

        public static bool IsSubFault(int id)
        {
            // False when no drive is configured or the lookup throws.
            bool fault = false;
            try
            {
                FermentModel data = mFerment[id].Data;
                if (data.SubId > 0 && data.VfdAddr > 0)
                    fault = DeviceManager.GetVfd(data.SubId).IsFault(data.VfdAddr);
            }
            catch (Exception) { }
            return fault;
        }

        public static bool IsLocked(int comId)
        {
            // True only while the tank thread is in the middle of output writes on this port. An
            // unknown port gives false.
            return mLocks.ContainsKey(comId) && mLocks[comId] > 0;
        }

        public static void Update()
        {
            // On its next pass the thread first shuts every current tank's outputs, so running
            // tanks stop and must be started again.
            mUpdate = true;
        }
    }
}
