/*
 * Controls a Modbus RTU board with 48 outputs and 48 inputs at each device address, at 38400 baud.
 * Single outputs are switched by writing 1 or 0 to one holding register per channel. Bulk on and
 * off use a single register write. Inputs arrive packed as bits in three 16-bit input registers.
 * Each command locks the object, updates the one-based caches only after the device answers, and
 * records success or failure in mFault; in ImitateMode the output commands update the caches
 * without a port.
 */
using System;
using System.Collections.Generic;

namespace PriteZo
{
    /**
     * 开关量
     * */
    public class Zs : OutInput
    {
        /// <summary>
        /// Replaces the 9600 that the base BeforeConnect sets.
        /// </summary>
        public const int DEFAULT_BAUD = 38400;

        public const int TIMEOUT = 500;

        public const int NUM = 48;

        /// <summary>
        /// Maps address to (one-based channel to on/off); a missing channel reads as off.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> mNumStatus = new Dictionary<int, Dictionary<int, bool>>();

        /// <summary>
        /// Filled only by QueryInput, from the packed input bits.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> mInputStatus = new Dictionary<int, Dictionary<int, bool>>();

        private Dictionary<int, bool> mFault = new Dictionary<int, bool>();

        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            Port.BaudRate = DEFAULT_BAUD;
        }

        public override bool GetNumStatus(int addr, int num)
        {
            // A missing address or channel counts as off.
            return mNumStatus.ContainsKey(addr) && mNumStatus[addr].ContainsKey(num) && mNumStatus[addr][num];
        }

        public override bool GetInputStatus(int addr, int num)
        {
            return mInputStatus.ContainsKey(addr) && mInputStatus[addr].ContainsKey(num) && mInputStatus[addr][num];
        }

        public override bool OpenNum(int addr, int num)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // Channel n is written to holding register n-1, so channel 1 is register
                        // 0; the value 1 switches it on.
                        master.WriteSingleRegister((Byte)addr, (ushort)(num - 1), 1);
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus[addr] = new Dictionary<int, bool>();
                        }
                        mNumStatus[addr][num] = true;
                        succ = true;
                    }
                    catch (Exception )
                    {
                        // The cache keeps its previous value when the write throws.
                        TimeoutError++;
                    }

                }
                else if (ImitateMode) {
                    if (!mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus[addr] = new Dictionary<int, bool>();
                    }
                    mNumStatus[addr][num] = true;
                    succ = true;
                }

                mFault[addr] = !succ;
                return succ;
            }
        }

        public override bool CloseNum(int addr, int num)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // Writing 0 switches the channel off; the cache stores false rather than
                        // removing the key.
                        master.WriteSingleRegister((Byte)addr, (ushort)(num - 1), 0);
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus[addr] = new Dictionary<int, bool>();
                        }
                        mNumStatus[addr][num] = false;
                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode) {
                    if (!mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus[addr] = new Dictionary<int, bool>();
                    }
                    mNumStatus[addr][num] = false;
                    succ = true;
                }

                mFault[addr] = !succ;
                return succ;
            }
        }

        public override bool CloseAllNum(int addr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // Register 52 is an all-outputs switch: 0 turns all off, 1 turns all on.
                        master.WriteSingleRegister((Byte)addr, 52, 0);
                        // Clearing is enough because missing channels read as off; the address key
                        // stays for CloseAll.
                        if (mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus[addr].Clear();
                        }
                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode) {
                    if (mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus[addr].Clear();
                    }
                    succ = true;
                }

                mFault[addr] = !succ;
                return succ;
            }
        }

        public override bool OpenAllNum(int addr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // After the single write, the cache marks all 48 channels on, keys 1 to
                        // 48.
                        master.WriteSingleRegister((Byte)addr, 52, 1);
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus[addr] = new Dictionary<int, bool>();
                        }
                        for (int i = 0; i < NUM; i++)
                        {
                            mNumStatus[addr][i+1] = true;
                        }

                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode) {
                    if (!mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus[addr] = new Dictionary<int, bool>();
                    }
                    for (int i = 0; i < NUM; i++)
                    {
                        mNumStatus[addr][i + 1] = true;
                    }

                    succ = true;
                }

                mFault[addr] = !succ;
                return succ;
            }
        }

        public override bool QueryInput(int addr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // Three input registers starting at 50 carry the 48 input bits, 16 per
                        // register, lowest bit first.
                        ushort[] data = master.ReadInputRegisters((Byte)addr, 50, 3);
                        if (!mInputStatus.ContainsKey(addr))
                        {
                            mInputStatus[addr] = new Dictionary<int, bool>();
                        }
                        // Bit i of register k becomes channel i + 1 + 16k; for example, data[1] =
                        // 5 has bits 0 and 2 set, so inputs 17 and 19 read on.
                        for (int i = 0; i < 16; i++)
                        {
                            ushort mask = (ushort)(1 << i);
                            mInputStatus[addr][i+1] = (data[0] & (mask)) != 0;
                            mInputStatus[addr][i+17] = (data[1] & (mask)) != 0;
                            mInputStatus[addr][i+33] = (data[2] & (mask)) != 0;
                        }
                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }

                // There is no imitate branch, so a closed port marks the address as faulted.
                mFault[addr] = !succ;
                return succ;
            }
        }

        /// <summary>
        /// Closes only cached addresses. A failing address does not keep the others from being sent.
        /// </summary>
        public bool CloseAll()
        {
            lock (this)
            {
                bool succ = true;
                foreach(var entry in mNumStatus)   //批量关闭
                {
                    // Returns false if any cached address failed. Addresses enter the cache only
                    // after an output command or QueryNum succeeds.
                    succ = CloseAllNum(entry.Key) && succ;
                }
                return succ;
            }
        }

        public bool SetAddr(int addr, int newAddr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // Only the low 8 bits of newAddr are sent, so 300 becomes 44; the value
                        // goes to holding register 50 at the current address.
                        master.WriteSingleRegister((Byte)addr, 50, (ushort)(byte)newAddr);
                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }

                // The result is recorded under the old address even after a successful change.
                mFault[addr] = !succ;
                return succ;
            }
        }

        public override bool IsFault(int addr)
        {
            // Addresses with no entry report no fault.
            return mFault.ContainsKey(addr) && mFault[addr];
        }

        

        public override bool QueryNum(int addr)
        {
            lock (this)
            {
                bool succ = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIMEOUT; //修改超时时间
                        // Reads 48 coils starting at 0; element i replaces the cached value of
                        // channel i+1, including values set by OpenNum and CloseNum.
                        bool[] arr = master.ReadCoils((Byte)addr, 0, NUM);
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus[addr] = new Dictionary<int, bool>();
                        }
                        for (int i = 0; i < arr.Length; i++)
                        {
                            mNumStatus[addr][i + 1] = arr[i];
                        }

                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }

                // Without ImitateMode handling here, a closed port always records a fault.
                mFault[addr] = !succ;
                return succ;
            }
        }
    }
}
