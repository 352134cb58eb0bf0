using System;
using System.Collections.Generic;
using FtData.Models;

namespace FtData
{
    /// <summary>
    /// 串口管理
    /// </summary>
    public class ComData: DataBase
    {
        /// <summary>
        /// 控制版数据
        /// </summary>
        public const int KIND_CTRL = 0;
        /// <summary>
        /// 信号输入板
        /// </summary>
        public const int KIND_SIGNAL = 1;
        /// <summary>
        /// 底盘控制版
        /// </summary>
        public const int KIND_SUB = 2;
        /// <summary>
        /// 查询串口列表数据
        /// </summary>
        /// <param name="kind">类型，小于0时查询全部</param>
        /// <returns></returns>
        public static List<ComModel> GetList(int kind = -1)
        {           
            // Sorted by No so callers get ports in number order; Kind is applied afterwards only
            // when a filter was asked for.
            var q = GetDb().Queryable<ComModel>().OrderBy("No");
            // Any negative kind, the default -1 included, skips the filter and returns every kind.
            if (kind >= 0)
            {
                q = q.Where(t => t.Kind == kind);
            }
            return q.ToList();
        }
        /// <summary>
        /// 编号是否存在
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="no">编号</param>
        /// <returns>true/false</returns>
        public static bool IsNoExist(int id, int no)
        {
            // Excluding the row's own Id lets an edit keep its current No; pass an Id no row uses,
            // such as 0, when checking a new port.
            return GetDb().Queryable<ComModel>().Where(t => t.Id != id).Where(t => t.No == no).Count() > 0;
        }
        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static int ToAdd(ComModel data)
        {
            // Returns the identity SQLite assigned, so the caller can learn the new row's Id.
            return GetDb().Insertable(data).ExecuteReturnIdentity();
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="data">数据</param>
        public static void ToEdit(ComModel data)
        {
            // Updates by the primary key, so data.Id must be the Id of an existing row.
            GetDb().Updateable(data).ExecuteCommand();
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">ID</param>
        public static void ToDelete(int id)
        {
            GetDb().Deleteable<ComModel>().Where(t => t.Id == id).ExecuteCommand();
        }
        /// <summary>
        /// 判断是否可以删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CanDel(int id)
        {
            // A port is still in use while any fermentation tank or feeding zone points at it
            // through ComId.
            var db = GetDb();
            // 发酵罐串口
            var fermentCount = db.Queryable<FermentModel>().Where(t => t.ComId == id).Count();
            // 分区串口
            var partitionCount = db.Queryable<PartitionModel>().Where(t => t.ComId == id).Count();

            // Only ports referenced by neither table may be deleted; custom switches and tank
            // SubId are not counted here.
            if (fermentCount + partitionCount == 0)
            {
                return true;
            }
            return false;
        }
    }
}
