using SqlSugar;

namespace FtData.Models
{
    /// <summary>
    /// 定时模型
    /// </summary>
    [SugarTable("timing")]
    public class TimingModel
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
        /// 结束时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int EndTime { get; set; }
        /// <summary>
        /// 操作类型，0投料，1投水
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int Operation { get; set; }
        /// <summary>
        /// 分区ID
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int PartitionId { get; set; }
        /// <summary>
        /// 开关
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int On { get; set; }
    }
}
