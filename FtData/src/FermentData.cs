/*
 * Reads and writes fermenter rows in the ferment table, always listing them by No. Deleting is
 * split in two: CanDel scans partitions for references, and ToDelete removes the row without
 * checking.
 */
using System;
using System.Collections.Generic;
using FtData.Models;

namespace FtData
{
    /// <summary>
    /// 发酵罐管理
    /// </summary>
    public class FermentData: DataBase
    {
        /// <summary>
        /// 查询发酵罐列表数据
        /// </summary>
        /// <returns></returns>
        public static List<FermentModel> GetList()
        {
            return GetDb().Queryable<FermentModel>().OrderBy("No").ToList();
        }
        /// <summary>
        /// 发酵罐编号是否存在
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="no">编号</param>
        /// <returns>true/false</returns>
        public static bool IsNoExist(int id, int no)
        {
            // Rows with the given id are excluded, so an edited fermenter does not clash with its
            // own number. For id 5 and no 3, the result is true only if another row already holds
            // No 3.
            return GetDb().Queryable<FermentModel>().Where(t => t.Id != id).Where(t => t.No == no).Count() > 0;
        }
        /// <summary>
        /// 增加发酵罐
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static int ToAdd(FermentModel data)
        {
            return GetDb().Insertable(data).ExecuteReturnIdentity();
        }
        /// <summary>
        /// 编辑发酵罐
        /// </summary>
        /// <param name="data">数据</param>
        public static void ToEdit(FermentModel data)
        {
            GetDb().Updateable(data).ExecuteCommand();
        }
        /// <summary>
        /// 删除发酵罐
        /// </summary>
        /// <param name="id">ID</param>
        public static void ToDelete(int id)
        {
            GetDb().Deleteable<FermentModel>().Where(t => t.Id == id).ExecuteCommand();
        }
        /// <summary>
        /// 判断发酵罐是否可以删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CanDel(int id)
        {
            // 不能再分区里面使用
            var list = PartitionData.GetList();
            // PartitionData.GetList deserializes each partition's Ferments JSON into FermentList,
            // so this check sees the stored ids. The loop stops at the first partition that lists
            // id.
            bool canDel = true;
            foreach (var item in list)
            {
                if (item.FermentList.Contains(id))
                {
                    canDel = false;
                    break;
                }
            }
            return canDel;
        }
    }
}
