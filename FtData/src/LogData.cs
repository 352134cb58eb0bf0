/*
 * Appends event log rows stamped with local time, and pages through them newest first by
 * descending Id.
 */
using FtData.Models;
using SqlSugar;
using System;
using System.Collections.Generic;

namespace FtData
{
    /// <summary>
    /// 日志数据
    /// </summary>
    public class LogData: DataBase
    {
        /// <summary>
        /// 增加一条事件记录
        /// </summary>
        /// <param name="text"></param>
        public static void Add(string text, string ext = "")
        {
            var data = new LogModel()
            {
                Text = text,
                Ext = ext,
                Created = DateTime.Now,
            };
            GetDb().Insertable(data).ExecuteCommand();
        }
        /// <summary>
        /// 查询列表数据
        /// </summary>
        /// <param name="page">页码</param>
        /// <param name="size">每页数量</param>
        /// <param name="count">出参，总数据量</param>
        /// <returns></returns>
        public static List<LogModel> GetPage(int page, int size, out int count)
        {
            // count is reset first, then ToPageList fills it with the total number of log rows,
            // not just the rows on this page.
            count = 0;
            return GetDb().Queryable<LogModel>().OrderBy(t => t.Id, OrderByType.Desc).ToPageList(page, size, ref count);
        }
    }
}
