/*
 * Stores partitions, whose trough and fermenter lists live as JSON text columns. Reads call
 * ToObject to turn the text into lists. Writes call ToData first, so the edited lists reach the
 * Troughs and Ferments columns. CanDel blocks deletion while timing rows refer to the partition.
 */
using System;
using System.Collections.Generic;
using FtData.Models;

namespace FtData
{
    /// <summary>
    /// 分区数据
    /// </summary>
    public class PartitionData: DataBase
    {
        /// <summary>
        /// 查询分区列表
        /// </summary>
        /// <returns></returns>
        public static List<PartitionModel> GetList()
        {
            var list = GetDb().Queryable<PartitionModel>().OrderBy("No").ToList();
            foreach (var item in list)
            {
                // Fills the list properties, which the table mapping ignores, from the stored JSON
                // text.
                item.ToObject();
            }
            return list;
        }
        /// <summary>
        /// 分区编号是否存在
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="no">编号</param>
        /// <returns>true/false</returns>
        public static bool IsNoExist(int id, int no)
        {
            return GetDb().Queryable<PartitionModel>().Where(t => t.Id != id).Where(t => t.No == no).Count() > 0;
        }
        /// <summary>
        /// 增加分区
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static int ToAdd(PartitionModel data)
        {
            var db = GetDb();
            // TroughList and FermentList are ignored by the table mapping. They must be serialized
            // into Troughs and Ferments before the insert, or they would not be saved.
            data.ToData();
            return db.Insertable(data).ExecuteReturnIdentity();
        }
        /// <summary>
        /// 编辑分区
        /// </summary>
        /// <param name="data">数据</param>
        public static void ToEdit(PartitionModel data)
        {
            var db = GetDb();
            // Same serialization as in ToAdd; the whole row is then updated by Id.
            data.ToData();
            db.Updateable(data).ExecuteCommand();
        }
        /// <summary>
        /// 删除分区
        /// </summary>
        /// <param name="id">ID</param>
        public static void ToDelete(int id)
        {
            // Removes the row without checking references. CanDel is the separate check for timing
            // rows that use this partition.
            GetDb().Deleteable<PartitionModel>().Where(t => t.Id == id).ExecuteCommand();
        }
        /// <summary>
        /// 判断分区是否可以删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CanDel(int id)
        {
            var db = GetDb();
            // 定时任务引用的分区不能删除
            return db.Queryable<TimingModel>().Where(t => t.PartitionId == id).Count() == 0;
        }
    }
}
