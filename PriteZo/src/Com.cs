/*
 * Base class for the device classes. It owns one serial port that Connect opens with fixed
 * timeouts and subclasses reach through Port. It also holds shared error counters and an
 * ImitateMode flag that subclasses check when the port is closed. SetPortName must be called
 * before Connect.
 */
using System;
using System.IO.Ports;

namespace PriteZo
{
    public class Com
    {
        private SerialPort mPort;
        private String mPortName;
        private const int PORT_TIMEOUT = 1000;
        private const int BAUD_RATE = 9600;
        protected SerialPort Port { get { return mPort; } }

        public void SetPortName(String portName) {
            mPortName = portName;
        }

        /// <summary>
        /// Runs on a new, unopened port, so subclass overrides can replace these defaults before
        /// Open.
        /// </summary>
        protected virtual void BeforeConnect() {
            mPort.Parity = Parity.None;
            mPort.BaudRate = BAUD_RATE;
        }

        public String Error { get; set; }

        public int ConnectError { get; set; }

        public int TimeoutError { get; set; }

        public bool ImitateMode { get; set; }

        public void Connect() {
            try {
                // A port that is already open under the same name is kept, and Error is left as it
                // is.
                if (mPort == null || mPort.PortName != mPortName || !mPort.IsOpen)
                {
                    DisConnect();
                    mPort = new SerialPort();
                    BeforeConnect();
                    mPort.PortName = mPortName;
                    mPort.ReadTimeout = PORT_TIMEOUT;
                    mPort.WriteTimeout = PORT_TIMEOUT;
                    mPort.Open();
                    this.Error = null;
                }
            } catch (Exception )
            {
                // Error is cleared only after a successful open.
                ConnectError++;
                this.Error = "无法连接";
            }
        }

        public void DisConnect() {
            if (mPort != null && mPort.IsOpen) {
                mPort.Close();
            }
        }

        public bool IsConnect { get { return mPort != null && mPort.IsOpen; } }
    }
}
