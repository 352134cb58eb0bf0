/*
 * Polls every module address on one I/O port from its own thread, with a pass every 200 ms. A node
 * must first accept a close-all-outputs command, and after that its inputs are queried every
 * second and its output states every five seconds. Each failed command raises the node's fault
 * count and each success resets it. Once the count passes FAULT_NUM the node is marked stopped and
 * is not polled again until NodeManager.StartNode. Polling waits while the trough or tank manager
 * is writing to the same port.
 */
using PriteZo;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FtCore
{
    public class NodeTask
    {
        /// <summary>
        /// Example: six failures in a row take the count to 6, which exceeds 5 and stops the node.
        /// </summary>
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
                    foreach (KeyValuePair<int, NodeInfo> node in mNodes)
                    {
                        if (!mIsRun)
                            break;
                        if (!node.Value.IsStop)
                        {
                            // Waits without a limit while either manager holds a write on this
                            // port, so queries do not run in the middle of their output commands.
                            while (TroughManager.IsLocked(ComId) || FermentManager.IsLocked(ComId))
                                Thread.Sleep(200);
                            if (!node.Value.IsShake)
                            {
                                // While the module is disconnected no command is sent and the
                                // count is unchanged, so the node stays unaccepted and
                                // NodeManager.IsFault reports it faulted.
                                if (outInput.IsConnect)
                                {
                                    // The first command closes every output, so each node starts
                                    // with its outputs off.
                                    if (outInput.CloseAllNum(node.Key))
                                    {
                                        node.Value.IsShake = true;
                                        node.Value.FaultCount = 0;
                                    }
                                    else
                                        ++node.Value.FaultCount;
                                }
                            }
                            else
                            {
                                // Inputs are queried every INPUT_GAP ms and output state every
                                // NUM_GAP ms. A success on either query resets the fault count.
                                if (node.Value.InputTime.AddMilliseconds(INPUT_GAP) < DateTime.Now)
                                {
                                    if (outInput.IsConnect)
                                    {
                                        if (outInput.QueryInput(node.Key))
                                        {
                                            node.Value.FaultCount = 0;
                                        }
                                        else
                                        {
                                            ++node.Value.FaultCount;
                                        }
                                    }
                                    // The time is stamped even when disconnected, so the next
                                    // attempt waits a full interval. Both stamps start at
                                    // DateTime.MinValue, so the first queries run on the first
                                    // pass after the handshake.
                                    node.Value.InputTime = DateTime.Now;
                                }
                                if (node.Value.NumTime.AddMilliseconds(NUM_GAP) < DateTime.Now)
                                {
                                    if (outInput.IsConnect)
                                    {
                                        if (outInput.QueryNum(node.Key))
                                        {
                                            node.Value.FaultCount = 0;
                                        }
                                        else
                                        {
                                            ++node.Value.FaultCount;
                                        }
                                    }
                                    node.Value.NumTime = DateTime.Now;
                                }
                            }
                        }
                        // This is checked for every node, including nodes that are already
                        // stopped.
                        if (node.Value.FaultCount > FAULT_NUM)
                            node.Value.IsStop = true;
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
            // Returns at once. The thread leaves its loop after the current pass.
            mIsRun = false;
        }
    }
}
