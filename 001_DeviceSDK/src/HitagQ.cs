/*
 * Drives a HitagQ tag through a Device reader. Each operation builds one CLA_DEV_INTERACTION /
 * INS_ICCEVENT Command, puts ICC_TYPE in Params[1] and a sub-command in Params[2], and sends it
 * with m_oDevice.ExecuteCmd. A nonzero reply ErrorCode is stored in m_iErrorCode and becomes a
 * false or null result. A reply too short for the expected data throws DeviceException. The
 * single-block reads, writes and locks are chained into FDX-B sequences on blocks 0–3 (the 16-byte
 * FDX image), block 254 (written by WritePwd) and block 255 (the configuration byte). FormatFDXB
 * and ChangeFDXB write, read back and compare, and ConfigFDXB may then rewrite block 255 and lock
 * blocks.
 */
using System;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// HitagQ操作类。
    /// </summary>
    public class HitagQ : TTFTag
    {
        /// <summary>
        /// Placed in Params[1] of every command built here, next to one of the INS_ sub-command
        /// codes in Params[2].
        /// </summary>
        private const byte ICC_TYPE = 0xe5;

        /// <summary>
        /// Sub-command codes for Params[2]; Params[0] of every command here is 0x00.
        /// </summary>
        private const byte INS_LOGIN = 0x0;
        private const byte INS_READUID = 0x1;
        private const byte INS_READBLOCKS = 0x2;
        private const byte INS_WRITEBLOCK = 0x3;
        private const byte INS_LOCKBLOCK = 0x4;
        private const byte INS_WRITEFDXB = 0x5;

        /// <summary>
        /// 锁定标志
        /// </summary>
        public const byte FLAG_LOCK = 0x40;

        /// <summary>
        /// 数据传输速率标志
        /// </summary>
        public const byte CONFIG_RATEMASK = 0x03;
        /// <summary>
        /// 2k类型
        /// </summary>
        public const byte CONFIG_2K = 0x00;
        /// <summary>
        /// 4k类型
        /// </summary>
        public const byte CONFIG_4K = 0x01;
        /// <summary>
        /// 8k类型
        /// </summary>
        public const byte CONFIG_8K = 0x02;
        /// <summary>
        /// 数据编码方式
        /// </summary>
        public const byte CONFIG_CODEMASK = 0x04;
        /// <summary>
        /// 位编码
        /// </summary>
        public const byte CONFIG_MC = 0x00;
        /// <summary>
        /// Manchester编码
        /// </summary>
        public const byte CONFIG_BC = 0x04;
        /// <summary>
        /// 访问权限
        /// </summary>
        public const byte CONFIG_PWDMASK = 0x78;
        /// <summary>
        /// 权限：读R/写W:512
        /// </summary>
        public const byte CONFIG_PWD_RW512 = 0x40;
        /// <summary>
        /// 权限：禁止读/写W:512
        /// </summary>
        public const byte CONFIG_PWD_W512 = 0x20;
        /// <summary>
        /// 权限：禁止读/写W:128
        /// </summary>
        public const byte CONFIG_PWD_W128 = 0x10;
        /// <summary>
        /// 权限：禁止读写
        /// </summary>
        public const byte CONFIG_PWD_W000 = 0x08;

        /// <summary>
        /// Defaults to 0x04 and is sent in Params[5] by Login, so a value set through MFC applies
        /// to every later Login on this instance.
        /// </summary>
        private byte _MFC = 0x04;

        /// <param name="oReader">执行操作的阅读器</param>
        public HitagQ(Device oReader) : base(oReader) { }

        /// <summary>
        /// 获得UID字符串
        /// </summary>
        public static string UIDString(byte[] oUID)
        {
            // Prints the six bytes in reverse, highest index first, as two hex digits each:
            // {0x01,0x02,0x03,0x04,0x05,0x06} gives "060504030201". An array shorter than six
            // bytes throws IndexOutOfRangeException.
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}", oUID[5], oUID[4], oUID[3], oUID[2], oUID[1], oUID[0]);
        }

        /// <summary>
        /// 登录时使用的MIFARE分类码
        /// </summary>
        public byte MFC
        {
            set { _MFC = value; }
            get { return _MFC; }
        }

        /// <summary>
        /// 在读写器已经选定卡片时，直接读取UID
        /// </summary>
        public byte[] ReadUIDInReady()
        {
            // Six parameter bytes, header only: 0x00, ICC_TYPE, the sub-command, then three zero
            // bytes, with no UID or data field.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2);

            _cmd.Params[0] = 0x00;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_READUID;
            _cmd.Params[3] = 0x00;
            _cmd.Params[4] = 0x00;
            _cmd.Params[5] = 0x00;

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            // A reader-reported failure is not thrown; the code is kept in m_iErrorCode and the
            // caller receives null.
            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return null;
            }

            // A successful reply must hold at least the six UID bytes; anything shorter is a
            // protocol error and throws instead of returning null.
            if (_res.ParamsLen < 6)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            byte[] _UID = new byte[6];
            Array.Copy(_res.Params, _UID, 6);
            return _UID;
        }

        /// <summary>
        /// 写卡的单块数据,如果是2k卡无论<paramref name="nBlock"/>是多少都相当于4块的写操作。例如(<paramref name="nBlock"/> = 0, DATA = {8bytes})相当与(<paramref name="nBlock"/> = 0, DATA = {4bytes},<paramref name="nIndex"/> = 0)和(<paramref name="nBlock"/> = 1, DATA = {4bytes},<paramref name="nIndex"/> = 4)
        /// </summary>
        /// <param name="nBlock">块地址，0-(2K/4K/8K = 3/7/15)</param>
        public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nIndex)
        {
            // Sixteen parameter bytes: the six-byte header, a six-byte field at 6–11, and the four
            // block bytes at 12–15.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6 + 4);

            _cmd.Params[0] = 0x00;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_WRITEBLOCK;
            _cmd.Params[3] = 0x00;
            // The block address goes in Params[4] with no range check here, so any byte value is
            // sent as given.
            _cmd.Params[4] = nBlock;
            _cmd.Params[5] = 0x00;
            // Exactly four bytes are taken from oDataBuff at nIndex, so the buffer needs nIndex +
            // 4 bytes or Array.Copy throws ArgumentException.
            Array.Copy(oDataBuff, nIndex, _cmd.Params, 12, 4);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            // A successful write returns no data, so the reader's error code is the only result
            // checked.
            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 锁定块
        /// </summary>
        /// <param name="nBlock">块地址，0-(2K/4K/8K = 3/7,15)</param>
        public bool LockBlock(byte nBlock)
        {
            // Twelve bytes with no data field; only the block number in Params[4] varies between
            // calls.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = 0x00;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_LOCKBLOCK;
            _cmd.Params[3] = 0x00;
            _cmd.Params[4] = nBlock;
            _cmd.Params[5] = 0x00;

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 使用nIndex指向的数据将卡格式化为FDXB协议。
        /// </summary>
        public bool FormatFDXBInReady(byte[] oFDX, int nIndex, bool bLock)
        {
            // Twenty-eight bytes: header, zeroed bytes 6–11, and the whole 16-byte FDX image at
            // 12–27, so all four data blocks travel in one command.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6 + 16);

            _cmd.Params[0] = 0x00;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_WRITEFDXB;
            // FLAG_LOCK (0x40) in the flag byte is the only difference between the locking and
            // non-locking forms.
            _cmd.Params[3] = (byte)(bLock ? FLAG_LOCK : 0x00);
            _cmd.Params[4] = 0x00;
            _cmd.Params[5] = 0x00;
            _cmd.Params[6] = 0x00;
            _cmd.Params[7] = 0x00;
            _cmd.Params[8] = 0x00;
            _cmd.Params[9] = 0x00;
            _cmd.Params[10] = 0x00;
            _cmd.Params[11] = 0x00;
            // oFDX must hold 16 bytes from nIndex. Unlike FormatFDXB(byte[], int, bool, bool),
            // nothing is read back or compared afterwards.
            Array.Copy(oFDX, nIndex, _cmd.Params, 12, 16);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 执行Login命令
        /// </summary>
        public bool Login(byte[] oPwd)
        {
            // Same 16-byte layout as a block write: header, zeroed 6–11, then the password at
            // 12–15.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6 + 4);

            _cmd.Params[0] = 0x00;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_LOGIN;
            _cmd.Params[3] = 0x00;
            _cmd.Params[4] = 0x00;
            // The MFC value travels in Params[5], the byte that ReadBlocks uses for its block
            // count.
            _cmd.Params[5] = MFC;
            _cmd.Params[6] = _cmd.Params[7] = _cmd.Params[8] = _cmd.Params[9] = _cmd.Params[10] = _cmd.Params[11] = 0x00;
            // Only the first four bytes of oPwd are sent; a shorter array makes Array.Copy throw.
            Array.Copy(oPwd, 0, _cmd.Params, 12, 4);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 读块数据。<paramref name="nBlock"/>为起始块(2K/4K/8K = 0/4/8)，<paramref name="nBlockCount"/>为读取的块数。
        /// 对于2K类型而言应总是从0开始读取4块，地址表达式为：块索引.4 -+- 块索引.3 -+- 块索引.2 -+- 块索引.1，其中4是用户数据块。
        /// </summary>
        /// <param name="nBlock">起始块地址(0-(2K/4K/8K= 3/7/15))</param>
        public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex)
        {
            // Counts outside 1–8 throw before anything is sent, so one call reads at most 8 × 4 =
            // 32 bytes.
            if (nBlockCount == 0 || nBlockCount > 8)
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }

            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = 0x00;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_READBLOCKS;
            _cmd.Params[3] = 0x00;
            _cmd.Params[4] = nBlock;
            // Start block in Params[4], block count in Params[5].
            _cmd.Params[5] = nBlockCount;

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }
            // Each block is four bytes, so a reply for 3 blocks must carry at least 12 bytes;
            // shorter replies throw.
            if (_res.ParamsLen < nBlockCount * 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // Copies exactly nBlockCount × 4 bytes to oDataBuff at nIndex; for example
            // ReadBlock(2, buf, 8) fills buf[8..11].
            Array.Copy(_res.Params, 0, oDataBuff, nIndex, nBlockCount * 4);
            return true;
        }

        /// <summary>
        /// 读一个块的数据
        /// </summary>
        public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex)
        {
            // Single-block form: fills four bytes of DataBuff at nIndex.
            return ReadBlocks(nBlock, 1, DataBuff, nIndex);
        }

        /// <summary>
        /// 写标签的密码
        /// </summary>
        public bool WritePwd(byte[] arrPwd)
        {
            // The password goes into block 254 as 4 bytes, and the same 4 bytes then log in.
            return (
                WriteBlock(254, arrPwd, 0)
             && Login(arrPwd));
        }

        /// <summary>
        /// 写标签的配置数据
        /// </summary>
        public bool WriteConfig(byte bytConfig)
        {
            // Only byte 0 carries the configuration; the other three bytes of block 255 are
            // written as zero.
            byte[] data = new byte[4] { bytConfig, 0, 0, 0 };
            if (!WriteBlock(255, data, 0))
            {
                return false;
            }

            // The same array receives the read-back, so data[0] afterwards holds what the tag
            // returned rather than what was sent.
            if (!ReadBlock(255, data, 0))
            {
                return false;
            }

            // A write the reader accepted but the tag did not keep is reported as
            // ERRCODE_LF_UNKNOWN.
            if (data[0] != bytConfig)
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 改写卡的ISO操作码数据,如果失败要新采用 FormatFDXB 方法改写
        /// </summary>
        public bool ChangeFDXB(ISO11784 oIsoData)
        {
            // Builds the 16-byte image that blocks 0–3 are compared against byte for byte.
            byte[] fdx = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] old = new byte[16];

            // The grouping gives false if any of blocks 0–3 cannot be read; block 3 is read only
            // when blocks 0–2 succeeded.
            if (!(ReadBlock(0, old, 0)
                && ReadBlock(1, old, 4)
                && ReadBlock(2, old, 8))
                || !ReadBlock(3, old, 12))
            {
                return false;
            }

            // When the tag already holds the image, the write-and-reread branch is skipped and
            // nothing is written.
            if (!Assistant.IsEqual(old, 0, fdx, 0, 16))
            {
                if (!(WriteBlock(0, fdx, 0)
                    && WriteBlock(1, fdx, 4)
                    && WriteBlock(2, fdx, 8))
                    || !WriteBlock(3, fdx, 12))
                {
                    return false;
                }

                // Re-reads into old so the comparison below checks what the tag holds after the
                // writes.
                if (!(ReadBlock(0, old, 0)
                && ReadBlock(1, old, 4)
                && ReadBlock(2, old, 8))
                    || !ReadBlock(3, old, 12))
                {
                    return false;
                }
            }
            // Reached both after writing and when no write was needed; in the second case it
            // repeats the earlier comparison and passes.
            if (!Assistant.IsEqual(old, 0, fdx, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            return true;
        }


        /// <summary>
        /// 设置/锁定卡的配置数据
        /// </summary>
        public bool ConfigFDXB(bool bLockConfig, bool bLockData)
        {
            byte[] data = new byte[4];

            if (!ReadBlock(255, data, 0))
            {
                return false;
            }

            // Keeps the bits in 0x38 of the current byte, clears 0x40, 0x80 and the low three
            // bits, then sets 0x05 (CONFIG_4K | CONFIG_BC). Example: 0x4A & 0x38 = 0x08, | 0x05 =
            // 0x0D.
            byte new_Config = (byte)((data[0] & 0x38) | 0x05);

            // Block 255 is written only when the byte changes, so a tag already in this
            // configuration gets no write.
            if (new_Config != data[0])
            {
                data[0] = new_Config;

                if (!WriteBlock(255, data, 0))
                {
                    return false;
                }

                // The written byte must read back unchanged before any locking is attempted.
                if (!ReadBlock(255, data, 0) || data[0] != new_Config)
                {
                    return false;
                }
            }

            // Blocks 0–3 are locked in order; a failure stops the chain, and blocks locked before
            // it stay locked.
            if (bLockData)
            {
                if (!(LockBlock(0)
                    && LockBlock(1)
                    && LockBlock(2)
                    && LockBlock(3)))
                {
                    return false;
                }
            }

            // Block 255 is locked last, after the configuration write and any data locks.
            if (bLockConfig)
            {
                if (!LockBlock(255))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 将卡格式化为FDXB协议.
        /// </summary>
        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            // Converts the ISO11784 value into the 16-byte FDX image and formats from offset 0 of
            // it.
            byte[] fdx = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            return FormatFDXB(fdx, 0, bLockConfig, bLockData);
        }

        /// <summary>
        /// 使用nIndex指向的数据将卡格式化为FDXB协议.
        /// </summary>
        public bool FormatFDXB(byte[] oFDX, int nIndex, bool bLockConfig, bool bLockData)
        {
            byte[] data = new byte[16];

            // Writes blocks 0–3 from oFDX at nIndex, nIndex + 4, + 8 and + 12; the first failing
            // write stops the rest.
            if (!(WriteBlock(0, oFDX, nIndex)
                && WriteBlock(1, oFDX, nIndex + 4)
                && WriteBlock(2, oFDX, nIndex + 8))
                || !WriteBlock(3, oFDX, nIndex + 12))
            {
                return false;
            }

            if (!(ReadBlock(0, data, 0)
                && ReadBlock(1, data, 4)
                && ReadBlock(2, data, 8))
                || !ReadBlock(3, data, 12))
            {
                return false;
            }

            // Compares 16 bytes of oFDX from nIndex with the read-back; any difference sets
            // ERRCODE_LF_UNKNOWN.
            if (!Assistant.IsEqual(oFDX, nIndex, data, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }
            // Only a verified image reaches ConfigFDXB, which sets the configuration byte and
            // applies the requested locks.
            return ConfigFDXB(bLockConfig, bLockData);
        }

        /// <summary>
        /// 使用nIndex指向的数据将卡格式化为FDXB协议。
        /// </summary>
        public bool FormatFDXBInReady(ISO11784 oIsoData, bool bLock)
        {
            // Builds the image and sends it through the one-command FormatFDXBInReady, so there is
            // no read-back.
            byte[] fdx = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            return FormatFDXBInReady(fdx, 0, bLock);
        }

        /// <summary>
        /// 检查卡片内容是否一致
        /// </summary>
        /// <param name="oIsoData">数值和ftxb中的一致</param>
        /// <param name="bConfig">配置块是否需要检查</param>
        public bool CheckFDXB(ISO11784 oIsoData, bool bConfig)
        {
            byte[] fdx = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] check = new byte[16];

            if (!(ReadBlock(0, check, 0)
                && ReadBlock(1, check, 4)
                && ReadBlock(2, check, 8))
                || !ReadBlock(3, check, 12))
            {
                return false;
            }

            // A data mismatch sets ERRCODE_LF_UNKNOWN before the configuration is looked at.
            if (!Assistant.IsEqual(check, 0, fdx, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            if (bConfig)
            {
                byte[] data = new byte[4];

                if (!ReadBlock(255, data, 0))
                {
                    return false;
                }

                // Only the low three bits are tested against 0x05, the value ConfigFDXB writes
                // there; the bits in 0x38 may be anything.
                if ((data[0] & 0x07) == 0x05)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 在确认oIsoData的数据和卡中一致时锁住卡
        /// </summary>
        public bool FuseFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            // Checks the data blocks only; the configuration byte is skipped because ConfigFDXB
            // rewrites it when it differs.
            if (!CheckFDXB(oIsoData, false))
                return false;

            return ConfigFDXB(bLockConfig, bLockData);
        }

    }
}
