using Newtonsoft.Json;
using SqlSugar;
using System.Collections.Generic;

namespace FtData.Models
{
    /// <summary>
    /// 分区模型
    /// </summary>
    [SugarTable("partition")]
    public class PartitionModel
    {
        /// <summary>
        /// Lists start empty so serialization and Contains checks work before ToObject runs.
        /// </summary>
        public PartitionModel()
        {
            TroughList = new List<TroughInfo>();
            FermentList = new List<int>();
        }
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
        /// 料槽数量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int Num { get; set; }
        /// <summary>
        /// 料槽数据
        /// </summary>
        [JsonIgnore]
	    [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Troughs { get; set; }
        /// <summary>
        /// 发酵罐ID集合
        /// </summary>
        [JsonIgnore]
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Ferments { get; set; }
        /// <summary>
        /// 发酵罐ID
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int FermentId { get; set; }

        /// <summary>
        /// 料槽列表
        /// </summary>
        [SugarColumn(IsIgnore = true, ColumnDescription = "料槽列表")]
        public List<TroughInfo> TroughList { get; set; }
        /// <summary>
        /// 发酵罐列表
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public List<int> FermentList { get; set; }
        /// <summary>
        /// 是否选中状态
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Call after loading; null or empty columns leave the lists as they are, which is empty on
        /// a new object.
        /// </summary>
        public void ToObject()
        {
            if(!string.IsNullOrEmpty(Troughs))
            {
                TroughList = JsonConvert.DeserializeObject<List<TroughInfo>>(Troughs);
            }
            if (!string.IsNullOrEmpty(Ferments))
            {
                FermentList = JsonConvert.DeserializeObject<List<int>>(Ferments);
            }
        }
        /// <summary>
        /// Call before insert or update; empty lists are written as "[]".
        /// </summary>
        public void ToData()
        {            
            Troughs = JsonConvert.SerializeObject(TroughList);
            Ferments = JsonConvert.SerializeObject(FermentList);
        }
    }

    /// <summary>
    /// 料槽信息
    /// </summary>
    public class TroughInfo
    {
        /// <summary>
        /// 料槽编号
        /// </summary>
        public int No { get; set; }
        /// <summary>
        /// 设备地址
        /// </summary>
        public int Addr { get; set; }
        /// <summary>
        /// 喂料阀开
        /// </summary>
        public int FeedOpen { get; set; }
        /// <summary>
        /// 喂料阀关
        /// </summary>
        public int FeedClose { get; set; }
        /// <summary>
        /// 注水阀开泵转
        /// </summary>
        public int WaterOpen { get; set; }
        /// <summary>
        /// 注水阀关泵停
        /// </summary>
        public int WaterClose { get; set; }
        /// <summary>
        /// 水位，秒
        /// </summary>
        public int WaterLevel { get; set; }
        /// <summary>
        /// 料位，秒
        /// </summary>
        public int FeedLevel { get; set; }
        /// <summary>
        /// 喂料试时间 单位秒
        /// </summary>
        public int FeedSeconds { get; set; }
        /// <summary>
        /// 控制投料
        /// </summary>
        public bool CtrlFeed { get; set; }
        /// <summary>
        /// 控制投水
        /// </summary>
        public bool CtrlWater { get; set; }
        /// <summary>
        /// 是否选中状态
        /// </summary>
        [JsonIgnore]
        public  bool IsSelected { get; set; }
    }
}
