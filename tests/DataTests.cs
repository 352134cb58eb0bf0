/*
 * Tests of the FtData layer, each against a fresh temp database that InitDatabase fills. They
 * cover the defaults of a new file, the upgrade of a version-one file, the checks that a number is
 * not already taken and that a row can be deleted, the round trip of zone lists, filtering ports
 * by kind, and paging.
 */
using FtData;
using FtData.Models;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Trough.Tests
{
    public class DataTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts on its own freshly
        /// initialised database.
        /// </summary>
        public DataTests()
        {
            TempDatabase.Use();
            DataManager.InitDatabase();
        }

        [Fact]
        public void NewFileGetsConfigDefaults()
        {
            Assert.Equal("6", ConfigData.GetOne(ConfigData.DB_VERSION));
            Assert.Equal("False", ConfigData.GetOne(ConfigData.DEMO_MODE));
            Assert.Equal("30", ConfigData.GetOne(ConfigData.WATER_GAP));
            Assert.Equal("1", ConfigData.GetOne(ConfigData.FEED_CLOSE_DELAY));
            Assert.Equal("True", ConfigData.GetOne(ConfigData.START_FEED_RESET));
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_INFO));
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_KEY));
        }

        [Fact]
        public void VersionOneFileIsUpgraded()
        {
            // This switches to another file, which has to be empty for the CREATE TABLE statements
            // below to succeed.
            string file = TempDatabase.Use();
            using (var conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // A version-one layout: config has no DB_VERSION, and timing stores StartTime and
                // Run where newer files store EndTime.
                cmd.CommandText =
                    "CREATE TABLE config (Key TEXT PRIMARY KEY, Value text);" +
                    "INSERT INTO config VALUES ('REGISTER_INFO', 'info'), ('REGISTER_KEY', ''), ('WATER_GAP', '45');" +
                    "CREATE TABLE timing (Id INTEGER PRIMARY KEY AUTOINCREMENT, StartTime INTEGER, Run INTEGER, Operation INTEGER, PartitionId INTEGER, \"On\" INTEGER);" +
                    "INSERT INTO timing (StartTime, Run, Operation, PartitionId, \"On\") VALUES (480, 30, 0, 1, 1);" +
                    "CREATE TABLE timing_record (Id INTEGER PRIMARY KEY AUTOINCREMENT, StartTime INTEGER, Run INTEGER, Operation INTEGER, Start TEXT, \"End\" TEXT, Ext text);" +
                    "INSERT INTO timing_record (StartTime, Run, Operation, Start, \"End\", Ext) VALUES (480, 30, 0, '', '', '{}');";
                cmd.ExecuteNonQuery();
            }

            DataManager.InitDatabase();

            Assert.Equal("6", ConfigData.GetOne(ConfigData.DB_VERSION));
            Assert.Equal("1", ConfigData.GetOne(ConfigData.FEED_CLOSE_DELAY));
            // An upgraded file gets False here, while a new file gets True.
            Assert.Equal("False", ConfigData.GetOne(ConfigData.START_FEED_RESET));
            Assert.Equal("False", ConfigData.GetOne(ConfigData.DEMO_MODE));
            Assert.Equal("", ConfigData.GetOne(ConfigData.DEMO_PARAMS));
            // Values that were already in the file are kept.
            Assert.Equal("45", ConfigData.GetOne(ConfigData.WATER_GAP));
            Assert.Equal("info", ConfigData.GetOne(ConfigData.REGISTER_INFO));
            // EndTime is derived as StartTime plus Run: 480 + 30 = 510.
            Assert.Equal(510, TimingData.GetList().Single().EndTime);
            TimingRecordData.GetPage(1, 10, out int count);
            // The old timing_record rows are not carried over, so the count is 0.
            Assert.Equal(0, count);
        }

        [Fact]
        public void IsNoExistLeavesOutTheRowsOwnId()
        {
            int com = ComData.ToAdd(new ComModel { No = 1, Kind = 0, Com = "COM1" });
            int ferment = FermentData.ToAdd(new FermentModel { No = 2 });
            int zone = PartitionData.ToAdd(new PartitionModel { No = 3 });

            Assert.False(ComData.IsNoExist(com, 1));
            // IsNoExist is true when a row other than the given id already uses the number; id 0
            // matches no row, so the number 1 taken by com counts as in use.
            Assert.True(ComData.IsNoExist(0, 1));
            Assert.False(FermentData.IsNoExist(ferment, 2));
            Assert.True(FermentData.IsNoExist(0, 2));
            Assert.False(PartitionData.IsNoExist(zone, 3));
            Assert.True(PartitionData.IsNoExist(0, 3));
        }

        [Fact]
        public void CanDelRefusesReferencedRows()
        {
            int usedCom = ComData.ToAdd(new ComModel { No = 1, Kind = 0, Com = "COM1" });
            int tankCom = ComData.ToAdd(new ComModel { No = 2, Kind = 0, Com = "COM2" });
            int freeCom = ComData.ToAdd(new ComModel { No = 3, Kind = 0, Com = "COM3" });
            int usedTank = FermentData.ToAdd(new FermentModel { No = 1, ComId = tankCom });
            int freeTank = FermentData.ToAdd(new FermentModel { No = 2 });
            int zone = PartitionData.ToAdd(new PartitionModel { No = 1, ComId = usedCom, FermentList = new List<int> { usedTank } });
            int freeZone = PartitionData.ToAdd(new PartitionModel { No = 2 });
            TimingData.ToAdd(new TimingModel { StartTime = 60, EndTime = 90, PartitionId = zone });

            // usedCom is referenced by the zone, tankCom by a tank, usedTank by the zone's
            // FermentList, and the zone by a timing row; only the rows nobody refers to can be
            // deleted.
            Assert.False(ComData.CanDel(usedCom));
            Assert.False(ComData.CanDel(tankCom));
            Assert.True(ComData.CanDel(freeCom));
            Assert.False(FermentData.CanDel(usedTank));
            Assert.True(FermentData.CanDel(freeTank));
            Assert.False(PartitionData.CanDel(zone));
            Assert.True(PartitionData.CanDel(freeZone));
        }

        [Fact]
        public void ZoneListsComeBackAfterAddAndEdit()
        {
            var zone = new PartitionModel { No = 1, ComId = 2, Num = 1, FermentList = new List<int> { 5 } };
            zone.TroughList.Add(new TroughInfo { No = 1, Addr = 3, FeedOpen = 1, FeedClose = 2, FeedSeconds = 4, CtrlFeed = true });
            zone.Id = PartitionData.ToAdd(zone);

            var loaded = PartitionData.GetList().Single();
            Assert.Equal(3, loaded.TroughList.Single().Addr);
            Assert.True(loaded.TroughList.Single().CtrlFeed);
            // The trough and tank-id lists come back intact after the add.
            Assert.Equal(new List<int> { 5 }, loaded.FermentList);

            loaded.TroughList.Add(new TroughInfo { No = 2, Addr = 4, WaterOpen = 5 });
            loaded.FermentList.Add(6);
            PartitionData.ToEdit(loaded);

            var edited = PartitionData.GetList().Single();
            // After ToEdit both lists keep their order, including the added entries.
            Assert.Equal(new[] { 3, 4 }, edited.TroughList.Select(t => t.Addr));
            Assert.Equal(new List<int> { 5, 6 }, edited.FermentList);
        }

        [Fact]
        public void ComListFiltersByKindAndSortsByNo()
        {
            ComData.ToAdd(new ComModel { No = 3, Kind = 0, Com = "COM3" });
            ComData.ToAdd(new ComModel { No = 1, Kind = 1, Com = "COM1" });
            ComData.ToAdd(new ComModel { No = 2, Kind = 0, Com = "COM2" });

            // With no kind given, every port is listed, sorted by No and not by insertion order.
            Assert.Equal(new[] { 1, 2, 3 }, ComData.GetList().Select(c => c.No));
            // KIND_CTRL matches the Kind 0 rows and KIND_SIGNAL the Kind 1 row.
            Assert.Equal(new[] { "COM2", "COM3" }, ComData.GetList(ComData.KIND_CTRL).Select(c => c.Com));
            Assert.Equal(new[] { "COM1" }, ComData.GetList(ComData.KIND_SIGNAL).Select(c => c.Com));
        }

        [Fact]
        public void PagesComeNewestFirstWithTheTotal()
        {
            for (int i = 1; i <= 5; i++)
            {
                LogData.Add("log" + i);
                TimingRecordData.ToAdd(new TimingModel { StartTime = i, EndTime = i + 1 }, DateTime.Now, new PartitionModel { No = i });
            }

            var logs = LogData.GetPage(1, 2, out int logCount);
            // The total counts all rows, not just the rows on the page.
            Assert.Equal(5, logCount);
            Assert.Equal(new[] { "log5", "log4" }, logs.Select(l => l.Text));
            // Page 3 of size 2 holds only row five counting from the newest, which is the oldest
            // entry, log1.
            Assert.Equal(new[] { "log1" }, LogData.GetPage(3, 2, out logCount).Select(l => l.Text));

            var records = TimingRecordData.GetPage(2, 2, out int recordCount);
            Assert.Equal(5, recordCount);
            // Page 2 of the records is the third and fourth newest, which are zones 3 and 2.
            Assert.Equal(new[] { 3, 2 }, records.Select(r => r.Partition.No));
        }

        [Fact]
        public void AddOneKeepsAnExistingValue()
        {
            ConfigData.UpdateValue(ConfigData.WATER_GAP, "12");
            // AddOne only inserts a missing key, so the 12 stays and only NEW_KEY is created.
            ConfigData.AddOne(ConfigData.WATER_GAP, "30");
            ConfigData.AddOne("NEW_KEY", "x");

            Assert.Equal("12", ConfigData.GetOne(ConfigData.WATER_GAP));
            Assert.Equal("x", ConfigData.GetOne("NEW_KEY"));
        }
    }
}
