/*
 * Drives a low-frequency tag by sending class 0x11, instruction 0x04 commands through
 * m_oDevice.ExecuteCmd. Each command starts with INS_ATA5575_RESET (0x00), then the chip type
 * 0xE7, then a sub-command and its arguments. A nonzero reply ErrorCode is stored in m_iErrorCode,
 * and the method returns false or null. Write stores one byte at one address. ConfigFdxb and
 * FormatFdxb combine Write with CheckProgramable and ReadId: they unlock address 0x10, put 16
 * FDX-B bytes at addresses 0–15, verify the 11-byte ID and optionally lock. A lock counts as done
 * only when CheckProgramable afterwards reports the flag as 0.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// Atmel ATA5557模块RF/ID专用宏指令操作类 
    /// </summary>
    public class ATA5575 : TTFTag
    {
        /// <summary>
        /// Chip type byte placed in Params[1] of every command sent by this class.
        /// </summary>
        private const byte ICC_TYPE_ATA5575 = 0xE7;		//ATA5557 类型定义
        
        /// <summary>
        /// The two values written to the configuration address by ConfigFdxb and FormatFdxb. After
        /// the lock value is written, both methods expect CheckProgramable to report the flag as 0.
        /// </summary>
        private const byte CONFIG_FDXB_LOCK = 0x96;		//锁定FDX-B写入数据
        private const byte CONFIG_FDXB_UNLOCK = 0x90;	//解锁FDX-B写入数据
        /// <summary>
        /// 0x10 is 16, the first address after the data addresses 0–15 that FormatFdxb fills one
        /// byte at a time.
        /// </summary>
        private const byte CONFIG_BYTE_ADDRESS = 0x10;  //块号
        private const byte INS_ATA5575_RESET = 0x00;
        private const byte INS_ATA5575_WRITE = 0x01;
        private const byte INS_ATA5575_FORMAT_FDXB = 0x02;
        private const byte INS_ATA5575_CHECK_PROGRAMABLE = 0x03;
        private const byte INS_ATA5575_READ_ID = 0x04;
        private const byte TAG_TYPE_FDXB = 0x20; //电子标签类型


        public ATA5575(Device oReader) : base(oReader) { }

        /// <summary>
        /// 芯片复位操作
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            // Reset is a 4-byte command. Its Params[2] holds the zero delay flag, in the position
            // where the other methods put a sub-command code.
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x04);
            oCmd.Params[0] = INS_ATA5575_RESET;
            oCmd.Params[1] = ICC_TYPE_ATA5575;
            oCmd.Params[2] = 0x00;	//禁用等待卡激活DelayTime参数
            oCmd.Params[3] = 0x00;	//DelayTime参数
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 芯片写操作
        /// </summary>
        /// <param name="nAddr">块号</param>
        /// <param name="nValue">写入数据</param>
        /// <returns></returns>
        public bool Write(byte nAddr, byte nValue)
        {
            // Six bytes: the two header bytes, sub-command 0x01, a zero flag, then the address and
            // the single byte to store. Nothing is read back, so callers that need confirmation
            // follow with ReadId or CheckProgramable.
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x06);
            oCmd.Params[0] = INS_ATA5575_RESET;
            oCmd.Params[1] = ICC_TYPE_ATA5575;
            oCmd.Params[2] = INS_ATA5575_WRITE;
            oCmd.Params[3] = 0x00;	//禁用等待卡激活DelayTime参数
            oCmd.Params[4] = nAddr;
            oCmd.Params[5] = nValue;
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写FDX-B标签
        /// </summary>
        /// <param name="lock_flag">确认是否修改为FDXB模式</param>
        /// <param name="tagData">FDXB格式的数据</param>
        /// <returns></returns>
        public bool WriteFdxb(bool lock_flag, byte[] tagData)
        {
            // Fifteen parameter bytes: four header bytes followed by the 11 tag-data bytes copied
            // into Params[4..14].
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0f);

            oCmd.Params[0] = INS_ATA5575_RESET;
            oCmd.Params[1] = ICC_TYPE_ATA5575;
            oCmd.Params[2] = INS_ATA5575_FORMAT_FDXB;
            if (lock_flag)
                oCmd.Params[3] = 0x01;
            else
                oCmd.Params[3] = 0x00;

            // A buffer shorter than 11 bytes returns false before anything is sent and leaves
            // ErrorCode unchanged. Bytes past the eleventh are ignored, and a null tagData throws
            // NullReferenceException here.
            if (tagData.Length < 11)
                return false;
            Array.Copy(tagData, 0, oCmd.Params, 4, 11);

            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// ATA5577检查功能
        /// </summary>
        /// <param name="programable_flag">IDFlag=1标识支持FDXB，IDFlag=0则标识不支持FDXB</param>
        /// <returns></returns>
        public bool CheckProgramable( out bool programable_flag)
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0f);

            oCmd.Params[0] = INS_ATA5575_RESET;
            oCmd.Params[1] = ICC_TYPE_ATA5575;
            oCmd.Params[2] = INS_ATA5575_CHECK_PROGRAMABLE;
            oCmd.Params[3] = 0x00;

            // Cleared first, so the flag is always false whenever the method returns false.
            programable_flag = false;
            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                return false;
            }
            else
            {
                // Any first reply byte other than 0x01 leaves the flag false while the method
                // still returns true.
                if (oRsp.Params[0] == 0x01)     //IDFlag=1标识支持FDXB，IDFlag=0则标识不支持FDXB
                    programable_flag = true;
                return true;
            }
        }


        /// <summary>
        /// 读取ID号码
        /// </summary>
        /// <returns></returns>
        public Byte[] ReadId()
        {
            Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x0f);

            oCmd.Params[0] = INS_ATA5575_RESET;
            oCmd.Params[1] = ICC_TYPE_ATA5575;
            oCmd.Params[2] = INS_ATA5575_READ_ID;
            oCmd.Params[3] = 0x00;

            Response oRsp = m_oDevice.ExecuteCmd(oCmd);
            if (oRsp.ErrorCode != 0)
            {
                m_iErrorCode = oRsp.ErrorCode;
                return null;
            }
            else
            {
                // A successful reply with fewer than 11 bytes returns null without setting
                // ErrorCode. Bytes beyond the eleventh are dropped.
                if (oRsp.ParamsLen < 11)
                    return null;
                Byte[] ID = new Byte[11];
                Array.Copy(oRsp.Params, ID, 11);
                return ID;
            }
        }

        /// <summary>
        /// 配置FDXB模块
        /// </summary>
        /// <param name="lock_flag">true-锁定数据区，false－解锁数据区</param>
        /// <returns></returns>
        public bool ConfigFdxb(bool lock_flag)
        {
            if (lock_flag == false)      //解锁数据区
            {
                return Write(CONFIG_BYTE_ADDRESS, CONFIG_FDXB_UNLOCK);
            }
            else
            {
                bool result;
                // Its return value is not tested; the CheckProgramable call below decides whether
                // locking proceeds. A tag that already reports the flag as 0 returns true without
                // the lock value being written.
                Write(CONFIG_BYTE_ADDRESS, CONFIG_FDXB_UNLOCK);

                //此时还应该有一个校验，如果是FDX-B模式就不进行ID的写入操作了
                if (CheckProgramable(out result) == false)
                    return false;
                if (result == false)
                    return true;

                // The ID is read only to confirm the tag answers; its value is discarded. A failed
                // read returns false before the lock value is written.
                if (ReadId() == null)
                    return false;

                //由于配置字中的只能写一次不能清除，所以如果反复的编程时会锁定，可以先用软件打开上一次编程所设置的只能写一次
                if (Write(CONFIG_BYTE_ADDRESS, CONFIG_FDXB_LOCK) == false)
                    return false;

                //写完ID再次读取一次IDFlag
                if (CheckProgramable(out result) == false)
                    return false;
                // Outcome: a flag of 0 after the lock write gives true. A flag still at 1 gives
                // false, so a lock that did not take effect is reported as failure.
                if (result == false)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// FDX-B数据格式数据的初始化程序，主要是先将数据写入RAM，然后读取出来进行比较，比较通过后根据是否有锁定则进行锁定操作
        /// </summary>
        /// <param name="lock_flag">true-锁定数据区，false－不锁定数据区</param>
        /// <returns></returns>
        public bool FormatFdxb(bool lock_flag, ISO11784 oIsoData)
        {
            bool result;
            
            Byte[] pData = Miscellaneous.Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16,true);

            //判断当前的ID是否已经写入
            Byte[] ID = ReadId();
            // Writing is skipped when the tag's first 11 ID bytes already equal oIsoData.TagBytes,
            // so re-running on a programmed tag goes straight to the lock step. A failed read
            // (null) forces the write.
            if (ID == null || !Miscellaneous.Assistant.IsEqual(ID, 0, oIsoData.TagBytes, 0, 11))     //如果读出来的ID不等于计划写入的ID
            {

                if (Write(CONFIG_BYTE_ADDRESS, CONFIG_FDXB_UNLOCK) == false)    //先进行解锁操作
                    return false;
                // Byte i of pData goes to address i. A failed Write stops the loop with the
                // earlier addresses already changed.
                for (byte i = 0; i < 16; i++)                       //将数据写入到RAM中
                {
                    if (Write(i, pData[i]) == false)
                        return false;
                }

                //然后读取出来进行校验
                ID = ReadId();
                if (ID == null)
                    return false;

                //ID的校验
                if (!Miscellaneous.Assistant.IsEqual(oIsoData.TagBytes, 0, ID, 0, 11))
                    return false;
            }


            if (lock_flag == false)     //不需要锁定数据区
                return true;

            //锁定数据区
            if (Write(CONFIG_BYTE_ADDRESS, CONFIG_FDXB_LOCK) == false)
                return false;

            //写完ID再次读取一次IDFlag
            if (CheckProgramable(out result) == false)
                return false;
            // Same outcome rule as ConfigFdxb: success only when the flag now reads 0.
            if (result == false)
                return true;
            return false;
        }
        
    }
}
