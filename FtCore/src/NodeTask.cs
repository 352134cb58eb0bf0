using PriteZo;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FtCore
{
    /// <summary>
    /// Polls the I/O modules on one port from its own thread. A node becomes usable once an
    /// all-outputs-off command succeeds, and is stopped after more than FAULT_NUM failures in a
    /// row.
    /// </summary>
    public class NodeTask
    {
        public const int FAULT_NUM = 5;
        public const int INPUT_GAP = 1000;
        public const int NUM_GAP = 5000;
        private Dictionary<int, NodeInfo> mNodes = new Dictionary<int, NodeInfo>();
        private Thread mThread;
        private bool mIsRun;

        public class NodeInfo
        {
            public bool IsShake { get; set; }

            public int UseCount { get; set; }

            public int FaultCount { get; set; }

            public bool IsStop { get; set; }

            public DateTime InputTime { get; set; }

            public DateTime NumTime { get; set; }
        }

        private void task()
        {
            while (mIsRun)
            {
                try
                {
                    OutInput outInput = DeviceManager.GetIo(ComId);
                    foreach (KeyValuePair<int, NodeInfo> mNode in mNodes)
                    {
                        if (!mIsRun)
                            break;
                        if (!mNode.Value.IsStop)
                        {
                            // Waits while a manager is writing outputs on this port, so polls do
                            // not interleave with those writes.
                            while (TroughManager.IsLocked(ComId) || FermentManager.IsLocked(ComId))
                                Thread.Sleep(200);
                            if (!mNode.Value.IsShake)
                            {
                                if (outInput.IsConnect)
                                {
                                    // The first contact switches all outputs off, so a module
                                    // starts from a known state before anything drives it.
                                    if (outInput.CloseAllNum(mNode.Key))
                                    {
                                        mNode.Value.IsShake = true;
                                        mNode.Value.FaultCount = 0;
                                    }
                                    else
                                        ++mNode.Value.FaultCount;
                                }
                            }
                            else
                            {
                                // Inputs are queried every 1 s (INPUT_GAP) and output state every
                                // 5 s (NUM_GAP). A success on either query resets the fault count.
                                if (mNode.Value.InputTime.AddMilliseconds(1000.0) < DateTime.Now)
                                {
                                    if (outInput.IsConnect)
                                    {
                                        if (outInput.QueryInput(mNode.Key))
                                        {
                                            mNode.Value.FaultCount = 0;
                                        }
                                        else
                                        {
                                            ++mNode.Value.FaultCount;
                                        }
                                    }
                                    mNode.Value.InputTime = DateTime.Now;
                                }
                                if (mNode.Value.NumTime.AddMilliseconds(5000.0) < DateTime.Now)
                                {
                                    if (outInput.IsConnect)
                                    {
                                        if (outInput.QueryNum(mNode.Key))
                                        {
                                            mNode.Value.FaultCount = 0;
                                        }
                                        else
                                        {
                                            ++mNode.Value.FaultCount;
                                        }
                                    }
                                    mNode.Value.NumTime = DateTime.Now;
                                }
                            }
                        }
                        // Six failures with no success between them stop the node. A stopped node
                        // is no longer polled until NodeManager.StartNode clears it.
                        if (mNode.Value.FaultCount > 5)
                            mNode.Value.IsStop = true;
                    }
                }
                catch (Exception) { }
                Thread.Sleep(200);
            }
        }

        public Dictionary<int, NodeInfo> Nodes
        {
            get
            {
                return mNodes;
            }
        }

        public int ComId { get; set; }

        public void Start()
        {
            if (mIsRun)
                return;
            mIsRun = true;
            mThread = new Thread(new ThreadStart(task));
            mThread.Start();
        }

        public void Stop()
        {
            mIsRun = false;
        }
    }
}
