/*
 * Maps one setting to a config row. Key is the primary key, so each key has one row, and updates
 * target that row.
 */
using SqlSugar;

namespace FtData.Models
{
    /// <summary>
    /// 配置模型
    /// </summary>
    [SugarTable("config")]
    public class ConfigModel
    {
        [SugarColumn(IsPrimaryKey = true, ColumnDescription = "配置键")]
        public string  Key { get; set; }
        [SugarColumn(ColumnDescription = "配置值", IsNullable = true, ColumnDataType = "text")]
        public string  Value { get; set; }
    }
}
