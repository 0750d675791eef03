using System;
using System.Collections;
using System.Text;

namespace DeviceSDK.Miscellaneous
{
    /// <summary>
    /// 库内使用的校验、字节与比特转换辅助方法。
    /// </summary>
    public static class Assistant
    {
        /// <summary>
        /// FV包的CRC8(多项式0x31，高位先算)。
        /// </summary>
        public static byte GetCrc8(byte seed, byte[] buf, int index, int len)
        {
            byte crc = seed;
            for (int i = index; i < index + len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x31 : crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// FDX-B的CRC16：CCITT多项式，低位先算，初值0；结果低字节在前存放。
        /// </summary>
        public static int GetCrc16L(byte[] buf, int index, int len)
        {
            int crc = 0;
            for (int i = index; i < index + len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            return crc;
        }

        public static string ToHexString(byte[] arrByte, int index, int iCount, char split = '\0')
        {
            StringBuilder stringBuilder = new StringBuilder(iCount * 2);
            for (int i = 0; i < iCount; i++)
            {
                stringBuilder.Append("0123456789ABCDEF"[arrByte[i + index] / 16]);
                stringBuilder.Append("0123456789ABCDEF"[arrByte[i + index] % 16]);
                if (split != 0)
                {
                    stringBuilder.Append(split);
                }
            }
            return stringBuilder.ToString();
        }

        public static byte[] HexToBytes(string strHex)
        {
            byte[] chars = Encoding.ASCII.GetBytes(strHex.ToUpper());
            int count = chars.Length / 2;
            int i;
            for (i = 0; i < count; i++)
            {
                byte value;
                if (chars[2 * i] >= 'A' && chars[2 * i] <= 'F')
                {
                    value = (byte)((chars[2 * i] - 'A' + 10) * 16);
                }
                else
                {
                    if (chars[2 * i] < '0' || chars[2 * i] > '9')
                    {
                        break;
                    }
                    value = (byte)((chars[2 * i] - '0') * 16);
                }
                if (chars[2 * i + 1] >= 'A' && chars[2 * i + 1] <= 'F')
                {
                    value += (byte)(chars[2 * i + 1] - 'A' + 10);
                }
                else
                {
                    if (chars[2 * i + 1] < '0' || chars[2 * i + 1] > '9')
                    {
                        break;
                    }
                    value += (byte)(chars[2 * i + 1] - '0');
                }
                chars[i] = value;
            }
            byte[] result = new byte[i];
            Array.Copy(chars, 0, result, 0, i);
            return result;
        }

        private static ulong ToUInt(byte[] buf, int index, int size, bool bLowFirst)
        {
            ulong val = 0;
            for (int i = 0; i < size; i++)
                val |= (ulong)buf[index + (bLowFirst ? i : size - 1 - i)] << (8 * i);
            return val;
        }

        public static int ToInt32(byte[] buf, int index, bool bLowFirst)
        {
            return (int)ToUInt(buf, index, 4, bLowFirst);
        }

        public static uint ToUInt32(byte[] buf, int index, bool bLowFirst)
        {
            return (uint)ToUInt(buf, index, 4, bLowFirst);
        }

        public static ulong ToUInt64(byte[] buf, int index, bool bLowFirst)
        {
            return ToUInt(buf, index, 8, bLowFirst);
        }

        /// <summary>
        /// 把字节转为比特阵列，每字节高位在前。
        /// </summary>
        public static BitArray CreateBits(byte[] buf, int index, int count)
        {
            BitArray oBits = new BitArray(count * 8);
            for (int i = 0; i < count * 8; i++)
                oBits[i] = (buf[index + i / 8] & (0x80 >> (i % 8))) != 0;
            return oBits;
        }

        /// <summary>
        /// 把比特阵列从index起打包为count个字节；bLsbFirst为真时每字节低位在前，否则高位在前(同CreateBits)。
        /// </summary>
        public static byte[] ToBytes(this BitArray oBits, int index, int count, bool bLsbFirst)
        {
            byte[] buf = new byte[count];
            for (int i = 0; i < count * 8; i++)
            {
                if (oBits[index + i])
                    buf[i / 8] |= (byte)(bLsbFirst ? 1 << (i % 8) : 0x80 >> (i % 8));
            }
            return buf;
        }

        public static bool IsEqual(this byte[] a, int indexA, byte[] b, int indexB, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (a[indexA + i] != b[indexB + i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 反转一个字节的比特顺序。
        /// </summary>
        public static byte ReverseBits(byte val)
        {
            byte r = 0;
            for (int i = 0; i < 8; i++)
                if ((val & (1 << i)) != 0)
                    r |= (byte)(0x80 >> i);
            return r;
        }

        /// <summary>
        /// 就地反转每个字节的比特顺序。
        /// </summary>
        public static void ReverseBits(byte[] buf)
        {
            for (int i = 0; i < buf.Length; i++)
                buf[i] = ReverseBits(buf[i]);
        }

        /// <summary>
        /// 把SGTIN-96编码(12字节)解为"urn:epc:id:sgtin:厂商代码.物品代码.序列号"；头部不是0x30时返回十六进制。
        /// </summary>
        public static string DecodeSgtin96(byte[] buf)
        {
            if (buf.Length < 12 || buf[0] != 0x30)
                return ToHexString(buf, 0, buf.Length);
            int[] companyBits = { 40, 37, 34, 30, 27, 24, 20 };
            int[] companyDigits = { 12, 11, 10, 9, 8, 7, 6 };
            int partition = (buf[1] >> 2) & 0x07;
            if (partition > 6)
                return ToHexString(buf, 0, buf.Length);
            int pos = 14;
            ulong company = ReadBits(buf, ref pos, companyBits[partition]);
            ulong item = ReadBits(buf, ref pos, 44 - companyBits[partition]);
            ulong serial = ReadBits(buf, ref pos, 38);
            return string.Format("urn:epc:id:sgtin:{0}.{1}.{2}",
                company.ToString().PadLeft(companyDigits[partition], '0'),
                item.ToString().PadLeft(13 - companyDigits[partition], '0'),
                serial);
        }

        private static ulong ReadBits(byte[] buf, ref int pos, int count)
        {
            ulong val = 0;
            for (int i = 0; i < count; i++, pos++)
                val = (val << 1) | (ulong)((buf[pos / 8] >> (7 - pos % 8)) & 1);
            return val;
        }
    }
}
