/*
 * Holds one tag record as an 8-byte data block and a 3-byte trailer, and converts it to and from a
 * 128-bit stream. `m_data` stores a 40-bit national code in bytes 0–4 and up to three country
 * characters in bytes 5–7. `CreateFDXM` optionally encrypts the data block, appends the trailer
 * and a CRC-16, and frames everything with a header and separator bits. `Parse` does the reverse:
 * it finds the header, checks separators and CRC, and builds an object through `ParseFDXM`. Note
 * that `CreateFDXM` overwrites the trailer, so the trailer passed to a constructor does not
 * survive encoding.
 */
using System;
using System.Collections;

namespace DeviceSDK
{    
    /// <summary>
    /// FDXM卡对象定义
    /// </summary>
    public class FDXM : Tag
    {
        /// <summary>
        /// These constants match the values `CreateFDXM` stores in `m_trailer[0]`, which `CodeMode`
        /// reports.
        /// </summary>
        internal const byte CodeMode_Plain = 0;
        internal const byte CodeMode_Encrypt = 1;

        byte[] m_data = new byte[8];
        /// <summary>
        /// The default trailer is plain mode with 1 in the last byte, the same values `CreateFDXM`
        /// sets for `keyIndex` 0.
        /// </summary>
        byte[] m_trailer = { 0x00, 0x00, 0x01 };

        /// <summary>
        /// 缺省构造函数
        /// </summary>
        public FDXM() { }
        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="country">国家代码</param>
        /// <param name="nationalCode">动物编码</param>
        public FDXM(string country, string nationalCode)
        {
            Country = country;
            // `ulong.Parse` throws on text that is not a non-negative integer. Only the low 40
            // bits are then kept by `NationalCode`.
            NationalCode = ulong.Parse(nationalCode);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="country">国家代码</param>
        /// <param name="nationalCode">动物编码</param>
        public FDXM(string country, ulong nationalCode)
        {
            Country = country;
            NationalCode = nationalCode;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="country">国家代码</param>
        /// <param name="nationalCode">动物编码</param>
        public FDXM(string country, byte[] nationalCode)
        {
            Country = country;
            // Copies the first 5 bytes as the raw little-endian code. The array must hold at least
            // 5 bytes.
            Array.Copy(nationalCode, m_data, 5);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="country">国家代码</param>
        /// <param name="nationalCode">动物编码</param>
        /// <param name="bytTrailer">拖尾数据</param>
        public FDXM(string country, ulong nationalCode, byte[] bytTrailer)
        {
            // A non-null trailer must have at least 3 bytes. A null trailer keeps the default
            // {0,0,1}.
            if (bytTrailer != null)
            {
                m_trailer[0] = bytTrailer[0];
                m_trailer[1] = bytTrailer[1];
                m_trailer[2] = bytTrailer[2];
            }
            Country = country;
            NationalCode = nationalCode;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="country">国家代码</param>
        /// <param name="nationalCode">动物编码</param>
        /// <param name="bytTrailer">拖尾数据</param>
        public FDXM(string country, byte[] nationalCode, byte[] bytTrailer)
        {
            if (bytTrailer != null)
            {
                m_trailer[0] = bytTrailer[0];
                m_trailer[1] = bytTrailer[1];
                m_trailer[2] = bytTrailer[2];
            }
            Country = country;
            Array.Copy(nationalCode, m_data, 5);
        }

        #region 属性定义
        /// <summary>
        /// 动物身份码
        /// </summary>
        public override string Id
        {
            // Appends the code padded to 12 digits to the country. For example, "CN" and 123 give
            // "CN000000000123".
            get { return string.Format(Country + "{0:d12}", NationalCode); }
        }

        /// <summary>
        /// 密码模式，0：非加密模式，1：加密模式
        /// </summary>
        public byte CodeMode
        {
            // Returns 0 for plain and 1 for encrypted once `CreateFDXM` has run, or whatever a
            // parsed or supplied trailer holds.
            get { return m_trailer[0]; }
        }

        /// <summary>
        /// 国家码
        /// </summary>
        public string Country
        {
            get
            {
                string country = "";
                // Reading stops at the first zero byte, so a country of one or two characters
                // comes back without padding.
                if (m_data[5] != 0)
                {
                    country += ((char)m_data[5]).ToString();
                }
                else
                {
                    return country;
                }
                if (m_data[6] != 0)
                {
                    country += ((char)m_data[6]).ToString();
                }
                else
                {
                    return country;
                }
                if (m_data[7] != 0)
                {
                    country += ((char)m_data[7]).ToString();
                }
                else
                {
                    return country;
                }
                return country;
            }
            set
            {
                // Bytes 5–7 are cleared first, so a shorter country never keeps characters from an
                // older one. Characters past the third are ignored, and each `char` is cast to its
                // low 8 bits.
                m_data[5] = m_data[6] = m_data[7] = 0;
                for (int i = 0; i < value.Length && i < 3; i++)
                {
                    m_data[i + 5] = (byte)value[i];
                }
            }
        }

        /// <summary>
        /// 动物使用的唯一编码
        /// </summary>
        public ulong NationalCode
        {
            get
            {
                // Bytes 0–4 are read little-endian. {0x05,0x04,0x03,0x02,0x01} gives 0x0102030405.
                return (ulong)m_data[0] + (ulong)m_data[1] * 0x100 + (ulong)m_data[2] * 0x10000 + (ulong)m_data[3] * 0x1000000 + (ulong)m_data[4] * 0x100000000;
            }
            set
            {
                // Bits above the 40th are dropped. For example, 0x10000000005 stores as 5.
                m_data[0] = (byte)value;
                m_data[1] = (byte)(value >> 8);
                m_data[2] = (byte)(value >> 16);
                m_data[3] = (byte)(value >> 24);
                m_data[4] = (byte)(value >> 32);
            }
        }

        /// <summary>
        /// 拖尾数据
        /// </summary>
        public byte[] Trailer
        {
            get { return m_trailer; }
        }

        /// <summary>
        /// 原始数据
        /// </summary>
        public byte[] Data
        {
            get { return m_data; }
        }
        #endregion

        #region 扩展方法
        /// <summary>
        /// 根据对象生成BitArray数据，并且自动生成拖尾数据
        /// </summary>
        /// <param name="keyIndex">哪组key</param>
        /// <param name="key">保存对应的密钥数据</param>
        /// <returns>生成相应的比特数据</returns>
        public BitArray CreateFDXM(byte keyIndex, byte[] key)
        {
            // The layout is 10 zero bits, a 1 at bit 10, then 13 bytes sent LSB first, each
            // followed by a 1. That makes 11 + 13 × 9 = 128 bits, exactly filling the array.
            BitArray data = new BitArray(128);
            byte[] bytes = new byte[13];
            int crc;

            if (keyIndex == 0)
            {
                m_trailer[0] = 0;
                m_trailer[1] = 0;
                m_trailer[2] = 1;
                // Plain mode sends the 8 data bytes unchanged.
                Array.Copy(m_data, bytes, 8);
            }
            else
            {
                m_trailer[0] = 1;
                m_trailer[1] = 0;
                m_trailer[2] = keyIndex;
                // Encrypted mode loads the caller's key and writes the enciphered data block into
                // `bytes` from index 0. The trailer records mode 1 and the key index.
                Miscellaneous.SimpleDES dec = new DeviceSDK.Miscellaneous.SimpleDES();
                dec.LoadKey(key, 0);
                dec.Encrypt(m_data, 0, bytes, 0);
            }
            bytes[8] = m_trailer[0];
            bytes[9] = m_trailer[1];
            bytes[10] = m_trailer[2];
            // The CRC covers the 8 data bytes and the 3 trailer bytes, and is stored low byte
            // first in bytes 11 and 12, the order `Parse` reads it back.
            crc = Miscellaneous.Assistant.GetCrc16L(bytes, 0, 11);
            bytes[11] = (byte)crc;
            bytes[12] = (byte)(crc >> 8);

            data.SetAll(false);

            data[10] = true;
            int n = 11;

            for (int i = 0; i < 13; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if ((bytes[i] & (1 << j)) != 0)
                    {
                        data[n] = true;
                    }
                    n++;
                }
                data[n] = true;
                n++;
            }
            return data;
        }

        /// <summary>
        /// 将一段字节数据转化为FDXM卡对象
        /// </summary>
        /// <param name="bytRaw">原始数据(最短11个有效字节)</param>
        /// <returns>FDXM卡对象</returns>
        internal static FDXM ParseFDXM(byte[] bytRaw)
        {
            return ParseFDXM(bytRaw, 0);
        }

        /// <summary>
        /// 将一段字节数据转化为FDXM卡对象
        /// </summary>
        /// <param name="bytRaw">原始数据(最短11个有效字节)</param>
        /// <param name="start">数据起始位置</param>
        /// <returns>FDXM卡对象</returns>
        internal static FDXM ParseFDXM(byte[] bytRaw, int start)
        {
            // Copies 8 data bytes and then 3 trailer bytes, so `bytRaw` needs at least `start` +
            // 11 bytes. Encrypted data is stored as received, without decryption.
            FDXM fdxResult = new FDXM();
            Array.Copy(bytRaw, start, fdxResult.m_data, 0, 8);
            Array.Copy(bytRaw, start + 8, fdxResult.m_trailer, 0, 3);
            return fdxResult;
        }

        /// <summary>
        /// 按照固定格式在比特流中查找FDXM卡数据
        /// </summary>
        /// <param name="oBits"></param>
        /// <returns>FDXM卡数据</returns>
        public static FDXM Parse(BitArray oBits)
        {
            // Treats the stream as circular. It finds a header, decodes 13 bytes with their
            // separator bits, and returns null if the header, a separator or the CRC check fails.
            byte[] bytRaw = new byte[13];
            int n;

            //查找10bit的0后的1
            int ones = 0;
            int finalStart = -1;
            // Scanning `Length` + 10 positions, with indices taken modulo `Length`, lets the code
            // find a header that wraps past the end of the array. Here `ones` counts zero bits,
            // and only a run of exactly 10 zeros followed by a 1 counts as a header.
            for (n = 0; n < oBits.Length + 10; n++)
            {
                if (oBits[n % oBits.Length])
                {
                    if (ones == 10)
                    {
                        finalStart = n + 1;
                        break;
                    }
                    ones = 0;
                }
                else
                {
                    ones++;
                }
            }
            if (finalStart < 0) return null;
            Array.Clear(bytRaw, 0, bytRaw.Length);
            for (n = 0; n < 13; n++)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (oBits[finalStart % oBits.Length])
                    {
                        // The index reduces to `bytRaw[n]`, bit `i`, so each byte is rebuilt LSB
                        // first, matching `CreateFDXM`.
                        bytRaw[(n * 8 + i) / 8] |= (byte)(1 << ((n * 8 + i) % 8));
                    }
                    finalStart++;
                }
                // Every byte must be followed by a 1 bit. A 0 there means the frame is misaligned
                // or corrupt.
                if (!oBits[finalStart % oBits.Length])
                {
                    return null;
                }
                finalStart++;
            }
            // The CRC is recomputed over the first 11 bytes and compared with the little-endian
            // value in bytes 11 and 12.
            int crc1 = Miscellaneous.Assistant.GetCrc16L(bytRaw, 0, 11);
            int crc2 = bytRaw[11] + bytRaw[12] * 0x100;
            if (crc1 != crc2)
            {
                return null;
            }
            // Any exception while building the object is turned into a null result, the same as a
            // failed frame.
            try
            {
                return (ParseFDXM(bytRaw));
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
