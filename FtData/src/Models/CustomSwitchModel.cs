/*
 * Maps a user-defined switch to the custom_switch table. Id is assigned by the database on insert,
 * and Name is limited to 50 characters.
 */
using SqlSugar;

namespace FtData.Models
{
    /// <summary>
    /// 自定义开关
    /// </summary>
    [SugarTable("custom_switch")]
    public class CustomSwitchModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        [SugarColumn(IsNullable = true)]
        public int ComId { get; set; }
        [SugarColumn(IsNullable = true)]
        public int Addr { get; set; }
        [SugarColumn(IsNullable = true)]
        public int Num { get; set; }
        [SugarColumn(IsNullable = true, Length = 50)]
        public string Name { get; set; }
    }
}
