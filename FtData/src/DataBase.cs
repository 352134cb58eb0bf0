using SqlSugar;

namespace FtData
{
    /// <summary>
    /// 管理基类
    /// </summary>
    public class DataBase
    {       
        /// <summary>
        /// 获取sqlsugar客户端
        /// </summary>
        /// <returns></returns>
        protected static SqlSugarClient GetDb()
        {
            // Each call hands back a new client from DataManager.
            return DataManager.GetDb();          
        }
    }
}
