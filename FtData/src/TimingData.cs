using System.Collections.Generic;
using FtData.Models;

namespace FtData
{
    /// <summary>
    /// 定时数据
    /// </summary>
    public class TimingData: DataBase
    {
        /// <summary>
        /// 喂养操作
        /// </summary>
        public const int OPERATION_FEED = 0;
        /// <summary>
        /// 投水操作
        /// </summary>
        public const int OPERATION_WATER = 1;
        /// <summary>
        /// 查询定时列表
        /// </summary>
        /// <returns></returns>
        public static List<TimingModel> GetList()
        {
            // Sorted by start time, covering every zone and operation.
            return GetDb().Queryable<TimingModel>().OrderBy("StartTime").ToList();
        }
        /// <summary>
        /// 查询分区定时
        /// </summary>
        /// <param name="partition"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static List<TimingModel> GetListByPartition(int partition, int operation)
        {
            // No sort is applied, so order is whatever SQLite returns.
            return GetDb().Queryable<TimingModel>()
                .Where(t => t.PartitionId == partition && t.Operation == operation)
                .ToList();
        }
        /// <summary>
        /// 增加定时
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static int ToAdd(TimingModel data)
        {
            // Returns the new schedule's identity Id.
            return GetDb().Insertable(data).ExecuteReturnIdentity();
        }
        /// <summary>
        /// 编辑定时
        /// </summary>
        /// <param name="data">数据</param>
        public static void ToEdit(TimingModel data)
        {
            // Updates by the primary key; data.Id must exist.
            GetDb().Updateable(data).ExecuteCommand();
        }
        /// <summary>
        /// 删除定时
        /// </summary>
        /// <param name="id">ID</param>
        public static void ToDelete(int id)
        {
            GetDb().Deleteable<TimingModel>().Where(t => t.Id == id).ExecuteCommand();
        }
    }
}
