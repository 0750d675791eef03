/*
 * Drives a tag through a reader Device. Each tag operation is wrapped in one Command with the same
 * class and instruction, whose parameter block holds the slot in byte 0, ICC_TYPE in byte 1 and
 * the tag instruction in byte 2, and the reply's ErrorCode decides success. The basic calls
 * (Inventory, Select, StayQuiet, Login, ReadBlocks, WriteBlock, LockBlock, Reset) send one command
 * each; ReadUID also selects the tag. WritePwd, WriteConfig and the FDXB methods chain these
 * calls, typically write, five Resets, Select, then read back and compare. A device error is
 * stored in the inherited m_iErrorCode and reported as false or null, while a reply too short for
 * its data throws DeviceException. Where a UID is accepted, FLAG_UID is set in byte 3 and the UID
 * fills bytes 6 to 11 only when it is non-null, except in Select, whose flag byte is always 0.
 */
using System;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// Adds only the MFC byte to its base; the device, the error code field and the command class
    /// and instruction constants are inherited from TTFTag.
    /// </summary>
    public class EL8265 : TTFTag
    {
        /// <summary>
        /// Goes into byte 1 of every command this class builds.
        /// </summary>
        private const byte ICC_TYPE = 0xE8;

        /// <summary>
        /// Tag instruction codes, placed in byte 2 of the parameter block; the outer Command always
        /// uses INS_ICCEVENT.
        /// </summary>
        private const byte INS_INVENTORY = 0x00;
        private const byte INS_SELECT = 0x03;
        private const byte INS_LOGIN = 0x04;
        private const byte INS_READUID = 0x05;
        private const byte INS_READBLOCKS = 0x06;
        private const byte INS_WRITEBLOCK = 0x07;
        private const byte INS_LOCKBLOCK = 0x08;
        private const byte INS_STAYQUIET = 0x0B;
        private const byte INS_RESET = 0x09;

        /// <summary>
        /// Flag values for byte 3 of a command. Methods that take a UID set FLAG_UID themselves
        /// when it is non-null, and Inventory forwards the caller's flag byte exactly as given.
        /// </summary>
        public const byte FLAG_UID = 0x10;
        public const byte FLAG_SELECT = 0x08;
        public const byte FLAG_SLOT1 = 0x10;
        public const byte FLAG_RESET = 0x80;

        /// <summary>
        /// Bits ORed into byte 0 of the configuration block 0xFF. BIT128, MC and 2K are zero and
        /// add nothing when ORed, so TTF|BIT128|BC|4K = 0x80|0x00|0x08|0x01 = 0x89, the value that
        /// ConfigFDXB, FormatFDXB and CheckFDXB write or expect.
        /// </summary>
        public const byte CONFIG_FLAG_TTF = 0x80;
        public const byte CONFIG_FLAG_BIT64 = 0x20;
        public const byte CONFIG_FLAG_BIT128 = 0x00;
        public const byte CONFIG_FLAG_BC = 0x08;
        public const byte CONFIG_FLAG_MC = 0x00;
        public const byte CONFIG_FLAG_4K = 0x01;
        public const byte CONFIG_FLAG_2K = 0x00;
        public const byte CONFIG_FLAG_8K = 0x02;

        /// <summary>
        /// Sent as byte 5 of every Login command. It starts at 0x04 and must be changed through MFC
        /// before Login is called to take effect.
        /// </summary>
        private byte _MFC = 0x04;

        public EL8265(Device oReader) : base(oReader) {}

        /// <summary>
        /// Formats the first six bytes as twelve uppercase hex digits, e.g. bytes 01 AB 00 FF 10 02
        /// give "01AB00FF1002". Extra bytes are ignored, and fewer than six throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string UIDString(byte[] oUID)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                oUID[0], oUID[1], oUID[2], oUID[3], oUID[4], oUID[5]);
        }

        public byte MFC { get { return _MFC; } set { _MFC = value; } }

        /// <summary>
        /// oUID is both input and output. Its first six bytes go into bytes 6 to 11, with nUIDBits
        /// in byte 4, and on success the first six reply bytes overwrite them. It must hold at
        /// least six bytes, and on a device error it is left unchanged.
        /// </summary>
        public bool Inventory(byte flag, byte[] oUID, byte nUIDBits)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);

            command.Params[0] = 0x00;                                  // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_INVENTORY;                         // INS
            command.Params[3] = flag;                                  // flag
            command.Params[4] = nUIDBits;                              // uidBits
            command.Params[5] = 0x00;

            Array.Copy(oUID, 0, command.Params, 6, 6);

            // Only ErrorCode 0 counts as success, the same test every command method here applies.
            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else
            {
                // A successful reply must carry six UID bytes; fewer is treated as a protocol
                // fault and throws rather than returning false.
                if (response.ParamsLen < 6) throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

                Array.Copy(response.Params, 0, oUID, 0, 6);

                return true;
            }
        }

        public bool Select(byte[] oUID)
        {
            return Select(0x00, oUID);
        }

        /// <summary>
        /// The flag byte is always 0 here, even when a UID is given. With a null oUID, bytes 6 to
        /// 11 are not written and keep whatever the Command was created with.
        /// </summary>
        public bool Select(byte nSlot, byte[] oUID)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_SELECT;                            // INS
            command.Params[3] = 0x00;                                  // flag
            command.Params[4] = 0x00;                                  // uidBits
            command.Params[5] = 0x00;

            if (oUID != null) Array.Copy(oUID, 0, command.Params, 6, 6);

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Slot 0 with no UID.
        /// </summary>
        public bool Select()
        {
            return Select(null);
        }

        /// <summary>
        /// With a UID, FLAG_UID is set and the UID fills bytes 6 to 11; with null, the flag is 0
        /// and those bytes are not written. The slot is always 0.
        /// </summary>
        public bool StayQuiet(byte[] oUID)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);

            command.Params[0] = 0x00;                                  // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_STAYQUIET;                         // INS

            if (oUID == null) command.Params[3] = 0x00;                // flag
            else command.Params[3] = FLAG_UID;

            command.Params[4] = 0x00;                                  // uidBits
            command.Params[5] = 0x00;

            if (oUID != null) Array.Copy(oUID, 0, command.Params, 6, 6);

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else return true;
        }

        public bool StayQuiet()
        {
            return StayQuiet(null);
        }

        /// <summary>
        /// Sends the read-UID instruction on slot 0 with a six-byte parameter block and, unlike
        /// ReadUID, does not select the tag afterwards. Returns a new six-byte array, or null on a
        /// device error.
        /// </summary>
        public byte[] ReadUIDInReady()
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 6);

            command.Params[0] = 0x00;                                  // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_READUID;                           // INS
            command.Params[3] = 0x00;                                  // uidBits
            command.Params[4] = 0x00;
            command.Params[5] = 0x00;

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return null;
            }
            else
            {
                if (response.ParamsLen < 6) throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

                byte[] oUID = new byte[6];
                Array.Copy(response.Params, oUID, 6);

                return oUID;
            }
        }

        public byte[] ReadUID()
        {
            return ReadUID(0x00);
        }

        /// <summary>
        /// Reads the UID with a four-byte parameter block, then at once issues Select for that UID
        /// on the same slot. The UID is returned only if both succeed; on null, m_iErrorCode holds
        /// the code of whichever step failed.
        /// </summary>
        public byte[] ReadUID(byte nSlot)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 4);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_READUID;                           // INS
            command.Params[3] = 0x00;

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return null;
            }
            else
            {
                if (response.ParamsLen < 6) throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

                byte[] oUID = new byte[6];
                Array.Copy(response.Params, oUID, 6);

                if (Select(nSlot, oUID)) return oUID;
                else return null;
            }
        }
        
        public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nIndex, byte[] oUID)
        {
            return WriteBlock(0x00, nBlock, oDataBuff, nIndex, oUID);
        }

        /// <summary>
        /// Writes one four-byte block taken from oDataBuff[nIndex..nIndex+3] into bytes 12 to 15;
        /// e.g. nIndex 8 writes buffer bytes 8 to 11. Unlike LockBlock and ReadBlocks, a null UID
        /// explicitly zeroes bytes 6 to 11.
        /// </summary>
        public bool WriteBlock(byte nSlot, byte nBlock, byte[] oDataBuff, int nIndex, byte[] oUID)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 16);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_WRITEBLOCK;                        // INS

            if (oUID == null) command.Params[3] = 0x00;                // flag
            else command.Params[3] = FLAG_UID;

            command.Params[4] = nBlock;                                // startblock
            command.Params[5] = 0x00;

            if (oUID != null) Array.Copy(oUID, 0, command.Params, 6, 6);
            else command.Params[6] = command.Params[7] = command.Params[8] = command.Params[9] = command.Params[10] = command.Params[11] = 0x00;

            // oDataBuff must hold at least nIndex + 4 bytes, otherwise Array.Copy throws before
            // anything is sent.
            Array.Copy(oDataBuff, nIndex, command.Params, 12, 4);

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else return true;
        }

        public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nIndex)
        {
            return WriteBlock(0x00, nBlock, oDataBuff, nIndex);
        }

        public bool WriteBlock(byte nSlot, byte nBlock, byte[] oDataBuff, int nIndex)
        {
            return WriteBlock(nSlot, nBlock, oDataBuff, nIndex, null);
        }

        public bool LockBlock(byte nBlock, byte[] oUID)
        {
            return LockBlock(0x00, nBlock, oUID);
        }

        /// <summary>
        /// Locks the single block nBlock. The callers here lock data blocks 0 to 3 and the
        /// configuration block 0xFF.
        /// </summary>
        public bool LockBlock(byte nSlot, byte nBlock, byte[] oUID)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_LOCKBLOCK;                         // INS

            if (oUID == null) command.Params[3] = 0x00;                // flag
            else command.Params[3] = FLAG_UID;

            command.Params[4] = nBlock;                                // startblock
            command.Params[5] = 0x00;

            if (oUID != null) Array.Copy(oUID, 0, command.Params, 6, 6);

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else return true;
        }

        public bool LockBlock(byte nBlock)
        {
            return LockBlock(0x00, nBlock);
        }

        public bool LockBlock(byte nSlot, byte nBlock)
        {
            return LockBlock(nSlot, nBlock, null);
        }

        public bool Login(byte[] oPwd, byte[] oUID)
        {
            return Login(0x00, oPwd, oUID);
        }

        /// <summary>
        /// Byte 4 is fixed at 0 and byte 5 carries MFC. The first four bytes of oPwd go into bytes
        /// 12 to 15, so oPwd needs at least four bytes.
        /// </summary>
        public bool Login(byte nSlot, byte[] oPwd, byte[] oUID)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 16);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_LOGIN;                             // INS

            if (oUID == null) command.Params[3] = 0x00;                // flag
            else command.Params[3] = FLAG_UID;

            command.Params[4] = 0x00;                                  // block
            command.Params[5] = MFC;                                   // mfc

            if (oUID != null) Array.Copy(oUID, 0, command.Params, 6, 6);
            else command.Params[6] = command.Params[7] = command.Params[8] = command.Params[9] = command.Params[10] = command.Params[11] = 0x00;

            Array.Copy(oPwd, 0, command.Params, 12, 4);

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else return true;
        }

        public bool Login(byte[] oPwd)
        {
            return Login(0x00, oPwd);
        }

        public bool Login(byte nSlot, byte[] oPwd)
        {
            return Login(nSlot, oPwd, null);
        }

        public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex, byte[] oUID)
        {
            return ReadBlocks(0x00, nBlock, nBlockCount, oDataBuff, nIndex, oUID);
        }

        public bool ReadBlocks(byte nSlot, byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex, byte[] oUID)
        {
            // One command reads at most 8 blocks; a count of 0 or above 8 throws before anything
            // is sent.
            if (nBlockCount == 0 || nBlockCount > 8) throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);

            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 12);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_READBLOCKS;                        // INS

            if (oUID == null) command.Params[3] = 0x00;                // flag
            else command.Params[3] = FLAG_UID;

            command.Params[4] = nBlock;                                // startblock
            command.Params[5] = nBlockCount;                           // amount

            if (oUID != null) Array.Copy(oUID, 0, command.Params, 6, 6);

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else
            {
                // Each block is four bytes. For example, nBlockCount 3 needs at least 12 reply
                // bytes, which are copied to oDataBuff[nIndex..nIndex+11], so the buffer must also
                // hold nIndex + 12 bytes.
                if (response.ParamsLen < nBlockCount * 4) throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

                Array.Copy(response.Params, 0, oDataBuff, nIndex, nBlockCount * 4);

                return true;
            }
        }

        public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex)
        {
            return ReadBlocks(0x00, nBlock, nBlockCount, oDataBuff, nIndex);
        }

        public bool ReadBlocks(byte nSlot, byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex)
        {
            return ReadBlocks(nSlot, nBlock, nBlockCount, oDataBuff, nIndex, null);
        }

        public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex, byte[] oUID)
        {
            return ReadBlock(0x00, nBlock, DataBuff, nIndex, oUID);
        }

        /// <summary>
        /// A one-block ReadBlocks, so the reply needs four bytes and DataBuff needs nIndex + 4.
        /// </summary>
        public bool ReadBlock(byte nSlot, byte nBlock, byte[] DataBuff, int nIndex, byte[] oUID)
        {
            return ReadBlocks(nSlot, nBlock, 0x01, DataBuff, nIndex, oUID);
        }

        public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex)
        {
            return ReadBlock(0x00, nBlock, DataBuff, nIndex);
        }

        public bool ReadBlock(byte nSlot, byte nBlock, byte[] DataBuff, int nIndex)
        {
            return ReadBlock(nSlot, nBlock, DataBuff, nIndex, null);
        }
        
        public byte[] Active()
        {
            return Active(0x00);
        }

        /// <summary>
        /// ReadUID already selects the tag on success, so this path sends Select a second time.
        /// Returns null if the read or either select fails.
        /// </summary>
        public byte[] Active(byte nSlot)
        {
            // get tag's UID
            byte[] oUID = ReadUID(nSlot);

            // select the tag
            if (oUID != null && Select(nSlot, oUID))
            {
                return oUID;
            }
            else
            {
                return null;
            }
        }

        public bool WritePwd(byte[] arrPwd, byte[] oUID)
        {
            return WritePwd(0x0, arrPwd, oUID);
        }

        /// <summary>
        /// Writes arrPwd[0..3] to block 0xFE. The steps then run strictly in order and stop at the
        /// first false: five Resets, Select, then Login with the new password, so true also means
        /// the tag accepted arrPwd.
        /// </summary>
        public bool WritePwd(byte nSlot, byte[] arrPwd, byte[] oUID)
        {
            if (!WriteBlock(nSlot, 0xFE, arrPwd, 0, oUID)) return false;

            // Chained with && so a failing Reset skips the remaining ones; every five-Reset
            // sequence in this class works the same way.
            if (!(Reset(nSlot) && Reset(nSlot) && Reset(nSlot) && Reset(nSlot) &&
                Reset(nSlot))) return false;

            if (!Select(nSlot, oUID)) return false;

            return Login(nSlot, arrPwd, oUID);
        }

        public bool WritePwd(byte[] arrPwd)
        {
            return WritePwd(0x0, arrPwd);
        }

        public bool WritePwd(byte nSlot, byte[] arrPwd)
        {
            return WritePwd(nSlot, arrPwd, null);
        }

        public bool WriteConfig(byte bytConfig, byte[] oUID)
        {
            return WriteConfig(0x00, bytConfig, oUID);
        }

        /// <summary>
        /// Writes {bytConfig, 0, 0, 0} to block 0xFF and reads it back into the same buffer with no
        /// Reset in between. Only byte 0 is compared; a mismatch sets ERRCODE_LF_UNKNOWN, whereas a
        /// failed write or read keeps the device's own code.
        /// </summary>
        public bool WriteConfig(byte nSlot, byte bytConfig, byte[] oUID)
        {
            byte[] oBuffer = new byte[] { bytConfig, 0, 0, 0 };

            if (!WriteBlock(nSlot, 0xFF, oBuffer, 0, oUID)) return false;
            if (!ReadBlock(nSlot, 0xFF, oBuffer, 0, oUID)) return false;

            if (oBuffer[0] != bytConfig)
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;

                return false;
            }

            return true;
        }

        public bool WriteConfig(byte bytConfig)
        {
            return WriteConfig(0x00, bytConfig);
        }

        public bool WriteConfig(byte nSlot, byte bytConfig)
        {
            return WriteConfig(nSlot, bytConfig, null);
        }

        public bool ChangeFDXB(ISO11784 oIsoData, byte[] oUID)
        {
            return ChangeFDXB(0x00, oIsoData, oUID);
        }

        /// <summary>
        /// The blocks are read with oUID and rewritten only if the 16 bytes differ, which saves
        /// writes when the tag already carries this ID. The final compare runs on both paths: on a
        /// tag that already matched it passes at once, and after a rewrite it checks the read-back.
        /// </summary>
        public bool ChangeFDXB(byte nSlot, ISO11784 oIsoData, byte[] oUID)
        {
            // The image from oIsoData is taken as 16 bytes, i.e. four four-byte blocks 0 to 3 at
            // offsets 0, 4, 8 and 12.
            byte[] oFDXBuffer = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);

            byte[] oBuffer = new byte[16];
            if (!ReadBlock(nSlot, 0, oBuffer, 0, oUID) ||
                !ReadBlock(nSlot, 1, oBuffer, 4, oUID) ||
                !ReadBlock(nSlot, 2, oBuffer, 8, oUID) ||
                !ReadBlock(nSlot, 3, oBuffer, 12, oUID)) return false;

            if (!Assistant.IsEqual(oBuffer, 0, oFDXBuffer, 0, 16))
            {
                if (!WriteBlock(nSlot, 0, oFDXBuffer, 0, oUID) ||
                    !WriteBlock(nSlot, 1, oFDXBuffer, 4, oUID) ||
                    !WriteBlock(nSlot, 2, oFDXBuffer, 8, oUID) ||
                    !WriteBlock(nSlot, 3, oFDXBuffer, 12, oUID)) return false;

                if (!ReadBlock(nSlot, 0, oBuffer, 0, oUID) ||
                    !ReadBlock(nSlot, 1, oBuffer, 4, oUID) ||
                    !ReadBlock(nSlot, 2, oBuffer, 8, oUID) ||
                    !ReadBlock(nSlot, 3, oBuffer, 12, oUID)) return false;
            }

            if (!Assistant.IsEqual(oBuffer, 0, oFDXBuffer, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;

                return false;
            }

            return true;
        }

        public bool ChangeFDXB(ISO11784 oIsoData)
        {
            return ChangeFDXB(0x00, oIsoData);
        }

        public bool ChangeFDXB(byte nSlot, ISO11784 oIsoData)
        {
            return ChangeFDXB(nSlot, oIsoData, null);
        }

        public bool ConfigFDXB(bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            return ConfigFDXB(0x00, bLockConfig, bLockData, oPassWord, oUID);
        }

        /// <summary>
        /// The configuration is rewritten to 0x89 with bytes 1 to 3 zero unless byte 0 is already
        /// 0x89 and byte 1 is 0x00. The rewrite needs Select and Login with oPassWord first, then
        /// five resets and a re-select before the read-back. The read-back must show byte 0 = 0x89
        /// and byte 1 = 0x00.
        /// </summary>
        public bool ConfigFDXB(byte nSlot, bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            bool bLocked = false;

            byte[] oBuffer = new byte[4];
            if (!ReadBlock(nSlot, 0xFF, oBuffer, 0, oUID)) return false;

            // 0x80 | 0x00 | 0x08 | 0x01 = 0x89.
            byte bytCfg = CONFIG_FLAG_TTF | CONFIG_FLAG_BIT128 | CONFIG_FLAG_BC | CONFIG_FLAG_4K;
            if (bytCfg != oBuffer[0] || (oBuffer[1] != 0x00))
            {
                oBuffer[0] = bytCfg;
                oBuffer[1] = 0x00;
                oBuffer[2] = 0x00;
                oBuffer[3] = 0x00;

                // Login uses the same slot and UID. A wrong oPassWord stops here with the device's
                // error code before anything is written.
                if (!Select(nSlot, oUID)) return false;
                if (!Login(nSlot, oPassWord, oUID)) return false;

                if (!WriteBlock(nSlot, 0xFF, oBuffer, 0, oUID)) return false;

                if (!(Reset(nSlot) && Reset(nSlot) && Reset(nSlot) && Reset(nSlot) &&
                    Reset(nSlot))) return false;

                if (!Select(nSlot, oUID)) return false;

                if (!(ReadBlock(nSlot, 0xFF, oBuffer, 0, oUID) && oBuffer[0] == bytCfg) || oBuffer[1] != 0x00)
                {
                    return false;
                }
            }

            // Data blocks are locked before the configuration block. A failure part-way through
            // returns false and leaves the earlier blocks locked.
            if (bLockData)
            {
                bLocked = (LockBlock(nSlot, 0x00, oUID) && LockBlock(nSlot, 0x01, oUID) && LockBlock(nSlot, 0x02, oUID) && LockBlock(nSlot, 0x03, oUID));
                if (!bLocked) return false;
            }

            if (bLockConfig)
            {
                bLocked = LockBlock(nSlot, 0xFF, oUID);
                if (!bLocked) return false;
            }

            return true;
        }

        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData,
                byte[] oPassWord, byte[] oUID)
        {
            return FormatFDXB(0x00, oIsoData, bLockConfig, bLockData, oPassWord, oUID);
        }

        public bool FormatFDXB(byte nSlot, ISO11784 oIsoData, bool bLockConfig, bool bLockData,
            byte[] oPassWord, byte[] oUID)
        {
            // Builds the 16-byte image from oIsoData the same way ChangeFDXB and CheckFDXB do,
            // then formats from offset 0 of it.
            return FormatFDXB(nSlot,
                Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true), 0, 
                bLockConfig, bLockData, oPassWord, oUID);
        }

        public bool FormatFDXB(byte[] oFDX,
                bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            return FormatFDXB(0x00, oFDX, bLockConfig, bLockData, oPassWord, oUID);
        }

        public bool FormatFDXB(byte nSlot, byte[] oFDX,
            bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            return FormatFDXB(nSlot, oFDX, 0, bLockConfig, bLockData, oPassWord, oUID);
        }

        public bool FormatFDXB(byte[] oFDX, int nIndex,
            bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            return FormatFDXB(0x00, oFDX, nIndex, bLockConfig, bLockData, oPassWord, oUID);
        }

        /// <summary>
        /// The writes and the compare both start at offset nIndex of oFDX.
        /// </summary>
        public bool FormatFDXB(byte nSlot, byte[] oFDX, int nIndex,
            bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            // oFDX must hold nIndex + 16 bytes; e.g. nIndex 4 writes oFDX[4..19] to blocks 0 to 3.
            // The writes are sent with oUID, but the read-back after the Resets and Select passes
            // no UID, so those reads go out with flag 0.
            byte[] oBuffer = new byte[16];

            if (!WriteBlock(nSlot, 0, oFDX, nIndex, oUID) ||
                !WriteBlock(nSlot, 1, oFDX, nIndex + 4, oUID) ||
                !WriteBlock(nSlot, 2, oFDX, nIndex + 8, oUID) ||
                !WriteBlock(nSlot, 3, oFDX, nIndex + 12, oUID)) return false;

            if (!(Reset(nSlot) && Reset(nSlot) && Reset(nSlot) && Reset(nSlot) &&
                Reset(nSlot))) return false;

            if (!Select(nSlot, oUID)) return false;

            if (!ReadBlock(nSlot, 0, oBuffer, 0) ||
                !ReadBlock(nSlot, 1, oBuffer, 4) ||
                !ReadBlock(nSlot, 2, oBuffer, 8) ||
                !ReadBlock(nSlot, 3, oBuffer, 12)) return false;

            // The configuration is not touched when the data differs. Only after a matching
            // read-back does ConfigFDXB set the configuration and apply the requested locks, so
            // true covers all three.
            if (!Assistant.IsEqual(oFDX, nIndex, oBuffer, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;

                return false;
            }

            return ConfigFDXB(nSlot, bLockConfig, bLockData, oPassWord, oUID);
        }

        public bool FormatFDXB(byte[] arrPwd, byte[] oFDX, byte[] oUID)
        {
            return FormatFDXB(0x00, arrPwd, oFDX, oUID);
        }

        /// <summary>
        /// Unlike the other FormatFDXB overloads, this one writes the data and configuration blocks
        /// without a UID flag. It writes the configuration {0x89, 0, 0, 0} directly instead of
        /// calling ConfigFDXB, and it never locks blocks.
        /// </summary>
        public bool FormatFDXB(byte nSlot, byte[] arrPwd, byte[] oFDX, byte[] oUID)
        {
            byte[] oBuffer = new byte[16];

            byte[] oConfig = new byte[4];
            if (!Select(nSlot, oUID)) return false;
            // The first Login tries the fixed four-byte password built inline. If that is
            // accepted, arrPwd goes to block 254, the block WritePwd also uses, followed by five
            // Resets. If it is rejected, the tag is selected again and must accept arrPwd instead.
            if (Login(nSlot, new byte[] { 0, 0, 0, 0 }, oUID))
            {
				//改变密码到指定密码
                if (!WriteBlock(nSlot, 254, arrPwd, 0, null)) return false;

                if (!(Reset(nSlot) && Reset(nSlot) && Reset(nSlot) && Reset(nSlot) &&
                    Reset(nSlot))) return false;
            }
			else
			{
				//重新Select和Login
				if (!(Select(nSlot, oUID) && Login(nSlot, arrPwd, oUID)))
				{				
					return false;
				}
			}

            //开始写入
			byte bytCfg = CONFIG_FLAG_TTF | CONFIG_FLAG_BIT128 | CONFIG_FLAG_BC | CONFIG_FLAG_4K;
			// oConfig bytes 1 to 3 stay 0 from their allocation, so the configuration write below
			// is {0x89, 0, 0, 0}.
			oConfig[0] = bytCfg;

            // oFDX must hold at least 16 bytes from offset 0, one four-byte slice per block.
            if (!WriteBlock(nSlot, 0, oFDX, 0) ||
                !WriteBlock(nSlot, 1, oFDX, 4) ||
                !WriteBlock(nSlot, 2, oFDX, 8) ||
                !WriteBlock(nSlot, 3, oFDX, 12)) return false;

			if (!WriteBlock(nSlot, 0xFF, oConfig, 0, null)) return false;

            if (!(Reset(nSlot) && Reset(nSlot) && Reset(nSlot) && Reset(nSlot) &&
                Reset(nSlot))) return false;

            if (!Select(nSlot, oUID)) return false;

            if (!ReadBlock(nSlot, 0, oBuffer, 0) ||
                !ReadBlock(nSlot, 1, oBuffer, 4) ||
                !ReadBlock(nSlot, 2, oBuffer, 8) ||
                !ReadBlock(nSlot, 3, oBuffer, 12)) return false;

            if (!Assistant.IsEqual(oFDX, 0, oBuffer, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;

                return false;
            }

            // The configuration is read back with oUID only after the data compare passes. Byte 0
            // must be 0x89 and byte 1 must be 0; a byte mismatch returns false but leaves
            // m_iErrorCode unchanged, while a failed read keeps the device's code.
            if (!(ReadBlock(nSlot, 0xFF, oConfig, 0, oUID) && oConfig[0] == bytCfg) || oConfig[1] != 0x00)
            {
                return false;
            }

            return true;
        }

        public bool IsEqualFDX(byte[] oFDX, byte[] oUID)
        {
            return IsEqualFDX(0x00, oFDX, oUID);
        }

        /// <summary>
        /// Selects first, then reads blocks 0 to 3 without a UID and compares them with
        /// oFDX[0..15]. A failed select or read also returns false, so false alone does not prove
        /// the data differs; only a real mismatch sets ERRCODE_LF_UNKNOWN.
        /// </summary>
        public bool IsEqualFDX(byte nSlot, byte[] oFDX, byte[] oUID)
        {
            byte[] oBuffer = new byte[16];

            if (!Select(nSlot, oUID)) return false;

            if (!ReadBlock(nSlot, 0, oBuffer, 0) ||
                !ReadBlock(nSlot, 1, oBuffer, 4) ||
                !ReadBlock(nSlot, 2, oBuffer, 8) ||
                !ReadBlock(nSlot, 3, oBuffer, 12)) return false;

            if (!Assistant.IsEqual(oFDX, 0, oBuffer, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;

                return false;
            }

            return true;
        }

        public bool CheckFDXB(ISO11784 oIsoData, bool bConfig)
        {
            return CheckFDXB(0x00, oIsoData, bConfig);
        }

        public bool CheckFDXB(byte nSlot, ISO11784 oIsoData, bool bConfig)
        {
            return CheckFDXB(nSlot, oIsoData, bConfig, null);
        }

        public bool CheckFDXB(ISO11784 oIsoData, bool bConfig, byte[] oUID)
        {
            return CheckFDXB(0x00, oIsoData, bConfig, oUID);
        }

        /// <summary>
        /// Read-only check: reads blocks 0 to 3 with oUID and compares them with the image from
        /// oIsoData. With bConfig set, byte 0 of block 0xFF must also equal 0x89. Byte 1 is not
        /// checked here, unlike ConfigFDXB, and a configuration mismatch returns false without
        /// setting m_iErrorCode.
        /// </summary>
        public bool CheckFDXB(byte nSlot, ISO11784 oIsoData, bool bConfig, byte[] oUID)
        {
            byte[] oFDXBuffer = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);

            byte[] oBuffer = new byte[16];
            if (!ReadBlock(nSlot, 0, oBuffer, 0, oUID) ||
                !ReadBlock(nSlot, 1, oBuffer, 4, oUID) ||
                !ReadBlock(nSlot, 2, oBuffer, 8, oUID) ||
                !ReadBlock(nSlot, 3, oBuffer, 12, oUID)) return false;

            if (!Assistant.IsEqual(oBuffer, 0, oFDXBuffer, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;

                return false;
            }

            if (bConfig)
            {
                byte[] oCfgBuffer = new byte[4];
                if (!ReadBlock(nSlot, 0xFF, oCfgBuffer, 0, oUID)) return false;

                if (oCfgBuffer[0] != (CONFIG_FLAG_TTF | CONFIG_FLAG_BIT128 | CONFIG_FLAG_BC | CONFIG_FLAG_4K))
                {
                    return false;
                }
            }

            return true;
        }

        public bool FuseFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData,
                byte[] oPassWord, byte[] oUID)
        {
            return FuseFDXB(0x00, oIsoData, bLockConfig, bLockData, oPassWord, oUID);
        }

        /// <summary>
        /// Writes no data. It first requires the tag to already hold the oIsoData image, with the
        /// configuration left unchecked, then hands off to ConfigFDXB for the configuration and any
        /// locking.
        /// </summary>
        public bool FuseFDXB(byte nSlot, ISO11784 oIsoData,
                bool bLockConfig, bool bLockData, byte[] oPassWord, byte[] oUID)
        {
            if (!CheckFDXB(nSlot, oIsoData, false, oUID)) return false;

            return ConfigFDXB(nSlot, bLockConfig, bLockData,
                oPassWord, oUID);
        }

        public bool Reset()
        {
            return Reset(0);
        }
        
        /// <summary>
        /// A four-byte command carrying only the slot and INS_RESET. The methods here call it five
        /// times in a row after writing block 0xFE, 0xFF or the data blocks, and select the tag
        /// again before reading back.
        /// </summary>
        public bool Reset(byte nSlot)
        {
            Command command = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 4);

            command.Params[0] = nSlot;                                 // slot
            command.Params[1] = ICC_TYPE;                              // icccType
            command.Params[2] = INS_RESET;                             // INS
            command.Params[3] = 0x00;

            Response response = m_oDevice.ExecuteCmd(command);

            // error
            if (response.ErrorCode != 0 /* ERR_TTF_SUCCESS */)
            {
                m_iErrorCode = response.ErrorCode;
                return false;
            }
            else return true;
        }
    }
}
