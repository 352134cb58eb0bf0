/*
 * Owns one serial-port driver per configured port and keeps the drivers connected from a single
 * background thread. On its first pass, and whenever UpdateCom has flagged a change, the thread
 * rebuilds the port map and the driver map from storage. It then calls Connect on every driver
 * about once a second. Other managers fetch drivers by port id through the typed getters, which
 * share the rebuild's lock. Stop only sets a flag, and the thread disconnects the drivers and
 * clears its run flag on its next pass.
 */
using FtData.Models;
using PriteZo;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FtCore
{
    public class DeviceManager
    {
        private static Dictionary<int, ComModel> mComs = new Dictionary<int, ComModel>();
        private static Dictionary<int, Com> mDevices = new Dictionary<int, Com>();
        private static Thread mThread;
        private static bool mIsRun;
        private static bool mToStop;
        /// <summary>
        /// Starts true so that the thread's first pass loads the ports from storage.
        /// </summary>
        private static bool mUpdateCom = true;
        private static readonly object mLock = new object();

        public class AddrTaskInfo
        {
            public int UseCount { get; set; }

            public int FaultCount { get; set; }

            public bool IsStop { get; set; }
        }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    lock (mLock)
                    {
                        // Existing drivers are disconnected before the maps are cleared, so no
                        // port from the old set stays open once its driver is dropped.
                        if (mUpdateCom)
                        {
                            clearDevice();
                            mComs.Clear();
                            mDevices.Clear();
                            foreach (ComModel com in FtData.ComData.GetList(-1))
                            {
                                mComs.Add(com.Id, com);
                                // Any other kind adds no driver, and the indexer on the next line
                                // then throws, which abandons the rest of this rebuild.
                                if (com.Kind == FtData.ComData.KIND_CTRL)
                                    mDevices.Add(com.Id, new Zs());
                                else if (com.Kind == FtData.ComData.KIND_SIGNAL)
                                    mDevices.Add(com.Id, new SignalCollecter());
                                else if (com.Kind == FtData.ComData.KIND_SUB)
                                    mDevices.Add(com.Id, new V20());
                                mDevices[com.Id].SetPortName(com.Com);
                                mDevices[com.Id].Connect();
                            }
                            mUpdateCom = false;
                        }
                    }
                    // Connect is called on every driver on every pass, outside the lock, not just
                    // after a rebuild.
                    foreach (KeyValuePair<int, Com> device in mDevices)
                        device.Value.Connect();
                }
                catch (Exception) { }
                try
                {
                    // Shutdown happens here, after a full pass. The thread disconnects every
                    // driver and then clears mIsRun, which is the flag CoreManager.Stop polls.
                    if (mToStop)
                    {
                        clearDevice();
                        mIsRun = false;
                    }
                }
                catch (Exception) { }
                Thread.Sleep(1000);
            }
        }

        private static void clearDevice()
        {
            foreach (KeyValuePair<int, Com> device in mDevices)
                device.Value.DisConnect();
        }

        public static OutInput GetIo(int id)
        {
            lock (mLock)
            {
                // An unknown id throws KeyNotFoundException. A driver of another type gives null
                // instead of throwing.
                return mDevices[id] as OutInput;
            }
        }

        public static SignalCollecter GetSignal(int id)
        {
            lock (mLock)
            {
                return mDevices[id] as SignalCollecter;
            }
        }

        public static V20 GetVfd(int id)
        {
            lock (mLock)
            {
                return mDevices[id] as V20;
            }
        }

        public static void Start()
        {
            // Prevents a second worker thread while one is still marked as running.
            if (mIsRun) return;
            mIsRun = true;
            mToStop = false;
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

        public static void UpdateCom()
        {
            // The rebuild runs on the thread's next pass, within about a second, and disconnects
            // every current driver first.
            mUpdateCom = true;
        }
    }
}
