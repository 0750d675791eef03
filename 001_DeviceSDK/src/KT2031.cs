/*
 * Drives a KT2031 low-frequency tag through the reader by wrapping each card operation in an
 * interaction command carrying slot, card type 0xE3, a sub-instruction and the encoder byte. Page
 * reads and writes move 4 bytes per page, little-endian when given as a uint. Higher operations
 * build on them: activation reads page 1 once or repeatedly, FDX-B formatting writes pages 6 to 9
 * and verifies them by reading back, then rewrites configuration page 10 while keeping the tag's
 * login flags. Device errors are kept in m_iErrorCode and returned as false after a 50 ms pause,
 * while a response too short for its data throws DeviceException.
 */
using System;
using System.Text;

using System.Threading;

using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// KT2031卡操作类
    /// </summary>
    public class KT2031 : CardBase
    {
        //ICC Type
        private const byte ICC_TYPE_KT2031 = 0xE3;

        //Card Commmon Instructions
        private const byte INS_KT2031_LOGIN = 0x00;
        private const byte INS_KT2031_READ = 0x01;
        private const byte INS_KT2031_WRITE = 0x02;
        private const byte INS_KT2031_PROTECT = 0x04;

        #region Coder
        /// <summary>
        /// 卡编码错误
        /// </summary>
        public const byte IFD_CODER_ERROR = 0x00;

        /// <summary>
        /// BC
        /// </summary>
        public const byte IFD_CODER_BC = 0x20;

        /// <summary>
        /// 4k
        /// </summary>
        public const byte IFD_CODER_4K = 0x02;
        #endregion Coder

        #region KT2031 配置
        /// <summary>
        /// 4K位编码型
        /// </summary>
        public const uint KT2031_CONFIG_4K = 0x0F;

        /// <summary>
        /// ISO11785型(BC)
        /// </summary>
        public const uint KT2031_CONFIG_BC = 0x80;

        /// <summary>
        /// BL配置字为7F00F8
        /// </summary>
        public const uint KT2031_CONFIG_LWR8 = 0x020000;

        /// <summary>
        /// 卡外部密码登陆功能有效
        /// 防止因为读卡器故障而无法继续使用
        /// </summary>
        public const uint KT2031_CONFIG_READLOGIN = 0x040000;

        /// <summary>
        /// 卡写操作功能需要登陆授权
        /// </summary>
        public const uint KT2031_CONFIG_WRITELOGIN = 0x100000;
        #endregion KT2031 配置

        #region Attributes
        //Encoder Type
        protected const byte _encoder = IFD_CODER_BC | IFD_CODER_4K;
        #endregion Attributes

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="oReader"></param>
        public KT2031(Device oReader)
            : base(oReader)
        {
        }

        /// <summary>
        /// Formats UID to hex string
        /// </summary>
        /// <param name="oUID"></param>
        /// <returns></returns>
        public static string UIDString(byte[] oUID)
        {
            // The bytes are printed in reverse order, so {0x11,0x22,0x33,0x44} gives "44332211". A
            // null array or one with fewer than 4 elements throws, and Active's null result on
            // failure is such a case.
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", oUID[3], oUID[2], oUID[1], oUID[0]);
        }

        #region Card Common Intefaces
        /// <summary>
        /// Activates Default Slot(0) ICC
        /// </summary>
        /// <returns>UID(4 bytes) if success, otherwise null</returns>
        [Obsolete]
        public byte[] Active()
        {
            return Active(0x00);
        }

        /// <summary>
        /// Activates Slot(0-3) ICC
        /// </summary>
        /// <param name="nSlot"></param>
        /// <returns>UID if success, otherwise null</returns>
        public byte[] Active(byte nSlot)
        {
            byte[] arrUID = new byte[4];

            // After a 50 ms pause, page 1 is read once and its 4 bytes are returned as the UID. A
            // device error gives null, while a short response throws from ReadPage.
            Thread.Sleep(50);
            if (ReadPage(nSlot, 0x01, arrUID, 0))
            {
                return arrUID;
            }

            return null;
        }

        /// <summary>
        /// 标卡功能(复检2次，成功率高)
        /// </summary>
        /// <param name="nSlot"></param>
        /// <returns></returns>
        public byte[] Active2(byte nSlot)
        {
            byte[] arrUID = new byte[4];
            // uUID holds the last value seen, and nState counts how many successful reads have
            // agreed with it.
            UInt32 uUID = 0;
            int nState = 0;
            int nCount = 0;

            Thread.Sleep(50);//可以不加延时!
            // There are at most five read attempts, and three matching reads are needed to return.
            while (nCount < 5)//Read Card Two Times It Seems!
            {
                if (ReadPage(nSlot, 0x01, arrUID, 0))
                {
                    // Machine byte order is used, but only equality is tested, so the order does
                    // not matter.
                    UInt32  uTemp=BitConverter.ToUInt32(arrUID, 0);

                    // A first value or a different value restarts the match at state 1. Failed
                    // reads leave the state as it is but still use up an attempt.
                    if (nState == 0 || uTemp != uUID)//create
                    {
                        uUID = uTemp;
                        nState = 1;
                    }
                    else//check second
                    {
                        // State 2 here means the third matching read. A, A, A returns on attempt
                        // 3, A, B, B, B and A, fail, A, A return on attempt 4, and A, B, A, B, A
                        // returns null.
                        if (nState == 2)
                        {
                            return arrUID;
                        }

                        nState++;
                    }
                }

                nCount++;
            }

            return null;
        }

        /// <summary>
        /// 标卡功能(复检1次)
        /// </summary>
        /// <param name="nSlot"></param>
        /// <returns></returns>
        public byte[] Active3(byte nSlot)
        {
            byte[] arrUID1 = new byte[4];
            byte[] arrUID2 = new byte[4];

            Thread.Sleep(10);
            // && skips the second read when the first fails. Both reads must succeed and give
            // equal values, and only a 10 ms pause comes before them.
            if (ReadPage(nSlot, 0x01, arrUID1, 0) && ReadPage(nSlot, 0x01, arrUID2, 0))
            {
                if (BitConverter.ToUInt32(arrUID1, 0) == BitConverter.ToUInt32(arrUID2, 0))
                {
                    return arrUID1;
                }
            }

            return null;
        }

        /// <summary>
        /// 卡登陆功能
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="PassWord"></param>
        /// <returns></returns>
        public bool Login(byte nSlot, byte[] PassWord)
        {
            Command cmd;
            Response ret;


            // There are eight parameter bytes: slot, card type, login sub-instruction, encoder
            // byte, then four password bytes.
            cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
            cmd.Params[0] = nSlot;
            cmd.Params[1] = ICC_TYPE_KT2031;
            cmd.Params[2] = INS_KT2031_LOGIN;
            // _encoder is 0x20 | 0x02 = 0x22 and is sent with every KT2031 command.
            cmd.Params[3] = _encoder;

            // Only the first four bytes of PassWord are sent. A shorter or null array makes
            // Array.Copy throw before anything is sent.
            Array.Copy(PassWord, 0, cmd.Params, 4, 4);

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                // Device failures are reported by return value. The code is kept in m_iErrorCode
                // for the caller, and the thread pauses 50 ms before returning; the read and write
                // methods below do the same.
                m_iErrorCode = ret.ErrorCode;

                Thread.Sleep(50);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 卡登陆功能,使用默认卡槽(0)
        /// </summary>
        /// <returns></returns>
        public bool Login(byte[] PassWord)
        {
            return Login(0, PassWord);
        }

        /// <summary>
        /// 读取页数据
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="nPage"></param>
        /// <param name="DataBuff"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public bool ReadPage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
            cmd.Params[0] = nSlot;
            cmd.Params[1] = ICC_TYPE_KT2031;
            cmd.Params[2] = INS_KT2031_READ;
            cmd.Params[3] = _encoder;

            cmd.Params[4] = nPage;
            // Bytes 5 to 7 are zero-filled, so the page number is the only address sent.
            cmd.Params[5] = 0x00;
            cmd.Params[6] = 0x00;
            cmd.Params[7] = 0x00;

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                m_iErrorCode = ret.ErrorCode;
                
                Thread.Sleep(50);
                return false;
            }

            // A device error returns false, but a success with fewer than 4 bytes throws, so
            // callers meet both outcomes.
            if (ret.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // DataBuff needs room for nIndex+4 bytes. ChangeFDXB and CheckFDXB use this to fill
            // one 16-byte buffer at offsets 0, 4, 8 and 12.
            Array.Copy(ret.Params, 0, DataBuff, nIndex, 4);

            return true;
        }

        /// <summary>
        /// 读取页数据
        /// </summary>
        /// <param name="nPage"></param>
        /// <param name="DataBuff"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public bool ReadPage(byte nPage, byte[] DataBuff, int nIndex)
        {
            return ReadPage(0, nPage, DataBuff, nIndex);
        }

        /// <summary>
        /// 读取页数据
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="nPage"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool ReadPage(byte nSlot, byte nPage, out uint val)
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);

            cmd.Params[0] = nSlot;
            cmd.Params[1] = ICC_TYPE_KT2031;
            cmd.Params[2] = INS_KT2031_READ;
            cmd.Params[3] = _encoder;
            cmd.Params[4] = nPage;
            cmd.Params[5] = 0x00;
            cmd.Params[6] = 0x00;
            cmd.Params[7] = 0x00;

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                m_iErrorCode = ret.ErrorCode;
                // An out parameter must be assigned before returning, so the failure path sets 0.
                // That 0 is not a page value.
                val = 0x00;

                Thread.Sleep(50);
                return false;
            }

            if (ret.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // Bytes are assembled low byte first: 8F 00 02 00 gives 0x0002008F. Each
            // multiplication equals a shift by 8, 16 or 24, so the ORed parts never overlap.
            val = ((uint)ret.Params[0])
                | ((uint)ret.Params[1]) * 256
                | ((uint)ret.Params[2]) * 256 * 256
                | ((uint)ret.Params[3]) * 256 * 256 * 256;

            return true;
        }

        /// <summary>
        /// 读取页数据
        /// </summary>
        /// <param name="nPage"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool ReadPage(byte nPage, out uint val)
        {
            return ReadPage(0, nPage, out val);
        }

        /// <summary>
        /// 写入页数据
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="nPage"></param>
        /// <param name="DataBuff"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public bool WritePage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
        {
            Command cmd;
            Response ret;

            // Twelve parameter bytes: the same eight-byte header as a read, then 4 data bytes.
            cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);
            cmd.Params[0] = nSlot;
            cmd.Params[1] = ICC_TYPE_KT2031;
            cmd.Params[2] = INS_KT2031_WRITE;
            cmd.Params[3] = _encoder;

            cmd.Params[4] = nPage;
            cmd.Params[5] = 0x00;
            cmd.Params[6] = 0x00;
            cmd.Params[7] = 0x00;

            // DataBuff needs nIndex+4 bytes, or Array.Copy throws before the command is sent.
            Array.Copy(DataBuff, nIndex, cmd.Params, 8, 4);

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                m_iErrorCode = ret.ErrorCode;

                Thread.Sleep(50);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 写入页数据
        /// </summary>
        /// <param name="nPage"></param>
        /// <param name="DataBuff"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public bool WritePage(byte nPage, byte[] DataBuff, int nIndex)
        {
            return WritePage(0, nPage, DataBuff, nIndex);
        }

        /// <summary>
        /// 写入页数据
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="nPage"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool WritePage(byte nSlot, byte nPage, uint val)
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);

            cmd.Params[0] = nSlot;
            cmd.Params[1] = ICC_TYPE_KT2031;
            cmd.Params[2] = INS_KT2031_WRITE;
            cmd.Params[3] = _encoder;

            cmd.Params[4] = nPage;
            cmd.Params[5] = 0x00;
            cmd.Params[6] = 0x00;
            cmd.Params[7] = 0x00;

            // The value is sent low byte first, the mirror of ReadPage's uint decoding, so
            // 0x0002008F goes out as 8F 00 02 00 and a value read and written back is unchanged.
            cmd.Params[8] = (byte)(val);
            cmd.Params[9] = (byte)(val >> 8);
            cmd.Params[10] = (byte)(val >> 16);
            cmd.Params[11] = (byte)(val >> 24);

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                m_iErrorCode = ret.ErrorCode;

                Thread.Sleep(50);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 写入页数据
        /// </summary>
        /// <param name="nPage"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool WritePage(byte nPage, uint val)
        {
            return WritePage(0, nPage, val);
        }
        #endregion Card Common Intefaces

        #region KT2031 Intefaces
        /// <summary>
        /// 写入FDX-B数据
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="oIsoData"></param>
        /// <returns></returns>
        public bool ChangeFDXB(byte nSlot, ISO11784 oIsoData)
        {
            // The encoded FDX-B data is handled as 16 bytes spread over pages 6 to 9, 4 bytes per
            // page.
            byte[] arrFDXB = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] arrReadFDXB = new byte[16];

            // || stops at the first failed write. Pages written before it keep their new data, so
            // the tag can then hold a mix of old and new pages.
            if (!WritePage(nSlot, 0x06, arrFDXB, 0)
                || !WritePage(nSlot, 0x07, arrFDXB, 4)
                || !WritePage(nSlot, 0x08, arrFDXB, 8)
                || !WritePage(nSlot, 0x09, arrFDXB, 12))
            {
                return false;
            }

            // Every page is read back, so the comparison below checks what the tag holds and not
            // just the write statuses.
            if (!ReadPage(nSlot, 0x06, arrReadFDXB, 0)
                || !ReadPage(nSlot, 0x07, arrReadFDXB, 4)
                || !ReadPage(nSlot, 0x08, arrReadFDXB, 8)
                || !ReadPage(nSlot, 0x09, arrReadFDXB, 12))
            {
                return false;
            }

            // A read-back that differs from what was written is reported as ERRCODE_LF_UNKNOWN.
            if (!Assistant.IsEqual(arrReadFDXB, 0, arrFDXB, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="arrPwd"></param>
        /// <returns></returns>
        public bool WritePwd(byte[] arrPwd)
        {
            // Writes the first 4 bytes of arrPwd to page 2 in slot 0.
            return WritePage(0x00, 0x02, arrPwd, 0);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="arrPwd"></param>
        /// <param name="nSlot"></param>
        /// <returns></returns>
        public bool WritePwd(byte nSlot, byte[] arrPwd)
        {
            return WritePage(nSlot, 0x02, arrPwd, 0);
        }

        /// <summary>
        /// 改写配置字
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="fdxConfig"></param>
        /// <param name="bLockConfig"></param>
        /// <param name="bLockData"></param>
        /// <returns></returns>
        protected bool WriteConfig(byte nSlot, uint fdxConfig, bool bLockConfig, bool bLockData)
        {
            uint val;
            // Page 10 holds the configuration word. A failed read returns before anything is
            // written.
            if (!ReadPage(nSlot, 10, out val))
            {
                return false;
            }

            // The login flags are kept from the tag's current value, and the page is written and
            // verified only when it differs.
            fdxConfig |= (val & (KT2031_CONFIG_READLOGIN | KT2031_CONFIG_WRITELOGIN));
            // ConfigFDXB passes 0x0002008F. A tag reading 0x0006008F (READLOGIN set) yields
            // 0x0006008F, which is equal, so nothing is written. A tag reading 0x0000008F yields
            // 0x0002008F and is rewritten. Login bits already in fdxConfig are never cleared here.
            if (fdxConfig != val)
            {
                // The read after the write refreshes val, so the check below compares against what
                // the tag now holds.
                if (!WritePage(nSlot, 10, fdxConfig) || !ReadPage(nSlot, 10, out val))
                {
                    return false;
                }

                if (val != fdxConfig)
                {
                    m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 格式化标签数据，并配置属性
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="oIsoData"></param>
        /// <returns></returns>
        public bool FormatFDXB(byte nSlot, ISO11784 oIsoData)
        {
            //验证Tag数据
            if (!ChangeFDXB(nSlot, oIsoData))
                return false;
            //配置Tag
            return ConfigFDXB(nSlot);
        }

        /// <summary>
        /// 配置卡
        /// </summary>
        /// <param name="nSlot"></param>
        /// <returns></returns>
        public bool ConfigFDXB(byte nSlot)
        {
            // 0x80 | 0x020000 | 0x0F = 0x0002008F is the requested word before WriteConfig merges
            // in the tag's login flags.
            return WriteConfig(nSlot, (KT2031_CONFIG_BC | KT2031_CONFIG_LWR8 | KT2031_CONFIG_4K), false, false);
        }

        /// <summary>
        /// 检查标签是否满足要求
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="oIsoData"></param>
        /// <param name="bConfig"></param>
        /// <returns></returns>
        public bool CheckFDXB(byte nSlot, ISO11784 oIsoData, bool bConfig)
        {
            // This is the same 16-byte image as in ChangeFDXB, but it is only compared and nothing
            // is written.
            byte[] arrFDXB = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] arrReadFDXB = new byte[16];

            if (!ReadPage(nSlot, 0x06, arrReadFDXB, 0)
                || !ReadPage(nSlot, 0x07, arrReadFDXB, 4)
                || !ReadPage(nSlot, 0x08, arrReadFDXB, 8)
                || !ReadPage(nSlot, 0x09, arrReadFDXB, 12))
            {
                return false;
            }

            if (!Assistant.IsEqual(arrReadFDXB, 0, arrFDXB, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            // With bConfig set, page 10 must equal the word ConfigFDXB would leave. Any extra or
            // missing bit outside the two login flags fails the check.
            if (bConfig)
            {
                uint fdxConfig = (KT2031_CONFIG_BC
                    | KT2031_CONFIG_LWR8
                    | KT2031_CONFIG_4K);

                uint uConfig = 0x00;

                if (!ReadPage(nSlot, 10, out uConfig))
                {
                    return false;
                }

                fdxConfig |= (uConfig & (KT2031_CONFIG_WRITELOGIN | KT2031_CONFIG_READLOGIN));

                if (fdxConfig != uConfig)
                {
                    // A configuration mismatch returns false without setting m_iErrorCode, unlike
                    // the data mismatch above, so m_iErrorCode keeps whatever it held before.
                    return false;
                }
            }

            return true;
        }
        #endregion KT2031 Intefaces
    }
}
