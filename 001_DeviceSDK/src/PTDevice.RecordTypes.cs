/*
 * Turns the raw byte records the device stores into typed objects, and watches a serial stream for
 * text frames. Every raw record shares one layout. Bytes 0-3 are a seconds count from the epoch
 * RecordTime uses, byte 4 is a RecordType code, byte 5 is the tag data length, and tag data starts
 * at byte 6. Record.BuildRecord reads byte 4 to pick the subclass, and each subclass reads its ID
 * and extra fields out of TagData. Monitor loops over the port collecting text between ':' and a
 * carriage return. It raises each line as text, then passes it to TTFRecord.Parse and raises the
 * resulting Tag, switching to the owner UI thread when needed.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    public partial class PTDevice
    {
        #region PT系列TTF数据结构

            /// <summary>
            /// 设备缓存记录
            /// </summary>
            public abstract class Record
            {
                /// <summary>
                /// Private copy of the raw record made by the constructor. Every property reads
                /// from it, and Equals and GetHashCode compare it byte for byte.
                /// </summary>
                protected byte[] m_oRaws;

                public abstract string GetId();

                /// <summary>
                /// 是否温度标签
                /// </summary>
                public virtual bool IsTemperatureTag
                {
                    get { return false; }
                }

                /// <summary>
                /// 获取温度值
                /// </summary>
                /// <remarks>只有IsTemperatureTag返回真时才有效</remarks>
                public virtual double Temperature
                {
                    get { return 0; }
                }
                public virtual DateTime RecordTime
                {
                    get 
                    {
                        // The seconds count is added to the epoch: 86400 gives one day later. The
                        // resulting DateTime has Kind Unspecified, so it carries no time zone.
                        long lSeconds = Assistant.ToUInt32(m_oRaws,0,true);
                        return new DateTime(2000,1,1) + new TimeSpan(TimeSpan.TicksPerSecond*lSeconds);
                    }
                }

                /// <summary>
                /// Maps byte 4 to the known codes and falls back to RT_UNKNOWN for anything else,
                /// including 0. This can differ from the subclass: an RT_COUNTER record is built as
                /// FDXBRecord but still reports RT_COUNTER here.
                /// </summary>
                public RecordType RecordType
                {
                    get
                    {
                        if( m_oRaws[4] == (byte)RecordType.RT_ID64 )
                        {
                            return RecordType.RT_ID64;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_FDXB )
                        {
                            return RecordType.RT_FDXB;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_HDX )
                        {
                            return RecordType.RT_HDX;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_HITAGS )
                        {
                            return RecordType.RT_HITAGS;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_AUTH )
                        {
                            return RecordType.RT_AUTH;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_TASK )
                        {
                            return RecordType.RT_TASK;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_BARCODE )
                        {
                            return RecordType.RT_BARCODE;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_PET )
                        {
                            return RecordType.RT_PET;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_FDXM )
                        {
                            return RecordType.RT_FDXM;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_COUNTER )
                        {
                            return RecordType.RT_COUNTER;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_UHF_HEX )
                        {
                            return RecordType.RT_UHF_HEX;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_UHF_ASCII )
                        {
                            return RecordType.RT_UHF_ASCII;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_UHF_SGTIN96 )
                        {
                            return RecordType.RT_UHF_SGTIN96;
                        }
                        else if( m_oRaws[4] == (byte)RecordType.RT_UHF_USDA )
                        {
                            return RecordType.RT_UHF_USDA;
                        }
                       
                        return RecordType.RT_UNKNOWN;
                    }
                }

                /// <summary>
                /// Only the bytes are compared, so two records with the same bytes are equal
                /// whichever subclass built them. BuildRecord would pick the same subclass for both
                /// anyway, since the type byte is part of the bytes.
                /// </summary>
                public override bool Equals( Object obj )
                {
                    // 如果obj不是同样长度的Record，返回FALSE
                    Record oRecord = obj as Record;
                    if(null ==  oRecord || oRecord.m_oRaws.Length != m_oRaws.Length)
                        return false;

                    // 二进制比较内存字节数组
                    for( int i = 0; i < m_oRaws.Length; i++)
                    {
                        if( m_oRaws[i]!= oRecord.m_oRaws[i] )
                            return false;
                    }

                    // 通过所有检查后，认为相等
                    return true;
                }

                public override int GetHashCode()
                {
                    // 与Equals一致，由字节数组计算
                    int nHash = m_oRaws.Length;
                    // Starts from the length and folds in each byte, multiplying by 31 each time:
                    // {1, 2} gives (2*31+1)*31+2 = 1955. Long records wrap around int in the
                    // default unchecked context.
                    foreach( byte b in m_oRaws )
                        nHash = nHash * 31 + b;
                    return nHash;
                }

                public static Record BuildRecord(byte[] oRaws)
                {
                    // The cast accepts any byte, so unmatched codes fall through to UnknownRecord,
                    // and RT_FDXB and RT_COUNTER share FDXBRecord. The array needs at least 5
                    // bytes, or indexing throws.
                    switch( (RecordType)oRaws[4] )
                    {
                        case RecordType.RT_ID64:
                            return new ID64Record(oRaws);
                        case RecordType.RT_FDXB:
                        case RecordType.RT_COUNTER:
                            return new FDXBRecord(oRaws);
                        case RecordType.RT_HDX:
                            return new HDXRecord(oRaws);
                        case RecordType.RT_HITAGS:
                            return new HitagsRecord(oRaws);
                        case RecordType.RT_AUTH:
                            return new AuthRecord(oRaws);
                        case RecordType.RT_TASK:
                            return new TaskRecord(oRaws);
                        case RecordType.RT_BARCODE:
                            return new BarcodeRecord(oRaws);
                        case RecordType.RT_PET:
                            return new PetRecord(oRaws);
                        case RecordType.RT_FDXM:
                            return new FDXMRecord(oRaws);
                        case RecordType.RT_UHF_HEX:
                            return new UhfRecord_Hex(oRaws);
                        case RecordType.RT_UHF_ASCII:
                            return new UhfRecord_ASCII(oRaws);
                        case RecordType.RT_UHF_SGTIN96:
                            return new UhfRecord_SGTIN96(oRaws);
                        case RecordType.RT_UHF_USDA:
                            return new UhfRecord_USDA(oRaws);
                        default:
                            return new UnknownRecord(oRaws);
                    }
                }

                protected Record(byte[] oRaws)
                {
                    // Cloning means later changes to the caller's array do not reach the record.
                    m_oRaws = (byte[])oRaws.Clone();
                }
                public virtual byte[] RawData
                {
                    get
                    {
                        // Returns the internal array itself, not a copy. Writing into it changes
                        // this record, its ID and its hash code.
                        return m_oRaws;
                    }
                }
                public virtual byte[] TagData
                {
                    get
                    {
                        // A new array of byte 5's length is filled from offset 6 on every call. If
                        // the raw record is shorter than 6 plus that length, Array.Copy throws.
                        byte[] oTagData = new byte[m_oRaws[5]];
                        Array.Copy(m_oRaws,6,oTagData,0,m_oRaws[5]);
                        return oTagData;
                    }
                }
                public override string ToString()
                {
                    return Assistant.ToHexString(m_oRaws,0,m_oRaws.Length);
                }
            }

            public class UnknownRecord : Record
            {
                public UnknownRecord(byte[] oRaws)
                    : base(oRaws)
                {}

                public override string GetId()
                {
                    return "";
                }
            }
            /// <summary>
            /// Reads this tag data layout: bytes 0-7 hold the AID and bytes 8-11 the UID. Bytes
            /// 12-19 hold an authorization code of up to 8 characters, ending at the first zero
            /// byte.
            /// </summary>
            public class AuthRecord : Record
            {
                public AuthRecord(byte[] oRaws)
                    : base(oRaws)
                {}

                public override string GetId()
                {
                    return GetAID().ToString();
                }

                public ISO11784 GetAID()
                {
                    ISO11784 oAID = new ISO11784();
                    // BitConverter reads the 8 bytes in host order. Unlike ISO11784Record.GetAID,
                    // no trailer bytes are set.
                    oAID.AID = BitConverter.ToUInt64(TagData,0);
                    return oAID;
                }
                public string GetUID()
                {
                    // Bytes are printed from 11 down to 8, so 01 02 03 04 at bytes 8-11 prints as
                    // "04030201".
                    return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}",
                                    TagData[11],TagData[10],
                                    TagData[9] ,TagData[8]);
                }
                /// <summary>
                /// 授权码
                /// </summary>
                public string AuthCode
                {
                    get
                    {
                        // Null comes back only for a record whose byte 4 is not RT_AUTH. That can
                        // happen when the public constructor is called directly instead of through
                        // BuildRecord.
                        if (RecordType != RecordType.RT_AUTH)
                            return null;

                        String strAuthCode = "";
                        for (int i = 0; i < 8; i++)
                        {
                            if (TagData[12 + i] == 0)
                                break;
                            strAuthCode += ((char)TagData[12 + i]).ToString();
                        }

                        return strAuthCode;
                    }
                }
            }
            public class TaskRecord : Record
            {
                /// <summary>
                /// Builds a task record locally from the current local time, in the same raw
                /// layout: seconds low byte first, then type RT_TASK and length 16. The ID is cut
                /// to 16 characters, one byte each. Unused ID bytes stay zero because new arrays
                /// are zeroed, and GetId stops at the first of them. taskId must not be null.
                /// </summary>
                public static TaskRecord BuildRecord(string taskId)
                {
                    DateTime oEpoch = new DateTime(2000,1,1);
                    TimeSpan oTS = DateTime.Now - oEpoch;
                    // Whole seconds since the epoch, truncated to int; the value stays positive
                    // for about 68 years after the epoch.
                    int nRecordTime =  (int)oTS.TotalSeconds;
                    byte[] btBuffer = new byte[6+16];
                    btBuffer[0] = (byte)(nRecordTime & 0xFF);
                    btBuffer[1] = (byte)((nRecordTime>>8)&0xFF);
                    btBuffer[2] = (byte)((nRecordTime>>16)&0xFF);
                    btBuffer[3] = (byte)((nRecordTime>>24)&0xFF);
                    btBuffer[4] = (byte)RecordType.RT_TASK;
                    btBuffer[5] = 16;
                    for( int i = 0; i < 16 && i < taskId.Length; i++ )
                        btBuffer[6+i] = (byte)taskId[i];

                    return new TaskRecord(btBuffer);
                }

                public TaskRecord(byte[] oRaws)
                    : base(oRaws){}

                public override string GetId()
                {
                    System.Text.StringBuilder oStrBuilder = new System.Text.StringBuilder();
                    byte[] btTagData = this.TagData;
                    for (int i = 0; i < btTagData.Length; i++)
                    {
                        if (btTagData[i] == 0)
                            break;

                        oStrBuilder.Append((char)btTagData[i]);
                    }
                    return oStrBuilder.ToString();
                }
            }
            /// <summary>
            /// Shared base of the FDX-B and HDX records. Tag data bytes 0-7 hold the AID in host
            /// order and bytes 8-10 the trailer. A trailer starting with 0x80 marks a temperature
            /// tag, whose bytes 9 and 10 carry the reading.
            /// </summary>
            public abstract class ISO11784Record : Record
            {
                protected ISO11784Record(byte[] oRaws) : base(oRaws) {}

                public override string GetId()
                {
                    return GetAID().ToString();
                }
                public ISO11784 GetAID()
                {
                    ISO11784 oAID = new ISO11784();
                    oAID.AID = BitConverter.ToUInt64(TagData,0);
                    oAID.Trailer[0] = TagData[8];
                    oAID.Trailer[1] = TagData[9];
                    oAID.Trailer[2] = TagData[10];
                    return oAID;
                }
                public override bool IsTemperatureTag
                {
                    get
                    {
                        return TagData[8]==0x80;
                    }
                }
                public override double Temperature
                {
                    get
                    {
                        // Records with fewer than 11 tag bytes report 0 instead of reading past
                        // the end.
                        if(TagData.Length < 11) return 0;

                        // A big-endian value minus 27315, in hundredths. For example, bytes 0x79,
                        // 0x27 give 31015, and (31015-27315)/100 = 37.0.
                        return (TagData[10]+TagData[9]*256-27315)/100.0;
                    }
                }
            }
            public class FDXBRecord : ISO11784Record
            {
                public FDXBRecord(byte[] oRaws)
                    : base(oRaws)
                {
                }
            }
            public class HDXRecord : ISO11784Record
            {
                public HDXRecord(byte[] oRaws)
                    : base(oRaws)
                {
                }
            }
            public class ID64Record : Record
            {
                public ID64Record(byte[] oRaws)
                    : base(oRaws)
                {
                }
                public ID64 GetID64()
                {
                    return new ID64(TagData,0);
                }
                public override string GetId()
                {
                    return GetID64().ToString();
                }
                /// <summary>
                /// The flag sits at tag byte 5 and the reading in bytes 6 and 7, earlier than in
                /// ISO11784Record. Temperature computes it the same way: big-endian value minus
                /// 27315, divided by 100, and 0 for fewer than 8 tag bytes.
                /// </summary>
                public override bool IsTemperatureTag
                {
                    get
                    {
                        return TagData[5]==0x80;
                    }
                }
                public override double Temperature
                {
                    get
                    {
                        if (TagData.Length < 8) return 0;

                        return (TagData[7] + TagData[6] * 256 - 27315) / 100.0;
                    }
                }
            }
            public class BarcodeRecord : Record
            {
                public BarcodeRecord(byte[] oRaws)
                    : base(oRaws)
                {}

                public override string GetId()
                {
                    // Each of the declared tag bytes becomes one char with the same code (0-255),
                    // so multi-byte text is not decoded.
                    int nTagSize = m_oRaws[5];
                    System.Text.StringBuilder oStrBuilder = new System.Text.StringBuilder(nTagSize);
                    for (int i = 0; i < nTagSize; i++)
                    {
                        oStrBuilder.Append((char)TagData[i]);
                    }
                    return oStrBuilder.ToString();
                }
            }
            public class FDXMRecord : Record
            {
                public FDXMRecord(byte[] oRaws)
                    : base(oRaws)
                {
                }

                public FDXM GetFDXM()
                {
                    return FDXM.ParseFDXM(TagData);
                }
                public override string GetId()
                {
                    return GetFDXM().ToString();
                }
                /// <summary>
                /// Uses the same flag and reading positions as ISO11784Record.
                /// </summary>
                public override bool IsTemperatureTag
                {
                    get
                    {
                        return TagData[8]==0x80;
                    }
                }
                public override double Temperature
                {
                    get
                    {
                        if (TagData.Length < 11) return 0;

                        return (TagData[10] + TagData[9] * 256 - 27315) / 100.0;
                    }
                }
            }
            public class HitagsRecord : Record
            {
                public HitagsRecord(byte[] oRaws)
                    : base(oRaws)
                {}

                public override string GetId()
                {
                    // The first four tag bytes are printed in reverse order, as in
                    // AuthRecord.GetUID.
                    return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}",
                                    TagData[3],TagData[2],
                                    TagData[1] ,TagData[0]);
                }
                public ID64 GetID64()
                {
                    // Tag byte 5 selects the decoder. Masked with 0x7C, which drops bit 7 and the
                    // two low bits, 0x24 or 0x34 means ID64 and 0x08 means FDXM. GetAID masks with
                    // 0xFC instead and wants 0x48. So 0xA6 masks to 0x24 and decodes as ID64,
                    // while 0x4A matches only GetAID. A byte that matches nothing returns null.
                    if ((TagData[5]&0x7C) == 0x24 || (TagData[5]&0x7C) == 0x34)
                    {
                        byte[] btTemp = new byte[8];
                        // The 8 bytes from tag byte 8 are copied and passed through
                        // Assistant.ReverseBits. They are then turned into a bit sequence for
                        // ID64.ParseFDX; GetFDXM and GetAID do the same with 16 bytes.
                        Array.Copy(TagData, 8, btTemp, 0, 8);
                        Assistant.ReverseBits(btTemp);
                        return ID64.ParseFDX(Assistant.CreateBits(btTemp, 0, 8));
                    }
                    else
                    {
                        return null;
                    }
                }
                public FDXM GetFDXM()
                {
                    if ((TagData[5]&0x7C) == 0x08)
                    {
                        byte[] btTemp = new byte[16];
                        Array.Copy(TagData, 8, btTemp, 0, 16);
                        Assistant.ReverseBits(btTemp);
                        return FDXM.Parse(Assistant.CreateBits(btTemp, 0, 16));
                    }
                    else
                    {
                        return null;
                    }
                }
                public ISO11784 GetAID()
                {
                    if ((TagData[5] & 0xFC) == 0x48)
                    {
                        byte[] btTemp = new byte[16];
                        Array.Copy(TagData, 8, btTemp, 0, 16);
                        Assistant.ReverseBits(btTemp);
                        return ISO11784.ParseFDXB(Assistant.CreateBits(btTemp, 0, 16));
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            /// <summary>
            /// Shares AuthRecord's AID and UID positions, and reads its extra fields from byte 12
            /// and bytes 16-17.
            /// </summary>
            public class PetRecord : Record
            {
                public PetRecord(byte[] oRaws)
                    : base(oRaws)
                {}
                public override string GetId()
                {
                    return GetAID().ToString();
                }

                public ISO11784 GetAID()
                {
                    ISO11784 oAID = new ISO11784();
                    oAID.AID = BitConverter.ToUInt64(TagData, 0);
                    return oAID;
                }
                public string GetUID()
                {
                    return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}",
                                    TagData[11], TagData[10],
                                    TagData[9] , TagData[8]);
                }

                public int VerifiedYear
                {
                    get
                    {
                        if (TagData[12] == 0)
                        {
                            return 0;
                        }
                        else
                        {
                             // Integer division: a byte value of 30 gives 2000 + 2 = 2002, and
                             // values 1 to 11 give 2000. A zero byte is reported as 0 instead.
                             return 2000+(TagData[12]/12);
                        }
                    }
                }
                public string CityCode
                {
                    get
                    {
                        // Bytes 16 then 17 as four hex digits: 0x12, 0x34 give "1234".
                        return String.Format("{0:X2}{1:X2}", TagData[16], TagData[17]);
                    }
                }
            }
            public class UhfRecord_Hex : Record
            {
                public UhfRecord_Hex(byte[] oRaws)
                    : base(oRaws)
                {}
                public override string GetId()
                {
                    // Byte 5 sets how many bytes from offset 6 are shown, two hex digits each.
                    byte iTagSize = m_oRaws[5];
                    return Assistant.ToHexString(m_oRaws,6,iTagSize);
                }
            }
            public class UhfRecord_ASCII : Record
            {
                public UhfRecord_ASCII(byte[] oRaws)
                    : base(oRaws)
                {}
                public override string GetId()
                {
                    byte iTagSize = m_oRaws[5];
                    // Decoded as ASCII, where .NET maps bytes above 0x7F to '?'.
                    return Encoding.ASCII.GetString(m_oRaws,6,iTagSize);
                }
            }
            public class UhfRecord_SGTIN96 : Record
            {
                public UhfRecord_SGTIN96(byte[] oRaws)
                    : base(oRaws)
                {}
                public override string GetId()
                {
                    byte iTagSize = m_oRaws[5];
                    byte[] btTemp = new byte[iTagSize];
                    Array.Copy(m_oRaws,6,btTemp,0,iTagSize);
                    return Assistant.DecodeSgtin96(btTemp);
                }
            }

            public class UhfRecord_USDA : Record
            {
                public UhfRecord_USDA(byte[] oRaws)
                    : base(oRaws)
                { }
                public override string GetId()
                {
                    // Byte 5 is not used: exactly 8 bytes from offset 6 are read as a signed
                    // integer in host order. The raw record must therefore hold at least 14 bytes.
                    return BitConverter.ToInt64(m_oRaws, 6).ToString();
                }
            }
            /// <summary>
            /// PT系列设备动态监测类
            /// </summary>
            public class Monitor : MonitorBase
            {
                #region 构造函数
                public Monitor(IBytePort oPort)
                    : base(oPort)
                { }
                #endregion
                /// <summary>
                /// Runs with the port locked for the whole loop, which has no exit of its own and
                /// ends only when an exception leaves it. Text is gathered between ':' and a
                /// carriage return. For the bytes "xx:FDXB=0123\r\n", the "xx" and the trailing
                /// line feed are dropped. "FDXB=0123" is raised as text, then parsed.
                /// </summary>
                protected override void MonitorFunction()
                {
                    StringBuilder strLineBuilder = new StringBuilder(256);
                    int nChar;
                    bool bUseFlag = false;
                    int nWaitCount = 0;
                    lock (Port)
                    {
                        while (true)
                        {
                            nChar = Port.ReadByte();
                            // A negative value means no byte was available. After more than 100
                            // empty reads in a row, at least a second of 10 ms sleeps, a
                            // half-received line is thrown away.
                            if (0 > nChar)
                            {
                                nWaitCount++;
                                if (nWaitCount > 100)
                                {
                                    nWaitCount = 0;
                                    strLineBuilder.Remove(0, strLineBuilder.Length);
                                }

                                Thread.Sleep(10);
                                continue;
                            }
                            nWaitCount = 0;

                            switch ((char)nChar)
                            {
                                case ':':	//开始符
                                    // A new ':' restarts the line even in the middle of a frame,
                                    // dropping what was gathered.
                                    strLineBuilder.Remove(0, strLineBuilder.Length);
                                    bUseFlag = true;
                                    break;

                                case '\r':	//结束符
                                    // An empty line raises nothing and leaves the frame state
                                    // unchanged.
                                    if (0 < strLineBuilder.Length)
                                    {
                                        TextNotifyRaise(this, strLineBuilder.ToString());
                                        //解析数据内容
                                        Tag oData = PTDevice.TTFRecord.Parse(strLineBuilder.ToString());
                                        // When Parse returns null, the line is reported only as
                                        // text.
                                        if (oData != null)
                                            RecordNotifyRaise(this, oData);
                                        strLineBuilder.Remove(0, strLineBuilder.Length);
                                        // Clearing the flag means bytes after the terminator, such
                                        // as a line feed, are ignored until the next ':'.
                                        bUseFlag = false;
                                    }
                                    break;

                                default:
                                    if (bUseFlag)
                                        strLineBuilder.Append((char)nChar);
                                    break;
                            }
                        }
                    }
                }
                /// <summary>
                /// When the owner UI object needs marshalling, the method re-invokes itself through
                /// its Invoke. That blocks the monitor thread until the handlers finish on the UI
                /// thread, where InvokeRequired is false and the event fires. With no owner set,
                /// handlers run on the monitor thread.
                /// </summary>
                protected void RecordNotifyRaise(MonitorBase oMonitor,Tag oRecord)
                {
                    if (m_OwnerUI != null && m_OwnerUI.InvokeRequired)
                    {
                        RecordDelegate oHandler = new RecordDelegate(RecordNotifyRaise);
                        m_OwnerUI.Invoke(oHandler, new Object[] { oMonitor, oRecord });
                    }
                    else
                    {
                        if (RecordNotify != null)
                            RecordNotify(oMonitor, oRecord);
                    }
                }
                /// <summary>
                /// Uses the same marshalling as RecordNotifyRaise, for the raw line text.
                /// </summary>
                protected void TextNotifyRaise(MonitorBase oMonitor, string strText)
                {
                    if (m_OwnerUI != null && m_OwnerUI.InvokeRequired)
                    {
                        TextDelegate oHandler = new TextDelegate(TextNotifyRaise);
                        m_OwnerUI.Invoke(oHandler, new Object[] { oMonitor, strText });
                    }
                    else
                    {
                        if (TextNotify != null)
                            TextNotify(oMonitor, strText);
                    }
                }

                #region Delegate 定义
                /// <summary>
                /// 文本数据报告代理
                /// </summary>
                public delegate void TextDelegate(MonitorBase oSrc, string strLine);
                /// <summary>
                /// 标签数据报告代理
                /// </summary>
                public delegate void RecordDelegate(MonitorBase oSrc, Tag oTagData);
                #endregion
                #region event
                public event TextDelegate TextNotify;
                public event RecordDelegate RecordNotify;
                #endregion
            }
            /// <summary>
            /// The values are the type codes found at byte 4 of a raw record. RT_UNKNOWN (0) is
            /// what Record.RecordType returns for any code not listed.
            /// </summary>
            public enum RecordType : byte
            {
                RT_ID64 = 0x20,//32

                RT_AUTH = 0xA0,//160
                RT_TASK = 0xFF,//255

                RT_HDX = 0x10,//16
                RT_FDXB = 0x40,//64
                RT_FDXM = 0x41,//65
                RT_COUNTER = 0x42,//66


                RT_HITAGS = 0x80,     //128
                RT_PET = 0x81,   //129

                RT_BARCODE = 0xF0,   //240 

                RT_UHF_HEX = 0x02,
                RT_UHF_ASCII = 0x12,
                RT_UHF_SGTIN96 = 0x22,
                RT_UHF_USDA = 0x32,

                RT_UNKNOWN = 0x00
            }
        #endregion
    }
}
