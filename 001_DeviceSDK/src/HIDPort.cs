/*
 * Talks to a USB HID device through Windows feature reports. It finds a port by enumerating
 * present HID interfaces through SetupAPI and keeping those whose path contains the configured
 * vendor and product IDs. Open then opens one of them, reads its capabilities and takes the report
 * ID from its first feature value capability. After that, SendPacket wraps a packet in a buffer
 * prefixed with the report ID, which SendRaw pads to the full feature report length. ReceivePacket
 * reads one feature report and builds a packet from everything after the report ID. The handle
 * field doubles as the open flag, so Open must succeed before Clear, SendRaw or ReceiveRaw, which
 * otherwise throw.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO.Ports;

using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// 接口类型的HID传输实现类。
    /// </summary>
    public class HIDPort : IPacketPort, ICommPort, IDisposable
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public HIDPort()
        {
            // A name of exactly "HID" makes Open try each matching device in turn instead of a
            // fixed index.
            m_strPortName = "HID";
            m_reportId = 0x00;
            _vid = 0x2008;
            _pid = 0xF0FA;
        }

        Win32SDK.HidCaps m_Capabilities;

        /// <summary>
        /// (IntPtr)(-1), the invalid handle value that CreateFile returns on failure, marks the
        /// port as closed; IsOpen and Close both test against it.
        /// </summary>
        private IntPtr m_hPort = (IntPtr)(-1);

        /// <summary>
        /// Set on the first Dispose call, so Close runs at most once through the dispose path,
        /// whether it comes from Dispose or from the finalizer.
        /// </summary>
        protected bool m_bDisposed = false;

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="strPortName">端口名称。可保留以兼用。</param>
        /// <param name="strParams">端口参数。</param>
        public HIDPort(string strPortName, string strParams)
        {
            // The prefix is checked case-insensitively for "USB" or "HID". A name shorter than 3
            // characters makes Substring throw ArgumentOutOfRangeException before either check
            // runs.
            if (strPortName.ToUpper().Substring(0, 3) != "USB" 
                && strPortName.ToUpper().Substring(0, 3) != "HID")
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            int tmpVal;
            // Any suffix must parse as an int, which Open later uses as the zero-based index among
            // matching devices; for example, "USB1" selects the second match.
            if (strPortName.Length != 3 && !int.TryParse(strPortName.Substring(3, strPortName.Length - 3), out tmpVal))
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);

            m_strPortName = strPortName;
            m_reportId = 0x00;
            _vid = 0x2008;
            _pid = 0xF0FA;

            if (strParams!=null)
            {
                // strParams holds key=value pairs separated by ';' or ','. Keys are matched
                // case-insensitively, and unknown keys are ignored.
                string[] strAry = strParams.Split(new char[] { ';', ',' });
                foreach (string str in strAry)
                {
                    string[] s = str.Split(new char[] { '=' });
                    if (s[0].ToUpper() == "TIMEOUT")
                        Timeout = int.Parse(s[1]);
                    else if (s[0].ToUpper() == "PID")
                    {
                        // The first two bytes from HexToBytes form the ID, first byte high: bytes
                        // 0x12 and 0x34 give 0x1234. Fewer than two bytes makes the indexing
                        // throw.
                        byte[] tmp=Assistant.HexToBytes(s[1]);
                        _pid = tmp[0] * 256 + tmp[1];
                    }
                    else if (s[0].ToUpper() == "VID")
                    {
                        byte[] tmp = Assistant.HexToBytes(s[1]);
                        _vid = tmp[0] * 256 + tmp[1];
                    }

                }
            }
        }

        ~HIDPort()
        {
            // Runs only when Dispose was not called, because Dispose suppresses finalization; it
            // still closes the native handle.
            Dispose(false);            
        }

        /// <summary>
        /// 释放资源。
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放指定的资源。
        /// </summary>
        /// <param name="bDispose">指定是否需要释放非托管的资源。释放所有。</param>
        protected virtual void Dispose(bool bDispose)
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;

                // Close is called whatever bDispose is, because the HID handle is unmanaged and
                // has to be released on both the Dispose path and the finalizer path.
                Close();

                if (bDispose)
                {
                }
            }
        }

        /// <summary>
        /// 只读属性，获取端口名称。
        /// </summary>
        public string PortName { get { return m_strPortName; } }

        private string m_strPortName;

        private byte m_reportId;

        /// <summary>
        /// 访问报告Id。
        /// </summary>
        public byte ReportId
        {
            get { return m_reportId; }
            set { m_reportId = value; }
        }

        /// <summary>
        /// 只读属性。获取最大包长度。
        /// </summary>
        public byte MaxPacketSize { get { return (byte)(m_Capabilities.FeatureReportByteLength - 1); } }
        
        /// <summary>
        /// 产品代码
        /// </summary>
        private int _pid;
        /// <summary>
        /// 厂商代码
        /// </summary>
        private int _vid;
        /// <summary>
        /// 打开指定的端口。
        /// </summary>
        /// <returns>返回是否打开成功。</returns>
        public bool Open()
        {
            // Any handle from an earlier Open is released first, so opening again does not leave
            // the old handle open.
            Close();
            string s;
            int nPort;
			
            // With an index suffix, only that one matching device is tried, and a failed
            // CreateFile ends Open with false.
            if (PortName.Length > 3)
            {
                nPort = int.Parse(PortName.Substring(3, PortName.Length - 3));
                s = FindHIDPath(nPort);
                if (s == null) return false;
				
                // Desired access and share mode are both 0. All later I/O in this class goes
                // through HidD_ calls on this handle, not through ReadFile or WriteFile.
                m_hPort = Win32SDK.CreateFile(s, 0, 0, IntPtr.Zero, 
                    Win32SDK.CreateDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
                if (m_hPort == (IntPtr)(-1))
                    return false;
            }
            else
            {
                // Scans matches from index 0 and skips any device that CreateFile cannot open. For
                // example, if match 0 fails and match 1 opens, the port uses match 1; when
                // FindHIDPath runs out of matches, Open returns false.
                nPort = 0;
                while (true)
                {
                    s = FindHIDPath(nPort++);
                    if (s == null) return false;
                    m_hPort = Win32SDK.CreateFile(s,0 ,0, IntPtr.Zero,
                    	Win32SDK.CreateDisposition.OPEN_EXISTING, 0, IntPtr.Zero);

                    if (m_hPort == (IntPtr)(-1))
                        continue;
                    else break;
                }
            }
			
            IntPtr pp;
            // The capabilities supply FeatureReportByteLength, which sizes every report sent or
            // received later and also MaxPacketSize.
            if (Win32SDK.HidD_GetPreparsedData(m_hPort, out pp))
            {
                Win32SDK.HidP_GetCaps(pp, out m_Capabilities);

                short icount = m_Capabilities.NumberFeatureValueCaps;
                // val is sized from NumberFeatureValueCaps, so val[0] below needs the device to
                // report at least one feature value capability; otherwise the indexing throws.
                Win32SDK.HidValueCaps[] val = new Win32SDK.HidValueCaps[icount];

                Win32SDK.HidP_GetSpecificValueCaps(Win32SDK.HidReportType.Feature, 0, 0, 0, val, ref icount, pp);
                // The preparsed data is freed as soon as the capabilities are copied into managed
                // structures; nothing later uses pp.
                Win32SDK.HidD_FreePreparsedData(ref pp);

                // The report ID of the first feature value capability becomes the ID that
                // SendPacket and ReceivePacket use.
                ReportId = val[0].ReportID;
                return true;
            }
            // If the preparsed data can't be read, the opened handle is closed again, so IsOpen
            // stays false after a failed Open.
            Close();
            return false;
        }

        /// <summary>
        /// 关闭端口。
        /// </summary>
        public void Close()
        {
            // Once the handle is reset, a repeated call does nothing, so Open, Dispose and the
            // finalizer can all call it.
            if (m_hPort != (IntPtr)(-1))
            {
                Win32SDK.CloseHandle(m_hPort);
                m_hPort = (IntPtr)(-1);
            }
        }

        /// <summary>
        /// 访问/设置接收的超时。单位毫秒。
        /// </summary>
        public int Timeout { get { return 0; } set { } }

        /// <summary>
        /// 清空缓冲区。
        /// </summary>
        public void Clear()
        {
            if (!IsOpen) throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);

            // HidD_FlushQueue discards the input reports that are buffered for this handle.
            Win32SDK.HidD_FlushQueue(m_hPort);
        }

        /// <summary>
        /// 只读属性。访问端口是否打开。
        /// </summary>
        public bool IsOpen { get { return m_hPort != (IntPtr)(-1); } }

        /// <summary>
        /// 发送数据包。
        /// </summary>
        /// <param name="oPacket">数据包。</param>
        protected void SendRaw(byte[] oPacket)
        {
            if (!IsOpen) throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);
            // The full feature report length is passed, so a shorter buffer is padded with zeros to
            // that length. The report ID is in byte 0.
            if (oPacket.Length < m_Capabilities.FeatureReportByteLength)
                Array.Resize(ref oPacket, m_Capabilities.FeatureReportByteLength);
            // Array.Resize creates a new array, so the caller's buffer is left unchanged. If a
            // buffer is longer than the report, only its first FeatureReportByteLength bytes are
            // passed.
            if (!Win32SDK.HidD_SetFeature(m_hPort, oPacket, (uint)m_Capabilities.FeatureReportByteLength))
                throw new DeviceException(DeviceException.ERRCODE_COMM_SEND);
        }

        /// <summary>
        /// 接收数据包。
        /// </summary>
        /// <param name="nReportId"></param>
        /// <returns>返回接收到的数据。</returns>
        protected byte[] ReceiveRaw(byte nReportId)
        {
            if (!IsOpen) throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);
            // The buffer has the full feature report length, and byte 0 is preset to the report
            // ID, which HidD_GetFeature uses to pick the report. The returned array still starts
            // with that ID.
            byte[] oRaws = new byte[m_Capabilities.FeatureReportByteLength];
            oRaws[0] = nReportId;
            if (!Win32SDK.HidD_GetFeature(m_hPort, oRaws, (uint)m_Capabilities.FeatureReportByteLength))
                throw new DeviceException(DeviceException.ERRCODE_COMM_RECV);
            return oRaws;
        }

        /// <summary>
        /// 查找指定Vid和Pid的HId设备路径中第nPortIndex个。
        /// </summary>
        /// <param name="nVid">Vid。</param>
        /// <param name="nPid">Pid</param>
        /// <param name="nPortIndex">指定序号。</param>
        /// <returns>如果存在则返回该路径，否则返回null。</returns>
        public static string FindDevice(int nVid, int nPid, int nPortIndex)
        {
            //open a device info set indexed by its guid, then search for matched device info record 
            string strPath = string.Empty;
            // Matches by substring against the IDs in lowercase, zero-padded hex; for example, vid
            // 0x2008 and pid 0xF0FA give "vid_2008&pid_f0fa". IndexOf compares case-sensitively.
            string strMatchedName = string.Format("vid_{0:x4}&pid_{1:x4}", nVid, nPid);

            Guid oGUID;
            Win32SDK.HidD_GetHidGuid(out oGUID); //get guid

            // DIGCF_PRESENT | DIGCF_DEVICEINTERFACE limits the set to interfaces of the HID class
            // GUID on devices that are currently present.
            IntPtr hInfoSet = Win32SDK.SetupDiGetClassDevs(ref oGUID, null, IntPtr.Zero,
                Win32SDK.DIGCF_PRESENT | Win32SDK.DIGCF_DEVICEINTERFACE);
            try
            {
                Win32SDK.DeviceInterfaceData oInterface = new Win32SDK.DeviceInterfaceData();

                // SetupAPI requires Size to be set to the structure size before enumerating.
                oInterface.Size = Marshal.SizeOf(oInterface);

                int iIndex = 0;
                // Enumeration ends when SetupDiEnumDeviceInterfaces returns false for an index
                // past the last interface.
                while (Win32SDK.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref oGUID, (uint)iIndex, ref oInterface))
                {
                    string strDevicePath = GetDevicePath(hInfoSet, ref oInterface);
                    if (strDevicePath != null && strDevicePath.IndexOf(strMatchedName) >= 0)
                    {
                        // nPortIndex counts down over the matches: 0 or less returns the current
                        // match. Index 2 therefore returns the third matching path, and a negative
                        // index acts like 0.
                        if (nPortIndex <= 0)
                            return strDevicePath;
                        nPortIndex--;
                    }
                    iIndex++;
                }
            }
            catch (System.Exception)
            {
                // Any exception during enumeration yields null, as if nothing had matched, while
                // the finally block still destroys the info set.
                return null;
            }
            finally
            {
                Win32SDK.SetupDiDestroyDeviceInfoList(hInfoSet);
            }
            return null;
        }

        /// <summary>
        /// 查找默认Vid和Pid的HId设备路径。
        /// </summary>
        /// <param name="nPortIndex">指定序号。</param>
        /// <returns>如果存在则返回该路径，否则返回null。</returns>
        public string FindHIDPath(int nPortIndex)
        {
            return FindDevice(_vid, _pid, nPortIndex);            
        }

        /// <summary>
        /// 为给定的设备接口数据获取设备路径。设备路径是标识某个设备的字符串。
        /// </summary>
        /// <param name="hInfoSet">包含与Interface参数所引用的设备相关信息的句柄。</param>
        /// <param name="oInterface">一个设备接口数据。</param>
        /// <returns>返回设备路径，否则返回null。</returns>
        private static string GetDevicePath(IntPtr hInfoSet, ref Win32SDK.DeviceInterfaceData oInterface)
        {
            uint length = 0;
            // The first call passes no buffer only to learn the required size in length, and it
            // reports failure for that reason. The detail is therefore fetched in the failure
            // branch, and a success here leads to null.
            if (!Win32SDK.SetupDiGetDeviceInterfaceDetail(
                hInfoSet, ref oInterface, IntPtr.Zero, 0, ref length, IntPtr.Zero))
            {
                Win32SDK.DeviceInterfaceDetailData oDetail = new Win32SDK.DeviceInterfaceDetailData();
                // SetupAPI checks Size against the fixed header size of the detail structure, not
                // the size of the whole managed struct: 5 in a 32-bit process, 8 in a 64-bit one.
                oDetail.Size = IntPtr.Size == 8 ? 8 : 5;
                // The second call fills the managed detail structure, using the length returned by
                // the first call.
                if (Win32SDK.SetupDiGetDeviceInterfaceDetail(
                    hInfoSet, ref oInterface, ref oDetail, length, ref length, IntPtr.Zero))
                    return oDetail.DevicePath;
            }
            return null;
        }

        /// <summary>
        /// 根据数据包创建原始数据包。
        /// </summary>
        /// <param name="nReportId">报告Id。</param>
        /// <param name="oPacket">数据包。</param>
        /// <returns>返回原始数据包。</returns>
        public static byte[] CreateRaw(byte nReportId, FVPacket oPacket)
        {
            byte[] oRaws;
            // Byte 0 holds the report ID, and the packet is written from byte 1. The buffer is
            // PacketSize bytes when PacketSize exceeds ParamsLen + 5, and PacketSize + 4
            // otherwise; SendRaw later pads it to the feature report length.
            if (oPacket.PacketSize > oPacket.ParamsLen + 4 + 1) // 3[Header] + 1[Trailer] = 4
                oRaws = new byte[oPacket.PacketSize];
            else
                oRaws = new byte[oPacket.PacketSize + 4];

            oRaws[0] = nReportId;
            oPacket.ToBytes(oRaws, 1);

            return oRaws;
        }

        /// <summary>
        /// 从端口接收一个数据包。
        /// </summary>
        /// <returns>返回接收到的数据包。如果未能接收到，可以返回null引用。</returns>
        public FVPacket ReceivePacket()
        {
            FVPacket p;
            // Reads using the report ID that Open set; the result has that ID in byte 0.
            byte[] oRaws = ReceiveRaw(ReportId);
            if (oRaws == null || oRaws.Length == 0)
                throw new DeviceException(DeviceException.ERRCODE_COMM_RECV);
            // The packet is parsed from byte 1, which skips the report ID, with the remaining
            // length cast to byte.
            p = new DeviceSDK.FVPacket(oRaws, 1, (byte)(oRaws.Length - 1));
            return p;
        }

        /// <summary>
        /// 发送一个数据包。
        /// </summary>
        /// <param name="oPacket">数据包。</param>
        public void SendPacket(FVPacket oPacket)
        {
            // SendRaw throws DeviceException if the port is closed or if HidD_SetFeature fails.
            byte[] buff = CreateRaw(ReportId, oPacket);
            SendRaw(buff);
        }
    }
}
