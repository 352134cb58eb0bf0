/*
 * Builds one NodeTask poller per I/O port from the stored partitions and tanks. It registers every
 * module address they use and counts how many troughs or tanks share each address. UpdateNode
 * stops and discards all pollers before it rebuilds and starts new ones. Stop halts the pollers
 * and closes all outputs on each node still in service. The lookups give the other managers each
 * node's fault and stop state.
 */
using FtData;
using FtData.Models;
using PriteZo;
using System.Collections.Generic;

namespace FtCore
{
    public class NodeManager
    {
        public static Dictionary<int, NodeTask> mTask = new Dictionary<int, NodeTask>();

        public static void UpdateNode()
        {
            // Old pollers are only flagged to stop and finish their current pass on their own.
            foreach (KeyValuePair<int, NodeTask> task in mTask)
                task.Value.Stop();
            mTask.Clear();
            List<PartitionModel> partitions = PartitionData.GetList();
            List<FermentModel> ferments = FermentData.GetList();
            foreach (PartitionModel partitionModel in partitions)
            {
                if (!mTask.ContainsKey(partitionModel.ComId))
                    mTask[partitionModel.ComId] = new NodeTask()
                    {
                        ComId = partitionModel.ComId
                    };
                foreach (TroughInfo troughInfo in partitionModel.TroughList)
                {
                    if (!mTask[partitionModel.ComId].Nodes.ContainsKey(troughInfo.Addr))
                        mTask[partitionModel.ComId].Nodes[troughInfo.Addr] = new NodeTask.NodeInfo();
                    // Example: two troughs at address 4 on port 1 and one tank at address 4 on
                    // port 1 give that node a UseCount of 3.
                    ++mTask[partitionModel.ComId].Nodes[troughInfo.Addr].UseCount;
                }
            }
            foreach (FermentModel fermentModel in ferments)
            {
                if (!mTask.ContainsKey(fermentModel.ComId))
                    mTask[fermentModel.ComId] = new NodeTask()
                    {
                        ComId = fermentModel.ComId
                    };
                if (!mTask[fermentModel.ComId].Nodes.ContainsKey(fermentModel.Addr))
                    mTask[fermentModel.ComId].Nodes[fermentModel.Addr] = new NodeTask.NodeInfo();
                ++mTask[fermentModel.ComId].Nodes[fermentModel.Addr].UseCount;
            }
            foreach (KeyValuePair<int, NodeTask> task in mTask)
                task.Value.Start();
        }

        public static void Stop()
        {
            foreach (KeyValuePair<int, NodeTask> task in mTask)
            {
                task.Value.Stop();
                OutInput io = DeviceManager.GetIo(task.Value.ComId);
                foreach (KeyValuePair<int, NodeTask.NodeInfo> node in task.Value.Nodes)
                {
                    // Nodes stopped after repeated failures are skipped. Nodes still in service
                    // get all their outputs closed.
                    if (!node.Value.IsStop)
                        io.CloseAllNum(node.Key);
                }
            }
        }

        public static bool IsFault(int comId, int addr)
        {
            // A node that has not passed its first close-all counts as faulted. An unknown port or
            // address throws KeyNotFoundException.
            if (mTask[comId].Nodes[addr].IsShake)
                return mTask[comId].Nodes[addr].FaultCount > 0;
            return true;
        }

        public static void StartNode(int comId, int addr)
        {
            // Clears the fault count and the stop flag so the poller resumes. IsShake is kept, so
            // the node goes straight to regular queries.
            mTask[comId].Nodes[addr].FaultCount = 0;
            mTask[comId].Nodes[addr].IsStop = false;
        }

        public static NodeTask.NodeInfo GetNode(int comId, int addr)
        {
            return mTask[comId].Nodes[addr];
        }
    }
}
