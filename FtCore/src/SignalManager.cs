/*
 * Keeps the signal collectors' pressure and flow readings fresh for the tank manager. A background
 * thread builds a sensor list from the stored tanks, with one entry per configured pressure or
 * flow address. Every 100 ms it asks each sensor's collector to read that sensor. The read calls'
 * return values are discarded here, and FermentManager looks at the collector's StatusDict. Update
 * makes the thread rebuild the list on its next pass.
 */
using FtData;
using PriteZo;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FtCore
{
    public class SignalManager
    {
        private static Thread mThread;
        private static bool mIsRun;
        /// <summary>
        /// Starts true so that the list is built on the first pass.
        /// </summary>
        private static bool mUpdate = true;

        public class SignalInfo
        {
            public const int KIND_PRESSURE = 0;
            public const int KIND_FLOW = 1;

            public int ComId { get; set; }

            public int Addr { get; set; }

            public int Kind { get; set; }
        }

        private static List<SignalInfo> mSignals = new List<SignalInfo>();

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    if (mUpdate)
                    {
                        mSignals.Clear();
                        foreach (FtData.Models.FermentModel ferment in FermentData.GetList())
                        {
                            // Tanks with no collector are skipped even if they have addresses. A
                            // tank with both addresses adds two entries, pressure first.
                            if (ferment.SignalId > 0)
                            {
                                if (ferment.PressureAddr > 0)
                                    mSignals.Add(new SignalInfo()
                                    {
                                        ComId = ferment.SignalId,
                                        Addr = ferment.PressureAddr,
                                        Kind = SignalInfo.KIND_PRESSURE
                                    });
                                if (ferment.FlowAddr > 0)
                                    mSignals.Add(new SignalInfo()
                                    {
                                        ComId = ferment.SignalId,
                                        Addr = ferment.FlowAddr,
                                        Kind = SignalInfo.KIND_FLOW
                                    });
                            }
                        }
                        mUpdate = false;
                    }
                    // A failing collector skips only its own sensor; the rest are still read.
                    foreach (SignalInfo info in mSignals)
                    {
                        try
                        {
                            // The collector is looked up on every pass, so a driver rebuilt by
                            // DeviceManager is picked up. An unknown id throws and only this
                            // sensor is skipped.
                            SignalCollecter signal = DeviceManager.GetSignal(info.ComId);
                            if (info.Kind == SignalInfo.KIND_PRESSURE)
                                signal.GetPressure(info.Addr);
                            else if (info.Kind == SignalInfo.KIND_FLOW)
                                signal.GetFlow(info.Addr);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
                Thread.Sleep(100);
            }
        }

        public static void Start()
        {
            if (mIsRun)
                return;
            mIsRun = true;
            mThread = new Thread(new ThreadStart(task));
            mThread.Start();
        }

        public static void Stop()
        {
            // The thread exits after its current pass and 100 ms sleep, and CoreManager.Stop does
            // not wait for it.
            mIsRun = false;
        }

        public static void Update()
        {
            mUpdate = true;
        }
    }
}
