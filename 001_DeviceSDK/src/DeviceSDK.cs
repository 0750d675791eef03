/*
 * Splits a command into CRC8-checked frames and checks and parses frames as they arrive. It also
 * joins a multi-frame reply into one Response, and gives a base class for background port
 * listeners. makePacket cuts the command stream into frames. That stream is Cla, Ins and a
 * two-byte length, followed by Params. caclMultiFrame puts the frame count in the high nibble of
 * MultiFrame, and ToBytes serialises each frame. The parsing constructor checks each frame's
 * length and CRC, and CreateFromPackets concatenates the payloads in list order. MonitorBase.Start
 * stops any running listener before it starts MonitorFunction on a new background thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;

namespace DeviceSDK
{
    /// <summary>
    /// A RFIDAPI response.
    /// </summary>
    public class Response
    {
        private byte[] m_params = null;
        public byte[] Params
        {
            get { return m_params; }
        }
        public short ParamsLen
        {
            // A null parameter array reports length 0.
            get { return (m_params == null) ? (short)0 : (short)m_params.Length; }
        }
        public short PacketSize
        {
            // Adds the 4 header bytes: a two-byte error code and a two-byte length.
            get { return (short)(ParamsLen + 4); }
        }
        public int ErrorCode { get; set; }
        /// <summary>
        /// The first packet's Params begin with a little-endian error code and a total length, and
        /// each later packet is raw continuation data. For example, Params[0]=0x05 and
        /// Params[1]=0x01 give error code 5 + 1*256 = 261.
        /// </summary>
        public static Response CreateFromPackets(List<FVPacket> oPackets)
        {
            // An empty list, or a first packet too short to hold the 4-byte header, throws
            // ERRCODE_COMM_RECV.
            if (oPackets.Count == 0 || oPackets[0].ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_COMM_RECV);
            }

            Response oRep = new Response();
            oRep.ErrorCode = oPackets[0].Params[0] + oPackets[0].Params[1] * 256;
            int totalLen = oPackets[0].Params[2] + oPackets[0].Params[3] * 256;
            // The buffer size comes from the declared total length, not from the sum of the packet
            // lengths.
            oRep.m_params = new byte[totalLen];

            // the first packet's message contains the status, and the message length
            Array.Copy(oPackets[0].Params,
                       4,
                       oRep.m_params, 0, (oPackets[0].ParamsLen - 4));

            int nCopiedLen = oPackets[0].ParamsLen - 4;
            // Later packets are appended at nCopiedLen, in list order.
            for (int i = 1; i < oPackets.Count; ++i)
            {
                Array.Copy(oPackets[i].Params,
                           0,
                           oRep.m_params, 
                           nCopiedLen, oPackets[i].ParamsLen);

                nCopiedLen += oPackets[i].ParamsLen;
            }

            return oRep;
        }
    }

    /// <summary>
    /// One frame is laid out as Ctl, MultiFrame, a zero byte, the parameter length, then the
    /// parameters and a CRC8 byte. The frame size is padded to a multiple of 4.
    /// </summary>
    public class FVPacket
    {
        private const byte FVCTL_SLAVE = 0x40;	/* From slave, else from reader*/
        /// <summary>
        /// The 0x21 control byte used in makePacket has this bit set.
        /// </summary>
        private const byte FVCTL_CRC8 = 0x20;	/* CRC8, else checksum */

        public byte Ctl { get; set; }
        /// <summary>
        /// The high nibble holds the frame count and the low nibble holds this frame's index. The
        /// value 1 marks a single-frame message.
        /// </summary>
        public byte MultiFrame { get; set; }
        private byte[] m_params = null;
        public byte[] Params
        {
            get { return m_params; }
        }
        public byte ParamsLen
        {
            get { return (m_params == null) ? (byte)0 : (byte)m_params.Length; }
        }
        /// <summary>
        /// the size of this packet
        /// </summary>
        public int PacketSize
        {
            // Adds the 4 header bytes and 1 CRC byte, then rounds up to a multiple of 4. For
            // example, 10 parameters give 15, and (15+3)/4*4 = 16.
            get { return (ParamsLen + 4 + 1 + 3) / 4 * 4; }
        }

        public FVPacket(byte ctl, byte multiFrame, byte paramsLen)
        {
            Ctl = ctl;
            MultiFrame = multiFrame;
            if (paramsLen > 0)
            {
                m_params = new byte[paramsLen];
            }
        }

        /// <summary>
        /// nMaxLen is the number of bytes available from iIndex. The declared length plus 5 must
        /// fit in it, otherwise ERRCODE_COMM_PACKET is thrown. Header byte 2 is not read.
        /// </summary>
        public FVPacket(byte[] oDataBuff, int iIndex, byte nMaxLen)
        {
            if (nMaxLen < ((oDataBuff[3 + iIndex]) + 5))
            {
                throw new DeviceException(DeviceException.ERRCODE_COMM_PACKET);
            }

            Ctl = oDataBuff[iIndex];
            MultiFrame = oDataBuff[iIndex + 1];
            if (oDataBuff[3 + iIndex] > 0)
            {
                m_params = new byte[oDataBuff[3 + iIndex]];
                Array.Copy(oDataBuff,
                           4 + iIndex,
                           m_params,
                           0,
                           (oDataBuff[3 + iIndex]));
            }
            else
            {
                m_params = null;
            }

            // The CRC8 is seeded with 0xFF and covers the header and parameters. A mismatch throws
            // ERRCODE_COMM_CRC.
            if (oDataBuff[iIndex + 4 + ParamsLen] != Miscellaneous.Assistant.GetCrc8(0xFF, oDataBuff, iIndex, 4 + ParamsLen))
            {
                throw new DeviceException(DeviceException.ERRCODE_COMM_CRC);
            }
        }
        /// <summary>
        /// Writes the header, the parameters and the CRC, and leaves any padding bytes untouched.
        /// It returns the padded size so the caller can move to the next frame's offset.
        /// </summary>
        public int ToBytes(byte[] oDataBuff, int iIndex)
        {
            oDataBuff[iIndex + 0] = Ctl;
            oDataBuff[iIndex + 1] = MultiFrame;
            oDataBuff[iIndex + 2] = 0;
            oDataBuff[iIndex + 3] = ParamsLen;

            if (m_params != null)
            {
                Array.Copy(m_params, 0, oDataBuff, 4 + iIndex, ParamsLen);
            }
            oDataBuff[4 + ParamsLen + iIndex] = Miscellaneous.Assistant.GetCrc8(0xFF, oDataBuff, iIndex, 4 + ParamsLen);

            return PacketSize;
        }

        /// <summary>
        /// multiFrame 0 yields an empty frame. The value 1 puts oCmd.PacketSize bytes in a single
        /// frame. Otherwise the low nibble is the frame index, and the frame starts at
        /// index*nMaxSize in the command stream. For example, with nMaxSize 60 and PacketSize 150,
        /// index 2 starts at 120 and carries min(30, 60) = 30 bytes.
        /// </summary>
        internal static FVPacket makePacket(Command oCmd, byte multiFrame, byte nMaxSize)
        {
            FVPacket oPacket;
            int nPos;
            byte ctl = 0x21;
            if (multiFrame == 0)
            {
                oPacket = new FVPacket(ctl, multiFrame, 0);
                nPos = 0;
            }
            else if (multiFrame == 1)
            {
                oPacket = new FVPacket(ctl, multiFrame, (byte)oCmd.PacketSize);
                nPos = 0;
            }
            else
            {
                nPos = (multiFrame & 0x0f) * nMaxSize;
                oPacket = new FVPacket(ctl,
                                       multiFrame,
                                       (byte)(((oCmd.PacketSize - nPos) < nMaxSize) ? (oCmd.PacketSize - nPos) : nMaxSize)
                                       );
            }

            if (oPacket.ParamsLen > 0)
            {
                // Only the frame at stream offset 0 carries the four command header bytes, so its
                // slice of Params is 4 bytes shorter.
                if (nPos == 0)
                {
                    oPacket.Params[0] = oCmd.Cla;
                    oPacket.Params[1] = oCmd.Ins;
                    oPacket.Params[2] = (byte)oCmd.ParamsLen;
                    oPacket.Params[3] = (byte)(oCmd.ParamsLen >> 8);
                    if (oPacket.ParamsLen > 4)
                    {
                        Array.Copy(oCmd.Params, 0, oPacket.Params, 4, (oPacket.ParamsLen - 4));
                    }
                }
                else
                {
                    // The stream is the 4 header bytes followed by Params, so this slice starts at
                    // nPos - 4 in Params.
                    Array.Copy(oCmd.Params, nPos - 4, oPacket.Params, 0, oPacket.ParamsLen);
                }
            }

            return oPacket;
        }
        /// <summary>
        /// A length that fits returns 1. Otherwise the frame count is rounded up and placed in the
        /// high nibble with index 0. For example, 150 with 60 gives 3, which becomes 0x30.
        /// </summary>
        internal static byte caclMultiFrame(short nLen, byte nMaxSize)
        {
            return  (byte)((nLen <= nMaxSize) ? 1 : (((nLen + nMaxSize - 1) / nMaxSize) << 4));
        }

        internal static bool hasNextFrame(byte multiFrame)
        {
            // Compares the high nibble with the low nibble. For 0x30 this is 3 > 0, which is true.
            // The single-frame value 1 gives 0 > 1, which is false.
            return ((multiFrame >> 4) > (multiFrame & 0x0f));
        }
        public bool IsLastPacket()
        {
            return !hasNextFrame(MultiFrame);
        }
    }
    /// <summary>
    /// ToString returns Id, so a tag prints as its data string.
    /// </summary>
    public abstract class Tag
    {
        public abstract string Id 
        {get;}

        public override string ToString()
        {
            return Id;
        }
    }

    public class Barcode : Tag
    {
        private string _tagData;

        public Barcode(string tagData)
        {
            _tagData = tagData;
        }

        public override string Id
        {
            get { return _tagData; }
        }
    }

    public class UnknownTag : Tag
    {
        private string _tagData;
        /// <summary>
        /// Keeps the reported type separately, since Id exposes only the data.
        /// </summary>
        private readonly string _tagType;

        public UnknownTag(string tagType, string tagData)
        {
            _tagType = tagType;
            _tagData = tagData;
        }

        public override string Id
        {
            get { return _tagData; }
        }

        public string TagType
        {
            get { return _tagType; }
        }

    }
    /// <summary>
    /// A subclass supplies MonitorFunction, which Start runs on a background thread. The port is
    /// given at construction and the owner Control at Start.
    /// </summary>
    public abstract class MonitorBase : IDisposable
    {
        protected Control m_OwnerUI = null;
        protected IBytePort m_oPort = null;// serial port we listen on
        protected Thread m_MonitorThread = null; // thread used for listening on the serial port in the background
        protected abstract void MonitorFunction();
        protected bool m_bDisposed = false;

        protected MonitorBase(IBytePort oPort)
        {
            m_oPort = oPort;
        }

        ~MonitorBase()
        {
            Dispose(false);
        }
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The m_bDisposed flag makes repeated calls do nothing. The thread is stopped on both the
        /// finalizer path and the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool bDispose)
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                Stop();
                if (bDispose)
                {
                }
            }
        }
        /// <summary>
        /// The port being listened on.
        /// </summary>
        public IBytePort Port
        {
            get { return m_oPort; }
        }

        /// <summary>
        /// Begin listening.
        /// </summary>
        public void Start()
        {
            Start(null);
        }

        /// <summary>
        /// Begin listening
        /// </summary>
        public void Start(Control oOwnerUI)
        {
            // A closed port throws ERRCODE_COMM_OPEN before any thread is created.
            if (!this.Port.IsOpen)
            {
                throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);
            }

            try
            {
                // Stopping first ensures at most one monitor thread, and it clears the old owner
                // before the new one is stored.
                Stop();
                m_OwnerUI = oOwnerUI;
                ThreadStart ts = new ThreadStart(MonitorFunction);
                m_MonitorThread = new Thread(ts);
                // A background thread does not keep the process running after the foreground
                // threads end.
                m_MonitorThread.IsBackground = true;
                m_MonitorThread.Start();
            }
            catch
            {
                // An exception while creating or starting the thread is swallowed and leaves no
                // thread, so IsAlive reports false.
                m_MonitorThread = null;
            }
        }

        /// <summary>
        /// Stop listening.
        /// </summary>
        public void Stop()
        {
            m_OwnerUI = null;
            if (m_MonitorThread != null)
            {
                // Abort ends the listener wherever it is in MonitorFunction, and the reference is
                // then dropped.
                m_MonitorThread.Abort();
                m_MonitorThread = null;
            }
        }

        /// <summary>
        /// Is listening alive and valid?
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (m_MonitorThread == null)
                {
                    return false;
                }
                else if (m_MonitorThread.IsAlive)
                {
                    return true;
                }
                else
                {
                    // A thread that has finished is forgotten, so a later Stop does not abort it.
                    m_MonitorThread = null;
                    return false;
                }
            }
        }
    }
}
