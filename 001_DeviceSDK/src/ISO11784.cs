/*
 * Holds an ISO 11784/11785 animal identification code as one 64-bit value plus three trailer
 * bytes, and converts it to and from radio bit frames. The properties read and write bit fields of
 * that value by shifting and masking, leaving all other bits unchanged. Id and ParseAID map the
 * value to and from the 15-digit text form of country plus national code. ParseFDXB finds and
 * checks an FDX-B frame in a captured bit stream. CreateFDXB and CreateHDX build 128-bit frames
 * from the current value, each appending a CRC over the eight value bytes from
 * Assistant.GetCrc16L.
 */
using System;
using System.Text;
using System.Collections;


namespace DeviceSDK
{
    /// <summary>
    /// 表示ISO11784/ISO11785标准宠物标签。
    /// </summary>    
    public class ISO11784 : Tag
    {
        /// <summary>
        /// Starts with only bit 63 set, which AnimalTag reads as true; Reset restores this value.
        /// </summary>
        private UInt64 m_AID = 0x8000000000000000;

        #region 构造函数

        /// <summary>
        /// 构造函数。
        /// </summary>
        public ISO11784()
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="iCountry">几个国家代码值。必须由3位宽。</param>
        /// <param name="iNational">全国代码值。必须由12位宽。</param>
        public ISO11784(Int16 iCountry, Int64 iNational)
        {
            Country = iCountry;
            National = iNational;
            // Reserved1996 is cleared here. Bit 63 keeps its default, so the tag starts out as an
            // animal tag.
            Reserved1996 = 0;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="iCountry">几个国家代码值。必须由3位宽。</param>
        /// <param name="iNational">全国代码值。必须由12位宽。</param>
        /// <param name="iReserved1996">保留位。必须为14位宽。</param>
        public ISO11784(Int16 iCountry, Int64 iNational, Int16 iReserved1996)
        {
            Country = iCountry;
            National = iNational;
            Reserved1996 = iReserved1996;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="nAId">AId值。</param>
        public ISO11784(UInt64 nAId)
        {
            // The whole value is taken as it is, and the trailer stays all zero.
            m_AID = nAId;
        }

        /// <summary>
        /// 拷贝构造函数。
        /// </summary>
        /// <param name="oAId">被拷贝实例。</param>
        public ISO11784(ISO11784 oAId)
        {
            m_AID = oAId.AID;
            Trailer[0] = oAId.Trailer[0];
            Trailer[1] = oAId.Trailer[1];
            Trailer[2] = oAId.Trailer[2];
        }
        #endregion

        #region 公共动态成员

        /// <summary>
        /// 表示父类的标签值的字符串。
        /// </summary>
        public override string Id { get { return string.Format("{0:d3}{1:d12}", Country, National); } }

        /// <summary>
        /// 把标签号进行格式化。
        /// </summary>
        /// <param name="strFormat">格式化字符串。{0}代表国家代码;{1}、{2}、{3}、{4}代表全国代码的各段。</param>
        /// <returns></returns>
        public string ToString(String strFormat)
        {
                // Splits the national code into a leading part and three 3-digit groups:
                // 123456789012 gives 123, 456, 789 and 12. Any zero padding of the groups is left
                // to the format string.
                UInt16 b1, b2, b3, b4;
                UInt64 t = (UInt64)this.National;
                b1 = (UInt16)(t / 1000000000u);
                b2 = (UInt16)((t / 1000000u) % 1000u);
                b3 = (UInt16)((t / 1000u) % 1000u);
                b4 = (UInt16)(t % 1000u);
                return string.Format(strFormat, this.Country, b1, b2, b3, b4);
            
        }    
        /// <summary>
        /// 访问国家代码。
        /// </summary>
        public Int16 Country
        {
            // Country occupies bits 38 to 47. Shifting left by 16 drops bits 48 to 63, and
            // shifting right by 54 brings bit 38 down to bit 0, leaving 10 bits.
            get { return (Int16)((m_AID << 16) >> 54); }
            set 
            {
                // Only the low 10 bits of value are kept, so 1024, for example, stores 0. The mask
                // clears bits 38 to 47 of the old value.
                UInt64 tmp = (UInt64)value & 0x3FF ;
                tmp <<= 38 ;
                tmp |= m_AID & 0xffff003fffffffff ;
                m_AID = tmp;
            }

        }

        /// <summary>
        /// 访问全国代码。
        /// </summary>
        public Int64 National
        {
            // National is bits 0 to 37. The two shifts by 26 clear the 26 bits above it, so the
            // result is at most 2^38 - 1.
            get { return (Int64)((m_AID << 26) >> 26); }
            set
            {
                // Bits of value above bit 37 are dropped, and bits 38 to 63 of the old value are
                // kept.
                UInt64 tmp = (UInt64)value & 0x0000003fffffffff ;
                tmp |= m_AID & 0xffffffc000000000 ;
                m_AID = tmp;
            }
        }

        /// <summary>
        /// 访问保留位。
        /// </summary>
        public Int16 Reserved1996
        {
            // Reads bits 49 to 62, the same 14 bits that RetaggingCount, UserInfo and Reserved2004
            // divide among themselves, so writing it also changes those three.
            get { return (Int16)((m_AID << 1) >> 50); }
            set
            {
                UInt64 tmp =(UInt64)value & 0x3fff ;
                tmp <<= 49;
                tmp |= m_AID & 0x8001ffffffffffffL ;
                m_AID = tmp;
            }
        }

        /// <summary>
        /// 是否宠物。
        /// </summary>
        public bool AnimalTag
        {
            get { return (m_AID & 0x8000000000000000) != 0 ? true : false; }
            set
            {
                if (value) m_AID |= 0x8000000000000000;
                else m_AID &= 0x7fffffffffffffff;
            }
        }

        /// <summary>
        /// 是否可写。
        /// </summary>
        public bool DataTag
        {
            // Bit 48. CreateHDX sends the trailer bytes only when this bit is set.
            get { return (m_AID & 0x0001000000000000) != 0 ? true : false; }
            set
            {
                if (value) m_AID |= 0x0001000000000000;
                else m_AID&=0xfffeffffffffffff;
            }
        }

        /// <summary>
        /// 重发次数。
        /// </summary>
        public byte RetaggingCount
        {
            // Bits 60 to 62. The setter keeps the low 3 bits of value, and its mask clears only
            // those three bits, leaving bit 63 alone.
            get { return (byte)((m_AID << 1) >> 61); }
            set
            {
                UInt64 tmp = (UInt64)value & 0x07 ;
                tmp <<= 60;
                tmp |= m_AID & 0x8fffffffffffffff ;
                m_AID = tmp;
            }
        }

        /// <summary>
        /// 用户信息。
        /// </summary>
        public byte UserInfo
        {
            // Bits 55 to 59, five bits in all.
            get { return (byte)((m_AID << 4) >> 59); }
            set
            {
                UInt64 tmp = (UInt64)value & 0x1f ;
                tmp <<= 55;
                tmp |= m_AID & 0xf07fffffffffffff;
                m_AID = tmp;
            }
        }

        /// <summary>
        /// 保留位。2004年制定。
        /// </summary>
        public byte Reserved2004
        {
            // Bits 49 to 54, six bits, which are the low part of Reserved1996.
            get { return (byte)((m_AID << 9) >> 58); }
            set
            {
                UInt64 tmp = (UInt64)value & 0x3f ;
                tmp <<= 49;
                tmp |= m_AID & 0xff81ffffffffffff;
                m_AID = tmp;
            }
        }

        /// <summary>
        /// 返回64位AID值。
        /// </summary>
        public UInt64 AID { get { return m_AID; } set { m_AID = value; } }
        #endregion

        #region 公共方法

        /// <summary>
        /// 重置数据。
        /// </summary>
        public void Reset()
        {
            m_AID = 0x8000000000000000;
            Trailer[0] = Trailer[1] = Trailer[2] = 0x00;
        }

        /// <summary>
        /// 把15位本地ID解析为ISO11784类型实例。
        /// </summary>
        /// <param name="strId">15位ID号。</param>
        /// <returns>如果成功则返回ISO11784对象，否则返回null。</returns>
        public static ISO11784 ParseAID(string strId)
        {
            Int16 u1;
            Int64 u2;

            // Characters 0 to 2 are the country and characters 3 to 14 the national code. A string
            // shorter than 15 characters makes Substring throw, and non-numeric text makes Parse
            // throw.
            u1 = Int16.Parse(strId.Substring(0, 3));
            u2 = Int64.Parse(strId.Substring(3, 12));
            return new ISO11784(u1, u2);
        }
        #endregion

        /// <summary>
        /// 只读属性。原始数据附加域数据(访问交互式数据)及版本字段。
        /// </summary>
        public byte[] Trailer { get { return m_trailer; } }

        /// <summary>
        /// The three bytes that follow the 64-bit value in TagBytes and in every frame; they are
        /// zero until set through the array or by ParseFDXB.
        /// </summary>
        private byte[] m_trailer = new byte[3];

        /// <summary>
        /// 二进制数据语义。
        /// </summary>
        public byte[] TagBytes
        {
            get
            {
                // 11 bytes: the value lowest byte first, then the three trailer bytes. The default
                // value, for example, gives 00 in bytes 0 to 6 and 0x80 in byte 7.
                byte[] uRaws = new byte[11];
                uRaws[0] = (byte)(m_AID & 0xff);
                uRaws[1] = (byte)((m_AID >> 8) & 0xff);
                uRaws[2] = (byte)((m_AID >> 16) & 0xff);
                uRaws[3] = (byte)((m_AID >> 24) & 0xff);
                uRaws[4] = (byte)((m_AID >> 32) & 0xff);
                uRaws[5] = (byte)((m_AID >> 40) & 0xff);
                uRaws[6] = (byte)((m_AID >> 48) & 0xff);
                uRaws[7] = (byte)((m_AID >> 56) & 0xff);
                uRaws[8] = m_trailer[0];
                uRaws[9] = m_trailer[1];
                uRaws[10] = m_trailer[2];
                return uRaws;
            }
            set
            {
                // Only bytes 0 to 7 are read, lowest byte first; bytes 8 to 10 do not update the
                // trailer.
                m_AID = value[0];
                m_AID |= (ulong)value[1] << 8;
                m_AID |= (ulong)value[2] << 16;
                m_AID |= (ulong)value[3] << 24;
                m_AID |= (ulong)value[4] << 32;
                m_AID |= (ulong)value[5] << 40;
                m_AID |= (ulong)value[6] << 48;
                m_AID |= (ulong)value[7] << 56;
            }
        }

        public static ISO11784 ParseFDXB(BitArray oBits)
        {
            byte[] tmpChar = new byte[13];
            int i = 0, is0 = 0, pos = -1, j;
            // This looks for exactly ten 0 bits followed by a 1. Indexing modulo the length, with
            // 10 extra steps, finds a header that wraps past the end of the buffer.
            for (i = 0; i < oBits.Length + 10; ++i)
            {
                if (oBits[i % oBits.Length])
                {
                    // is0 counts consecutive zeros, so a run of 11 or more zeros before the 1 does
                    // not match.
                    if (is0 == 10)
                    {
                        // pos is the first bit after the header's 1. It may exceed Length and is
                        // always used modulo Length.
                        pos = i + 1;
                        break;
                    }
                    is0 = 0;
                }
                else is0++;
            }
            if (pos < 0) return null;
            Array.Clear(tmpChar, 0, tmpChar.Length);
            // Reads 13 bytes, each as 8 bits lowest bit first followed by a separator bit that
            // must be 1, and a 0 separator rejects the frame. The frame spans 11 + 13 × 9 = 128
            // bits.
            for (i = 0; i < 13; ++i)
            {
                for (j = 0; j < 8; ++j)
                {
                    if (oBits[pos % oBits.Length])
                        tmpChar[(i * 8 + j) / 8] |= (byte)(1 << ((i * 8 + j) % 8));
                    pos++;
                }
                if (!oBits[pos % oBits.Length]) return null;
                pos++;
            }
            // Bytes 0 to 7 are checked against the CRC stored low byte first in bytes 8 and 9; a
            // mismatch gives null.
            int bcc = Miscellaneous.Assistant.GetCrc16L(tmpChar, 0, 8);
            int c6 = tmpChar[8] + tmpChar[9] * 256;
            if (bcc != c6) return null;

            ISO11784 oAid = new ISO11784();
            // BitConverter.ToUInt64 undoes the BitConverter.GetBytes call in CreateFDXB when both
            // run on the same machine.
            oAid.AID = BitConverter.ToUInt64(tmpChar, 0);
            oAid.Trailer[0]=tmpChar[10];
            oAid.Trailer[1]=tmpChar[11];
            oAid.Trailer[2]=tmpChar[12];

            return oAid;  
        }

         /// <summary>
        /// 把一个ISO11874序列整形为FDXB格式的比特阵列。
        /// </summary>
        /// <returns>返回包含FDXB数据的比特阵列。</returns>
        public virtual BitArray CreateFDXB()
        {
            // Bits 0 to 9 are 0 and bit 10 is 1, the header that ParseFDXB searches for. The 13
            // bytes follow, each as 8 bits lowest first plus a 1 bit, ending exactly at bit 128.
            BitArray oBits = new BitArray(128);
            byte[] tmpChars = new byte[13];
            int bcc, i, j, pos;

            byte[] aid = BitConverter.GetBytes(this.AID);
            Array.Copy(aid, tmpChars, 8);
            // The CRC covers the 8 value bytes and is stored low byte first.
            bcc = Miscellaneous.Assistant.GetCrc16L(aid, 0, 8);
            tmpChars[8] = (byte)(bcc);
            tmpChars[9] = (byte)(bcc >> 8);
            tmpChars[10] = this.Trailer[0];
            tmpChars[11] = this.Trailer[1];
            tmpChars[12] = this.Trailer[2];

            oBits.SetAll(false);
            oBits[10] = true;
            pos = 11;
            for (i = 0; i < 13; i++)
            {
                for (j = 0; j < 8; j++)
                {
                    if ((tmpChars[i] & (1 << j)) != 0)
                    {
                        oBits[pos] = true;
                    }
                    pos++;
                }
                oBits[pos] = true;
                pos++;
            }
            return oBits;

        }
        public BitArray CreateHDX()
        {
            BitArray oBits = new BitArray(128);
            byte[] tmpChars = new byte[13];
            int bcc, i, j, pos;

            byte[] aid = BitConverter.GetBytes(this.AID);
            Array.Copy(aid, tmpChars, 8);
            bcc = Miscellaneous.Assistant.GetCrc16L(aid, 0, 8);
            tmpChars[8] = (byte)(bcc);
            tmpChars[9] = (byte)(bcc >> 8);
            // When DataTag is clear, the fixed bytes 0x7e, 0 and 0 take the place of the trailer.
            if (!this.DataTag)
            {
                tmpChars[10] = 0x7e;
                tmpChars[11] = 0;
                tmpChars[12] = 0;
            }
            else
            {
                tmpChars[10] = this.Trailer[0];
                tmpChars[11] = this.Trailer[1];
                tmpChars[12] = this.Trailer[2];
            }

            // Bits 0 to 16 and bit 23 stay 0, and bits 17 to 22 are 1. The 13 bytes follow from
            // bit 24, lowest bit first with no separator bits, and fill bits 24 to 127.
            oBits.SetAll(false);
            oBits[16] = false;                //0
            for (i = 17; i <= 22; i++) oBits.Set(i, true);
            pos = 24;
            for (i = 0; i < 13; i++)
            {
                for (j = 0; j < 8; j++)
                {
                    if ((tmpChars[i] & (1 << j)) != 0)
                    {
                        oBits[pos] = true;
                    }
                    pos++;
                }
            }
            return oBits;
        }
    }


}
