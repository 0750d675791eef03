using System;
using System.Threading;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK {

    /// <summary>
    /// Summary description for SerialPort.
    /// </summary>
    public class SerialPort : IPacketPort, ICommPort, System.IDisposable, IBytePort {
        protected string m_strPort;
        /// <summary>
        /// -1 is the Win32 invalid handle value and marks the port as closed. IsOpen, Close and the
        /// Timeout setter all test for it.
        /// </summary>
        protected nint m_hPort = (System.IntPtr)(-1);
        protected int m_baudrate;

        /// <summary>
        /// 252 equals the 256-byte receive buffer less the 4 address bytes, the limit ReceivePacket
        /// enforces.
        /// </summary>
        protected byte m_packetSize = 252;
        /// <summary>
        /// Sent ahead of every packet. Open resets it to all 0xFF, so SetAddress must follow Open.
        /// </summary>
        protected byte[] m_address = { 0xFF, 0xFF, 0xFF, 0xFF };

        protected bool m_bDisposed = false;

        #region Construct/Distruct
        /// <summary>
        /// The Timeout setter only applies timeouts to an open port, so here it just stores 2000
        /// ms.
        /// </summary>
        public SerialPort() {
            m_strPort = "COM1";
            m_baudrate = 57600;
            Timeout = 2000;
        }
        public SerialPort(string strPortName) {
            //check the specified port name
            if (strPortName.Length <= 3)
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);	//'Invalid port name'			

            //check there is COM, follow the format com#
            if (strPortName.ToUpper().Substring(0, 3) != "COM" && !strPortName.ToUpper().StartsWith("\\\\.\\COM"))
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);	//'Invalid port name'		
            // A plain name gets the \\.\ device prefix, which Win32 needs for COM10 and above, so
            // "com12" becomes "\\.\COM12". A name already prefixed is only upper-cased.
            if (strPortName.ToUpper().Substring(0, 3) == "COM")
                m_strPort = "\\\\.\\" + strPortName.ToUpper();	//strip off the com
            else
                m_strPort = strPortName.ToUpper();

            //set the defaults
            m_baudrate = 57600;
            Timeout = 2000;
        }
        public SerialPort(string strPortName, string strParams) {
            //check the specified port name
            if (strPortName.Length <= 3)
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);	//'Invalid port name'			

            //check there is COM, follow the format com#
            if (strPortName.ToUpper().Substring(0, 3) != "COM" && !strPortName.ToUpper().StartsWith("\\\\.\\COM"))
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);	//'Invalid port name'		
            if (strPortName.ToUpper().Substring(0, 3) == "COM")
                m_strPort = "\\\\.\\" + strPortName.ToUpper();	//strip off the com
            else
                m_strPort = strPortName.ToUpper();

            //set the defaults
            m_baudrate = 57600;
            Timeout = 2000;

            //parse the params
            //format: baud=57600;timeout=5000;
            if (strParams != null && strParams != "") {
                // Entries split on ';' or ','. Keys are case-insensitive, unknown keys and empty
                // entries are ignored, and a non-numeric value makes int.Parse throw. Open applies
                // the timeout given here.
                string[] strParaEntries = strParams.Split(new char[] { ';', ',' });
                foreach (string strEntry in strParaEntries) {
                    string[] pairs = strEntry.Split(new char[] { '=' });
                    if (pairs[0].ToUpper() == "BAUD") {
                        this.Baud = int.Parse(pairs[1]);
                    }
                    else if (pairs[0].ToUpper() == "TIMEOUT") {
                        this.Timeout = int.Parse(pairs[1]);
                    }
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        ~SerialPort() {
            // Releases the handle if Dispose was never called.
            Dispose(false);
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void Dispose() {
            //clean up any managed object
            Dispose(true);

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected Dispose method
        /// If you need thread safety, use a lock around the bulk of this
        /// </summary>
        /// <param name="bDispose"></param>
        protected virtual void Dispose(bool bDispose) {
            // Check to see if Dispose has already been called.
            if (!this.m_bDisposed) {
                // Note disposing has been done and stop other dispose invoking.
                m_bDisposed = true;

                //clean up any unmanaged object
                Close();
                if (bDispose) {
                }
            }
        }
        #endregion

        #region Properties

        public byte[] Address { get { return m_address; } }
        public void SetAddress(string strAddr) {
            byte[] val = Assistant.HexToBytes(strAddr);
            // Only the first 4 bytes are used. Fewer than 4 makes Array.Copy throw, leaving the
            // address unchanged.
            System.Array.Copy(val, m_address, 4);
        }
        public string GetAddress() {
            return Assistant.ToHexString(m_address, 0, 4);
        }
        public string PortName {
            get { return m_strPort; }
            // Not validated or prefixed the way the constructor argument is; takes effect at the
            // next Open.
            set { m_strPort = value; }
        }
        public byte MaxPacketSize { get { return m_packetSize; } }
        public int Baud {
            get { return m_baudrate; }
            // Read only by Open, so a change on an open port takes effect after reopening.
            set { m_baudrate = value; }
        }

        #endregion

        #region Has-A Methods to encapsulate a serial port object

        //open the serial port, return true if successful
        public bool Open() {
            // Share mode 0 opens the port exclusively, so a port already held elsewhere makes Open
            // return false. A handle this port already holds is closed first.
            Close();
            m_hPort = Win32SDK.CreateFile (m_strPort, 
                Win32SDK.GENERIC_READ | Win32SDK.GENERIC_WRITE, 
                0, 
                System.IntPtr.Zero, 
                Win32SDK.OPEN_EXISTING, 
                0, 
                System.IntPtr.Zero);

            // IntPtr.Zero - 1 is the same -1 invalid handle value.
            if (m_hPort == (System.IntPtr.Zero -1)) {
                return false;
            }

            Win32SDK.SetupComm (m_hPort, 1024, 1024);		// Setup comm 

            Win32SDK.DCB dcb = new Win32SDK.DCB ();
            Win32SDK.GetCommState (m_hPort, ref dcb);
            // The current DCB is read first, then overridden to 8 data bits, no parity and one
            // stop bit at m_baudrate.
            dcb.init (false, false, false, 0, false, false, false, false, 0);
            dcb.BaudRate = m_baudrate;
            dcb.ByteSize = 8;
            dcb.Parity = Win32SDK.NOPARITY;
            dcb.StopBits = Win32SDK.ONESTOPBIT;
            dcb.XoffChar = 0;

            dcb.XonChar = 0;
            Win32SDK.SetCommState (m_hPort, ref dcb);

            // Applies the Timeout set before Open (2000 ms unless given) and resets the address to
            // all 0xFF.
            ApplyTimeout();
            m_address[0] = m_address[1] = m_address[2] = m_address[3] = 0xFF;

            return true;
        }
        private void ApplyTimeout() {
            //specify the timeouts for the port
            Win32SDK.COMMTIMEOUTS ct;
            // A 1-byte read may wait 100 × 1 + timeout ms, so with the default 2000 ms ReadByte
            // gives up after about 2100 ms. A 1-byte write may take up to 100 × 1 + 100 = 200 ms.
            ct.ReadTotalTimeoutConstant = m_nTimeout; //milliseconds
            ct.ReadTotalTimeoutMultiplier = 100;
            ct.ReadIntervalTimeout = 100;
            ct.WriteTotalTimeoutMultiplier = 100;
            ct.WriteTotalTimeoutConstant = 100;
            Win32SDK.SetCommTimeouts (m_hPort, ref ct);
        }
        private uint m_nTimeout = 0;
        public int Timeout {
            get { return (int)m_nTimeout; }
            set {
                // Negative values wrap to large unsigned timeouts.
                m_nTimeout = (uint)value;
                if (m_hPort != (System.IntPtr)(-1))
                    ApplyTimeout();
            }
        }

        //close the serial port
        public void Close() {
            if (m_hPort != (System.IntPtr)(-1)) {
                Win32SDK.CloseHandle (m_hPort);
                m_hPort = (System.IntPtr)(-1);
            }
        }
        public bool IsOpen {
            get {
                if (m_hPort == (System.IntPtr)(-1))
                    return false;
                else
                    return true;
            }
        }
        public void Clear() {
            if (!this.IsOpen)
                throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);

            // Aborts pending reads and writes and drops both buffers.
            Win32SDK.PurgeComm (m_hPort, Win32SDK.PURGE_RXABORT | Win32SDK.PURGE_TXABORT | Win32SDK.PURGE_RXCLEAR | Win32SDK.PURGE_TXCLEAR);
        }

        //simple write and read operations
        public int ReadByte() {
            if (!this.IsOpen)
                throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);

            //process the received data
            Byte[] buffer = new Byte[1];
            uint bytes_read = 0;
            if (!Win32SDK.ReadFile (m_hPort, buffer, 1, out bytes_read, System.IntPtr.Zero)) {
                //read failed, clear the error state
                uint ErrorFlags;
                // A comm error blocks further reads until ClearCommError resets it. The failure is
                // then reported like a timeout, as -1.
                Win32SDK.ClearCommError (m_hPort, out ErrorFlags, System.IntPtr.Zero);
                return -1;
            }

            //if we received the data then process it
            if (bytes_read == 1) {
                return buffer[0];
            }
            else {
                //no data received
                return -1;	//indicating no char available
            }
        }
        public int ReadBytes(byte[] buffer, int nOffset, int nCount) {
            int nval;
            int i;
            // Stops at the first timed-out byte and returns how many bytes were stored. Each byte
            // can wait the full per-read timeout.
            for (i = 0; i < nCount; i++) {
                nval = this.ReadByte();
                if (nval < 0)
                    // no more bytes available
                    return i;

                buffer[nOffset + i] = (byte)nval;
            }
            return nCount;
        }

        public void WriteByte(byte bytVal) {
            byte[] buffer = new byte[1];
            buffer[0] = bytVal;
            this.WriteBytes(buffer);
        }

        public void WriteBytes(byte[] arrBytes) {
            // if not open, raise exception
            if (!this.IsOpen)
                throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);  //port not open

            //write the data
            uint bytes_written = 0;
            // A partial write is treated as a failure, DeviceException 515.
            if (!Win32SDK.WriteFile (m_hPort, arrBytes, (uint)(arrBytes.Length), out bytes_written, System.IntPtr.Zero)
                || (bytes_written != (uint)(arrBytes.Length))) {
                //write failed or incomplete
                throw new DeviceException(DeviceException.ERRCODE_COMM_SEND);
            }
        }
        public void WriteBytes(byte[] buffer, int nOffset, int nCount) {
            //copy data from the specified array
            Byte[] buf = new Byte[nCount];
            // Only this overload flushes after writing.
            System.Array.Copy (buffer, nOffset, buf, 0, nCount);
            this.WriteBytes (buf);

            //flush the written data
            Win32SDK.FlushFileBuffers (m_hPort);
        }


        #endregion

        #region Device Packet Methods

        // Send a packet to the device on the serial port
        // Frame: 0x1A, 4 address bytes and packet data (0x1A, 0x17 and 0x1B escaped), 0x17
        public void SendPacket(FVPacket oPacket) {
            // The address bytes are escaped along with the data, and each byte goes out in its own
            // WriteFile call.
            byte[] sendbuffer = new byte[4 + oPacket.PacketSize];

            //copy the address in
            System.Array.Copy (m_address, sendbuffer, 4);

            //copy the packet data in
            oPacket.ToBytes (sendbuffer, 4);

            //send the STX
            this.WriteByte (0x1A);

            //write all bytes to send
            for (int i = 0; i < sendbuffer.Length; i++) {
                // 0x1A, 0x17 and 0x1B are sent as 0x1B followed by the byte ORed with 0x80, so
                // 0x17 goes out as 1B 97.
                if (sendbuffer[i] == 0x1A || sendbuffer[i] == 0x17 || sendbuffer[i] == 0x1B) {
                    //write an escape byte
                    this.WriteByte (0x1B);

                    //then, provide the real data
                    this.WriteByte ((byte)(sendbuffer[i] | 0x80));
                }
                else {
                    this.WriteByte (sendbuffer[i]);
                }
            }

            //send the ETX
            this.WriteByte (0x17);
        }

        //receive a packet
        // Frame: 0x1A, 4 address bytes and packet data (escaped with 0x1B), 0x17
        public FVPacket ReceivePacket() {
            // wait to read the STX and 
            // wait to receive during the alloted time
            byte m_STXETXMode = 0;
            byte m_BytesReceived = 0;
            int nval;
            byte[] buffer = new byte[256];
            // Timed-out reads sleep 10 ms and retry until Timeout has passed since the call began,
            // then 514 is thrown. Otherwise this method returns only on a complete frame or throws.
            int nStart = System.Environment.TickCount;
            while (true) {
                //read the next byte
                nval = this.ReadByte();

                //check for end of incoming bytes
                if (nval < 0) {
                    if ((uint)(System.Environment.TickCount - nStart) >= m_nTimeout)
                        throw new DeviceException(DeviceException.ERRCODE_COMM_RECV);	//receive timeout
                    System.Threading.Thread.Sleep (10);
                    continue;
                }

                //check for STX
                if (nval == 0x1A) {
                    // A new 0x1A discards any partial frame and starts over.
                    m_STXETXMode = 0x41;
                    m_BytesReceived = 0;
                    continue;
                }

                //check for ETX
                if (nval == 0x17) {
                    // An empty frame throws 522.
                    if (m_BytesReceived == 0) {
                        throw new DeviceException(DeviceException.ERRCODE_COMM_PACKET);
                    }

                    //return the newly received packet
                    return new FVPacket (buffer, 4, m_BytesReceived);
                }

                //look for escape
                if (nval == 0x1B) {
                    // The escape applies only to the next byte; the mode goes back to 0x41 once
                    // that byte is stored.
                    m_STXETXMode = 0x42;
                    continue;
                }

                //check for too many bytes
                if (m_BytesReceived >= (256 - 4)) {
                    // At most 252 bytes, address included, are accepted per frame.
                    throw new DeviceException(DeviceException.ERRCODE_COMM_PACKET);
                }

                //we got a byte, add to the buffer
                if (m_STXETXMode == 0x42) {
                    // Masking with 0x7F undoes the sender's 0x80, turning 0x97 back into 0x17.
                    buffer[m_BytesReceived] = (byte)(nval & 0x7F);
                }
                else if (m_STXETXMode == 0x41) {
                    buffer[m_BytesReceived] = (byte)nval;
                }
                else {
                    // A data byte arriving before any 0x1A throws 522.
                    throw new DeviceException(DeviceException.ERRCODE_COMM_PACKET);
                }
                m_BytesReceived++;
                m_STXETXMode = 0x41;
            }	// while	
        }
        #endregion


    }
}
