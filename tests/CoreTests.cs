/*
 * Integration tests that run against the one CoreFixture that xUnit shares across the "Core"
 * collection: a core started over a temp database, with simulated I/O, signal and drive lines.
 * Each test changes the simulated devices (coils, input registers, a silent node) or calls a
 * manager, then polls with WaitUntil until outputs or manager state show the effect. Because the
 * core keeps running between tests, state carries over, such as NetManager.IsKey, register values
 * and added rows. For that reason tests set IsKey themselves and remove the tanks and schedules
 * they add, followed by an Update call. Timing checks use Stopwatch windows around the gate and
 * tank delays.
 */
using FtCore;
using FtData;
using FtData.Models;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Trough.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another on the same fixture instance, so none of
    /// them runs in parallel with another on the shared core.
    /// </summary>
    [Collection("Core")]
    public class CoreTests
    {
        private readonly CoreFixture mCore;

        public CoreTests(CoreFixture core)
        {
            mCore = core;
        }

        [Fact]
        public void PortsConnectAndFirstContactSwitchesOutputsOff()
        {
            CoreFixture.WaitUntil(() => !NodeManager.IsFault(mCore.IoId, CoreFixture.NODE_SHAKE));

            Assert.True(DeviceManager.GetIo(mCore.IoId).IsConnect);
            Assert.True(DeviceManager.GetSignal(mCore.SignalId).IsConnect);
            Assert.True(DeviceManager.GetVfd(mCore.VfdId).IsConnect);
            // Output 5 is coil index 4, which the fixture switched on before the start; it must be
            // off once the node has answered.
            Assert.False(mCore.Output(CoreFixture.NODE_SHAKE, 5));
        }

        [Fact]
        public void SilentNodeIsStoppedAndStartNodeRunsItAgain()
        {
            // Waiting for a healthy node first means the fault checked below can only come from
            // the silencing that follows.
            CoreFixture.WaitUntil(() => !NodeManager.IsFault(mCore.IoId, CoreFixture.NODE_STOP));

            mCore.Io[CoreFixture.NODE_STOP].Silent = true;
            // The node has to miss more than NodeTask.FAULT_NUM polls before it is stopped, so
            // this wait allows 20 seconds instead of the default 10.
            CoreFixture.WaitUntil(() => NodeManager.GetNode(mCore.IoId, CoreFixture.NODE_STOP).IsStop, 20);
            Assert.True(NodeManager.GetNode(mCore.IoId, CoreFixture.NODE_STOP).FaultCount > NodeTask.FAULT_NUM);
            Assert.True(NodeManager.IsFault(mCore.IoId, CoreFixture.NODE_STOP));
            // Zone No 2, trough No 1 is the trough the fixture placed on NODE_STOP, so the node
            // fault must show as a trough fault.
            Assert.True(TroughManager.IsFault(2, 1));

            mCore.Io[CoreFixture.NODE_STOP].Silent = false;
            // Answering again is not enough, because a stopped node stays stopped until StartNode
            // is called.
            NodeManager.StartNode(mCore.IoId, CoreFixture.NODE_STOP);
            CoreFixture.WaitUntil(() => !TroughManager.IsFault(2, 1));
            Assert.False(NodeManager.GetNode(mCore.IoId, CoreFixture.NODE_STOP).IsStop);
        }

        [Fact]
        public void TankSequenceRunsOnlyWithTheKey()
        {
            // These match the OutNum 1 and PumpNum 2 the fixture gave the tank at TANK_ADDR.
            int out1 = 1, pump = 2;
            var written = mCore.Vfd[CoreFixture.VFD_ADDR].Written;
            // Without the key a started tank must switch nothing; the one-second sleep gives the
            // core time to act if it wrongly did.
            NetManager.IsKey = false;
            CoreFixture.WaitUntil(() => !FermentManager.IsFault(mCore.TankId));

            FermentManager.StartFerment(mCore.TankId);
            Thread.Sleep(1000);
            Assert.False(mCore.Output(CoreFixture.TANK_ADDR, out1));
            Assert.False(mCore.Output(CoreFixture.TANK_ADDR, pump));

            NetManager.IsKey = true;
            CoreFixture.WaitUntil(() => mCore.Output(CoreFixture.TANK_ADDR, out1));
            var opened = Stopwatch.StartNew();
            // The tank was added with OutTime 1, so the pump must come on after out1 and not with
            // it; the check allows 0.3 s of slack.
            Assert.False(mCore.Output(CoreFixture.TANK_ADDR, pump));
            CoreFixture.WaitUntil(() => mCore.Output(CoreFixture.TANK_ADDR, pump));
            Assert.True(opened.Elapsed.TotalSeconds > 0.7);
            // The drive must receive a write of 8192 to register 100.
            CoreFixture.WaitUntil(() => written.Any(w => w.Key == 100 && w.Value == 8192));

            FermentManager.StopFerment(mCore.TankId);
            // Stopping reverses the order: the pump goes off first while out1 is still on (checked
            // below), and out1 follows later.
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.TANK_ADDR, pump));
            Assert.Equal(1148, mCore.Vfd[CoreFixture.VFD_ADDR].HoldingRegisters[99]);
            Assert.True(mCore.Output(CoreFixture.TANK_ADDR, out1));
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.TANK_ADDR, out1));
            Assert.False(FermentManager.IsWork(mCore.TankId));
        }

        [Fact]
        public void PressureAboveItsLimitTripsTheTank()
        {
            // Writing into this array changes the registers that the simulated collector reports
            // at PRESSURE_ADDR.
            ushort[] pressure = mCore.Signal[CoreFixture.PRESSURE_ADDR].InputRegisters;
            NetManager.IsKey = true;
            CoreFixture.WaitUntil(() => !FermentManager.IsFault(mCore.TripId));
            FermentManager.StartFerment(mCore.TripId);
            CoreFixture.WaitUntil(() => mCore.Output(CoreFixture.TRIP_ADDR, 4));
            // The sleep runs past the tank's AbnormalTime of 1 while pressure is still within its
            // limit, so the tank must still be working.
            Thread.Sleep(1500);
            Assert.True(FermentManager.IsWork(mCore.TripId));

            // These register values must push the reading past the tank's PressureValue limit, so
            // the core drops pump output 4 and ends the run.
            pressure[3] = 0;
            pressure[4] = 5;
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.TRIP_ADDR, 4));
            Assert.False(FermentManager.IsWork(mCore.TripId));
        }

        [Fact]
        public void TanksWithAMissingPortHoldUpNoOtherTankSensorOrPort()
        {
            NetManager.IsKey = true;
            // Both extra tanks refer to port id 999, which no ComModel has: one as its drive and
            // one as its signal source. They use free outputs 7 to 10 on the tank module.
            int noDrive = FermentData.ToAdd(new FermentModel { No = 0, ComId = mCore.IoId, Addr = CoreFixture.TANK_ADDR, OutNum = 7, PumpNum = 8, SubId = 999, VfdAddr = 1, VfdSpeed = 25 });
            int noSignal = FermentData.ToAdd(new FermentModel { No = 0, ComId = mCore.IoId, Addr = CoreFixture.TANK_ADDR, OutNum = 9, PumpNum = 10, SignalId = 999, PressureAddr = 1 });
            // Both managers only see the new rows after Update.
            FermentManager.Update();
            SignalManager.Update();
            var status = DeviceManager.GetSignal(mCore.SignalId).StatusDict;
            mCore.Signal[CoreFixture.PRESSURE_ADDR].InputRegisters[3] = 1;
            mCore.Signal[CoreFixture.PRESSURE_ADDR].InputRegisters[4] = 3;
            // The collector must still be read while a tank points at a missing signal port.
            CoreFixture.WaitUntil(() => status.ContainsKey(CoreFixture.PRESSURE_ADDR) && status[CoreFixture.PRESSURE_ADDR].Data[1] == 0.3);

            // The start is repeated on every poll until IsWork reports true, in case one call does
            // not take.
            CoreFixture.WaitUntil(() =>
            {
                FermentManager.StartFerment(noDrive);
                return FermentManager.IsWork(noDrive);
            });
            CoreFixture.WaitUntil(() => mCore.Output(CoreFixture.TANK_ADDR, 8));
            FermentManager.StartFerment(mCore.WaterTankId);
            CoreFixture.WaitUntil(() => mCore.Output(CoreFixture.WATER_TANK_ADDR, 6));
            // The I/O port must not stay locked by the tank that has no drive.
            CoreFixture.WaitUntil(() => !FermentManager.IsLocked(mCore.IoId));

            // Cleanup for later tests: the water tank is stopped, the extra rows are deleted and
            // reloaded, and output 6 must drop.
            FermentManager.StopFerment(mCore.WaterTankId);
            FermentData.ToDelete(noDrive);
            FermentData.ToDelete(noSignal);
            FermentManager.Update();
            SignalManager.Update();
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.WATER_TANK_ADDR, 6));
        }

        [Fact]
        public void StoppingATankClosesItsPumpThoughATankOnAnotherModuleUsesTheSameNumber()
        {
            NetManager.IsKey = true;
            // This tank is on the WATER_TANK_ADDR module but uses the same pump number 2 as the
            // fixture tank on TANK_ADDR.
            int other = FermentData.ToAdd(new FermentModel { No = 4, ComId = mCore.IoId, Addr = CoreFixture.WATER_TANK_ADDR, PumpNum = 2 });
            FermentManager.Update();
            CoreFixture.WaitUntil(() =>
            {
                FermentManager.StartFerment(other);
                return FermentManager.IsWork(other);
            });
            FermentManager.StartFerment(mCore.TankId);
            CoreFixture.WaitUntil(() => mCore.Output(CoreFixture.TANK_ADDR, 2) && mCore.Output(CoreFixture.WATER_TANK_ADDR, 2));

            FermentManager.StopFerment(mCore.TankId);
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.TANK_ADDR, 2));
            // Stopping must clear pump 2 only on the stopped tank's own module.
            Assert.True(mCore.Output(CoreFixture.WATER_TANK_ADDR, 2));
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.TANK_ADDR, 1));
            FermentData.ToDelete(other);
            // Deleting the running tank and reloading must switch its pump off.
            FermentManager.Update();
            CoreFixture.WaitUntil(() => !mCore.Output(CoreFixture.WATER_TANK_ADDR, 2));
        }

        [Fact]
        public void CoreRunsAgainAfterAStop()
        {
            // The whole fixture relies on this restart, since later tests run on the same core.
            CoreManager.Stop();
            CoreManager.Start();
            Thread.Sleep(1500);

            Assert.True(DeviceManager.IsRun());
            Assert.True(FermentManager.IsRun());
            CoreFixture.WaitUntil(() => !NodeManager.IsFault(mCore.IoId, CoreFixture.NODE_SHAKE));
            Assert.True(DeviceManager.GetIo(mCore.IoId).IsConnect);
        }

        [Fact]
        public void SignalManagerFillsStatusDict()
        {
            mCore.Signal[CoreFixture.PRESSURE_ADDR].InputRegisters[3] = 1;
            var status = DeviceManager.GetSignal(mCore.SignalId).StatusDict;

            // Register 3 is set first so that both addresses have a value to report; the test then
            // waits for entries at both of them.
            CoreFixture.WaitUntil(() => status.ContainsKey(CoreFixture.PRESSURE_ADDR) && status.ContainsKey(CoreFixture.FLOW_ADDR));
            Assert.Equal(0, status[CoreFixture.FLOW_ADDR].State);
            // Each status entry carries seven values.
            Assert.Equal(7, status[CoreFixture.FLOW_ADDR].Data.Length);
            mCore.Signal[CoreFixture.PRESSURE_ADDR].InputRegisters[4] = 7;
            // With register 3 at 1, register 4 at 7 must read back as 0.7 in Data[1]; the other
            // tests expect 0.3 for 3.
            CoreFixture.WaitUntil(() => status[CoreFixture.PRESSURE_ADDR].Data[1] == 0.7);
        }

        [Fact]
        public void FeedGateOpensToItsSecondsAndShutsWithTheDelay()
        {
            int addr = CoreFixture.NODE_SHAKE;
            // The feed reset must finish before the test, otherwise the open request below would
            // queue behind it.
            CoreFixture.WaitUntil(() => !TroughManager.IsFeedInit(1, 1));
            CoreFixture.WaitUntil(() => !mCore.Output(addr, 2));

            TroughManager.OpenFeed(1, 1);
            // IsFeed is true as soon as OpenFeed returns, before the output changes.
            Assert.True(TroughManager.IsFeed(1, 1));
            CoreFixture.WaitUntil(() => mCore.Output(addr, 1));
            Assert.False(mCore.Output(addr, 2));
            var watch = Stopwatch.StartNew();
            CoreFixture.WaitUntil(() => !mCore.Output(addr, 1));
            // The window of 1.5 to 3 s fits the trough's FeedSeconds of 2.
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 3);
            // This compares to one decimal place, so any location from 1.95 to 2.05 passes.
            Assert.Equal(2, TroughManager.GetFeedLocation(1, 1), 1);

            TroughManager.CloseFeed(1, 1);
            CoreFixture.WaitUntil(() => mCore.Output(addr, 2));
            Assert.False(mCore.Output(addr, 1));
            watch.Restart();
            CoreFixture.WaitUntil(() => !mCore.Output(addr, 2));
            // Closing runs longer than opening. Two seconds of travel plus the FEED_CLOSE_DELAY of
            // 1 that DataTests finds in a new file gives about 3 s, inside 2.5 to 4.
            Assert.InRange(watch.Elapsed.TotalSeconds, 2.5, 4);
            Assert.Equal(0, TroughManager.GetFeedLocation(1, 1));
        }

        [Fact]
        public void TroughSwitchesWaterReadsLevelsAndFaults()
        {
            int addr = CoreFixture.NODE_SHAKE;
            TroughManager.OpenWater(1, 1);
            CoreFixture.WaitUntil(() => mCore.Output(addr, 3));
            Assert.False(mCore.Output(addr, 4));
            TroughManager.CloseWater(1, 1);
            CoreFixture.WaitUntil(() => mCore.Output(addr, 4));
            Assert.False(mCore.Output(addr, 3));
            Assert.False(TroughManager.IsWater(1, 1));

            // Register 50 holds the inputs as bits: 0x0002 is input 2 (WaterLevel), so only the
            // water level must read true, and 0x0001 is input 1 (FeedLevel).
            mCore.Io[addr].InputRegisters[50] = 0x0002;
            CoreFixture.WaitUntil(() => TroughManager.IsWaterLevel(1, 1));
            Assert.False(TroughManager.IsFeedLevel(1, 1));
            mCore.Io[addr].InputRegisters[50] = 0x0001;
            CoreFixture.WaitUntil(() => TroughManager.IsFeedLevel(1, 1));
            // Cleared so that later tests on NODE_SHAKE see no level.
            mCore.Io[addr].InputRegisters[50] = 0;

            Assert.False(TroughManager.IsFault(1, 1));
            // Zone 9 does not exist; these queries must return false and must not throw.
            Assert.False(TroughManager.IsFault(9, 1));
            Assert.False(TroughManager.IsWater(9, 1));
        }

        [Fact]
        public void GateResetWaitsForItsNodeThenDrivesItShut()
        {
            int addr = CoreFixture.NODE_RESET;
            // NODE_RESET has been silent since the fixture started, so its gate reset is still
            // pending.
            Assert.True(TroughManager.IsFeedInit(5, 1));
            TroughManager.OpenFeed(5, 1);
            // While the reset is pending, the open request must drive neither gate output.
            Assert.False(mCore.Output(addr, 2));

            mCore.Io[addr].Silent = false;
            NodeManager.StartNode(mCore.IoId, addr);
            // Once the node answers, the reset runs first and drives the close output.
            CoreFixture.WaitUntil(() => mCore.Output(addr, 2));
            var watch = Stopwatch.StartNew();
            Assert.False(mCore.Output(addr, 1));
            CoreFixture.WaitUntil(() => !TroughManager.IsFeedInit(5, 1));
            Assert.InRange(watch.Elapsed.TotalSeconds, 2.5, 4);
            // Only after the reset ends does the queued OpenFeed drive output 1.
            CoreFixture.WaitUntil(() => mCore.Output(addr, 1));
            Assert.False(mCore.Output(addr, 2));
            // The gate is closed again so that no later test finds it open.
            TroughManager.CloseFeed(5, 1);
        }

        private static TimingModel Schedule(int operation, int zoneId, int start, int end)
        {
            // Times are taken modulo 1440 minutes so that a window can run past midnight: at
            // 23:59, now = 1439 and now + 2 = 1441 becomes 1.
            var data = new TimingModel { Operation = operation, PartitionId = zoneId, StartTime = start % 1440, EndTime = end % 1440 };
            data.Id = TimingData.ToAdd(data);
            // TimingManager only sees the new row after Update.
            TimingManager.Update();
            return data;
        }

        private static int Minute()
        {
            // Gives minutes since midnight: at 13:05 this is 785.
            return DateTime.Now.Hour * 60 + DateTime.Now.Minute;
        }

        [Fact]
        public void FeedScheduleStartsAndEndsWithARecord()
        {
            TimingRecordData.GetPage(1, 1, out int before);
            // The first call clears any change left by earlier tests, so the later true and false
            // results come from this schedule alone.
            TimingManager.Pull("test");
            int now = Minute();
            var data = Schedule(TimingData.OPERATION_FEED, mCore.FeedZoneId, now, now + 2);

            CoreFixture.WaitUntil(() => TimingManager.GetWorkInfo(data.Id).IsWork);
            Assert.True(TroughManager.IsFeed(3, 1));
            Assert.Contains(TimingManager.Work, w => w.Data.Id == data.Id);
            Assert.True(TimingManager.Pull("test"));
            Assert.False(TimingManager.Pull("test"));

            // Feed level input 1 must stop the trough's feed while the schedule itself stays
            // active.
            mCore.Io[CoreFixture.NODE_TIMING].InputRegisters[50] = 0x0001;
            CoreFixture.WaitUntil(() => !TroughManager.IsFeed(3, 1));
            Assert.True(TimingManager.GetWorkInfo(data.Id).IsWork);

            // With EndTime equal to StartTime the window is empty, so after the reload the run
            // must end and write a record.
            data.EndTime = data.StartTime;
            TimingData.ToEdit(data);
            TimingManager.Update();
            CoreFixture.WaitUntil(() => !TimingManager.GetWorkInfo(data.Id).IsWork);
            Assert.True(TimingManager.Pull("test"));
            var records = TimingRecordData.GetPage(1, 1, out int after);
            Assert.Equal(before + 1, after);
            // Records come newest first, so this one belongs to zone No 3 from the fixture.
            Assert.Equal(3, records[0].Partition.No);
            TimingData.ToDelete(data.Id);
            TimingManager.Update();
        }

        [Fact]
        public void WaterRunPastMidnightStartsTheTankAndToEndStopsIt()
        {
            CoreFixture.WaitUntil(() => !FermentManager.IsFault(mCore.WaterTankId));
            int now = Minute();
            // The end lies before the start, so the window wraps past midnight. For example, now =
            // 600 gives 603 to 602, which covers every minute except 602.
            var data = Schedule(TimingData.OPERATION_WATER, mCore.WaterZoneId, now + 3, now + 2);

            CoreFixture.WaitUntil(() => TimingManager.GetWorkInfo(data.Id).IsWork);
            Assert.True(TroughManager.IsWater(4, 1));
            // The fixture gave the water zone the water tank, so a water run must also start that
            // tank.
            Assert.True(FermentManager.IsWork(mCore.WaterTankId));

            // ToEnd acts at once: the assertions after it are not polled.
            TimingManager.ToEnd(TimingManager.GetWorkInfo(data.Id));
            Assert.False(TimingManager.GetWorkInfo(data.Id).IsWork);
            Assert.False(TroughManager.IsWater(4, 1));
            Assert.False(FermentManager.IsWork(mCore.WaterTankId));
            Thread.Sleep(2000);
            // The time is still inside the window, yet the ended run must not start again.
            Assert.False(TimingManager.GetWorkInfo(data.Id).IsWork);
            TimingData.ToDelete(data.Id);
            TimingManager.Update();
        }

        [Fact]
        public void DemoSettingsSurviveInit()
        {
            CoreManager.DemoMode = true;
            CoreManager.DemoParams = new CoreManager.DemoParamsInfo { Ph = 6.5 };

            // DemoMode and DemoParams set in memory must survive Init.
            CoreManager.Init();

            Assert.True(CoreManager.DemoMode);
            Assert.Equal(6.5, CoreManager.DemoParams.Ph);
            // This is reset because every later test shares the same core.
            CoreManager.DemoMode = false;
        }

        [Fact]
        public void ClearRegisterEmptiesTheStoredRegistration()
        {
            ConfigData.UpdateValue(ConfigData.REGISTER_INFO, "{\"username\":\"u\",\"password\":\"p\"}");
            ConfigData.UpdateValue(ConfigData.REGISTER_KEY, "key");
            NetManager.IsRegister = true;

            NetManager.ClearRegister();

            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_INFO));
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_KEY));
            Assert.False(NetManager.IsRegister);
            // Clearing also drops IsKey, which is why the tank tests set it again themselves.
            Assert.False(NetManager.IsKey);
        }
    }
}
