using FtData.Models;
using System.Collections.Generic;
using System.Linq;

namespace FtData
{
    /// <summary>
    /// 自定义开关
    /// </summary>
    public class CustomSwitchData: DataBase
    {
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <returns></returns>
        public static List<CustomSwitchModel> GetList()
        {
            // Returns every switch in database order, with no sorting.
            return GetDb().Queryable<CustomSwitchModel>().ToList();
        }
        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="model">数据</param>
        /// <returns></returns>
        public static void ToAdd(CustomSwitchModel model)
        {
            GetDb().Insertable(model).ExecuteCommand();
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="model">数据</param>
        public static void ToEdit(CustomSwitchModel model)
        {
            // Updates by the primary key, so model.Id must be an existing row.
            GetDb().Updateable(model).ExecuteCommand();
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">ID</param>
        public static void ToDelete(int id)
        {
            // Deleting an Id that no row has changes nothing.
            GetDb().Deleteable<CustomSwitchModel>().Where(it => it.Id == id).ExecuteCommand();
        }
    }
}
