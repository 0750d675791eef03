/*
 * Device layer that owns one IPacketPort and converts a Command into packets, and received packets
 * back into a Response. ExecuteCmd clears the port and sends every frame through SendCmd. Unless
 * bit 7 of the class byte is set, it then collects up to 16 packets in ReceiveRsp. The port comes
 * from the name given to the string constructor or from Attach, and Dispose releases it once.
 */
using System;
using System.Collections.Generic;

namespace DeviceSDK
{
    /// <summary>
    /// 接口设备类的中间类，用于实现一些公共的功能
    /// </summary>
    public abstract class DeviceBase : IDevice, IDisposable
    {
        protected int m_frameId = 0;
        protected IPacketPort m_oPort = null;
        protected bool m_bDisposed = false;

        protected DeviceBase()
        {

        }

        protected DeviceBase(IPacketPort oPort)
        {
            m_oPort = oPort;
        }

        protected DeviceBase(string strPortName, string strParams)
            : this()
        {
            // Matching uses the upper-cased name, so "com3" is accepted, but the port classes
            // receive the original string. "COM3" and \\.\COM10 give a SerialPort, "USB…" or
            // "HID…" a HIDPort. Any other prefix, or a name under 3 characters, throws
            // ERRCODE_FUNCTION_PARAM.
            string strPort = strPortName.ToUpper();
            if (strPort.Length < 3)
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }
            if (strPort.Substring(0, 3) == "USB" || strPort.Substring(0, 3) == "HID")
            {
                Attach(new HIDPort(strPortName, strParams));
            }
            else if (strPort.Substring(0, 3) == "COM" || strPort.StartsWith(@"\\.\COM"))
            {
                Attach(new SerialPort(strPortName, strParams));
            }
            else
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }
        }

        ~DeviceBase()
        {
            Dispose(false);
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDispose)
        {
            // The flag is set first, so a repeated Dispose or the later finalizer does nothing.
            // The port is released only on the explicit Dispose path, not from the finalizer.
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                if (bDispose)
                {
                    if (m_oPort != null)
                    {
                        m_oPort.Dispose();
                        m_oPort = null;
                    }
                }
            }
        }

        public IPacketPort Port
        {
            get
            {
                return m_oPort;
            }
        }

        /// <summary>
        /// 将端口指定为IPacketPort
        /// </summary>
        /// <param name="oPort"></param>
        public void Attach(IPacketPort oPort)
        {
            m_oPort = oPort;
        }

        public void Detach()
        {
            m_oPort = null;
        }

        /// <summary>
        /// 读写器的打开功能
        /// </summary>
        /// <returns></returns>
        public virtual bool Open()
        {
            // Open and IsValid use m_oPort without a null check, so with no port attached they
            // throw NullReferenceException.
            return m_oPort.Open();
        }

        public virtual void Close()
        {
            if (m_oPort != null)
                m_oPort.Close();
        }


        public virtual bool IsValid
        {
            get
            {
                return m_oPort.IsOpen;
            }
        }

        /// <summary>
        /// 发送一条命令
        /// </summary>
        /// <param name="oCmd">Mifare卡命令</param>
        public virtual void SendCmd(Command oCmd)
        {
            m_frameId++;
            Byte nTotalFrame = FVPacket.caclMultiFrame(oCmd.PacketSize, m_oPort.MaxPacketSize);
            // At least one packet is always sent. The frame byte from caclMultiFrame goes to
            // makePacket and is incremented after each packet until FVPacket.hasNextFrame returns
            // false.
            do
            {
                FVPacket oPkt = FVPacket.makePacket(oCmd, nTotalFrame, m_oPort.MaxPacketSize);
                m_oPort.SendPacket(oPkt);
                nTotalFrame++;
            }
            while (FVPacket.hasNextFrame(nTotalFrame));
        }

        /// <summary>
        /// 接收读写器的响应数据
        /// </summary>
        /// <param name="oRsp">响应数据</param>
        public virtual Response ReceiveRsp()
        {
            List<FVPacket> arrPkts = new List<FVPacket>();
            // At most 16 packets are read. A null packet abandons the whole response, and if no
            // last packet arrives the 16 collected packets are still passed to CreateFromPackets.
            for (byte nFrame = 0; nFrame < 16; nFrame++)
            {
                FVPacket oPkt = Port.ReceivePacket();
                if (oPkt == null)
                    return null;
                arrPkts.Add(oPkt);
                if (oPkt.IsLastPacket())
                {
                    break;
                }
            }
            return Response.CreateFromPackets(arrPkts);
        }

        public virtual Response ExecuteCmd(Command oCmd)
        {
            // Clearing first stops leftover packets from an earlier exchange being taken as this
            // reply. The card classes use class 0x11, whose bit 7 is clear, so they always wait
            // for a reply.
            Port.Clear();
            SendCmd(oCmd);
            if ((oCmd.Cla & 0x80) == 0)
            {
                return ReceiveRsp();
            }
            return null;
        }

    }
}
