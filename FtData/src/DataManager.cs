/*
 * Owns the SQLite database file beside the executable. InitDatabase creates any missing tables,
 * seeds defaults when the file is new, then runs Upgrade to bring older data up to VERSION_NO.
 * GetDb is the factory for the clients the data classes use through DataBase.
 */
using FtData.Models;
using SqlSugar;
using System;

namespace FtData
{
    /// <summary>
    /// 数据库操作
    /// </summary>
    public class DataManager
    {
        public static string Filename =  AppDomain.CurrentDomain.BaseDirectory + "ft.db";
        public static string ConnectString = "Data Source = " + Filename + "; Version=3;";
        /// <summary>
        /// 当前数据库版本
        /// </summary>
        public const int VERSION_NO = 6;

        /// <summary>
        /// 检查和创建数据库
        /// 如果创建数据库，初始化一些数据
        /// </summary>
        public static void InitDatabase()
        {
            // Existence is recorded before InitTables, because opening the database and creating
            // tables produces the file. After that the check could no longer tell a new database
            // from an old one.
            bool exist = true;
            if (!System.IO.File.Exists(Filename))
            {
                exist = false;
            }
            var db = new SqlSugarClient(new ConnectionConfig()
                {
                    ConnectionString = ConnectString,
                    DbType = DbType.Sqlite,
                    IsAutoCloseConnection = true,
                    InitKeyType = InitKeyType.Attribute
                });
            db.CodeFirst.InitTables(new Type[]
            {
                typeof(ConfigModel),
                typeof(ComModel),
                typeof(FermentModel),
                typeof(PartitionModel),
                typeof(TimingModel),
                typeof(LogModel),
                typeof(TimingRecordModel),
                typeof(CustomSwitchModel)
            });
            // Only a new file gets seeded. An existing one keeps its settings and relies on
            // Upgrade to add any missing keys.
            if(!exist)
            {
                ConfigData.Init();
            }
            Upgrade();
        }
        public static void Upgrade()
        {
            var db = GetDb();
            var data = db.Queryable<ConfigModel>().Where(it => it.Key == ConfigData.DB_VERSION).First();
            // A database with no version row is treated as version 1. That row is written so the
            // final UpdateValue has a row to update.
            int old = 1;
            if (data == null)
            {
                ConfigData.AddOne(ConfigData.DB_VERSION, old.ToString());
            }
            else
            {
                old = int.Parse(data.Value.ToString());
            }
            // Each step runs when the stored version is below its number. A database at version 3
            // runs the steps for 4, 5 and 6 in order, then stores 6.
            if(old < 2)
            {
                ConfigData.AddOne(ConfigData.FEED_CLOSE_DELAY, "1");
            }
            if(old < 3)
            {
                // 清空批次数据重置
                db.Deleteable<TimingRecordModel>().Where(t => t.Id > 0).ExecuteCommand();
            }
            if (old < 4)
            {
                ConfigData.AddOne(ConfigData.START_FEED_RESET, false.ToString());
            }
            if (old < 5)
            {
                ConfigData.AddOne(ConfigData.DEMO_MODE, false.ToString());
                ConfigData.AddOne(ConfigData.DEMO_PARAMS, "");
            }
            // EndTime is filled from the existing StartTime and Run columns with raw SQL, in both
            // tables.
            if(old < 6)
            {
                // 更新新的EndTime字段
                db.Ado.ExecuteCommand("update timing set EndTime = StartTime+Run;");
                db.Ado.ExecuteCommand("update timing_record set EndTime = StartTime+Run;");
            }
            if(old != VERSION_NO)
            {
                // 更新数据库版本
                ConfigData.UpdateValue(ConfigData.DB_VERSION, VERSION_NO.ToString());
            }
        }
        /// <summary>
        /// 获取sqlsugar客户端
        /// </summary>
        /// <returns></returns>
        public static SqlSugarClient GetDb()
        {
            return new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = ConnectString,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true
            });
        }
    }
}
