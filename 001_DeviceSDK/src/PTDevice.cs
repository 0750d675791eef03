/*
 * Defines the PT device class. It holds the command class byte and instruction codes the partial
 * methods send, builds the device from a port object or a port name, and creates a monitor on
 * serial ports on demand. The monitor and command traffic share one port, so ExecuteCmd refuses
 * commands while the monitor thread is alive. Close and Dispose stop or dispose the monitor before
 * handing over to the base class.
 */
using System;
using System.Threading;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// PT系列设备控制类
    /// </summary>
    public partial class PTDevice : Device
    {
        #region 常量定义
            /// <summary>
            /// Class byte sent with every command from this class. The INS_ codes below pick the
            /// operation, each used by one method in the record file.
            /// </summary>
            internal const byte CLA_PTDEVICE = 0x41; //CLA

            internal const byte INS_CLEARRECORD = 0x00;
            internal const byte INS_GETRECORDCOUNT = 0x01;
            internal const byte INS_GETRECORD = 0x02;
            internal const byte INS_GETSHUTDELAY = 0x03;
            internal const byte INS_SETSHUTDELAY = 0x04;
            internal const byte INS_GETBEEPMODE = 0x05;
            internal const byte INS_SETBEEPMODE = 0x06;
            internal const byte INS_GETSCANMODE = 0x07;
            internal const byte INS_SETSCANMODE = 0x08;
            internal const byte INS_SELECTTASK = 0x09;
            internal const byte INS_GETTASKID = 0x0A;
            internal const byte INS_GETTASKMODE = 0x0B;
            internal const byte INS_SETTASKMODE = 0x0C;
            internal const byte INS_GETTASKCNT = 0x0D;
            internal const byte INS_GETTASKINFO = 0x0E;
            internal const byte INS_GETKBSUFFIX = 0x0F;
            internal const byte INS_SETKBSUFFIX = 0x10;
            internal const byte INS_STARTTASKS = 0x11;
            internal const byte INS_ADDTASK = 0x12;
            internal const byte INS_ENDTASKS = 0x13;
            internal const byte INS_WARNING_COUNT = 0x14;
            internal const byte INS_WARNING_TAG = 0x15;
            internal const byte INS_WARNING_ADD = 0x16;
            internal const byte INS_WARNING_CLEAR = 0x17;
            internal const byte INS_MAPPING_CLEAR = 0x18;
            internal const byte INS_MAPPING_ADD =0x19;
            internal const byte INS_MAPPING_TAG = 0x1A;
        #endregion

        #region 属性
            /// <summary>
            /// 获取设备的动态监测对象
            /// 详见 <see cref="Monitor"/>。
            /// </summary>
            public PTDevice.Monitor TTFMonitor
            {
                // Created on first access and reused after that. For ports that are not
                // SerialPort, the property returns null and creates nothing. While running, the
                // monitor keeps the port locked.
                get
                {
                    if( Port is SerialPort )
                    {
                        if( m_oMonitor != null )
                            return m_oMonitor;

                        m_oMonitor = new Monitor(Port as IBytePort);
                        return m_oMonitor;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            private PTDevice.Monitor m_oMonitor = null;
        #endregion

        #region 方法
            /// <summary>
            /// 默认构造函数
            /// </summary>
            public PTDevice()
            {
            }
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="oPort">端口实例</param>
            /// <remarks>
            /// 设备将使用指定的端口<paramref name="oPort"/>作为操作设备的端口。
            /// </remarks>
            public PTDevice(IPacketPort oPort) : base(oPort){}
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="strPort">端口名</param>
            /// <param name="strParams">
            /// 端口参数，具体格式可参考 <see cref="SerialPort"/>。
            /// 波特率(baudrate)多个可选项之间用半角逗号隔开。
            /// </param>
            /// <remarks>此构造函数使用指定的端口来创建设备对象。</remarks>
            /// <example>
            /// 以下代码演示如何使用端口名来创建设备对象：
            /// <code lang="cs">
            /// PTDevice oPTDevice = new PTDevice( "COM1", "reset=6,stopbits=onestopbit,timeout=3000,baudrate=9600,databits=8,parity=none"); 
            /// </code>
            /// 参数("reset=6,stopbits=onestopbit,timeout=3000,baudrate=9600,databits=8,parity=none")
            /// 是一个符合规定格式的设备描述,其指明设备使用1个停止位与无协议的串口以8个数据位,9600波特的速度进行通讯。
            /// </example>
            /// <example>
            /// 以下代码演示如何使用USB来创建设备对象：
            /// <code lang="cs">
            /// PTDevice oPTDevice = new PTDevice( "usb", "fuser=1D6B,puser=8A00" ); 
            /// </code>
            /// </example>
            public PTDevice(string strPort,string strParams)
            {
                IPacketPort oPort;
                // The name test ignores case, so "USB", "usb" and "Hid" all open an HIDPort. Any
                // other name goes to SerialPort together with the parameter string.
                if( strPort.ToLower()=="usb" || strPort.ToLower()=="hid" )
                {
                    oPort = new HIDPort(strPort,strParams);
                }
                else
                {
                    oPort = new SerialPort(strPort,strParams);
                }
                Attach(oPort);
            }
            /// <summary>
            /// 关闭设备
            /// </summary>
            /// <remarks>
            /// 关闭设备与端口后，端口将与设备解除绑定操作。
            /// </remarks>
            public override void Close()
            {
                // The monitor is stopped and dropped first, so a later TTFMonitor call builds a
                // new one.
                if( m_oMonitor != null )
                {
                    m_oMonitor.Stop();
                    m_oMonitor = null;
                }

                base.Close();
            }
            /// <summary>
            /// 执行命令指令
            /// </summary>
            /// <param name="oCmd">命令指令</param>
            /// <returns>设备应答</returns>
            public override Response ExecuteCmd(Command oCmd)
            {
                // While the monitor thread is alive it holds the port lock and consumes the
                // incoming bytes. Commands are therefore refused with ERRCODE_COMM_THREAD; a
                // stopped monitor does not block them.
                if( m_oMonitor!=null && m_oMonitor.IsAlive )
                {
                    throw new DeviceException(DeviceException.ERRCODE_COMM_THREAD);
                }

                return base.ExecuteCmd(oCmd);
            }
        #endregion

        #region 事件
            protected override void Dispose(bool bDispose)
            {
        	    // m_bDisposed keeps the cleanup from running twice. The monitor is disposed only
        	    // when bDispose is true, while base.Dispose runs in both cases.
        	    if( !m_bDisposed )
                {
                    if( bDispose )
                    {
                        if( m_oMonitor != null )
                        {
                            m_oMonitor.Dispose();
                            m_oMonitor = null;
                        }
                    }

                    base.Dispose(bDispose);
                }
            }
        #endregion
    }
}
