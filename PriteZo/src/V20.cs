/*
 * Commands Modbus RTU drives, each one selected by its device address on the shared port.
 * SpeedRun, InertiaBrake and GetError lock the object and exchange one or two register requests.
 * They keep caches for each address: whether the drive was prepared, the last speed sent, the
 * error flag read from the drive and whether the last command failed. IsFault, GetSpeed and
 * IsError read only these caches and never touch the port.
 */
using System;
using System.Collections.Generic;

namespace PriteZo
{
    /**
     * 变频器V20
     * */
    public class V20 : Com
    {
        public const int DEFAULT_BAUD = 9600;

        private const UInt16 RATE_START = 99;

        private const int TIME_OUT = 500;

        /// <summary>
        /// A false or missing entry makes the next SpeedRun send the preparation write first.
        /// InertiaBrake and a reported error in GetError clear it.
        /// </summary>
        private Dictionary<int, bool> mIsReady = new Dictionary<int, bool>();

        /// <summary>
        /// True when the last command to that address failed, including when the port is closed and
        /// ImitateMode is off.
        /// </summary>
        private Dictionary<int, bool> mFault = new Dictionary<int, bool>();

        private Dictionary<int, bool> mIsError = new Dictionary<int, bool>();

        /// <summary>
        /// The last speed sent successfully, not a value read back from the drive; addresses never
        /// run read as 0.
        /// </summary>
        private Dictionary<int, int> mSpeed = new Dictionary<int, int>();

        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            // Runs after the base defaults, so this baud rate takes effect.
            Port.BaudRate = DEFAULT_BAUD;
        }

        public bool IsFault(int addr)
        {
            return mFault.ContainsKey(addr) && mFault[addr];
        }

        public int GetSpeed(int addr) {
            if (mSpeed.ContainsKey(addr)) {
                return mSpeed[addr];
            }
            return 0;
        }

        public bool IsError(int addr) {
            return mIsError.ContainsKey(addr) && mIsError[addr];
        }


        public bool SpeedRun(int addr, int speed)
        {
            lock (this)
            {
                bool succ = false;
               
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.IModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIME_OUT; //修改超时时间
                        // Preparation is sent only on the first run or after a brake or reported
                        // error. If it throws, the speed write is skipped as well.
                        if (!mIsReady.ContainsKey(addr) || !mIsReady[addr])
                        {
                            master.WriteMultipleRegisters((Byte)addr, RATE_START, new ushort[] { 1150, 0 }); //变频器运行准备
                        }
                        // The scale maps 50 to 16384; for example, 25 gives 25*16384/50 = 8192.
                        // Values of 200 or more exceed 16 bits and wrap in the ushort cast, so 200
                        // gives 0.
                        master.WriteMultipleRegisters((Byte)addr, RATE_START, new ushort[] { 1151, (ushort)(speed * 16384 / 50) }); //速度
                        succ = true;
                        // Set only after both writes have returned.
                        mIsReady[addr] = true;
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                    if (succ)
                    {
                        mSpeed[addr] = speed;
                    }
                    
                }
                else if (ImitateMode)
                {
                    mSpeed[addr] = speed;
                    succ = true;
                }
                
                mFault[addr] = !succ;
                return succ;
            }
        }

        public bool InertiaBrake(int addr) {
            lock (this)
            {
                bool succ = false;
                // Cleared before sending, so even a failed brake makes the next SpeedRun send the
                // preparation word again.
                mIsReady[addr] = false;
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIME_OUT; //修改超时时间
                        master.WriteMultipleRegisters((Byte)addr, RATE_START, new ushort[] { 1148, 0 }); //惯性刹车
                        succ = true;                       
                    }
                    catch (Exception )
                    {
                        TimeoutError++;
                    }
                    if (succ)
                    {
                        mSpeed[addr] = 0;
                    }
                }
                else if (ImitateMode)
                {
                    mSpeed[addr] = 0;
                    succ = true;
                }

                mFault[addr] = !succ;
                return succ;
            }
        }

        public bool GetError(int addr) {
            lock (this)
            {
                bool succ = false;              
                if (IsConnect)
                {
                    try
                    {
                        Modbus.Device.ModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(Port);
                        master.Transport.ReadTimeout = TIME_OUT; //修改超时时间
                        // Register 53 equal to 1 means the drive reports an error.
                        ushort[] registers = master.ReadHoldingRegisters((Byte)addr, 53, 1); //检测错误
                        // Any value other than 1 clears a flag left by an earlier read.
                        mIsError[addr] = registers[0] == 1;
                        if (mIsError[addr])
                        {
                            mIsReady[addr] = false;
                        }
                        succ = true;
                    }
                    catch (Exception )
                    {
                        mFault[addr] = true;
                        TimeoutError++;
                    }

                }
                else if (ImitateMode) {
                    // ImitateMode sets the error flag, so IsError returns true afterwards.
                    mIsError[addr] = true;
                    succ = true;
                }

                // Replaces the value from the catch block with the same result; a successful read
                // clears a fault left by earlier commands.
                mFault[addr] = !succ;
                return succ;
            }
        }
    }
}
