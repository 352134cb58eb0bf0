// Stand-in for the NModbus4 library, which the package registry here does not serve: a Modbus RTU
// master with only the members the PriteZo drivers call.
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    public interface IModbusSerialMaster
    {
        ModbusTransport Transport { get; }

        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);

        void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);

        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// The serial line under a master; ReadTimeout, in ms, is the port's own.
    /// </summary>
    public class ModbusTransport
    {
        private readonly SerialPort mPort;

        internal ModbusTransport(SerialPort port)
        {
            mPort = port;
        }

        public int ReadTimeout
        {
            get { return mPort.ReadTimeout; }
            set { mPort.ReadTimeout = value; }
        }

        /// <summary>
        /// Sends one request and returns the checked reply. A timeout, a broken reply and an
        /// exception reply are thrown.
        /// </summary>
        internal byte[] Request(byte[] pdu, byte slave, Func<byte[], int> restLength)
        {
            // One attempt only: a read timeout from the port, a CRC mismatch, a reply from another
            // slave or function, or an exception reply is thrown at once. NModbus4's transport can
            // instead retry a failed request.
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slave;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            Crc.Append(frame);
            mPort.DiscardInBuffer();
            mPort.Write(frame, 0, frame.Length);

            byte[] head = ReadExactly(3);
            int rest = (head[1] & 0x80) != 0 ? 2 : restLength(head) + 2;
            byte[] reply = new byte[3 + rest];
            Array.Copy(head, reply, 3);
            Array.Copy(ReadExactly(rest), 0, reply, 3, rest);
            if (!Crc.Check(reply))
            {
                throw new IOException("Modbus reply CRC mismatch");
            }
            if (reply[0] != slave || (reply[1] & 0x7F) != pdu[0])
            {
                throw new IOException("Modbus reply from another slave or function");
            }
            if ((reply[1] & 0x80) != 0)
            {
                throw new SlaveException(reply[2]);
            }
            return reply;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                read += mPort.Read(buffer, read, count - read);
            }
            return buffer;
        }
    }

    public class SlaveException : Exception
    {
        public SlaveException(byte code) : base("Modbus exception reply, code " + code)
        {
            SlaveExceptionCode = code;
        }

        public byte SlaveExceptionCode { get; }
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private ModbusSerialMaster(SerialPort port)
        {
            Transport = new ModbusTransport(port);
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        public ModbusTransport Transport { get; }

        /// <summary>
        /// No limit is checked on numberOfPoints here, for bits or registers. NModbus4 throws
        /// ArgumentException above 2000 coils or inputs and above 125 registers. This stub sends
        /// the request anyway and leaves the slave to refuse it.
        /// </summary>
        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBits(1, slaveAddress, startAddress, numberOfPoints);
        }

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBits(2, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadWords(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadWords(4, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Write(slaveAddress, Pdu(5, coilAddress, (ushort)(value ? 0xFF00 : 0)));
        }

        /// <summary>
        /// A null data array fails here with a NullReferenceException. NModbus4 checks the argument
        /// first and throws ArgumentNullException, and it does the same in WriteMultipleRegisters.
        /// </summary>
        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            byte[] bytes = new byte[(data.Length + 7) / 8];
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i])
                {
                    bytes[i / 8] |= (byte)(1 << (i % 8));
                }
            }
            Write(slaveAddress, Pdu(15, startAddress, (ushort)data.Length, bytes));
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Write(slaveAddress, Pdu(6, registerAddress, value));
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] bytes = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                bytes[2 * i] = (byte)(data[i] >> 8);
                bytes[2 * i + 1] = (byte)data[i];
            }
            Write(slaveAddress, Pdu(16, startAddress, (ushort)data.Length, bytes));
        }

        private static byte[] Pdu(byte function, ushort address, ushort value, byte[] data = null)
        {
            int extra = data == null ? 0 : data.Length + 1;
            byte[] pdu = new byte[5 + extra];
            pdu[0] = function;
            pdu[1] = (byte)(address >> 8);
            pdu[2] = (byte)address;
            pdu[3] = (byte)(value >> 8);
            pdu[4] = (byte)value;
            if (data != null)
            {
                pdu[5] = (byte)data.Length;
                Array.Copy(data, 0, pdu, 6, data.Length);
            }
            return pdu;
        }

        private void Write(byte slave, byte[] pdu)
        {
            byte[] reply = Transport.Request(pdu, slave, head => 3);
            if (reply[2] != pdu[1] || reply[3] != pdu[2])
            {
                throw new IOException("Modbus write echoed another address");
            }
        }

        private byte[] Read(byte function, byte slave, ushort start, ushort count, int byteCount)
        {
            byte[] reply = Transport.Request(Pdu(function, start, count), slave, head => head[2]);
            if (reply[2] != byteCount)
            {
                throw new IOException("Modbus reply of the wrong length");
            }
            return reply;
        }

        private bool[] ReadBits(byte function, byte slave, ushort start, ushort count)
        {
            byte[] reply = Read(function, slave, start, count, (count + 7) / 8);
            bool[] bits = new bool[count];
            for (int i = 0; i < count; i++)
            {
                bits[i] = (reply[3 + i / 8] & (1 << (i % 8))) != 0;
            }
            return bits;
        }

        private ushort[] ReadWords(byte function, byte slave, ushort start, ushort count)
        {
            byte[] reply = Read(function, slave, start, count, count * 2);
            ushort[] words = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                words[i] = (ushort)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            }
            return words;
        }
    }

    /// <summary>
    /// Modbus CRC-16, sent low byte first.
    /// </summary>
    public static class Crc
    {
        public static ushort Compute(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Fills the last two bytes of the frame.
        /// </summary>
        public static void Append(byte[] frame)
        {
            ushort crc = Compute(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        public static bool Check(byte[] frame)
        {
            ushort crc = Compute(frame, frame.Length - 2);
            return frame[frame.Length - 2] == (byte)crc && frame[frame.Length - 1] == (byte)(crc >> 8);
        }
    }
}

namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        /// <summary>
        /// A float from two registers, high word first.
        /// </summary>
        public static float GetSingle(ushort highOrderValue, ushort lowOrderValue)
        {
            return BitConverter.Int32BitsToSingle((int)GetUInt32(highOrderValue, lowOrderValue));
        }

        public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue)
        {
            return (uint)highOrderValue << 16 | lowOrderValue;
        }
    }
}
