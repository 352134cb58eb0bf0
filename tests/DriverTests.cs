/*
 * Drives each device driver against a simulated line that answers on the same port. Each test
 * checks what the driver wrote into the per-address registers, coils and inputs, and what it reads
 * back after the test changes them directly. Every test opens its driver through Connect, and the
 * line is torn down in Dispose, so each test starts from fresh register state. Switch outputs and
 * inputs are numbered from 1 in driver calls and indexed from 0 in the line's arrays.
 */
using Devices;
using PriteZo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Trough.Tests
{
    public class DriverTests : IDisposable
    {
        /// <summary>
        /// Indexing the line by a device address gives that address's registers, coils and inputs;
        /// xUnit builds a new test-class instance, and so a new line, for every test.
        /// </summary>
        private readonly DeviceLine mLine = new DeviceLine();

        /// <summary>
        /// Sets the simulated line's port name before connecting, and fails the test at once if the
        /// connection did not come up.
        /// </summary>
        private T Connect<T>() where T : Com, new()
        {
            var device = new T();
            device.SetPortName(mLine.PortName);
            device.Connect();
            Assert.True(device.IsConnect);
            return device;
        }

        public void Dispose()
        {
            mLine.Dispose();
        }

        [Fact]
        public void ZsSwitchesOutputsAndReadsThemBack()
        {
            var zs = Connect<Zs>();

            // Output 3 maps to holding register index 2, which the driver sets to 1 to switch it
            // on.
            Assert.True(zs.OpenNum(1, 3));
            Assert.Equal(1, mLine[1].HoldingRegisters[2]);
            // The coil is changed behind the driver's back, so GetNumStatus reports the last
            // QueryNum result; coil index 4 is output 5.
            mLine[1].Coils[4] = true;
            Assert.True(zs.QueryNum(1));
            Assert.True(zs.GetNumStatus(1, 3));
            Assert.True(zs.GetNumStatus(1, 5));
            Assert.True(zs.CloseNum(1, 3));
            Assert.True(zs.QueryNum(1));
            Assert.False(zs.GetNumStatus(1, 3));

            Assert.True(zs.OpenAllNum(1));
            Assert.True(mLine[1].Coils.Take(48).All(c => c));
            Assert.True(zs.CloseAllNum(1));
            Assert.True(zs.QueryNum(1));
            // After CloseAllNum and a fresh query, none of the 48 outputs may read as on.
            Assert.DoesNotContain(Enumerable.Range(1, 48), n => zs.GetNumStatus(1, n));
            Assert.False(zs.IsFault(1));
        }

        [Fact]
        public void ZsQueryInputUnpacksThreeWords()
        {
            var zs = Connect<Zs>();
            // Three 16-bit words hold 48 inputs, lowest bit first: bit 0 of word 50 is input 1,
            // bit 2 of word 51 is 16 + 2 + 1 = 19, and bit 15 of word 52 is 32 + 15 + 1 = 48.
            mLine[2].InputRegisters[50] = 0x0001;
            mLine[2].InputRegisters[51] = 0x0004;
            mLine[2].InputRegisters[52] = 0x8000;

            Assert.True(zs.QueryInput(2));

            var on = Enumerable.Range(1, 48).Where(n => zs.GetInputStatus(2, n));
            Assert.Equal(new[] { 1, 19, 48 }, on);
        }

        [Fact]
        public void XwSwitchesAndReadsCoils()
        {
            var xw = Connect<Xw>();

            Assert.True(xw.OpenNum(4, 5));
            Assert.True(mLine[4].Coils[4]);
            Assert.True(xw.OpenAllNum(4));
            // This driver covers 36 outputs, all held as coils.
            Assert.True(mLine[4].Coils.Take(36).All(c => c));
            Assert.True(xw.CloseAllNum(4));
            Assert.DoesNotContain(mLine[4].Coils.Take(36), c => c);

            mLine[4].Coils[1] = true;
            mLine[4].Inputs[7] = true;
            Assert.True(xw.QueryNum(4));
            Assert.True(xw.QueryInput(4));
            Assert.True(xw.GetNumStatus(4, 2));
            Assert.False(xw.GetNumStatus(4, 5));
            Assert.True(xw.GetInputStatus(4, 8));

            Assert.True(xw.OpenNum(3, 1));
            // With address 4 silent, CloseAll reports failure, yet the output opened at address 3
            // is still found closed.
            mLine[4].Silent = true;
            Assert.False(xw.CloseAll());
            Assert.False(mLine[3].Coils[0]);
        }

        private static void SetFloat(ushort[] registers, int at, float value)
        {
            // Stores the float's IEEE bits high word first; 1.5f has the bits 0x3FC00000, giving
            // 0x3FC0 then 0x0000.
            uint bits = (uint)BitConverter.SingleToInt32Bits(value);
            registers[at] = (ushort)(bits >> 16);
            registers[at + 1] = (ushort)bits;
        }

        [Fact]
        public void SignalCollecterConvertsPressureAndDecodesFlow()
        {
            var signal = Connect<SignalCollecter>();
            ushort[] pressure = mLine[5].InputRegisters;
            // Register 3 holds the decimal places and register 4 the raw reading: 12345 with 2
            // places gives 123.45 in data[1], data[0] is expected to be a thousandth of that, and
            // register 2 comes through as data[2].
            pressure[2] = 1;
            pressure[3] = 2;
            pressure[4] = 12345;

            Assert.True(signal.GetPressure(5));
            var data = signal.StatusDict[5].Data;
            Assert.Equal(0, signal.StatusDict[5].State);
            Assert.Equal(123.45, data[1], 6);
            Assert.Equal(0.12345, data[0], 6);
            Assert.Equal(1, data[2]);

            ushort[] flow = mLine[6].InputRegisters;
            SetFloat(flow, 4112, 1.5f);
            SetFloat(flow, 4114, -2.25f);
            // The whole part of the total is a 32-bit count, high word first, here 100; the float
            // at 4122 adds its fraction, so data[3] is 100.25.
            flow[4120] = 0;
            flow[4121] = 100;
            SetFloat(flow, 4122, 0.25f);
            // High word 1 and low word 0 make 1 × 65536 in data[4], which pins the word order.
            flow[4124] = 1;
            flow[4125] = 0;
            flow[4128] = 2;
            flow[4129] = 1;

            Assert.True(signal.GetFlow(6));
            data = signal.StatusDict[6].Data;
            Assert.Equal(1.5, data[0]);
            Assert.Equal(-2.25, data[1]);
            Assert.Equal(100.25, data[3]);
            Assert.Equal(65536, data[4]);
            Assert.Equal(2, data[5]);
            Assert.Equal(1, data[6]);
        }

        [Fact]
        public void V20RunsBrakesAndReadsItsError()
        {
            var vfd = Connect<V20>();
            var written = mLine[7].Written;

            Assert.True(vfd.SpeedRun(7, 25));
            // The first run writes two values each to registers 99 and 100; speed 25 becomes 8192,
            // and speed 50 becomes 16384, the same ratio.
            Assert.Equal(new[] { 1150, 0, 1151, 8192 }, written.Select(w => (int)w.Value));
            Assert.Equal(new[] { 99, 100, 99, 100 }, written.Select(w => w.Key));
            Assert.Equal(25, vfd.GetSpeed(7));
            written.Clear();
            // While the drive is already running, only the second pair is written.
            Assert.True(vfd.SpeedRun(7, 50));
            Assert.Equal(new[] { 1151, 16384 }, written.Select(w => (int)w.Value));

            written.Clear();
            Assert.True(vfd.InertiaBrake(7));
            Assert.Equal(new[] { 1148, 0 }, written.Select(w => (int)w.Value));
            Assert.Equal(0, vfd.GetSpeed(7));

            Assert.True(vfd.GetError(7));
            Assert.False(vfd.IsError(7));
            Assert.False(vfd.IsFault(7));
            // A nonzero register 53 shows as a drive error through IsError, while IsFault stays
            // false.
            mLine[7].HoldingRegisters[53] = 1;
            Assert.True(vfd.GetError(7));
            Assert.True(vfd.IsError(7));
            Assert.False(vfd.IsFault(7));
            mLine[7].HoldingRegisters[53] = 0;
            Assert.True(vfd.GetError(7));
            Assert.False(vfd.IsError(7));

            written.Clear();
            // After braking, a new run starts again with the first pair, beginning with 1150.
            Assert.True(vfd.SpeedRun(7, 25));
            Assert.Equal(1150, written[0].Value);
        }

        [Fact]
        public void SilentAddressCountsATimeoutAndFaults()
        {
            var zs = Connect<Zs>();
            var signal = new SignalCollecter();
            signal.SetPortName(mLine.PortName);
            mLine[8].Silent = true;

            // A silent address makes the call fail, marks that address faulted and counts one
            // timeout; the next successful call clears the fault.
            Assert.False(zs.OpenNum(8, 1));
            Assert.True(zs.IsFault(8));
            Assert.Equal(1, zs.TimeoutError);
            mLine[8].Silent = false;
            Assert.True(zs.OpenNum(8, 1));
            Assert.False(zs.IsFault(8));

            // Before Connect the signal driver records STATE_COM; once connected, silence gives
            // STATE_TIMEOUT instead.
            Assert.False(signal.GetPressure(9));
            Assert.Equal(SignalCollecter.SignalStatus.STATE_COM, signal.StatusDict[9].State);
            signal.Connect();
            mLine[9].Silent = true;
            Assert.False(signal.GetPressure(9));
            Assert.Equal(SignalCollecter.SignalStatus.STATE_TIMEOUT, signal.StatusDict[9].State);
            mLine[9].Silent = false;
            // Closing the other driver on the same port does not stop this one from reading.
            zs.DisConnect();
            Assert.True(signal.GetPressure(9));
        }
    }
}
