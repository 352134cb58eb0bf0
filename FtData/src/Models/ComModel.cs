using SqlSugar;

namespace FtData.Models
{
    /// <summary>
    /// 串口模型
    /// </summary>
    [SugarTable("com")]
    public class ComModel
    {
        /// <summary>
        /// 标识
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int  Id { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int No { get; set; }
        /// <summary>
        /// 类型:0控制，1信号输入，2底盘控制
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int Kind { get; set; }
        /// <summary>
        /// 串口
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Com { get; set; }
    }
}
