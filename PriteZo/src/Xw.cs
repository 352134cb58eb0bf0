/*
 * Controls a Modbus RTU board with 36 coil outputs and 36 discrete inputs at each device address.
 * Each command locks the object, wraps the shared port in a new RTU master and sends one request.
 * On success it updates the per-address caches that GetNumStatus and GetInputStatus read, and it
 * then records success or failure in mFault. Channels are one-based in the caches and zero-based
 * on the wire. In ImitateMode the output commands update the caches without a port, while
 * QueryInput, QueryNum and SetAddr have no such branch and fail.
 */
using System;
using System.Collections.Generic;

namespace PriteZo
{
    /**
     * 开关量
     * */
    public class Xw : OutInput
    {
        public const int DEFAULT_BAUD = 9600;

        public const int TIMEOUT = 500;

        private	const bool OPEN = true;

        private const bool CLOSE = false;

        /// <summary>
        /// Channel count used for the bulk coil writes and the read lengths.
        /// </summary>
        public const int NUM = 36;

        /// <summary>
        /// Maps address to (one-based channel to on/off); a channel missing from the inner map
        /// reads as off.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> mNumStatus = new Dictionary<int, Dictionary<int, bool>>();
        /// <summary>
        /// Filled only by QueryInput.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> mInputStatus = new Dictionary<int, Dictionary<int, bool>>();
        
        /// <summary>
        /// Outcome of the last command for each address; an address never commanded has no entry.
        /// </summary>
        private Dictionary<int, bool> mFault = new Dictionary<int, bool>();

        protected override void BeforeConnect() {
            base.BeforeConnect();
            Port.BaudRate = DEFAULT_BAUD;
        }

        public override bool GetNumStatus(int addr, int num)
        {
            // A missing address or channel counts as off, so a new object reports every output off
            // until a command or QueryNum fills the cache.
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
                        // Channel 1 maps to coil 0. The cache changes only after the write returns
                        // without throwing.
                        master.WriteSingleCoil((Byte)addr, (ushort)(num - 1), OPEN);
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus.Add(addr, new Dictionary<int, bool>());
                        }
                        mNumStatus[addr][num] = OPEN;

                        succ = true;
                    }
                    catch (Exception )
                    {
                        // One counter for all addresses and commands; the cache keeps its previous
                        // value on failure.
                        TimeoutError++;
                    }

                }
                else if (ImitateMode) {
                    if (!mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus.Add(addr, new Dictionary<int, bool>());
                    }
                    mNumStatus[addr][num] = OPEN;

                    succ = true;
                }
                // Set on every path, so a closed port without ImitateMode also marks the address
                // as faulted.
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
                        master.WriteSingleCoil((Byte)addr, (ushort)(num - 1), CLOSE);
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus.Add(addr, new Dictionary<int, bool>());
                        }
                        // Stores false rather than removing the key; GetNumStatus treats both as
                        // off.
                        mNumStatus[addr][num] = CLOSE;

                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode)
                {
                    if (!mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus.Add(addr, new Dictionary<int, bool>());
                    }
                    mNumStatus[addr][num] = CLOSE;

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
                        // A new bool array is all false, so this writes 36 off values starting at
                        // coil 0.
                        master.WriteMultipleCoils((Byte)addr, 0, new bool[NUM]);
                        if (mNumStatus.ContainsKey(addr))
                        {
                            // Clearing is enough because missing channels read as off. The address
                            // key stays, so CloseAll still visits it.
                            mNumStatus[addr].Clear();
                        }
                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode)
                {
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
                        // The literal holds 36 values, matching NUM, so coils 0 to 35 are switched
                        // on.
                        master.WriteMultipleCoils((Byte)addr, 0, new bool[] {  OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN,
                                                                OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN,
                                                                OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN,
                                                                OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN, OPEN,
                                                                OPEN, OPEN, OPEN, OPEN });
                        if (!mNumStatus.ContainsKey(addr))
                        {
                            mNumStatus.Add(addr, new Dictionary<int, bool>());
                        }
                        // Cache keys 1 to 36 correspond to coils 0 to 35.
                        for (int i = 0; i < NUM; i++)
                        {
                            mNumStatus[addr][i+1] = OPEN;
                        }

                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode)
                {
                    if (!mNumStatus.ContainsKey(addr))
                    {
                        mNumStatus.Add(addr, new Dictionary<int, bool>());
                    }
                    for (int i = 0; i < NUM; i++)
                    {
                        mNumStatus[addr][i + 1] = OPEN;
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
                        // Reads inputs 0 to 35; element i becomes channel i+1.
                        bool[] arr = master.ReadInputs((Byte)addr, 0, NUM);
                        if (!mInputStatus.ContainsKey(addr))
                        {
                            mInputStatus[addr] = new Dictionary<int, bool>();
                        }
                        // Loops over the returned length, so a shorter reply would fill fewer
                        // channels and leave the rest unchanged.
                        for (int i = 0; i < arr.Length; i++)
                        {
                            mInputStatus[addr][i + 1] = arr[i];
                        }

                        succ = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                }

                mFault[addr] = !succ;
                return succ;
            }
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
                        // Refreshes the output cache from the device, replacing values set by
                        // earlier commands.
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

                mFault[addr] = !succ;
                return succ;
            }
        }

        /// <summary>
        /// Only addresses already cached are closed. A failing address does not keep the others
        /// from being sent.
        /// </summary>
        public bool CloseAll()
        {
            // The nested CloseAllNum calls take the same lock again; this works because Monitor
            // locks are reentrant for the thread that holds them.
            lock (this)
            {
                bool succ = true;
                foreach (var entry in mNumStatus)   //批量关闭
                {
                    // CloseAllNum clears only inner maps, so the outer dictionary stays unchanged
                    // during the loop. With no cached addresses, the method returns true without
                    // sending anything.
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
                        // The double cast keeps only the low 8 bits, so 300 is sent as 44; the
                        // value goes to holding register 57 at the current address.
                        master.WriteSingleRegister((Byte)addr, 57, (ushort)(byte)newAddr);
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

        
    }
}
