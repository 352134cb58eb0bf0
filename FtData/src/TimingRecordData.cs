/*
 * Records each executed timing run with a snapshot of its partition. It pages through the records
 * newest first and turns each stored snapshot back into a PartitionModel.
 */
using System;
using System.Collections.Generic;
using FtData.Models;
using Newtonsoft.Json;
using SqlSugar;

namespace FtData
{
    /// <summary>
    /// 定时操作记录数据
    /// </summary>
    public class TimingRecordData: DataBase
    {
        /// <summary>
        /// 查询操作记录列表
        /// </summary>
        /// <returns></returns>
        public static List<TimingRecordModel> GetPage(int page, int size, out int count)
        {
            count = 0;
            var list = GetDb().Queryable<TimingRecordModel>()
                .OrderBy(t => t.Id, OrderByType.Desc)
                .ToPageList(page, size, ref count);
            foreach (var item in list)
            {
                // Without this step, Partition stays unset, because it is not a stored column.
                item.ToObject();
            }
            return list;
        }
        
        /// <summary>
        /// 增加操作记录
        /// </summary>
        /// <param name="data">数据</param>
        public static void ToAdd(TimingModel data, DateTime start, PartitionModel ext)
        {
            // End is taken at the moment of the call, while start comes from the caller; both are
            // written as year-month-day hour:minute:second text. The whole partition is serialized
            // into Ext, so the record keeps its state at run time.
            GetDb().Insertable(new TimingRecordModel()
            {                
                Operation = data.Operation,
                StartTime = data.StartTime,
                EndTime = data.EndTime,
                Start = start.ToString("yyyy-MM-dd HH:mm:ss"),
                End = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Ext = JsonConvert.SerializeObject(ext),
            }).ExecuteCommand();
        }
    }
}
