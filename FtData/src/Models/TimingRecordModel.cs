/*
 * Maps one executed timing operation to the timing_record table. It keeps the scheduled StartTime
 * and EndTime beside the actual Start and End text. Ext holds a JSON snapshot of the partition,
 * and Partition is its in-memory form, not stored as a column.
 */
using Newtonsoft.Json;
using SqlSugar;

namespace FtData.Models
{
    /// <summary>
    /// 定时操作记录模型
    /// </summary>
    [SugarTable("timing_record")]
    public class TimingRecordModel
    {
        /// <summary>
        /// 标识
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int StartTime { get; set; }
        /// <summary>
        /// 操作类型，0投料，1投水
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int Operation { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int EndTime { get; set; }
        /// <summary>
        /// 实际开始时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Start { get; set; }
        /// <summary>
        /// 实际结束时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string End { get; set; }
        /// <summary>
        /// 额外数据
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Ext { get; set; }
        /// <summary>
        /// 分区数据
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public PartitionModel Partition { get; set; }

        /// <summary>
        /// Rebuilds Partition from Ext. The JSON carries TroughList and FermentList directly, since
        /// Troughs and Ferments are excluded from JSON serialization.
        /// </summary>
        public void ToObject()
        {
            Partition = JsonConvert.DeserializeObject<PartitionModel>(Ext);
        }
    }
}
