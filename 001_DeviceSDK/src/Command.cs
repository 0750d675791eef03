/*
 * Holds one outgoing command: a class byte, an instruction byte and an optional data area whose
 * size is fixed at construction. A length of 0 leaves the data area null, and ParamsLen reports 0
 * in that case, so callers can size packets without a null check.
 */
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// 表示一个命令包。
    /// </summary>
    public class Command
    {
        private byte[] m_params;
        
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="bytCla">命令类。</param>
        /// <param name="bytIns">指令编号。</param>
        /// <param name="iLen">指定数据区的长度。</param>
        public Command(byte bytCla, byte bytIns, short iLen)
        {
            Cla = bytCla;
            Ins = bytIns;
            // A negative length reaches new byte[iLen], which throws OverflowException.
            if (iLen == 0)
                m_params = null;
            else
                m_params = new byte[iLen];
        }

        /// <summary>
        /// 读写属性。分类。
        /// </summary>
        public byte Cla { get; set; }

        /// <summary>
        /// 读写属性。指令。
        /// </summary>
        public byte Ins { get; set; }

        /// <summary>
        /// 只读属性。数据区。
        /// </summary>
        public byte[] Params { get { return m_params; } }

        /// <summary>
        /// 只读属性。获取数据包的数据区长度。
        /// </summary>
        public short ParamsLen 
        {
            get 
            {
                if (m_params == null) 
                    return 0;
                return (short)m_params.Length;
            }
        }

        public short PacketSize
        {
            get
            {
                // Adds 4 bytes to the data length. For example, a 5-byte data area gives 9, and no
                // data area gives 4.
                return (short)(ParamsLen + 4);
            }
        }
    }
}
