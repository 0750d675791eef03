/*
 * Defines the tag classes. HDX and FDXB only forward to the ISO11784 constructors, so they share
 * its value layout and frame methods. ID64 holds a 5-byte ID and converts it to and from a 64-bit
 * FDX frame. CreateFDX packs ten 4-bit groups, each with a check bit, after a header of ones and
 * before a column check over the groups. ParseFDX locates that header in a captured bit array,
 * checks every group and column and rebuilds the 5 bytes.
 */
using System;
using System.Collections;

namespace DeviceSDK
{
    /// <summary>
    /// 表示HDX宠物卡。
    /// </summary>
    public class HDX : ISO11784
    {
        #region 构造函数

        /// <summary>
        /// 构造函数。
        /// </summary>
        public HDX(){}

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="iCountry">几个国家代码值。必须由3位宽。</param>
        /// <param name="iNational">全国代码值。必须由12位宽。</param>
        public HDX(Int16 iCountry, Int64 iNational)
            : base(iCountry, iNational) { }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="iCountry">几个国家代码值。必须由3位宽。</param>
        /// <param name="iNational">全国代码值。必须由12位宽。</param>
        /// <param name="iReserved1996">保留位。必须为14位宽。</param>
        public HDX(Int16 iCountry, Int64 iNational, Int16 iReserved1996)
            : base(iCountry, iNational, iReserved1996) { }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="nAId">AId值。</param>
        public HDX(UInt64 nAId)
            :base(nAId) { }

        /// <summary>
        /// 拷贝构造函数。
        /// </summary>
        /// <param name="oAId">被拷贝实例。</param>
        public HDX(ISO11784 oAId)
            : base(oAId) { }
        #endregion
    }

    /// <summary>
    /// 表示FDXB宠物卡。
    /// </summary>
    public class FDXB : ISO11784
    {
        #region 构造函数

        /// <summary>
        /// 构造函数。
        /// </summary>
        public FDXB(){}

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="iCountry">几个国家代码值。必须由3位宽。</param>
        /// <param name="iNational">全国代码值。必须由12位宽。</param>
        public FDXB(Int16 iCountry, Int64 iNational)
            : base(iCountry, iNational) { }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="iCountry">几个国家代码值。必须由3位宽。</param>
        /// <param name="iNational">全国代码值。必须由12位宽。</param>
        /// <param name="iReserved1996">保留位。必须为14位宽。</param>
        public FDXB(Int16 iCountry, Int64 iNational, Int16 iReserved1996)
            : base(iCountry, iNational, iReserved1996) { }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="nAId">AId值。</param>
        public FDXB(UInt64 nAId) : base(nAId) { }

        /// <summary>
        /// 拷贝构造函数。
        /// </summary>
        /// <param name="oAId">被拷贝实例。</param>
        public FDXB(ISO11784 oAId) : base(oAId) { }
        #endregion

    }


    /// <summary>
    /// 表示ID64宠物卡。
    /// </summary>
    public class ID64 : Tag
    {
        #region 构造函数
        /// <summary>
        /// 构造函数。
        /// </summary>
        public ID64()
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="oRaws">用于装载的二进制数据。</param>
        /// <param name="index">开始索引。</param>
        public ID64(byte[] oRaws, int index)
        {
            Load(oRaws, index);
        }
        #endregion

        #region 公共动态成员

        /// <summary>
        /// 得到十六进制的标签值。
        /// </summary>
        public override string Id { get { return Miscellaneous.Assistant.ToHexString(m_ID, 0, 5); } }

        /// <summary>
        /// 把二进制数据加载进来。
        /// </summary>
        /// <param name="oRaws">用于装载的二进制数据。</param>
        /// <param name="index">开始索引。</param>
        public void Load(byte[] oRaws, int index)
        {
            // Exactly 5 bytes are copied from index into the existing buffer; Array.Copy throws if
            // fewer than 5 remain.
            Array.Copy(oRaws, index, m_ID, 0, 5);
        }

        /// <summary>
        /// 只读属性，返回宠物标签的原始数据。
        /// </summary>
        public byte[] IdBuff { get { return m_ID; } }
        /// <summary>
        /// Always 5 bytes. IdBuff exposes this same array, so changes made through it affect Id and
        /// CreateFDX.
        /// </summary>
        protected byte[] m_ID = new byte[5];

        /// <summary>
        /// 把从低位到高位(bit序)表达顺序反转为高位到低位。
        /// </summary>
        public void Reverse()
        {
            // Each byte is replaced in place by Assistant.ReverseBits of itself, and the bytes
            // keep their order.
            for (int i = 0; i < 5; i++)
                m_ID[i] = Miscellaneous.Assistant.ReverseBits(m_ID[i]);
        }

        #endregion

        #region FDX

        /// <summary>
        /// 把一个ID64序列整形为FDX格式的比特阵列。
        /// 警告:不支持动物标记位。
        /// </summary>
        /// <returns>返回包含FDX数据的比特阵列。</returns>
        public BitArray CreateFDX()
        {
            // Indexed by a 4-bit value; the bit found there is placed right after that nibble in
            // the frame.
            byte[] sndTab = { 0x00, 0x01, 0x01, 0x00, 0x01, 0x00, 0x00, 0x01, 0x01, 0x00 , 0x00 ,0x01, 0x00, 0x01, 0x01 ,0x00};

            byte dtc;
            byte[] temp = new byte[8];
            temp[0] = 0xff;temp[1] = 0xc0;
            temp[2] = 0x00;temp[3] = 0x00;
            temp[4] = 0x00;temp[5] = 0x00;
            temp[6] = 0x00;temp[7] = 0x00;

            // Byte 0 and the top bit of byte 1 give nine 1 bits, the header that ParseFDX looks
            // for.
            temp[0] = 0xff;

            temp[1] = 0x80;
            // From here the 5 ID bytes are laid out high nibble first, each nibble followed by its
            // sndTab bit, so the groups straddle byte boundaries. Byte 1 holds the header bit, the
            // high nibble of ID byte 0, its check bit and the top two bits of the low nibble.
            temp[1] |= (byte)((IdBuff[0] & 0xf0) >> 1);
            temp[1] |= (byte)(sndTab[(IdBuff[0] & 0xf0) >> 4] << 2);
            temp[1] |= (byte)((IdBuff[0] & 0x0f) >> 2);

            temp[2] = (byte)((IdBuff[0] & 0x0f) << 6);
            temp[2] |= (byte)(sndTab[IdBuff[0] & 0x0f] << 5);
            temp[2] |= (byte)((IdBuff[1] & 0xf0) >> 3);
            temp[2] |= (byte)(sndTab[(IdBuff[1] & 0xf0) >> 4]);

            temp[3] = (byte)((IdBuff[1] & 0x0f) << 4);
            temp[3] |= (byte)(sndTab[IdBuff[1] & 0x0f] << 3);
            temp[3] |= (byte)((IdBuff[2] & 0xf0) >> 5);

            // The left shift by 3 keeps only bit 4 of ID byte 2, in bit 7. That is the last bit of
            // the nibble whose first three bits ended byte 3.
            temp[4] = (byte)((IdBuff[2] & 0xf0) << 3);
            temp[4] |= (byte)(sndTab[(IdBuff[2] & 0xf0) >> 4] << 6);
            temp[4] |= (byte)((IdBuff[2] & 0x0f) << 2);
            temp[4] |= (byte)(sndTab[IdBuff[2] & 0x0f] << 1);
            temp[4] |= (byte)((IdBuff[3] & 0xf0) >> 7);

            temp[5] = (byte)((IdBuff[3] & 0xf0) << 1);
            temp[5] |= (byte)(sndTab[(IdBuff[3] & 0xf0) >> 4] << 4);
            temp[5] |= (byte)(IdBuff[3] & 0x0f);

            temp[6] = (byte)(sndTab[IdBuff[3] & 0x0f] << 7);
            temp[6] |= (byte)((IdBuff[4] & 0xf0) >> 1);
            temp[6] |= (byte)(sndTab[(IdBuff[4] & 0xf0) >> 4] << 2);
            temp[6] |= (byte)((IdBuff[4] & 0x0f) >> 2);

            temp[7] = (byte)((IdBuff[4] & 0x0f) << 6);
            temp[7] |= (byte)(sndTab[IdBuff[4] & 0x0f] << 5);
            // XORing dtc's two nibbles gives, for each bit position, the XOR of that bit across
            // all ten nibbles. The result fills bits 4 to 1 of byte 7, and bit 0 stays 0, which
            // makes 9 + 50 + 4 + 1 = 64 bits.
            dtc = (byte)(IdBuff[0] ^ IdBuff[1] ^ IdBuff[2] ^ IdBuff[3] ^ IdBuff[4]);
            temp[7] |= (byte)((((dtc & 0xF0) >> 4) ^ (dtc & 0x0F)) << 1);

            return Miscellaneous.Assistant.CreateBits(temp, 0, 8);
        }

        /// <summary>
        /// 把一个比特阵列移位到包含FDX数据区域的头部，并且解析FDX数据并返回ID64对象。移位量最小。
        /// </summary>
        /// <param name="oBits">待移位和解析的比特阵列。</param>
        /// <returns>如果成功则返回FDX对象，否则返回null。</returns>
        public static ID64 ParseFDX(BitArray oBits)
        {
            // Fewer than 64 bits cannot hold a frame.
            if (oBits.Length < 64) return null;

            int k=0;

            // sx tracks the header. A 0 bit sets it to 9, and each following 1 counts it down, so
            // it reaches 0 on the ninth 1 after a 0; before the first 0 it stays 10 and 1 bits are
            // ignored. The scan runs 9 bits past the end, modulo Length, so that a header wrapping
            // round the end is also found.
            int pos,sx=10;
            for (pos = 0; pos < oBits.Length+9; ++pos)
            {
                if (oBits[pos % oBits.Length] == false)
                    sx = 9;
                else
                {
                    if (sx < 10)
                    {
                        --sx;
                        if (sx == 0) break;
                    }
                }
            }
            // No 0 followed by nine 1s was found anywhere.
            if (sx!= 0)
            	return null;
            byte[] tmpChar = new byte[5];
            uint dtc;
            int j;

            // Data starts right after the ninth 1. Each byte is read as two groups of four bits,
            // most significant first, each followed by a check bit. A group whose four bits plus
            // check bit hold an odd number of 1s rejects the frame; for example, 1011 needs check
            // bit 1.
            for (pos = pos + 1, k = 0; k < 5; ++k)
            {
                dtc = 0;
                for (j = 0; j < 4; ++j)
                {
                    if (oBits[pos % oBits.Length])
                    {
                        tmpChar[k] |= (byte)(1 << (7 - j));
                        dtc ^= 0x01;
                    }
                    pos++;
                }
                if (oBits[pos % oBits.Length]) dtc ^= 0x01;
                if (dtc != 0) return null;
                pos++;

                dtc = 0;
                for (j = 0; j < 4; ++j)
                {
                    if (oBits[pos % oBits.Length])
                    {
                        tmpChar[k] |= (byte)(1 << (3 - j));
                        dtc ^= 0x01;
                    }
                    pos++;
                }
                if (oBits[pos % oBits.Length]) dtc ^= 0x01;

                if (dtc != 0) return null;
                pos++;
            }

            // Column check: bit k of all ten nibbles (bit k + 4j of the byte array, lowest bit
            // first) is XORed with the bit at pos + 3 - k, so the four column bits follow the data
            // highest bit first. The bit after them is not read.
            for (k = 0; k < 4; ++k)
            {
                dtc = 0;
                for (j = 0; j < 10; ++j)
                {
                    if ((tmpChar[(k + j * 4) / 8] & (1 << ((k + j * 4) % 8))) != 0)
                        dtc ^= 0x01;
                }
                if (oBits[(pos + (3 - k)) % oBits.Length]) dtc ^= 1;
                if (dtc != 0) return null;
            }

            // The 5 decoded bytes are copied into a new ID64.
            return new ID64(tmpChar, 0);
        }
        #endregion
    }
}
