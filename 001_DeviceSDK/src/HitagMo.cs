/*
 * Drives a tag of type 0xE5 through the inherited reader. Each primitive (ReadUIDInReady,
 * ReadBlocks, WriteBlock, LockBlock, FormatFDXBInReady) builds one interaction command and runs it
 * with m_oDevice.ExecuteCmd. On a nonzero ErrorCode it records the code in m_iErrorCode and
 * returns false or null. The higher-level methods chain these primitives over data blocks 0-3 and
 * the block addressed as 0xFF: write, read back, and compare with the 16-byte image built from an
 * ISO11784 object. They then optionally rewrite block 0xFF and lock blocks, and a read-back
 * mismatch sets ERRCODE_LF_UNKNOWN.
 */
using System;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    public class HitagMo : TTFTag
    {
        private const byte ICC_TYPE = 0xE5;

        #region APDU

        private const byte INS_READUID = 0x01;

        private const byte INS_READBLOCKS = 0x02;

        private const byte INS_WRITEBLOCK = 0x03;

        private const byte INS_LOCKBLOCK = 0x04;

        private const byte INS_WRITEFDXB = 0x05;

        #endregion

        #region Flag

        /// <summary>
        /// 锁定标志,用于锁定数据块
        /// </summary>
        public const byte FLAG_LOCK = 0x40;

        #endregion

        private byte _MFC = 0x04;

        public HitagMo(Device oReader)
            : base(oReader)
        {
        }

        /// <summary>
        /// Prints the first six bytes in reverse order, byte 5 first, as 12 hex digits; an array
        /// shorter than six bytes throws IndexOutOfRangeException.
        /// </summary>
        public static string UIDString(byte[] oUID)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                oUID[5], oUID[4], oUID[3], oUID[2], oUID[1], oUID[0]);
        }

        /// <summary>
        /// 默认的密钥啊
        /// </summary>
        public byte MFC
        {
            get { return _MFC; }
            set { _MFC = value; }
        }

        /// <summary>
        /// 读取标签的UID号,不天线必须在RF的范围内
        /// </summary>
        public byte[] ReadUIDInReady()
        {
            // Parameters are slot 0, tag type and sub-instruction followed by three zero bytes;
            // only the first 6 reply bytes are returned, and null means the device reported an
            // error.
            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x06);
            oCommand.Params[0] = 0x00;
            oCommand.Params[1] = ICC_TYPE;
            oCommand.Params[2] = INS_READUID;
            oCommand.Params[3] = 0x00; //数据的校验方式
            oCommand.Params[4] = 0x00; //数据块号
            oCommand.Params[5] = 0x00; //数据块的个数

            Response oResponse = m_oDevice.ExecuteCmd(oCommand);
            if (oResponse.ErrorCode != 0)
            {
                m_iErrorCode = oResponse.ErrorCode;
                return null;
            }

            if (oResponse.ParamsLen < 6)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }

            byte[] result = new byte[6];
            Array.Copy(oResponse.Params, result, 6);

            return result;
        }

        /// <summary>
        /// 往数据块中写入4个字节的数据
        /// 标签必须在RF的范围内
        /// </summary>
        /// <param name="nBlock">数据块号</param>
        /// <param name="oDataBuff">数据缓冲区</param>
        /// <param name="nIndex">数据的首地址</param>
        /// <returns>操作是否成功</returns>
        public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nIndex)
        {
            // Header bytes 0-5 are set here and the 4 data bytes go at offsets 12-15; oDataBuff
            // must hold nIndex + 4 bytes.
            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x10);
            oCommand.Params[0] = 0x00;
            oCommand.Params[1] = ICC_TYPE;
            oCommand.Params[2] = INS_WRITEBLOCK;
            oCommand.Params[3] = 0x00;
            oCommand.Params[4] = nBlock;
            oCommand.Params[5] = 0x00;

            Array.Copy(oDataBuff, nIndex, oCommand.Params, 12, 4);

            Response oResponse = m_oDevice.ExecuteCmd(oCommand);
            if (oResponse.ErrorCode != 0)
            {
                m_iErrorCode = oResponse.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 锁定数据块
        /// 标签必须在RF的范围内
        /// </summary>
        /// <returns>操作是否成功</returns>
        public bool LockBlock(byte nBlock)
        {
            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0C);
            oCommand.Params[0] = 0x00;
            oCommand.Params[1] = ICC_TYPE;
            oCommand.Params[2] = INS_LOCKBLOCK;
            oCommand.Params[4] = nBlock;
            oCommand.Params[5] = 0x00;

            Response oResponse = m_oDevice.ExecuteCmd(oCommand);
            if (oResponse.ErrorCode != 0)
            {
                m_iErrorCode = oResponse.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成FDXB编码,并写入芯片
        /// 标签必须在RF的范围内
        /// </summary>
        /// <param name="oFDX">FDXB数据</param>
        /// <param name="nIndex">数据的首地址</param>
        /// <param name="bLock">锁定第0-3块</param>
        /// <returns>操作是否成功</returns>
        public bool FormatFDXBInReady(byte[] oFDX, int nIndex, bool bLock)
        {
            // 0x1C (28) equals the 12 header bytes plus the 16 copied bytes; FLAG_LOCK in byte 3
            // is the only difference between the locking and non-locking forms.
            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x1C);
            oCommand.Params[0] = 0x00;
            oCommand.Params[1] = ICC_TYPE;
            oCommand.Params[2] = INS_WRITEFDXB;
            if (bLock)
            {
                oCommand.Params[3] = FLAG_LOCK;
            }
            else
            {
                oCommand.Params[3] = 0x00;
            }
            oCommand.Params[4] = 0x00;
            oCommand.Params[5] = 0x00;
            oCommand.Params[6] = 0x00;
            oCommand.Params[7] = 0x00;
            oCommand.Params[8] = 0x00;
            oCommand.Params[9] = 0x00;
            oCommand.Params[10] = 0x00;
            oCommand.Params[11] = 0x00;
            Array.Copy(oFDX, nIndex, oCommand.Params, 12, 16);

            Response oResponse = m_oDevice.ExecuteCmd(oCommand);
            if (oResponse.ErrorCode != 0)
            {
                m_iErrorCode = oResponse.ErrorCode;
                return false;
            }
            return true;
        }

        #region 基本的块操作接口

        /// <summary>
        /// 批量读数据块
        /// 标签必须在RF的范围内
        /// </summary>
        /// <param name="nBlock">数据块号</param>
        /// <param name="nBlockCount">块个数</param>
        /// <param name="oDataBuff">数据缓冲区</param>
        /// <param name="nIndex">数据的首地址</param>
        /// <returns>操作是否成功</returns>
        public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex)
        {
            // At most 8 blocks of 4 bytes (32 bytes) per command; a zero or larger count throws
            // before anything is sent to the device.
            if (nBlockCount == 0 || nBlockCount > 8)
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }

            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0C);
            oCommand.Params[0] = 0x00;
            oCommand.Params[1] = ICC_TYPE;
            oCommand.Params[2] = INS_READBLOCKS;
            oCommand.Params[3] = 0x00;
            oCommand.Params[4] = nBlock;
            oCommand.Params[5] = nBlockCount;

            Response oResponse = m_oDevice.ExecuteCmd(oCommand);
            if (oResponse.ErrorCode != 0)
            {
                m_iErrorCode = oResponse.ErrorCode;
                return false;
            }

            // Example: nBlockCount = 4 needs at least 16 reply bytes, which are copied to
            // oDataBuff[nIndex] through oDataBuff[nIndex + 15].
            if (oResponse.ParamsLen < nBlockCount * 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            Array.Copy(oResponse.Params, 0, oDataBuff, nIndex, nBlockCount * 4);

            return true;
        }

        /// <summary>
        /// 标签必须在RF的范围内
        /// </summary>
        public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex)
        {
            return this.ReadBlocks(nBlock, 1, DataBuff, nIndex);
        }

        #endregion

        #region 短小精悍的API

        /// <summary>
        /// 只写入FDXB命令所使用的数据
        /// 如果当前标签是锁定状态,先解锁
        /// </summary>
        /// <param name="oIsoData">ISO11784数据</param>
        /// <returns>操作是否成功</returns>
        public bool ChangeFDXB(ISO11784 oIsoData)
        {
            // Blocks 0-3 hold the 16-byte image at buffer offsets 0, 4, 8 and 12; each || chain
            // stops at the first failed read or write, leaving that call's error in m_iErrorCode.
            byte[] oFDXB = oIsoData.CreateFDXB().ToBytes(0, 16, true);
            byte[] buff = new byte[16];

            if ((!ReadBlock(0, buff, 0) || !ReadBlock(1, buff, 4))
                || (!ReadBlock(2, buff, 8) || !ReadBlock(3, buff, 12)))
            {
                return false;
            }

            // Writes only when the tag differs, then rereads so the check below compares what the
            // tag now holds; a tag that already matches is not written at all.
            if (!buff.IsEqual(0, oFDXB, 0, 16))
            {
                if ((!WriteBlock(0, oFDXB, 0) || !WriteBlock(1, oFDXB, 4))
                    || (!WriteBlock(2, oFDXB, 8) || !WriteBlock(3, oFDXB, 12)))
                {
                    return false;
                }
                if ((!ReadBlock(0, buff, 0) || !ReadBlock(1, buff, 4))
                    || (!ReadBlock(2, buff, 8) || !ReadBlock(3, buff, 12)))
                {
                    return false;
                }
            }

            // Reached with either the original or the reread blocks; a mismatch after a successful
            // write is reported as ERRCODE_LF_UNKNOWN rather than as a device error.
            if (!buff.IsEqual(0, oFDXB, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 只写入芯片的配置块
        /// </summary>
        /// <param name="bLockConfig">锁定配置块</param>
        /// <param name="bLockData">锁定第0-3块</param>
        /// <returns>操作是否成功</returns>
        public bool ConfigFDXB(bool bLockConfig, bool bLockData)
        {
            byte[] oBuffer = new byte[4];
            // Block 0xFF goes through the same ReadBlock and WriteBlock commands as the data
            // blocks.
            if (!this.ReadBlock(0xff, oBuffer, 0))
            {
                return false;
            }

            // Keeps bits 3-5 of byte 0, sets bits 0 and 2 and clears bits 1, 6 and 7: 0xFF becomes
            // 0x3D and 0x00 becomes 0x05. The other three bytes are written back as read.
            byte nGuard = (byte)((oBuffer[0] & 0x38) | 0x05);
            if (nGuard != oBuffer[0])
            {
                oBuffer[0] = nGuard;
                if (!this.WriteBlock(0xff, oBuffer, 0))
                {
                    return false;
                }

                // The reread confirms the new byte 0; a mismatch returns false without setting an
                // error code.
                if (!this.ReadBlock(0xff, oBuffer, 0) ||
                    oBuffer[0] != nGuard)
                {
                    return false;
                }
            }

            // Data blocks are locked before block 0xFF, and each lock step is retried once before
            // giving up.
            if (bLockData) 
            {
                if (!this.LockData()) if (!this.LockData()) return false; 
            }

            if (bLockConfig)
            {
                if (!this.LockBlock(0xff)) if (!this.LockBlock(0xff)) return false; 
            }

            return true;
        }

        /// <summary>
        /// 格式化并配置这张卡
        /// </summary>
        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            return this.FormatFDXB(oIsoData.CreateFDXB().ToBytes(0, 16, true), 0, bLockConfig, bLockData);
        }

        /// <summary>
        /// 格式化并配置这张卡
        /// </summary>
        public bool FormatFDXB(byte[] oFDX, int nIndex, bool bLockConfig, bool bLockData)
        {
            // Unlike ChangeFDXB, this always writes all four blocks even when they already match,
            // then verifies by reading them back before configuring.
            byte[] oBuffer = new byte[16];
            if ((!this.WriteBlock(0, oFDX, nIndex) || !this.WriteBlock(1, oFDX, nIndex + 4))
                || (!this.WriteBlock(2, oFDX, nIndex + 8) || !this.WriteBlock(3, oFDX, nIndex + 12)))
            {
                return false;
            }

            if ((!this.ReadBlock(0, oBuffer, 0) || !this.ReadBlock(1, oBuffer, 4))
                || (!this.ReadBlock(2, oBuffer, 8) || !this.ReadBlock(3, oBuffer, 12)))
            {
                return false;
            }

            // oFDX is compared from nIndex, so the caller's offset applies to both the write and
            // the check.
            if (!oFDX.IsEqual(nIndex, oBuffer, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            // ConfigFDXB runs only after the data blocks have been verified.
            return this.ConfigFDXB(bLockConfig, bLockData);
        }

        /// <summary>
        /// 格式化并配置这张卡
        /// </summary>
        /// <param name="oIsoData">ISO11784数据</param>
        /// <param name="bLock">是否锁定</param>
        /// <returns>操作是否成功</returns>
        public bool FormatFDXBInReady(ISO11784 oIsoData, bool bLock)
        {
            return FormatFDXBInReady(oIsoData.CreateFDXB().ToBytes(0, 16, true), 0, bLock);
        }

        /// <summary>
        /// 检查当前卡片的FDXB数据与ISO11784相同
        /// 操作期间,标签必须在RF的范围内
        /// </summary>
        public bool CheckFDXB(ISO11784 oIsoData)
        {
            // Read-only counterpart of ChangeFDXB: nothing is written to the tag.
            byte[] oFDXB = oIsoData.CreateFDXB().ToBytes(0, 16, true);
            byte[] buff = new byte[16];

            if ((!ReadBlock(0, buff, 0) || !ReadBlock(1, buff, 4))
                || (!ReadBlock(2, buff, 8) || !ReadBlock(3, buff, 12)))
            {
                return false;
            }

            if (!buff.IsEqual(0, oFDXB, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 如果用户已经写入和芯片号相同的信息
        /// 如果<paramref name="bLockData"/>为真,锁定数据块
        /// 否则什么也不干
        /// </summary>
        public bool FuseFDXB(ISO11784 oIsoData, bool bLockData)
        {
            // Locking happens only when the blocks already match, and LockData is not retried
            // here, unlike in ConfigFDXB.
            if (!CheckFDXB(oIsoData)) return false;

            if (bLockData) 
            {
                return this.LockData();
            }

            return true;
        }

        /// <summary>
        /// 只锁定前4个数据块
        /// </summary>
        public bool LockData()
        {
            // All four locks are attempted even if one fails, each followed by a 10 ms pause;
            // m_iErrorCode keeps the code of the last failing lock, since successful calls do not
            // reset it.
            bool[] vResult = new bool[4];

            vResult[0] = LockBlock(0);
            System.Threading.Thread.Sleep(10);

            vResult[1] = LockBlock(1);
            System.Threading.Thread.Sleep(10);

            vResult[2] = LockBlock(2);
            System.Threading.Thread.Sleep(10);

            vResult[3] = LockBlock(3);
            System.Threading.Thread.Sleep(10);

            if (vResult[0] == false || vResult[1] == false || vResult[2] == false || vResult[3] == false)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
