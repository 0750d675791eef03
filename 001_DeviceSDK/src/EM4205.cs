/*
 * Drives an EM4205 low-frequency card through a reader `Device`, using one 8- or 12-byte command
 * layout for every operation: slot, card type, instruction, the current `_encoder` byte, then page
 * number or key bytes. `ReadPage`, `WritePage`, `Login` and `Protect` are the primitives, and all
 * higher-level routines are sequences of them. The `Active` variants read page 1 to get the card's
 * ID. If the requested encoding gets no answer, they try the other encoding and then rewrite
 * configuration page 4. The FDXB, FDXM and pigeon routines write data pages 5–8 and verify them by
 * reading back. `WriteConfig` then updates page 4 and hands off to a fuse routine that sends the
 * `Protect` command. Because `_encoder` is shared state that every command carries, whatever an
 * `Active` call leaves in it governs all later calls.
 */
using System;
using System.Windows.Forms;
using DeviceSDK.Miscellaneous;
using System.Threading;

namespace DeviceSDK
{
    /// <summary>
    /// EM4205卡信息对象
    /// </summary>
    public class EM4205 : CardBase
    {                
        #region 常量定义
        /// <summary>
        /// 卡片类型常量
        /// </summary>
        private const byte ICC_TYPE_EM4205 = 0xE3;

        /// <summary>
        /// EM4205卡指令集
        /// </summary>
        private const byte INS_EM4205_LOGIN = 0x00;        //!< 登录系统
        /// <summary>
        /// Instruction codes go in `Params[2]` and select the card operation the reader performs.
        /// </summary>
        private const byte INS_EM4205_READ = 0x01;        //!< 读一个块数据指令
        private const byte INS_EM4205_WRITE = 0x02;       //!< 写一个块数据指令
        private const byte INS_EM4205_PROTECT = 0x03;     //!< 保护EM4205
        
        /// <summary>
        /// 调制方式
        /// </summary>
        public const byte IFD_CODER_ERROR    = 0x00; //!< 错误
        /// <summary>
        /// An encoder byte ORs one modulation flag (0x10 or 0x20) with one rate flag (0x01 or
        /// 0x02). The `Active` methods accept only 0x22 (BC|4K), 0x11 (MC|2K) and 0x12 (MC|4K).
        /// </summary>
        public const byte IFD_CODER_MC       = 0x10; //!< 曼彻斯特调制
        public const byte IFD_CODER_BC       = 0x20; //!< 密勒（二进制）调制
        public const byte IFD_CODER_4K       = 0x02; //!< B
        public const byte IFD_CODER_2K       = 0x01; //!< A
        
        /// <summary>
        /// EM4205配置参数        
        /// </summary>
        public const uint EM4205_CONFIG_2K = 0x0000001F;		//!< EM4205_CHIP2K
        public const uint EM4205_CONFIG_4K = 0x0000000F;		//!< EM4205_CHIP4K
        public const uint EM4205_CONFIG_8K = 0x00000007;		//!< EM4205_CHIP8K
	    public const uint EM4205_CONFIG_16K = 0x00000003;		//!< EM4205_CHIP16K		
	    /// <summary>
	    /// These flags are ORed into the configuration word that the code writes to page 4. For
	    /// example, LWR8|BC|4K = 0x00020000 | 0x80 | 0x0F = 0x0002008F.
	    /// </summary>
	    public const uint EM4205_CONFIG_MC = 0x00000040;		//!< EM4205_CODER_MC
	    public const uint EM4205_CONFIG_BC = 0x00000080;		//!< EM4205_CODER_BC
	    /// <summary>
	    /// The LWR values step by 0x4000. LWR5 = 5 × 0x4000 = 0x14000, LWR8 = 8 × 0x4000 = 0x20000,
	    /// and so on up to LWR13 = 13 × 0x4000 = 0x34000.
	    /// </summary>
	    public const uint EM4205_CONFIG_LWR5 = 0x00014000;		//!< PIE_LENGTH_5

	    public const uint EM4205_CONFIG_LWR6 = 0x00018000;		//!< PIE_LENGTH_6
	    public const uint EM4205_CONFIG_LWR7 = 0x0001C000;		//!< PIE_LENGTH_7
	    public const uint EM4205_CONFIG_LWR8 = 0x00020000;		//!< PIE_LENGTH_8
	    public const uint EM4205_CONFIG_LWR9 = 0x00024000;		//!< PIE_LENGTH_9

	    public const uint EM4205_CONFIG_LWR10 = 0x00028000;		//!< PIE_LENGTH_10
	    public const uint EM4205_CONFIG_LWR11 = 0x0002C000;		//!< PIE_LENGTH_11
	    public const uint EM4205_CONFIG_LWR12 = 0x00030000;		//!< PIE_LENGTH_12
	    public const uint EM4205_CONFIG_LWR13 = 0x00034000;		//!< PIE_LENGTH_13

	    /// <summary>
	    /// PIGEON|MC|2K = 0x04000000 | 0x40 | 0x1F = 0x0400005F, the page-4 word used for pigeon
	    /// cards. `WriteConfig` tests this bit to choose `FusePigeon` over `FuseFDXB`.
	    /// </summary>
	    public const uint EM4205_CONFIG_PIGEON = 0x04000000;	//!< GAP_1 CLOCK数

	    /// <summary>
	    /// `WriteConfig` and `CheckFDXB` copy only these two login bits from the card's current
	    /// page-4 value into the word they write or expect.
	    /// </summary>
	    public const uint EM4205_CONFIG_READLOGIN = 0x00040000;	//!< 是否需要读登入 EM4050
	    public const uint EM4205_CONFIG_WRITELOGIN = 0x00100000;	//!< 是否需要写登入 EM4050
	    public const uint EM4205_CONFIG_RTF = 0x01000000;		//!< ReserveForFormat
        #endregion

        #region 成员变量定义
        /// <summary>
        /// Defaults to 0x22 (BC|4K). Every command sends this byte as `Params[3]`, so changing it
        /// through `Encoder` or an `Active` call changes how all later reads, writes and locks are
        /// sent.
        /// </summary>
        protected byte _encoder = IFD_CODER_BC | IFD_CODER_4K;

        #endregion

        #region 构造函数定义
        /// <summary>
        /// EM4205构造函数
        /// </summary>
        /// <param name="oReader"></param>
        public EM4205(Device oReader)
            : base(oReader)
	    {
            
	    }

        /// <summary>
        /// EM4205卡UID字串化函数
        /// </summary>
        /// <param name="oUID"></param>
        /// <returns></returns>
        public static string UIDString(byte[] oUID)
        {
            // Prints the first four bytes in reverse order as hex. For example,
            // {0x01,0x02,0x03,0x04} gives "04030201". An array shorter than 4 throws
            // `IndexOutOfRangeException`.
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", oUID[3], oUID[2], oUID[1], oUID[0]);
        }

        #endregion

        #region 属性定义

        /// <summary>
        /// 卡片的调制解调方式,最后次操作的调制解调方式
        /// </summary>
        public byte Encoder
        {
            get { return _encoder; }
            set { _encoder = value; }
        }

        /// <summary>
        /// 激活动物卡
        /// </summary>
        /// <returns>动物卡的ID码</returns>
        [Obsolete]
        public byte[] Active()
        {
            // Uses slot 0 and whatever encoder the last call left in `_encoder`, not a
            // caller-chosen one.
            return Active(0, _encoder);
        }

        /// <summary>
        /// 激活动物卡
        /// </summary>
        /// <returns>动物卡的ID码</returns>
        public byte[] Active(byte encode)
        {
            return Active(0, encode);
        }

        /// <summary>
        /// Reads page 1, the 4-byte ID, using the requested encoding. If that fails, it reads once
        /// more with the other encoding. If the second read works, it writes a page-4 configuration
        /// matching the requested encoding so the card answers in it afterwards. It returns the 4
        /// ID bytes, or null if neither read succeeds or the config write fails.
        /// </summary>
        public byte[] Active(byte nSlot,byte encode)
        {
            byte[] DataBuff = new byte[4];

            // Any encoding other than 0x22, 0x11 or 0x12 throws before the card is touched.
            if (encode != (IFD_CODER_BC | IFD_CODER_4K) && encode != (IFD_CODER_MC | IFD_CODER_2K) 
                && encode != (IFD_CODER_MC | IFD_CODER_4K))
            {
                throw new Exception("输入参数异常!");
            }
            _encoder = encode;

            // Waits 50 ms before the first read.
            Thread.Sleep(50);
            if (ReadPage(nSlot, 0x01, DataBuff, 0) == true)//2-22-23:第0页始终程序写死为11111111 ,调制方式，身份码，更正码
            {
                return DataBuff;
            }

            // The fallback pairs BC|4K with MC|2K. A request for MC|4K also falls back to BC|4K.
            if (encode == (IFD_CODER_BC | IFD_CODER_4K))
            {
                _encoder = IFD_CODER_MC | IFD_CODER_2K;
            }
            else
            {
                _encoder = IFD_CODER_BC | IFD_CODER_4K;
            }

            // If the card answers in neither encoding, nothing is written and null is returned.
            if (ReadPage(nSlot, 0x01, DataBuff, 0) == false)
            {
                return null;
            }
            uint fdxConfig = 0;
            // A BC|4K request writes 0x0002008F, the same word `ConfigFDXB` uses. Either MC
            // request writes 0x0400005F, the same word `ConfigPigeon` uses.
            if (encode == (IFD_CODER_BC | IFD_CODER_4K))
            {
                fdxConfig = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
            }
            else
            {
                fdxConfig = EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K;
            }
            // `WritePage` sends `_encoder`, so the config write goes out with the requested
            // encoding. `Encoder` is also left at the requested value for later calls.
            _encoder = encode;
            // The page-1 data returned here came from the alternate-encoding read. Unlike
            // `WriteConfig`, page 4 is not read back afterwards.
            if (WritePage(nSlot, 0x04, fdxConfig) == true)
            {
                return DataBuff;
            }
            return null;
        }

        /// <summary>
        /// Makes up to five read attempts and accepts the ID only after three successful reads in a
        /// row return the same value. With identical reads, repeat goes 1, then 2, then returns on
        /// the third. A failed read instead takes the same one-time fallback and page-4 rewrite as
        /// `Active`, and returns from inside the loop.
        /// </summary>
        public byte[] Active2(byte nSlot, byte encode)//重复两次读取，如果数据相同则认为正确
        {
            byte[] DataBuff = new byte[4];

            if (encode != (IFD_CODER_BC | IFD_CODER_4K) && encode != (IFD_CODER_MC | IFD_CODER_2K)
                && encode != (IFD_CODER_MC | IFD_CODER_4K))
            {
                throw new Exception("输入参数异常!");
            }
            _encoder = encode;

            Thread.Sleep(50);
            uint fdxConfig;
            // `oldid` holds the last value read, and `repeat` counts how many consecutive reads
            // have matched it.
            var oldid = 0u;
            var repeat = 0;//上一次读取数据后的重复计数
            for (int i = 0; i < 5; i++)//总共有五次尝试
            {
                if (ReadPage(nSlot, 0x01, DataBuff, 0) == true)//2-22-23:第0页始终程序写死为11111111 ,调制方式，身份码，更正码
                {
                    // `BitConverter` uses machine byte order, but the value is only compared for
                    // equality, so byte order does not affect the result.
                    var newid = BitConverter.ToUInt32(DataBuff, 0);
                    // The first success, or any change of value, restarts the count at 1 with the
                    // new value.
                    if (repeat == 0 || newid != oldid)
                    {
                        oldid = newid;
                        repeat = 1;
                    }
                    else
                    {
                        if (repeat == 2)
                        {
                            return DataBuff;
                        }
                        repeat++;
                    }
                }
                else
                {
                    if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                    {
                        _encoder = IFD_CODER_MC | IFD_CODER_2K;
                    }
                    else
                    {
                        _encoder = IFD_CODER_BC | IFD_CODER_4K;
                    }

                    // If the fallback read also fails, the streak is cleared and the next attempt
                    // starts over.
                    if (ReadPage(nSlot, 0x01, DataBuff, 0) == false)
                    {
                        repeat = 0;
                        continue;
                    }
                    if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                    {
                        fdxConfig = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
                    }
                    else
                    {
                        fdxConfig = EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K;
                    }
                    _encoder = encode;
                    if (WritePage(nSlot, 0x04, fdxConfig) == true)
                    {
                        return DataBuff;
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads page 1 twice back to back and returns the ID only if both reads agree. If the
        /// reads disagree, it returns null with no fallback. If either read fails, it takes the
        /// same fallback and page-4 rewrite as `Active`.
        /// </summary>
        public byte[] Active3(byte nSlot, byte encode)//重复两次读取，如果数据相同则认为正确
        {
            var DataBufa = new byte[4];
            var DataBufb = new byte[4];

            if (encode != (IFD_CODER_BC | IFD_CODER_4K) && encode != (IFD_CODER_MC | IFD_CODER_2K)
                && encode != (IFD_CODER_MC | IFD_CODER_4K))
            {
                throw new Exception("输入参数异常!");
            }
            _encoder = encode;

            Thread.Sleep(50);
            uint fdxConfig;
            // `&&` skips the second read when the first fails, so both the failed-first and
            // failed-second cases reach the fallback.
            if (ReadPage(nSlot, 0x01, DataBufa, 0) && ReadPage(nSlot, 0x01, DataBufb, 0))//2-22-23:第0页始终程序写死为11111111 ,调制方式，身份码，更正码
            {
                // A mismatch between two successful reads gives null immediately, with no retry
                // and no encoding switch.
                if (BitConverter.ToUInt32(DataBufa, 0) == BitConverter.ToUInt32(DataBufb, 0))
                {
                    return DataBufa;
                }
                else
                    return null;
            }
            else
            {
                if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                {
                    _encoder = IFD_CODER_MC | IFD_CODER_2K;
                }
                else
                {
                    _encoder = IFD_CODER_BC | IFD_CODER_4K;
                }

                if (ReadPage(nSlot, 0x01, DataBufa, 0) == false)
                {
                    return null;
                }
                if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                {
                    fdxConfig = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
                }
                else
                {
                    fdxConfig = EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K;
                }
                _encoder = encode;
                if (WritePage(nSlot, 0x04, fdxConfig) == true)
                {
                    return DataBufa;
                }
                return null;
            }
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// 登录动物卡
        /// </summary>
        /// <param name="PassWord">密码</param>
        /// <returns></returns>
        public bool Login(byte nSlot, byte[] PassWord)
        {
            // The command has 8 parameter bytes: slot, card type, instruction, encoder, and then
            // the 4 password bytes.
            Command ins = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
            ins.Params[0] = nSlot;
            ins.Params[1] = ICC_TYPE_EM4205;
            ins.Params[2] = INS_EM4205_LOGIN;
            ins.Params[3] = _encoder;            
            // `PassWord` needs at least 4 bytes, or `Array.Copy` throws `ArgumentException`. Only
            // the first 4 are sent.
            Array.Copy(PassWord, 0, ins.Params, 4, 4);
            Response rst = m_oDevice.ExecuteCmd(ins);
            // A nonzero device error code is stored in `m_iErrorCode` for the caller, and the
            // method pauses 50 ms before returning false. Every command method in this class fails
            // the same way.
            if (rst.ErrorCode != 0)
            {
                m_iErrorCode = rst.ErrorCode;
                Thread.Sleep(50);
                return false;
            }

            return true;
        }

        public bool Login(byte[] PassWord)
        {
            return Login(0, PassWord);
        }

        /// <summary>
        /// 读取动物卡存储区数据
        /// </summary>
        /// <param name="nSlot">卡座号</param>
        /// <param name="nPage">页号</param>
        /// <param name="DataBuff">数据存储缓存</param>
        /// <param name="nIndex">缓存数据存放位置</param>
        /// <returns></returns>
        public bool ReadPage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
        {
            
            // The read command carries the page number in byte 4 and zero padding in bytes 5–7.
            Command ins = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
            ins.Params[0] = nSlot;
            ins.Params[1] = ICC_TYPE_EM4205;
            ins.Params[2] = INS_EM4205_READ;
            ins.Params[3] = _encoder;
            ins.Params[4] = nPage;
            ins.Params[5] = 0x00;
            ins.Params[6] = 0x00;
            ins.Params[7] = 0x00;
            Response rst = m_oDevice.ExecuteCmd(ins);
            if (rst.ErrorCode != 0)
            {
                m_iErrorCode = rst.ErrorCode;
                Thread.Sleep(50);
                return false;
            }
            // A successful status with fewer than 4 data bytes throws `DeviceException` instead of
            // returning false.
            if (rst.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // `DataBuff` must have room for 4 bytes starting at `nIndex`. Multi-page readers use
            // this to fill one buffer at offsets 0, 4, 8 and 12.
            Array.Copy(rst.Params, 0, DataBuff, nIndex, 4);
            return true;
        }

        public bool ReadPage(byte nPage, byte[] DataBuff, int nIndex)
        {
            return ReadPage(0, nPage, DataBuff, nIndex);
        }

        /// <summary>
        /// Sends the same command as the buffer overload but returns the page as a number. On
        /// device error, `val` is 0.
        /// </summary>
        public bool ReadPage(byte nSlot, byte nPage, out uint val)
        {
            Command ins = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
            ins.Params[0] = nSlot;
            ins.Params[1] = ICC_TYPE_EM4205;
            ins.Params[2] = INS_EM4205_READ;
            ins.Params[3] = _encoder;
            ins.Params[4] = nPage;
            ins.Params[5] = 0x00;
            ins.Params[6] = 0x00;
            ins.Params[7] = 0x00;
            Response rst = m_oDevice.ExecuteCmd(ins);
            if (rst.ErrorCode != 0)
            {
                m_iErrorCode = rst.ErrorCode;
                val = 0;
                Thread.Sleep(50);
                return false;
            }
            if (rst.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // Assembles the value little-endian. Bytes {0x78,0x56,0x34,0x12} give 0x12345678.
            val = (uint)rst.Params[0] + rst.Params[1] * (uint)0x100 + rst.Params[2] * (uint)0x10000 + rst.Params[3] * (uint)0x1000000;
            return true;
        }

        public bool ReadPage(byte nPage,out uint val)
        {
            return ReadPage(0, nPage, out val);
        }
        /// <summary>
        /// 写动物卡存储区的数据
        /// </summary>
        /// <param name="nPage"></param>
        /// <param name="DataBuff"></param>
        /// <param name="nIndex"></param>
        public bool WritePage(byte nSlot,byte nPage, byte[] DataBuff,int nIndex )
        {
            // Uses 12 parameter bytes: the 8-byte read header followed by the 4 data bytes.
            Command ins = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);
            ins.Params[0] = nSlot;
            ins.Params[1] = ICC_TYPE_EM4205;
            ins.Params[2] = INS_EM4205_WRITE;
            ins.Params[3] = _encoder;
            ins.Params[4] = nPage;
            ins.Params[5] = 0x00;
            ins.Params[6] = 0x00;
            ins.Params[7] = 0x00;
            // Takes 4 bytes from `DataBuff` starting at `nIndex`, so a 16-byte block can be
            // written page by page at offsets 0, 4, 8 and 12.
            Array.Copy(DataBuff, nIndex, ins.Params, 8, 4);
            Response rst = m_oDevice.ExecuteCmd(ins);
            if (rst.ErrorCode != 0)
            {
                m_iErrorCode = rst.ErrorCode;
                Thread.Sleep(50);
                return false;
            }

            return true;
        }

        public bool WritePage(byte nPage, byte[] DataBuff, int nIndex)
        {
            return WritePage(0, nPage, DataBuff, nIndex);
        }

        public bool WritePage(byte nSlot, byte nPage, uint val)
        {
            Command ins = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);
            ins.Params[0] = nSlot;
            ins.Params[1] = ICC_TYPE_EM4205;
            ins.Params[2] = INS_EM4205_WRITE;
            ins.Params[3] = _encoder;
            ins.Params[4] = nPage;
            ins.Params[5] = 0x00;
            ins.Params[6] = 0x00;
            ins.Params[7] = 0x00;
            // Splits the value low byte first, the inverse of the numeric `ReadPage`. For example,
            // 0x0002008F is sent as {0x8F,0x00,0x02,0x00}.
            ins.Params[8] = (byte)val;
            ins.Params[9] = (byte)(val >> 8);
            ins.Params[10] = (byte)(val >> 16);
            ins.Params[11] = (byte)(val >> 24);
            Response rst = m_oDevice.ExecuteCmd(ins);
            if (rst.ErrorCode != 0)
            {
                m_iErrorCode = rst.ErrorCode;
                Thread.Sleep(50);
                return false;
            }

            return true;
        }

        public bool WritePage(byte nPage, uint val)
        {
            return WritePage(0, nPage, val);
        }

        /// <summary>
        /// 保护卡
        /// </summary>
        /// <returns></returns>
        public bool Protect(byte[] DataBuff, int nIndex)
        {
            return Protect(0, DataBuff, nIndex);
        }

        /// <summary>
        /// 保护卡
        /// </summary>
        /// <returns></returns>
        public bool Protect(byte nSlot, byte[] DataBuff, int nIndex)
        {
            // The 4 lock-key bytes, built by `FusePigeon` or `FuseFDXB`, go in bytes 4–7.
            Command ins = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
            ins.Params[0] = nSlot;
            ins.Params[1] = ICC_TYPE_EM4205;
            ins.Params[2] = INS_EM4205_PROTECT;
            ins.Params[3] = _encoder;
            Array.Copy(DataBuff, nIndex, ins.Params, 4, 4);
            Response rst = m_oDevice.ExecuteCmd(ins);
            if (rst.ErrorCode != 0)
            {
                m_iErrorCode = rst.ErrorCode;
                Thread.Sleep(50);
                return false;
            }

            return true;
        }


        #endregion

        #region 扩展功能实现
        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据
        /// </summary>
        /// <param name="isoData"></param>
        /// <returns></returns>
        public bool ChangeFDXB(ISO11784 oIsoData)
        {
            return ChangeFDXB(0, oIsoData);
        }

        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据
        /// </summary>
        /// <param name="isoData"></param>
        /// <returns></returns>
        public bool ChangeFDXB(byte nSlot, ISO11784 oIsoData)
        {
            // Produces 16 bytes of FDX-B data and writes them 4 bytes per page to pages 5, 6, 7
            // and 8.
            byte[] data = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] Rdata = new byte[16];
            // `||` stops at the first failed write, so the pages before it have already been
            // changed when false is returned.
            if ((WritePage(nSlot, 0x05, data, 0) == false) || (WritePage(nSlot, 0x06, data, 4) == false)
                || (WritePage(nSlot, 0x07, data, 8) == false) || (WritePage(nSlot, 0x08, data, 12) == false))
            {
                return false;
            }
            // All four pages are read back into a separate buffer, so verification reflects what
            // the card actually stores.
            if ((ReadPage(nSlot, 0x05, Rdata, 0) == false) || (ReadPage(nSlot, 0x06, Rdata, 4) == false)
                || (ReadPage(nSlot, 0x07, Rdata, 8) == false) || (ReadPage(nSlot, 0x08, Rdata, 12) == false))
            {
                return false;
            }
            // A readback that differs from what was written sets `ERRCODE_LF_UNKNOWN`. In
            // contrast, device errors keep the code the device reported.
            if (!Assistant.IsEqual(Rdata, 0, data, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将物理介质文件编码为FDXB格式的数据，检查ISO11784数据正确列，而且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="isoData">ISO11784数据</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FuseFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            return FuseFDXB(0, oIsoData, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将物理介质文件编码为FDXB格式的数据，检查ISO11784数据正确列，而且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="isoData">ISO11784数据</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FuseFDXB(byte nSlot, ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            // Writes no data. The FDX-B data must already be on the card, and `CheckFDXB` with
            // `bConfig` false only compares pages 5–8 before configuring and locking.
            if (!CheckFDXB(nSlot, oIsoData, false)) return false;

            return ConfigFDXB(nSlot, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据，并且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="isoData">ISO11784数据</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            return FormatFDXB(0, oIsoData, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据，并且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="isoData">ISO11784数据</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FormatFDXB(byte nSlot, ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            // Writes and verifies the data pages first, and only then changes page 4 and locks.
            if (!ChangeFDXB(nSlot, oIsoData)) return false;

            return ConfigFDXB(nSlot, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据，并且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool ConfigFDXB(bool bLockConfig, bool bLockData)
        {
            return ConfigFDXB(0, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据，并且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool ConfigFDXB(byte nSlot, bool bLockConfig, bool bLockData)
        {
            // Uses 0x0002008F. Since the PIGEON bit is clear, `WriteConfig` finishes with
            // `FuseFDXB`.
            return WriteConfig(nSlot, EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K, bLockConfig, bLockData);
        }
        
        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据，并且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="fdxConfig">FDXB配置参数</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        protected bool WriteConfig(byte nSlot,uint fdxConfig, bool bLockConfig, bool bLockData)
        {
            // Reads page 4, keeps its two login bits, and writes the new word only if it differs,
            // checking the write by reading it back. It then locks with `FusePigeon` or
            // `FuseFDXB`. Any failed read, write or readback mismatch returns false before
            // locking.
            uint val;
            if (!ReadPage(nSlot, 0x04, out val))
            {
                return false;
            }

            // Suppose page 4 holds READLOGIN (0x00040000). Then 0x0002008F becomes 0x0006008F, and
            // the card's login setting survives the reconfiguration.
            fdxConfig |= (val & (EM4205_CONFIG_READLOGIN | EM4205_CONFIG_WRITELOGIN));
            // A card whose page 4 already matches gets no write but still goes on to the lock
            // step.
            if (fdxConfig != val)
            {
                if (!WritePage(nSlot, 0x04, fdxConfig) || !ReadPage(nSlot, 0x04, out val))
                {
                    return false;
                }

                // A readback that differs from the written word returns false and leaves
                // `m_iErrorCode` unchanged.
                if (val != fdxConfig)
                {
                    return false;
                }
            }
            // A pigeon configuration (ConfigPigeon) is locked with FusePigeon, any other with
            // FuseFDXB.
            return (fdxConfig & EM4205_CONFIG_PIGEON) != 0 ? FusePigeon(nSlot, bLockConfig, bLockData) : FuseFDXB(nSlot, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将卡片的ISO数据换成FDXB格式的数据，并且对物理介质格式文件进行编码
        /// </summary>
        /// <param name="fdxConfig">FDXB配置参数</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool WriteConfig(uint fdxConfig, bool bLockConfig, bool bLockData)
        {
            return WriteConfig(0, fdxConfig, bLockConfig, bLockData);
        }

        /// <summary>
        /// 对物理介质的FDXB文件上锁
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FusePigeon(bool bLockConfig, bool bLockData)
        {
            return FusePigeon(0, bLockConfig, bLockData);
        }

        /// <summary>
        /// 对物理介质的FDXB文件上锁
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FusePigeon(byte nSlot, bool bLockConfig, bool bLockData)
        {
            // Builds a 4-byte lock key starting from 0x03. Locking config adds 0x10, and locking
            // data adds 0x20 and `EM4205_CONFIG_MC` (0x40), so both flags give 0x73, sent as
            // {0x73,0,0,0}.
            byte[] key = new byte[4];
            uint val = 0x03;
            if (bLockConfig)
	        {
                val |= 0x10;
            }
            if (bLockData)
            {
                val |= 0x20;
                val |= EM4205_CONFIG_MC;
            }
            key[0] = (byte)val;
            key[1] = (byte)(val >> 8);
            key[2] = (byte)(val >> 16);
            key[3] = (byte)(val >> 24);
            // With neither flag set, no command is sent and the result is true.
            if (bLockConfig || bLockData)
            {
                return Protect(nSlot, key, 0);
            }
            return true;
        }

        /// <summary>
        /// 对物理介质的FDXB文件上锁
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FuseFDXB(bool bLockConfig, bool bLockData)
        {
            return FuseFDXB(0, bLockConfig, bLockData);
        }

        /// <summary>
        /// 对物理介质的FDXB文件上锁
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FuseFDXB(byte nSlot, bool bLockConfig, bool bLockData)
        {
            // Works like `FusePigeon`, but locking data also adds 0x40, 0x80 and 0x100. Data only
            // gives 0x1E3, and both flags give 0x1F3, sent as {0xF3,0x01,0x00,0x00}.
            byte[] key = new byte[4];
            uint val = 0x03;
            if (bLockConfig)
            {
                val |= 0x10;
            }
            if (bLockData)
            {
                val |= 0x20;
                val |= EM4205_CONFIG_MC;
                val |= EM4205_CONFIG_BC;
                val |= 0x100;
            }
            key[0] = (byte)val;
            key[1] = (byte)(val >> 8);
            key[2] = (byte)(val >> 16);
            key[3] = (byte)(val >> 24);
            if (bLockConfig || bLockData)
            {
                return Protect(nSlot, key, 0);
            }
            return true;
        }

        /// <summary>
        /// 检查卡片ISO数据正确列
        /// </summary>
        /// <param name="isoData"></param>
        /// <returns></returns>
        public bool CheckFDXB(ISO11784 oIsoData, bool bConfig)
        {
            return CheckFDXB(0, oIsoData, bConfig);
        }

        /// <summary>
        /// 检查卡片ISO数据正确列
        /// </summary>
        /// <param name="isoData"></param>
        /// <returns></returns>
        public bool CheckFDXB(byte nSlot, ISO11784 oIsoData, bool bConfig)
        {
            // Rebuilds the expected 16 FDX-B bytes and compares them with pages 5–8. If `bConfig`
            // is set, it also requires page 4 to equal 0x0002008F plus the card's own login bits.
            // Nothing is written.
            byte[] data = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] Rdata = new byte[16];
            if ((ReadPage(nSlot, 0x05, Rdata, 0) == false) || (ReadPage(nSlot, 0x06, Rdata, 4) == false)
                || (ReadPage(nSlot, 0x07, Rdata, 8) == false) || (ReadPage(nSlot, 0x08, Rdata, 12) == false))
            {
                return false;
            }
            if (!Assistant.IsEqual(Rdata, 0, data, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }
            if (bConfig)
            {
                // The expected word is built the same way as in `WriteConfig`, so a card
                // configured by `ConfigFDXB` passes this check.
                uint val = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K, val2;
                if (!ReadPage(nSlot, 0x04, out val2))
                {
                    return false;
                }
                val |= (val2 & (EM4205_CONFIG_READLOGIN | EM4205_CONFIG_WRITELOGIN));
                // A page-4 mismatch returns false without setting `m_iErrorCode`, unlike the data
                // mismatch above.
                if (val != val2)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 写随机密码
        /// </summary>
        /// <param name="arrPwd"></param>
        /// <returns></returns>
        public bool WritePwd(byte[] arrPwd)
        {
            // Writes the first 4 bytes of `arrPwd` to page 2 on slot 0. `arrPwd` must have at
            // least 4 bytes.
            return WritePage(0, 0x02, arrPwd, 0);
        }

        /// <summary>
        /// 写随机密码
        /// </summary>
        /// <param name="arrPwd"></param>
        /// <returns></returns>
        public bool WritePwd(byte nSlot,byte[] arrPwd)
        {
            return WritePage(nSlot, 0x02, arrPwd, 0);
        }
        #endregion

        #region 鸽试管扩展功能函数

        /// <summary>
        /// 将ID64数据转换pigeon格式并且写入到物理介质EM4205中
        /// </summary>
        /// <param name="oId64">ID64数据</param>
        /// <returns></returns>
        public bool ChangePigeon(ID64 oId64)
        {
            return ChangePigeon(0, oId64);
        }

        /// <summary>
        /// 将ID64数据转换pigeon格式并且写入到物理介质EM4205中
        /// </summary>
        /// <param name="oId64">ID64数据</param>
        /// <returns></returns>
        public bool ChangePigeon(byte nSlot, ID64 oId64)
        {
            // Spreads the 8-byte pigeon code over three pages: bytes 0–3 fill page 5, bytes 4–5 go
            // in the low two bytes of page 6, and bytes 6–7 in the low two bytes of page 7.
            byte[] key = Assistant.ToBytes(oId64.CreateFDX(), 0, 8, false);
            byte[] Rkey1 = new byte[4];
            byte[] Rkey2 = new byte[4];
            byte[] Rkey3 = new byte[4];
            byte[] Rkey = new byte[8];
            if ((ReadPage(nSlot, 0x05, Rkey1, 0) == false) || (ReadPage(nSlot, 0x06, Rkey2, 0) == false)
                || (ReadPage(nSlot, 0x07, Rkey3, 0) == false))
            {
                return false;
            }
            Array.Copy(Rkey1, Rkey, 4);
            // `Rkey` is filled here in the same layout that `CheckId64` compares.
            Array.Copy(Rkey2, 0, Rkey, 4, 2);
            Array.Copy(Rkey3, 0, Rkey, 6, 2);
            // Each page is written only when its bytes differ from the code, and each write is
            // verified by reading back, so an already-matching card gets no writes.
            if (!Assistant.IsEqual(Rkey1, 0, key, 0, 4))
            {
                if (!WritePage(nSlot, 0x05, key, 0)) return false;
                if (!ReadPage(nSlot, 0x05, Rkey1, 0)) return false;
                if (!Assistant.IsEqual(Rkey1, 0, key, 0, 4))
                {
                    m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                    return false;
                }
            }
            if (!Assistant.IsEqual(Rkey2, 0, key, 4, 2))
            {
                // Only the low two bytes are replaced. The upper two bytes of page 6 are written
                // back as they were read from the card.
                Array.Copy(key, 4, Rkey2, 0, 2);
                if (!WritePage(nSlot, 0x06, Rkey2, 0)) return false;
                if (!ReadPage(nSlot, 0x06, Rkey2, 0)) return false;
                if (!Assistant.IsEqual(Rkey2, 0, key, 4, 2))
                {
                    m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                    return false;
                }
            }
            if (!Assistant.IsEqual(Rkey3, 0, key, 6, 2))
            {
                // Page 7 gets the same treatment: bytes 6–7 of the code replace its low half, and
                // its upper half is kept.
                Array.Copy(key, 6, Rkey3, 0, 2);
                if (!WritePage(nSlot, 0x07, Rkey3, 0)) return false;
                if (!ReadPage(nSlot, 0x07, Rkey3, 0)) return false;
                if (!Assistant.IsEqual(Rkey3, 0, key, 6, 2))
                {
                    m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查卡片ISO数据与内部pigeon格式编码正确列
        /// </summary>
        /// <param name="isoData"></param>
        /// <returns></returns>
        public bool CheckId64(ID64 oId64)
        {
            return CheckId64(0, oId64);
        }

        /// <summary>
        /// 检查卡片ISO数据与内部pigeon格式编码正确列
        /// </summary>
        /// <param name="isoData"></param>
        /// <returns></returns>
        public bool CheckId64(byte nSlot, ID64 oId64)
        {
            // Read-only counterpart of `ChangePigeon`. It gathers pages 5–7 into the same 8-byte
            // layout and compares all 8 bytes with the expected code.
            byte[] key = Assistant.ToBytes(oId64.CreateFDX(), 0, 8, false);
            byte[] Rkey1 = new byte[4];
            byte[] Rkey2 = new byte[4];
            byte[] Rkey3 = new byte[4];
            byte[] Rkey = new byte[8];
            if ((ReadPage(nSlot, 0x05, Rkey1, 0) == false) || (ReadPage(nSlot, 0x06, Rkey2, 0) == false)
                || (ReadPage(nSlot, 0x07, Rkey3, 0) == false))
            {
                return false;
            }
            Array.Copy(Rkey1, Rkey, 4);
            Array.Copy(Rkey2, 0, Rkey, 4, 2);
            Array.Copy(Rkey3, 0, Rkey, 6, 2);
            return Assistant.IsEqual(Rkey, 0, key, 0, 8);
        }


        /// <summary>
        /// 对物理介质的HPG文件上锁
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool ConfigPigeon(bool bLockConfig, bool bLockData)
        {
            return ConfigPigeon(0, bLockConfig, bLockData);
        }

        /// <summary>
        /// 对物理介质的HPG文件上锁
        /// </summary>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool ConfigPigeon(byte nSlot, bool bLockConfig, bool bLockData)
        {
            // Uses 0x0400005F. Because the PIGEON bit is set, `WriteConfig` ends with
            // `FusePigeon`.
            return WriteConfig(nSlot, EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将ID64数据转换pigeon格式并且写入到物理介质EM4205中
        /// </summary>
        /// <param name="oCode">ID64数据</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FormatPigeon(ID64 oCode, bool bLockConfig, bool bLockData)
        {
            return FormatPigeon(0, oCode, bLockConfig, bLockData);
        }

        /// <summary>
        /// 将ID64数据转换pigeon格式并且写入到物理介质EM4205中
        /// </summary>
        /// <param name="oCode">ID64数据</param>
        /// <param name="bLockConfig">是否锁住配置关键字</param>
        /// <param name="bLockData">是否锁住数据关键字</param>
        /// <returns></returns>
        public bool FormatPigeon(byte nSlot, ID64 oCode, bool bLockConfig, bool bLockData)
        {
            // The page-4 configuration and lock are attempted only after all three data pages
            // match.
            if (!ChangePigeon(nSlot, oCode)) return false;

            return ConfigPigeon(nSlot, bLockConfig, bLockData);
        }

        /// <summary>
        /// FDXM扩展函数实现
        /// </summary>
        /// <param name="oFDXMData"></param>
        /// <param name="keyIndex"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ChangeFDXM(FDXM oFDXMData, byte keyIndex, byte[] key)
        {
            return ChangeFDXM(0, oFDXMData, keyIndex, key);
        }

        /// <summary>
        /// FDXM扩展函数实现
        /// </summary>
        /// <param name="oFDXMData"></param>
        /// <param name="keyIndex"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ChangeFDXM(byte nSlot, FDXM oFDXMData, byte keyIndex, byte[] key)
        {
            // Follows the same write, read-back and compare sequence as `ChangeFDXB` on pages 5–8,
            // using the 128 bits from `FDXM.CreateFDXM`. `keyIndex` 0 writes plain data, and any
            // other value writes encrypted data with `key`.
            byte[] data = Assistant.ToBytes(oFDXMData.CreateFDXM(keyIndex, key), 0, 16, true);
            byte[] Rdata = new byte[16];
            if ((WritePage(nSlot, 0x05, data, 0) == false) || (WritePage(nSlot, 0x06, data, 4) == false)
                || (WritePage(nSlot, 0x07, data, 8) == false) || (WritePage(nSlot, 0x08, data, 12) == false))
            {
                return false;
            }
            if ((ReadPage(nSlot, 0x05, Rdata, 0) == false) || (ReadPage(nSlot, 0x06, Rdata, 4) == false)
                || (ReadPage(nSlot, 0x07, Rdata, 8) == false) || (ReadPage(nSlot, 0x08, Rdata, 12) == false))
            {
                return false;
            }
            if (!Assistant.IsEqual(Rdata, 0, data, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            return true;
        }
        #endregion   
    }
}
