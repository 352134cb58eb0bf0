/*
 * Polls Modbus RTU sensors over the inherited port and keeps the latest reading for each device
 * address in StatusDict. GetPressure and GetFlow lock the object, read input registers, convert
 * them into a double array and record the outcome through markState. The outcome is normal with
 * data, timeout when the exchange throws, or not connected when neither the port nor ImitateMode
 * is available. In ImitateMode, fixed register values go through the same conversion.
 * SetPressureAddr writes a new device address and leaves StatusDict alone.
 */
using Modbus.Utility;
using System;
using System.Collections.Generic;

namespace PriteZo
{
    /**
     * 信号采集器
     * */
    public class SignalCollecter : Com
    {
        /// <summary>
        /// Returns the live dictionary itself; an address has an entry only after its first Get
        /// call.
        /// </summary>
        public Dictionary<int, SignalStatus> StatusDict
        {
            get
            {
                return mStatusDict;
            }
        }

        /// <summary>
        /// Snapshot for one address. Failures update only LastTime and State, so Data keeps the
        /// last successful reading.
        /// </summary>
        public class SignalStatus
        {
            public const int STATE_NORMAL = 0; //正常
            public const int STATE_TIMEOUT = 1; //连接超时
            public const int STATE_COM = 2; //串口未连接

            public DateTime LastTime { get; set; }
            public int State { get; set; }

            public double[] Data { get; set; }
        }

        private Dictionary<int, SignalStatus> mStatusDict = new Dictionary<int, SignalStatus>();

        /// <summary>
        /// Creates the entry on first use, then stamps the time and state; Data is left for the
        /// caller to set.
        /// </summary>
        private void markState(int addr, int status = SignalStatus.STATE_NORMAL)
        {
            if (!StatusDict.ContainsKey(addr))
            {
                StatusDict[addr] = new SignalStatus();
            }
            StatusDict[addr].LastTime = DateTime.Now;
            StatusDict[addr].State = status;
        }

        public bool GetPressure(int addr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        // A new RTU master wraps the shared port on each call; the shorter read
                        // timeout applies to this exchange only.
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = 500; //修改超时时间
                        // Three input registers starting at 2: a unit code, a power-of-ten
                        // exponent and a raw value.
                        ushort[] registers = master.ReadInputRegisters((Byte)addr, 2, 3);

                        double[] data = new double[3];
                        // data[2] holds the unit code, data[1] the scaled value and data[0] the
                        // value after the unit-code conversion below.
                        data[2] = registers[0];
                        // The raw value is divided by ten to the device's exponent; for example,
                        // raw 1234 with exponent 2 gives 12.34.
                        data[1] = registers[2] / Math.Pow(10, registers[1]);
                        // Each unit code from 0 to 8 applies its own factor; code 1 turns 12.34
                        // into 0.01234. Any other code leaves data[0] at 0.
                        if (registers[0] == 0)
                        {
                            data[0] = data[1];
                        }
                        else if (registers[0] == 1)
                        {
                            data[0] = data[1] / 1000;
                        }
                        else if (registers[0] == 2)
                        {
                            data[0] = data[1] / 1000000;
                        }
                        else if (registers[0] == 3)
                        {
                            data[0] = data[1] / 10;
                        }
                        else if (registers[0] == 4)
                        {
                            data[0] = data[1] / 10000;
                        }
                        else if (registers[0] == 5)
                        {
                            data[0] = data[1] * 9.8 / 100;
                        }
                        else if (registers[0] == 6)
                        {
                            data[0] = data[1] / 145.038;
                        }
                        else if (registers[0] == 7)
                        {
                            data[0] = data[1] * 9.8 / 1000;
                        }
                        else if (registers[0] == 8)
                        {
                            data[0] = data[1] * 9.8 / 1000000;
                        }
                        // markState runs before Data is set because it creates the dictionary
                        // entry on the first poll.
                        markState(addr);
                        StatusDict[addr].Data = data;
                        succ = true;
                    }
                    catch (Exception )
                    {
                        markState(addr, SignalStatus.STATE_TIMEOUT);
                    }
                }
                else if (ImitateMode)
                {
                    // The unit code here is 0, so data[0] takes data[1] unchanged.
                    ushort[] registers = new ushort[] { 0, 3, 1001 };

                    double[] data = new double[3];
                    data[2] = registers[0];
                    data[1] = registers[2] / Math.Pow(10, registers[1]);
                    data[0] = data[1];
                    markState(addr);
                    StatusDict[addr].Data = data;
                    succ = true;
                }
                else
                {
                    markState(addr, SignalStatus.STATE_COM);
                }

                return succ;
            }
        }

        public bool GetFlow(int addr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = 500; //修改超时时间
                        // Reads 18 input registers starting at 4112 and builds values from
                        // register pairs; registers 6 and 7 are read but not used.
                        ushort[] registers = master.ReadInputRegisters((Byte)addr, 4112, 18);
                        double[] doubles = new double[7];
                        // GetSingle joins two 16-bit registers into a 32-bit float, with the first
                        // register of the pair as the high-order word.
                        doubles[0] = ModbusUtility.GetSingle(registers[0], registers[1]);
                        doubles[1] = ModbusUtility.GetSingle(registers[2], registers[3]);
                        doubles[2] = ModbusUtility.GetSingle(registers[4], registers[5]);
                        // Values 3 and 4 each add a 32-bit unsigned integer part to a float part
                        // taken from the next pair.
                        doubles[3] = (double)ModbusUtility.GetUInt32(registers[8], registers[9]) + ModbusUtility.GetSingle(registers[10], registers[11]);
                        doubles[4] = (double)ModbusUtility.GetUInt32(registers[12], registers[13]) + ModbusUtility.GetSingle(registers[14], registers[15]);
                        // The last two registers are stored without conversion.
                        doubles[5] = registers[16];
                        doubles[6] = registers[17];
                        markState(addr);
                        StatusDict[addr].Data = doubles;
                        succ = true;
                    }
                    catch (Exception )
                    {
                        markState(addr, SignalStatus.STATE_TIMEOUT);
                    }
                }
                else if (ImitateMode)
                {
                    // Fixed registers pass through the same decoding as the live branch, so
                    // callers get data of the same shape.
                    ushort[] registers = new ushort[] {
                        50204,
                        24576,
                        49584,
                        32768,
                        0,
                        0,
                        0,
                        0,
                        291,
                        17767,
                        0,
                        0,
                        291,
                        17767,
                        0,
                        0,
                        2,
                        1 };
                    double[] doubles = new double[7];
                    doubles[0] = ModbusUtility.GetSingle(registers[0], registers[1]);
                    doubles[1] = ModbusUtility.GetSingle(registers[2], registers[3]);
                    doubles[2] = ModbusUtility.GetSingle(registers[4], registers[5]);
                    doubles[3] = (double)ModbusUtility.GetUInt32(registers[8], registers[9]) + ModbusUtility.GetSingle(registers[10], registers[11]);
                    doubles[4] = (double)ModbusUtility.GetUInt32(registers[12], registers[13]) + ModbusUtility.GetSingle(registers[14], registers[15]);
                    doubles[5] = registers[16];
                    doubles[6] = registers[17];
                    markState(addr);
                    StatusDict[addr].Data = doubles;
                    succ = true;
                }
                else
                {
                    markState(addr, SignalStatus.STATE_COM);
                }

                return succ;
            }
        }

        /// <summary>
        /// Writes nAddr into holding register 0 of the device at addr. A failure shows only as a
        /// false return: StatusDict and the error counters are not changed.
        /// </summary>
        public bool SetPressureAddr(int addr, int nAddr)
        {
            lock (this)
            {
                bool succ = false;
                // Same test as IsConnect.
                if (Port != null && Port.IsOpen)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = 500; //修改超时时间
                        master.WriteSingleRegister((Byte)addr, 0, (ushort)nAddr);
                        succ = true;
                    }
                    catch (Exception )
                    {
                        
                    }
                }
                else if (ImitateMode) {
                    succ = true;
                }
                return succ;
            }
        }
    }
}
