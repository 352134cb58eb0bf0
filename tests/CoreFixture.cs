using Devices;
using FtCore;
using FtData;
using FtData.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Trough.Tests
{
    /// <summary>
    /// One core start for the process: a temp database whose ports point at three device lines
    /// (I/O board, signal collector, drive), with the zones and tanks the core tests use.
    /// </summary>
    public class CoreFixture : IDisposable
    {
        public const int NODE_SHAKE = 20;
        public const int NODE_STOP = 21;
        public const int NODE_TIMING = 22;
        public const int NODE_WATER = 23;
        public const int NODE_RESET = 40;
        public const int TANK_ADDR = 10;
        public const int TRIP_ADDR = 11;
        public const int WATER_TANK_ADDR = 12;
        public const int VFD_ADDR = 1;
        public const int PRESSURE_ADDR = 5;
        public const int FLOW_ADDR = 6;

        public readonly DeviceLine Io = new DeviceLine();
        public readonly DeviceLine Signal = new DeviceLine();
        public readonly DeviceLine Vfd = new DeviceLine();
        public int IoId, SignalId, VfdId;
        public int TankId, TripId, WaterTankId;
        public int FeedZoneId, WaterZoneId;

        public CoreFixture()
        {
            TempDatabase.Use();
            CoreManager.Init();
            IoId = ComData.ToAdd(new ComModel { No = 1, Kind = ComData.KIND_CTRL, Com = Io.PortName });
            SignalId = ComData.ToAdd(new ComModel { No = 2, Kind = ComData.KIND_SIGNAL, Com = Signal.PortName });
            VfdId = ComData.ToAdd(new ComModel { No = 3, Kind = ComData.KIND_SUB, Com = Vfd.PortName });

            TankId = FermentData.ToAdd(new FermentModel { No = 1, ComId = IoId, Addr = TANK_ADDR, OutNum = 1, OutTime = 1, PumpNum = 2, SubId = VfdId, VfdAddr = VFD_ADDR, VfdSpeed = 25 });
            TripId = FermentData.ToAdd(new FermentModel { No = 2, ComId = IoId, Addr = TRIP_ADDR, OutNum = 3, OutTime = 0, PumpNum = 4, SignalId = SignalId, PressureAddr = PRESSURE_ADDR, PressureValue = 1, FlowAddr = FLOW_ADDR, FlowValue = 0, AbnormalTime = 1 });
            WaterTankId = FermentData.ToAdd(new FermentModel { No = 3, ComId = IoId, Addr = WATER_TANK_ADDR, OutNum = 5, OutTime = 0, PumpNum = 6 });

            AddZone(1, NODE_SHAKE, 0);
            AddZone(2, NODE_STOP, 0);
            FeedZoneId = AddZone(3, NODE_TIMING, 0);
            WaterZoneId = AddZone(4, NODE_WATER, WaterTankId);
            AddZone(5, NODE_RESET, 0);

            // Outputs left on before the start, and a node that does not answer yet.
            Io[NODE_SHAKE].Coils[4] = true;
            Io[NODE_RESET].Silent = true;

            CoreManager.Start();
        }

        /// <summary>
        /// A zone of one trough: FeedOpen 1, FeedClose 2, WaterOpen 3, WaterClose 4, FeedLevel
        /// input 1, WaterLevel input 2, two seconds of gate travel, feed and water control on.
        /// </summary>
        private int AddZone(int no, int addr, int fermentId)
        {
            var zone = new PartitionModel { No = no, ComId = IoId, Num = 1, FermentId = fermentId };
            zone.TroughList.Add(new TroughInfo
            {
                No = 1, Addr = addr, FeedOpen = 1, FeedClose = 2, WaterOpen = 3, WaterClose = 4,
                FeedLevel = 1, WaterLevel = 2, FeedSeconds = 2, CtrlFeed = true, CtrlWater = true
            });
            return PartitionData.ToAdd(zone);
        }

        public static void WaitUntil(Func<bool> condition, double seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "condition not met in time");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Output num (1-based) as the I/O board holds it.
        /// </summary>
        public bool Output(int addr, int num)
        {
            return Io[addr].Coils[num - 1];
        }

        public void Dispose()
        {
            CoreManager.Stop();
            Io.Dispose();
            Signal.Dispose();
            Vfd.Dispose();
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
