// Stand-in for the serial devices the program drives (the Zs I/O board, the signal collector and
// the V20 drive): a socat pseudo-terminal pair whose far side answers Modbus RTU for any slave
// address from per-address tables. Not a model of the real hardware.
using Modbus.Device;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Devices
{
    /// <summary>
    /// The tables of one slave address.
    /// </summary>
    public class Slave
    {
        public const int ZS_OUTPUTS = 48;
        public const int ZS_ALL = 52;

        public bool[] Coils = new bool[65536];
        public bool[] Inputs = new bool[65536];
        public ushort[] HoldingRegisters = new ushort[65536];
        public ushort[] InputRegisters = new ushort[65536];

        /// <summary>
        /// Every holding register written, in order, as (register, value).
        /// </summary>
        public List<KeyValuePair<int, ushort>> Written = new List<KeyValuePair<int, ushort>>();

        /// <summary>
        /// True while this address gives no reply.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Holding registers 0..47 are the Zs outputs and read back as coils; register 52 switches
        /// all of them.
        /// </summary>
        internal void WriteRegister(int address, ushort value)
        {
            HoldingRegisters[address] = value;
            Written.Add(new KeyValuePair<int, ushort>(address, value));
            if (address < ZS_OUTPUTS)
            {
                Coils[address] = value != 0;
            }
            else if (address == ZS_ALL)
            {
                for (int i = 0; i < ZS_OUTPUTS; i++)
                {
                    HoldingRegisters[i] = value;
                    Coils[i] = value != 0;
                }
            }
        }
    }

    public class DeviceLine : IDisposable
    {
        private readonly Process mSocat;
        private readonly SerialPort mPort;
        private readonly Thread mThread;
        private readonly Dictionary<int, Slave> mSlaves = new Dictionary<int, Slave>();
        private volatile bool mRun = true;

        public DeviceLine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string driverLink = Path.Combine(dir, "driver");
            string deviceLink = Path.Combine(dir, "device");
            mSocat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + driverLink + " pty,raw,echo=0,link=" + deviceLink)
            {
                UseShellExecute = false
            });
            for (int i = 0; i < 100 && !(File.Exists(driverLink) && File.Exists(deviceLink)); i++)
            {
                Thread.Sleep(50);
            }
            PortName = new FileInfo(driverLink).ResolveLinkTarget(true).FullName;
            mPort = new SerialPort(new FileInfo(deviceLink).ResolveLinkTarget(true).FullName);
            mPort.ReadTimeout = 100;
            mPort.Open();
            mThread = new Thread(serve) { IsBackground = true };
            mThread.Start();
        }

        /// <summary>
        /// The path the driver opens.
        /// </summary>
        public string PortName { get; }

        public Slave this[int address]
        {
            get
            {
                lock (mSlaves)
                {
                    if (!mSlaves.ContainsKey(address))
                    {
                        mSlaves[address] = new Slave();
                    }
                    return mSlaves[address];
                }
            }
        }

        private void serve()
        {
            var buffer = new List<byte>();
            byte[] chunk = new byte[256];
            while (mRun)
            {
                try
                {
                    int n = mPort.Read(chunk, 0, chunk.Length);
                    for (int i = 0; i < n; i++)
                    {
                        buffer.Add(chunk[i]);
                    }
                }
                catch (TimeoutException)
                {
                    buffer.Clear();
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                int length;
                while ((length = frameLength(buffer)) > 0 && buffer.Count >= length)
                {
                    byte[] frame = buffer.GetRange(0, length).ToArray();
                    if (!Crc.Check(frame))
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    buffer.RemoveRange(0, length);
                    byte[] reply = answer(frame);
                    if (reply != null)
                    {
                        mPort.Write(reply, 0, reply.Length);
                    }
                }
                if (length < 0)
                {
                    buffer.Clear();
                }
            }
        }

        /// <summary>
        /// The request's length, 0 while too little is read to tell, -1 for an unknown function.
        /// </summary>
        private static int frameLength(List<byte> buffer)
        {
            if (buffer.Count < 2)
            {
                return 0;
            }
            if (buffer[1] >= 1 && buffer[1] <= 6)
            {
                return 8;
            }
            if (buffer[1] == 15 || buffer[1] == 16)
            {
                return buffer.Count < 7 ? 0 : 9 + buffer[6];
            }
            // An unknown function gets no reply and the buffer is discarded, whereas a Modbus
            // slave answers an unsupported function with an exception response.
            return -1;
        }

        private byte[] answer(byte[] frame)
        {
            Slave slave = this[frame[0]];
            if (slave.Silent)
            {
                return null;
            }
            int function = frame[1];
            int address = frame[2] << 8 | frame[3];
            int value = frame[4] << 8 | frame[5];
            var pdu = new List<byte> { frame[0], frame[1] };
            lock (slave)
            {
                // No address or quantity limits are checked here, unlike a Modbus slave, which
                // answers out-of-range requests with an exception response.
                switch (function)
                {
                    case 1:
                    case 2:
                        bool[] bits = function == 1 ? slave.Coils : slave.Inputs;
                        byte[] packed = new byte[(value + 7) / 8];
                        for (int i = 0; i < value; i++)
                        {
                            if (bits[address + i])
                            {
                                packed[i / 8] |= (byte)(1 << (i % 8));
                            }
                        }
                        pdu.Add((byte)packed.Length);
                        pdu.AddRange(packed);
                        break;
                    case 3:
                    case 4:
                        ushort[] words = function == 3 ? slave.HoldingRegisters : slave.InputRegisters;
                        pdu.Add((byte)(value * 2));
                        for (int i = 0; i < value; i++)
                        {
                            pdu.Add((byte)(words[address + i] >> 8));
                            pdu.Add((byte)words[address + i]);
                        }
                        break;
                    case 5:
                        // Any value other than 0xFF00 turns the coil off in this stub; Modbus
                        // allows only 0xFF00 and 0x0000 and answers other values with an exception
                        // response.
                        slave.Coils[address] = value == 0xFF00;
                        pdu.AddRange(new ArraySegment<byte>(frame, 2, 4));
                        break;
                    case 6:
                        slave.WriteRegister(address, (ushort)value);
                        pdu.AddRange(new ArraySegment<byte>(frame, 2, 4));
                        break;
                    case 15:
                        for (int i = 0; i < value; i++)
                        {
                            slave.Coils[address + i] = (frame[7 + i / 8] & (1 << (i % 8))) != 0;
                        }
                        pdu.AddRange(new ArraySegment<byte>(frame, 2, 4));
                        break;
                    case 16:
                        for (int i = 0; i < value; i++)
                        {
                            slave.WriteRegister(address + i, (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]));
                        }
                        pdu.AddRange(new ArraySegment<byte>(frame, 2, 4));
                        break;
                }
            }
            pdu.Add(0);
            pdu.Add(0);
            byte[] reply = pdu.ToArray();
            Crc.Append(reply);
            return reply;
        }

        public void Dispose()
        {
            mRun = false;
            mThread.Join();
            mPort.Close();
            if (!mSocat.HasExited)
            {
                mSocat.Kill();
            }
        }
    }
}
