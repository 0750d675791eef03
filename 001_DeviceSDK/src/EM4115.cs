/*
 * Reads, writes and locks low-frequency tags of chip type 0xE3 with class 0x11, instruction 0x04
 * commands. The first four parameters carry slot, chip type, sub-command and the current _encoder
 * byte. ReadPage, WritePage, Login and Protect are the primitives. The Active variants probe the
 * tag under one encoding and, if only the other encoding answers, rewrite page 5 to the requested
 * mode. FDX-B methods write 16 bytes to pages 6–9 and verify them, OR bits into page 5, and
 * optionally send a Protect word. A failing command stores the reader's code and pauses 50 ms.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// 包EM4115、4205、4209的读写操作类
    /// </summary>
    public class EM4115 : CardBase
    {
        private const byte ICC_TYPE_EM4205 = 0xE3;								//4205类型

        private const byte INS_EM4205_LOGIN = 0x00;						//EM4205密码
        private const byte INS_EM4205_READ = 0x01;						//EM4205读
        private const byte INS_EM4205_WRITE = 0x02;						//EM4205写
        private const byte INS_EM4205_PROTECT = 0x03;					//EM4205锁定


        //卡芯片类型定义
        public const byte IFD_CODER_ERROR = 0x00;						//TAG的卡编码方式通过无效
        /// <summary>
        /// An encoder byte combines one encoding bit (0x10 or 0x20) with one speed bit (0x01 or
        /// 0x02). The Active methods accept only 0x22, 0x11 and 0x12.
        /// </summary>
        public const byte IFD_CODER_MC = 0x10;							//TAG采用曼切斯特编码
        public const byte IFD_CODER_BC = 0x20;							//TAG采用双向编码


        //4205配置字定义
        public const byte IFD_CODER_4K = 0x02;							//4K读取速度
        public const byte IFD_CODER_2K = 0x01;							//2K读取速度
        /// <summary>
        /// Bit fields of the 32-bit configuration word on page 5. Active uses LWR8 | BC | 4K = (8
        /// &lt;&lt; 14) | 0x80 | 0x0F = 0x2008F and PIGEON | MC | 2K = 0x4000000 | 0x40 | 0x1F =
        /// 0x400005F.
        /// </summary>
        public const uint EM4205_CONFIG_2K = (0x1f << 0);				//2K空间
        public const uint EM4205_CONFIG_4K = (0x0f << 0);				//4K空间
        public const uint EM4205_CONFIG_8K = (0x07 << 0);				//8K空间
        public const uint EM4205_CONFIG_16K = (0x03 << 0);				//16K空间
        public const uint EM4205_CONFIG_MC = (0x01 << 6);				//TAG采用曼切斯特编码
        public const uint EM4205_CONFIG_BC = (0x01 << 7);				//TAG采用双向编码
        public const uint EM4205_CONFIG_LWR5 = (0x05 << 14);			//TAG读取低频字数为5
        public const uint EM4205_CONFIG_LWR6 = (0x06 << 14);			//TAG读取低频字数为6
        public const uint EM4205_CONFIG_LWR7 = (0x07 << 14);			//TAG读取低频字数为7
        public const uint EM4205_CONFIG_LWR8 = (0x08 << 14);			//TAG读取低频字数为8
        public const uint EM4205_CONFIG_LWR9 = (0x09 << 14);			//TAG读取低频字数为9
        public const uint EM4205_CONFIG_LWR10 = (0x0a << 14);			//TAG读取低频字数为10
        public const uint EM4205_CONFIG_LWR11 = (0x0b << 14);			//TAG读取低频字数为11
        public const uint EM4205_CONFIG_LWR12 = (0x0c << 14);			//TAG读取低频字数为12
        public const uint EM4205_CONFIG_LWR13 = (0x0d << 14);			//TAG读取低频字数为13
        public const uint EM4205_CONFIG_PIGEON = (0x01 << 26);			//TAG低频状态600us(新增加的鸽子卡)定义


        //4115配置字定义
        public const uint EM4115_CONFIG_LOGIN = (0x01 << 4);			//锁密码
        /// <summary>
        /// Sent as Params[3] of every command, so changing it through Encoder or the Active methods
        /// affects every later command. Default 0x22.
        /// </summary>
        protected byte _encoder = IFD_CODER_BC | IFD_CODER_4K;	//缺省编码方式为双向编码，且4K读取速度

        /// <summary>
        /// Prints the first four bytes in reverse order as hex, so {0x78, 0x56, 0x34, 0x12} gives
        /// "12345678". Fewer than four bytes throws IndexOutOfRangeException.
        /// </summary>
        public static string UIDString(Byte[] oUID)
        {
            return oUID[3].ToString("X2") + oUID[2].ToString("X2") + oUID[1].ToString("X2") + oUID[0].ToString("X2");
        }

        public byte Encoder
        {
            get
            {
                return _encoder;
            }
            set
            {
                // The setter stores any byte, without the check the Active methods apply.
                _encoder = value;
            }
        }

        public EM4115(Device oReader)
            : base(oReader)
        {

        }

        /// <summary>
        /// Uses slot 0 and whatever _encoder currently holds, which must be one of the three
        /// accepted values.
        /// </summary>
        [Obsolete]
        public byte[] Active()
        {
            return Active(0, _encoder);
        }


        public byte[] Active(byte encode)
        {
            return Active(0, encode);
        }
        /// <summary>
        /// Only 0x22, 0x11 and 0x12 pass; anything else throws. A successful read of page 1 in the
        /// requested mode returns its four bytes directly.
        /// </summary>
        public byte[] Active(byte nSlot, byte encode)
        {
            byte[] data = new byte[4];
            if (encode != (IFD_CODER_BC | IFD_CODER_4K) && encode != (IFD_CODER_MC | IFD_CODER_2K) && encode != (IFD_CODER_MC | IFD_CODER_4K))
                throw new Exception("输入参数异常!");
            _encoder = encode;
            System.Threading.Thread.Sleep(50);
            if (ReadPage(nSlot, 1, data, 0) == true)
            {
                return data;
            }
            // Fallback: 0x22 tries 0x11, while both 0x11 and 0x12 try 0x22. If the fallback read
            // fails, null is returned with _encoder left at the fallback value.
            if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                _encoder = IFD_CODER_MC | IFD_CODER_2K;
            else
                _encoder = IFD_CODER_BC | IFD_CODER_4K;
            if (ReadPage(nSlot, 1, data, 0) == false)
                return null;
            uint val;
            // The tag answered only under the fallback, so page 5 is rewritten for the requested
            // mode, and 0x12 also gets the 0x400005F word. _encoder is restored first, so the
            // write goes out with the requested byte. The data read under the fallback is
            // returned.
            if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                val = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
            else
                val = EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K;
            _encoder = encode;
            if (WritePage(nSlot, 5, val) == false)
                return null;
            return data;
        }

        //连续操作3次，以确保读卡的正确性
        public byte[] Active2(byte nSlot, byte encode)
        {
            byte[] data = new byte[4];
            if (encode != (IFD_CODER_BC | IFD_CODER_4K) && encode != (IFD_CODER_MC | IFD_CODER_2K) && encode != (IFD_CODER_MC | IFD_CODER_4K))
                throw new Exception("输入参数异常!");
            _encoder = encode;
            System.Threading.Thread.Sleep(50);
            uint val;
            uint tmp = 0x0;
            int cnt = 0;
            for (int i = 0; i < 5; i++)
            {
                if (ReadPage(nSlot, 1, data, 0) == true)
                {
                    uint t = BitConverter.ToUInt32(data, 0);
                    if (cnt == 0 || (t != tmp))
                    {
                        tmp = t;
                        cnt = 1;
                    }
                    else
                    {
                        if (cnt == 2)
                            return data;
                        cnt++;
                    }
                    continue;
                }
                if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                    _encoder = IFD_CODER_MC | IFD_CODER_2K;
                else
                    _encoder = IFD_CODER_BC | IFD_CODER_4K;
                if (ReadPage(nSlot, 1, data, 0) == false)
                {
                    cnt = 0x0;
                    _encoder = encode;
                    continue;
                }
                if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                    val = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
                else
                    val = EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K;
                _encoder = encode;
                if (WritePage(nSlot, 5, val) == true)
                    return data;
                else
                    return null;
            }
            return null;
        }

        //连续操作3次，必须完全成功才行
        public byte[] Active3(byte nSlot, byte encode)
        {
            byte[] data = new byte[4];
            byte[] data1 = new byte[4];
            if (encode != (IFD_CODER_BC | IFD_CODER_4K) && encode != (IFD_CODER_MC | IFD_CODER_2K) && encode != (IFD_CODER_MC | IFD_CODER_4K))
                throw new Exception("输入参数异常!");
            _encoder = encode;
            System.Threading.Thread.Sleep(10);
            if (ReadPage(nSlot, 1, data, 0) == true && ReadPage(nSlot, 1, data1, 0) == true)
            {
                if (BitConverter.ToUInt32(data, 0) == BitConverter.ToUInt32(data1, 0))
                    return data;
                else
                    return null;
            }
            if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                _encoder = IFD_CODER_MC | IFD_CODER_2K;
            else
                _encoder = IFD_CODER_BC | IFD_CODER_4K;
            if (ReadPage(nSlot, 1, data, 0) == false)
                return null;
            uint val;
            if (encode == (IFD_CODER_BC | IFD_CODER_4K))
                val = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
            else
                val = EM4205_CONFIG_PIGEON | EM4205_CONFIG_MC | EM4205_CONFIG_2K;
            _encoder = encode;
            if (WritePage(nSlot, 5, val) == true)
                return data;
            else
                return null;
        }

        /// <summary>
        /// Eight-byte command with the four password bytes at Params[4..7]. A PassWord shorter than
        /// 4 bytes makes Array.Copy throw before anything is sent.
        /// </summary>
        public bool Login(byte nSlot, byte[] PassWord)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x08);
            oCmd.Params[0] = nSlot;
            oCmd.Params[1] = ICC_TYPE_EM4205;
            oCmd.Params[2] = INS_EM4205_LOGIN;
            oCmd.Params[3] = _encoder;
            Array.Copy(PassWord, 0, oCmd.Params, 4, 4);
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                System.Threading.Thread.Sleep(50);
                return false;
            }
            return true;
        }

        public bool Login(byte[] PassWord)
        {
            return Login(0, PassWord);
        }

        /// <summary>
        /// Page number in Params[4], three zero bytes after it. A reader error returns false, but a
        /// successful reply with fewer than 4 bytes throws DeviceException ERRCODE_PROTOCOL_RSP.
        /// DataBuff needs room for 4 bytes at nIndex.
        /// </summary>
        public bool ReadPage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x08);
            oCmd.Params[0] = nSlot;
            oCmd.Params[1] = ICC_TYPE_EM4205;
            oCmd.Params[2] = INS_EM4205_READ;
            oCmd.Params[3] = _encoder;
            oCmd.Params[4] = nPage;
            oCmd.Params[5] = 0x00;
            oCmd.Params[6] = 0x00;
            oCmd.Params[7] = 0x00;
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                System.Threading.Thread.Sleep(50);
                return false;
            }
            if (oRsp.ParamsLen < 4)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            Array.Copy(oRsp.Params, 0, DataBuff, nIndex, 4);
            return true;
        }

        public bool ReadPage(byte nPage, byte[] DataBuff, int nIndex)
        {
            return ReadPage(0, nPage, DataBuff, nIndex);
        }

        public bool ReadPage(byte nSlot, byte nPage, out uint val)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x08);
            oCmd.Params[0] = nSlot;
            oCmd.Params[1] = ICC_TYPE_EM4205;
            oCmd.Params[2] = INS_EM4205_READ;
            oCmd.Params[3] = _encoder;
            oCmd.Params[4] = nPage;
            oCmd.Params[5] = 0x00;
            oCmd.Params[6] = 0x00;
            oCmd.Params[7] = 0x00;
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                val = 0;
                System.Threading.Thread.Sleep(50);
                return false;
            }
            if (oRsp.ParamsLen < 4)
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            // Assembled little-endian: reply bytes 8F 00 02 00 give val 0x0002008F. On a reader
            // error val is 0.
            val = ((uint)oRsp.Params[0])
                    + ((uint)oRsp.Params[1]) * 256
                    + ((uint)oRsp.Params[2]) * 256 * 256
                    + ((uint)oRsp.Params[3]) * 256 * 256 * 256;
            return true;
        }

        public bool ReadPage(byte nPage, out uint val)
        {
            return ReadPage(0, nPage, out val);
        }

        /// <summary>
        /// Twelve-byte command: page in Params[4], zeros in 5–7, and DataBuff[nIndex..nIndex+3] in
        /// Params[8..11].
        /// </summary>
        public bool WritePage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0c);
            oCmd.Params[0] = nSlot;
            oCmd.Params[1] = ICC_TYPE_EM4205;
            oCmd.Params[2] = INS_EM4205_WRITE;
            oCmd.Params[3] = _encoder;
            oCmd.Params[4] = nPage;
            oCmd.Params[5] = 0x00;
            oCmd.Params[6] = 0x00;
            oCmd.Params[7] = 0x00;
            Array.Copy(DataBuff, nIndex, oCmd.Params, 8, 4);

            // The log line is appended before the command is sent, so failed writes are logged
            // too. A log that cannot be written does not stop the command. It prints the whole
            // DataBuff, not just the four bytes from nIndex, except on the password page 2.
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"Program.txt", true))
                {
                    sw.WriteLine(string.Format("page={0},val={1}", nPage, nPage == 2 ? "****" : BitConverter.ToString(DataBuff)));
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) { }

            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                System.Threading.Thread.Sleep(50);
                return false;
            }
            return true;
        }

        public bool WritePage(byte nPage, byte[] DataBuff, int nIndex)
        {
            return WritePage(0, nPage, DataBuff, nIndex);
        }

        /// <summary>
        /// Same layout as the byte-array overload, with val stored low byte first, so 0x2008F
        /// becomes 8F 00 02 00.
        /// </summary>
        public bool WritePage(byte nSlot, byte nPage, uint val)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0c);
            oCmd.Params[0] = nSlot;
            oCmd.Params[1] = ICC_TYPE_EM4205;
            oCmd.Params[2] = INS_EM4205_WRITE;
            oCmd.Params[3] = _encoder;
            oCmd.Params[4] = nPage;
            oCmd.Params[5] = 0x00;
            oCmd.Params[6] = 0x00;
            oCmd.Params[7] = 0x00;
            oCmd.Params[8] = (byte)(val);
            oCmd.Params[9] = (byte)(val >> 8);
            oCmd.Params[10] = (byte)(val >> 16);
            oCmd.Params[11] = (byte)(val >> 24);

            // Logged like the byte-array overload, but in decimal, so 0x2008F appears as
            // val=131215.
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"Program.txt", true))
                {
                    sw.WriteLine(string.Format("page={0},val={1}", nPage, nPage == 2 ? "****" : Convert.ToString(val)));
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) { }

            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                System.Threading.Thread.Sleep(50);
                return false;
            }
            return true;
        }

        public bool WritePage(byte nPage, uint val)
        {
            return WritePage(0, nPage, val);
        }

        public bool Protect(byte[] DataBuff, int nIndex)
        {
            return Protect(0, DataBuff, nIndex);
        }

        /// <summary>
        /// Sends the four bytes at DataBuff[nIndex] as the Protect word in Params[4..7]; FuseFDXB
        /// builds that word.
        /// </summary>
        public bool Protect(byte nSlot, byte[] DataBuff, int nIndex)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x08);
            oCmd.Params[0] = nSlot;
            oCmd.Params[1] = ICC_TYPE_EM4205;
            oCmd.Params[2] = INS_EM4205_PROTECT;
            oCmd.Params[3] = _encoder;
            Array.Copy(DataBuff, nIndex, oCmd.Params, 4, 4);
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                System.Threading.Thread.Sleep(50);
                return false;
            }
            return true;
        }

        public bool ChangeFDXB(ISO11784 oIsoData)
        {
            return ChangeFDXB(0, oIsoData);
        }

        /// <summary>
        /// Pages 6–9 each take four consecutive bytes of the 16-byte FDX-B image. A failed write
        /// stops with earlier pages already changed. After all writes the pages are read back, and
        /// any difference sets ERRCODE_LF_UNKNOWN (0x300).
        /// </summary>
        public bool ChangeFDXB(byte nSlot, ISO11784 oIsoData)
        {
            Byte[] data = Miscellaneous.Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16,true);
            Byte[] read = new Byte[16];
            if (WritePage(nSlot, 6, data, 0) == false)
                return false;
            if (WritePage(nSlot, 7, data, 4) == false)
                return false;
            if (WritePage(nSlot, 8, data, 8) == false)
                return false;
            if (WritePage(nSlot, 9, data, 12) == false)
                return false;
            if (ReadPage(nSlot, 6, read, 0) == false)
                return false;
            if (ReadPage(nSlot, 7, read, 4) == false)
                return false;
            if (ReadPage(nSlot, 8, read, 8) == false)
                return false;
            if (ReadPage(nSlot, 9, read, 12) == false)
                return false;
            if (!Miscellaneous.Assistant.IsEqual(read, 0, data, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }
            return true;
        }

        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            return FormatFDXB(0, oIsoData, bLockConfig, bLockData);
        }

        /// <summary>
        /// Configuration and locking are attempted only after the data pages have been written and
        /// verified.
        /// </summary>
        public bool FormatFDXB(byte nSlot, ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            if (!ChangeFDXB(nSlot, oIsoData))
                return false;
            return ConfigFDXB(nSlot, bLockConfig, bLockData);
        }

        public bool ConfigFDXB(bool bLockConfig, bool bLockData)
        {
            return ConfigFDXB(0, bLockConfig, bLockData);
        }

        /// <summary>
        /// Requests only bit 0x10 (EM4115_CONFIG_LOGIN) on page 5 before the optional Protect.
        /// </summary>
        public bool ConfigFDXB(byte nSlot, bool bLockConfig, bool bLockData)
        {
            return WriteConfig(nSlot, EM4115_CONFIG_LOGIN, bLockConfig, bLockData);
        }

        /// <summary>
        /// 写操作
        /// </summary>
        /// <param name="nSlot"></param>
        /// <param name="fdxConfig"></param>
        /// <param name="bLockConfig"></param>
        /// <param name="bLockData"></param>
        /// <returns></returns>
        protected bool WriteConfig(byte nSlot, uint fdxConfig, bool bLockConfig, bool bLockData)
        {
            // Bits are only added, never cleared: page 5 is read, fdxConfig is ORed in, and a
            // write happens only if a bit was missing. Page 0x2008F with 0x10 gives 0x2009F, which
            // is written and must read back exactly. If 0x10 was already set, the write is
            // skipped. FuseFDXB runs in both cases.
            uint val;
            if (ReadPage(nSlot, 5, out val) == false)
            {
                return false;
            } 
            fdxConfig |= val;
            if (fdxConfig != val)
            {
                if (WritePage(nSlot, 5, fdxConfig) == false || ReadPage(nSlot, 5, out val) == false)
                { 
                    return false;
                }
                if (val != fdxConfig) 
                { 
                    return false; 
                }
            }
            return FuseFDXB(nSlot, bLockConfig, bLockData);
        }

        public bool FuseFDXB(bool bLockConfig, bool bLockData)
        {
            return FuseFDXB(0, bLockConfig, bLockData);
        }

        public bool FuseFDXB(byte nSlot, bool bLockConfig, bool bLockData)
        {
           byte[] data = new byte[4];
            // Protect word: base 0x03; bLockConfig adds 0x10; bLockData adds 0x20, 0x40, 0x80 and
            // 0x100. Config only gives 0x13, data only 0x1E3, both 0x1F3, sent low byte first (F3
            // 01 00 00).
            uint c = 0x03;

            if (bLockConfig)
            {
               c |= EM4115_CONFIG_LOGIN;

            }

            if (bLockData)
           {
                c |= (0x01 << 5);
                c |= EM4205_CONFIG_MC;
               c |= EM4205_CONFIG_BC;  
              c |= (0x01 << 8);   

            }

            data[0] = (byte)(c);
            data[1] = (byte)(c >> 8);
            data[2] = (byte)(c >> 16);
            data[3] = (byte)(c >> 24);


            // With neither flag set nothing is sent and the result is true.
            if (bLockConfig || bLockData)
            {
                return Protect(nSlot, data, 0);
            }
            return true;
        }

        public bool CheckFDXB(ISO11784 oIsoData, bool bConfig)
        {
            return CheckFDXB(0, oIsoData, bConfig);
        }

        public bool CheckFDXB(byte nSlot, ISO11784 oIsoData, bool bConfig)
        {
           // Checks without writing: pages 6–9 must match the expected 16 bytes, and a mismatch
           // sets ERRCODE_LF_UNKNOWN.
           byte[] data = Miscellaneous.Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16,true);
            Byte[] read = new Byte[16];

            if (ReadPage(nSlot, 6, read, 0) == false)
                return false;
            if (ReadPage(nSlot, 7, read, 4) == false)
                return false;
            if (ReadPage(nSlot, 8, read, 8) == false)
                return false;
            if (ReadPage(nSlot, 9, read, 12) == false)
                return false;
            if (Miscellaneous.Assistant.IsEqual(read, 0, data, 0, 16) == false)
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            // With bConfig, page 5 must contain every bit of 0x2008F (LWR8 | BC | 4K). Extra bits
            // are allowed, since only a missing bit makes val differ from rsp. This failure leaves
            // ErrorCode unchanged.
            if (bConfig)
            {
                uint val = EM4205_CONFIG_LWR8 | EM4205_CONFIG_BC | EM4205_CONFIG_4K;
                uint rsp;
                if (ReadPage(nSlot, 5, out rsp) == false)
                {
                    return false;
                }
                val |= rsp;
                if (val != rsp)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the first four bytes of arrPwd to page 2 on slot 0. The log entry for page 2
        /// masks the value.
        /// </summary>
        public bool WritePwd(byte[] arrPwd)
        {
            return WritePage(0, 2, arrPwd, 0);
        }

        public bool WritePwd(byte nSlot, byte[] arrPwd)
        {
            return WritePage(nSlot, 2, arrPwd, 0);
        }
    }
}
