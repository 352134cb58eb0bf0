using SqlSugar;
using System;

namespace FtData.Models
{
    /// <summary>
    /// 日志模型
    /// </summary>
    [SugarTable("log")]
    public class LogModel
    {
        /// <summary>
        /// 标识
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// 文本
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Text { get; set; }
        /// <summary>
        /// 额外数据
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Ext { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime Created { get; set; }
    }
}
