/*
 * Stores application settings as key/value text rows in the config table, one row per key. Init
 * seeds every known key with a default on a fresh database, AddOne inserts a key only when it is
 * missing, UpdateValue rewrites a value by key, and GetOne reads one back as a string. DataManager
 * calls Init once after the tables are created, then relies on AddOne and UpdateValue during
 * upgrades.
 */
using System.Collections.Generic;
using FtData.Models;

namespace FtData
{
    /// <summary>
    /// 配置数据
    /// </summary>
    public class ConfigData: DataBase
    {
        /// <summary>
        /// 数据库当前版本
        /// </summary>
        public const string DB_VERSION = "DB_VERSION";
        public const string REGISTER_INFO = "REGISTER_INFO";
        public const string REGISTER_KEY = "REGISTER_KEY";
        /// <summary>
        /// 演示模式
        /// </summary>
        public const string DEMO_MODE = "DEMO_MODE";
        /// <summary>
        /// 演示参数
        /// </summary>
        public const string DEMO_PARAMS = "DEMO_PARAMS";
        public const string WATER_GAP = "WATER_GAP";
        public const string FEED_CLOSE_DELAY = "FEED_CLOSE_DELAY";
        public const string START_FEED_RESET = "START_FEED_RESET";
        /// <summary>
        /// 初始化基本数据
        /// </summary>
        public static void Init()
        {
            var db = GetDb();
            // All defaults go into one batch insert. Because Key is the primary key, this must run
            // only against an empty config table, or the insert collides with existing rows.
            var list = new List<ConfigModel>();
            // DB_VERSION starts at the current VERSION_NO. On a fresh database the Upgrade that
            // follows therefore sees old 6 equal to VERSION_NO 6 and runs no migration step.
            list.Add(new ConfigModel()
            {
                Key = DB_VERSION,
                Value = DataManager.VERSION_NO.ToString(),
            });
            list.Add(new ConfigModel()
            {
                Key = REGISTER_INFO,
                Value = "",
            });
            list.Add(new ConfigModel()
            {
                Key = REGISTER_KEY,
                Value = "",
            });
            list.Add(new ConfigModel()
            {
                Key = DEMO_MODE,
                Value = false.ToString(),
            });
            list.Add(new ConfigModel()
            {
                Key = DEMO_PARAMS,
                Value = "",
            });
            list.Add(new ConfigModel()
            {
                Key = WATER_GAP,
                Value = "30",
            });
            list.Add(new ConfigModel()
            {
                Key = FEED_CLOSE_DELAY,
                Value = "1",
            });
            list.Add(new ConfigModel()
            {
                Key = START_FEED_RESET,
                Value = true.ToString(),
            });
            db.Insertable(list).ExecuteCommand();
        }
        /// <summary>
        /// 查询设置数据
        /// </summary>
        /// <param name="key">键名</param>
        /// <returns></returns>
        public static string GetOne(string key)
        {
            // The key must already exist. AddOne's null check shows First gives null when no row
            // matches, and the result is used here without a check.
            return GetDb().Queryable<ConfigModel>().Where(it => it.Key == key).First().Value.ToString();
        }
        /// <summary>
        /// 增加字段
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="def">默认值</param>
        public static void AddOne(string key, string def)
        {
            var db = GetDb();
            // Looking the key up first makes repeated calls harmless. An existing value is kept
            // even if it differs from def.
            var mode = db.Queryable<ConfigModel>().Where(it => it.Key == key).First();
            if (mode == null)
            {
                db.Insertable(new ConfigModel()
                {
                    Key = key,
                    Value = def,
                }).ExecuteCommand();
            }
        }
        /// <summary>
        /// 更新一个字段
        /// </summary>
        /// <param name="key">键名</param>
        /// <param name="value">值</param>
        public static void UpdateValue(string key, object value)
        {
            // Updates by primary key, so the row for key must exist. If it does not, no row
            // changes and nothing is inserted.
            var data = new ConfigModel()
            {
                Key = key,
                Value = value.ToString(),
            };
            //按主键更新 
            GetDb().Updateable(data).ExecuteCommand();
        }
    }
}
