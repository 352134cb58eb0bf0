using SqlSugar;

namespace FtData.Models
{
    /// <summary>
    /// 发酵罐模型
    /// </summary>
    [SugarTable("ferment")]
    public class FermentModel
    {
        /// <summary>
        /// 标识
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int No { get; set; }
        /// <summary>
        /// 串口
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int ComId { get; set; }
        /// <summary>
        /// 设备地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int Addr { get; set; }
        /// <summary>
        /// 出料口数量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int OutNum { get; set; }
        /// <summary>
        /// 排料时间，秒
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int OutTime { get; set; }
        /// <summary>
        /// 泵数量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int PumpNum { get; set; }
        /// <summary>
        /// 自定义名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string CustomName { get; set; }
        /// <summary>
        /// 底盘串口
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int SubId { get; set; }
        /// <summary>
        /// 变频器地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int VfdAddr { get; set; }
        /// <summary>
        /// 变频器速度 0-100
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int VfdSpeed { get; set; }
        /// <summary>
        /// 非标准信号，自定义开关地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int SignalId { get; set; }
        /// <summary>
        /// 压力信号地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int PressureAddr { get; set; }
        /// <summary>
        /// 压力预警值
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double PressureValue { get; set; }
        /// <summary>
        /// 流量信号地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int FlowAddr { get; set; }
        /// <summary>
        /// 流量预警值
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double FlowValue { get; set; }
        /// <summary>
        /// 异常阀值，秒
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double AbnormalTime { get; set; }
        /// <summary>
        /// 是否选中状态
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public  bool IsSelected { get; set; }
    }
}
