/*
 * Drives a Hitagu tag through a Device reader. Each operation builds one CLA_DEV_INTERACTION /
 * INS_ICCEVENT Command carrying ICC_TYPE, a sub-command, a flag byte, block and count bytes, an
 * optional six-byte UID at 6–11 and data from 12, and sends it with m_oDevice.ExecuteCmd.
 * Inventory, Select, StayQuiet and Active find and select a tag. Many operations have a UID
 * overload that sets FLAG_UID and copies the UID in, plus a shorter overload that passes null.
 * Reader errors go to m_iErrorCode and give false or null, and short replies throw
 * DeviceException. Block operations are chained into password, configuration and FDX-B sequences
 * on blocks 0–3, 254 and 255.
 */
using System;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    /// <summary>
    /// Hitagu 2k/4k/8k卡操作类。
    /// 通常进入操作页时必须调用 <see cref="Login(byte[])"/> 方法以获得卡的操作权限。
    /// 若离开操作页，必须休眠卡或结束操作会话。
    /// </summary>
    public class Hitagu : TTFTag
    {
        /// <summary>
        /// Placed in Params[1] of every command here, with one of the INS_ sub-command codes below
        /// in Params[2].
        /// </summary>
        private const byte ICC_TYPE = 0xe4;

        /// <summary>
        /// INS_INVENTORY (0) also fills Params[0] of every command in this class, alongside the
        /// real sub-command in Params[2].
        /// </summary>
        private const byte INS_INVENTORY = 0x00;
        private const byte INS_INVENTORY_FDXB = 0x01;
        private const byte INS_INVENTORY_READ = 0x02;
        private const byte INS_SELECT = 0x03;
        private const byte INS_LOGIN = 0x04;
        private const byte INS_READUID = 0x05;
        private const byte INS_READBLOCKS = 0x06;
        private const byte INS_WRITEBLOCK = 0x07;
        private const byte INS_LOCKBLOCK = 0x08;
        private const byte INS_WRITEFDXB = 0x09;
        private const byte INS_GETSYSTEMINFO = 0x0a;
        private const byte INS_STAYQUIET = 0x0b;

        /// <summary>
        /// 防冲突命令的数据指定了UID的情况，仅在应用系列中读写器两次防冲突命令不为Stay Quiet状态时使用此标志，否则直接使用选择命令
        /// </summary>
        public const byte FLAG_UID = 0x10;

        /// <summary>
        /// 防冲突命令的后, 添加执行Select命令
        /// </summary>
        public const byte FLAG_SELECT = 0x08;

        /// <summary>
        /// 防冲突命令的data指定了24bit的设备序列号。
        /// </summary>
        public const byte FLAG_SLOT1 = 0x10;
        /// <summary>
        /// Bit 0x80 of the flag byte; Active passes the same bit as a literal 0x80 together with
        /// FLAG_UID.
        /// </summary>
        public const byte FLAG_RESET = 0x80;
        /// <summary>
        /// 写块、配置防碰撞命令使用此标志，表示执行锁定操作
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
        public Hitagu(Device oReader) : base(oReader) { }

        /// <summary>
        /// 获得UID字符串
        /// </summary>
        public static string UIDString(byte[] oUID)
        {
            // Prints the six bytes in reverse, highest index first:
            // {0x01,0x02,0x03,0x04,0x05,0x06} gives "060504030201". Fewer than six bytes throws
            // IndexOutOfRangeException.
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
        /// 执行防碰撞命令.
        /// </summary>
        /// <param name="nUIDBits">如果<paramref name="nUIDBits"/>不为0，那么数据域包含UID的部分字节数，<paramref name="oUID"/>为接口的输入输出参数。<br/>
        /// 如果<paramref name="nUIDBits"/>为0,那么数据域不包含UID，<paramref name="oUID"/>为接口的输出参数。</param>
        /// <param name="oUID">卡片的UID输出</param>
        /// <param name="flag">防碰撞命令的控制标志，若要禁用某个标志请确保相应位置0。
        /// FLAG_UID:防碰撞命令的数据指定了UID的情况，仅在应用系列中读写器两次防冲突命令不为Stay Quiet状态时使用此标志，否则直接使用选择命令；
        /// FLAG_SELECT:防碰撞命令的后, 添加执行Select命令；
        /// FLAG_SLOT1:通常应把此标志始终置1；
        /// FLAG_RESET:防冲突命令的数据表示设备序列号。
        /// </param>
        public bool Inventory(byte flag, byte[] oUID, byte nUIDBits)
        {
            // Twelve bytes: header plus six UID bytes; Params[0] and Params[2] both hold
            // INS_INVENTORY (0) here.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_INVENTORY;
            // The caller's flag bits go into Params[3] unchanged and nUIDBits into Params[4].
            _cmd.Params[3] = flag;
            _cmd.Params[4] = nUIDBits;
            _cmd.Params[5] = 0;
            // oUID is copied in even when nUIDBits is 0, so it must be a non-null array of at
            // least six bytes.
            Array.Copy(oUID, 0, _cmd.Params, 6, 6);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }
            // A successful reply must carry six UID bytes; shorter replies throw rather than
            // return false.
            if (_res.ParamsLen < 6)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // On success oUID is overwritten with the reply's UID, so the same array serves as
            // input and output.
            Array.Copy(_res.Params, 0, oUID, 0, 6);
            return true;
        }

        /// <summary>
        /// 根据UID用于选定卡片，防碰撞命令前执行选择命令无效
        /// </summary>
        public bool Select(byte[] oUID)
        {
            // Params[3] stays 0: Select never sets FLAG_UID, even when a UID is supplied.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_SELECT;
            _cmd.Params[3] = 0;
            _cmd.Params[4] = 0;
            _cmd.Params[5] = 0;
            // Select() passes null, and then no UID bytes are copied into 6–11.
            if (oUID != null)
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 使用手动选择模式防碰撞命令前执行选择命令，用于选定卡片
        /// </summary>
        public bool Select()
        {
            return Select(null);
        }

        /// <summary>
        /// 执行StayQuiet命令。使卡片进入Quiet状态，不响应任何非指定的INVENTORY命令
        /// </summary>
        public bool StayQuiet(byte[] oUID)
        {
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_STAYQUIET;
            // The flag and the UID copy below use the same null test, so FLAG_UID is set exactly
            // when bytes 6–11 receive a UID.
            if (oUID == null)
                _cmd.Params[3] = 0;
            else
                _cmd.Params[3] = FLAG_UID;
            _cmd.Params[4] = 0;
            _cmd.Params[5] = 0;
            if (oUID != null)
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 使用手动选择模式，执行StayQuiet命令。使卡片进入Quiet状态，不响应任何非指定的INVENTORY命令
        /// </summary>
        public bool StayQuiet()
        {
            return StayQuiet(null);
        }

        /// <summary>
        /// 在读写器已经选定卡片时，直接读取UID
        /// </summary>
        public byte[] ReadUIDInReady()
        {
            // Header only, six bytes; there is no UID field, so no particular tag can be
            // addressed.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_READUID;
            _cmd.Params[3] = 0;
            _cmd.Params[4] = 0;
            _cmd.Params[5] = 0;

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return null;
            }

            // A successful reply must hold the six UID bytes; shorter replies throw instead of
            // returning null.
            if (_res.ParamsLen < 6)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            byte[] _UID = new byte[6];
            Array.Copy(_res.Params, _UID, 6);
            return _UID;
        }

        /// <summary>
        /// Reads the UID of the tag in the field, as ReadUIDInReady does.
        /// </summary>
        public byte[] ReadUID()
        {
            // Delegates unchanged; both methods send the same command.
            return ReadUIDInReady();
        }

        /// <summary>
        /// 写卡的单块数据,如果是2k卡无论<paramref name="nBlock"/>是多少都相当于4块的写操作。例如(<paramref name="nBlock"/> = 0, DATA = {8bytes})相当与(<paramref name="nBlock"/> = 0, DATA = {4bytes},<paramref name="nIndex"/> = 0)和(<paramref name="nBlock"/> = 1, DATA = {4bytes},<paramref name="nIndex"/> = 4)
        /// </summary>
        /// <param name="nBlock">块地址，0-(2K/4K/8K = 3/7/15)</param>
        public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nIndex, byte[] oUID)
        {
            // Sixteen bytes: header, UID or reserved bytes at 6–11, block data at 12–15.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6 + 4);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_WRITEBLOCK;
            // FLAG_UID marks that Params[6..11] hold an addressed UID.
            if (oUID == null)
                _cmd.Params[3] = 0;
            else
                _cmd.Params[3] = FLAG_UID;
            _cmd.Params[4] = nBlock;
            _cmd.Params[5] = 0;
            if (oUID != null)
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);
            else
                _cmd.Params[6] = _cmd.Params[7] = _cmd.Params[8] = _cmd.Params[9] = _cmd.Params[10] = _cmd.Params[11] = 0x00; //保留位

            // Exactly four bytes are taken from oDataBuff at nIndex; the buffer needs nIndex + 4
            // bytes or Array.Copy throws.
            Array.Copy(oDataBuff, nIndex, _cmd.Params, 12, 4);

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 写卡的单块数据,如果是2k卡无论<paramref name="nBlock"/>是多少都相当于4块的写操作。例如(<paramref name="nBlock"/> = 0, DATA = {8bytes})相当与(<paramref name="nBlock"/> = 0, DATA = {4bytes},<paramref name="nIndex"/> = 0)和(<paramref name="nBlock"/> = 1, DATA = {4bytes},<paramref name="nIndex"/> = 4)
        /// </summary>
        /// <param name="nBlock">块地址，0-(2K/4K/8K = 3/7/15)</param>
        public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nIndex)
        {
            // Unaddressed form: FLAG_UID clear and zeros in bytes 6–11.
            return WriteBlock(nBlock, oDataBuff, nIndex, null);
        }

        /// <summary>
        /// 锁定块
        /// </summary>
        /// <param name="nBlock">块地址，0-(2K/4K/8K = 3/7,15)</param>
        public bool LockBlock(byte nBlock, byte[] oUID)
        {
            // Twelve bytes with no data field; the block number goes in Params[4].
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_LOCKBLOCK;
            if (oUID == null)
                _cmd.Params[3] = 0;
            else
                _cmd.Params[3] = FLAG_UID;
            _cmd.Params[4] = nBlock;
            _cmd.Params[5] = 0;
            // Only an addressed lock fills bytes 6–11.
            if (oUID != null)
            {
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);
            }

            Response _res = m_oDevice.ExecuteCmd(_cmd);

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
            // Unaddressed form with FLAG_UID clear.
            return LockBlock(nBlock, null);
        }

        /// <summary>
        /// 使用nIndex指向的数据将卡格式化为FDXB协议。
        /// </summary>
        public bool FormatFDXBInReady(byte[] oFDX, int nIndex, bool bLock)
        {
            // Twenty-eight bytes with the whole 16-byte FDX image at 12–27; this command has no
            // UID form and never sets FLAG_UID.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6 + 16);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_WRITEFDXB;
            // FLAG_LOCK (0x40) is the only difference between the locking and non-locking forms.
            if (bLock)
                _cmd.Params[3] = FLAG_LOCK;
            else
                _cmd.Params[3] = 0;
            _cmd.Params[4] = 0;
            _cmd.Params[5] = 0;
            _cmd.Params[6] = 0;
            _cmd.Params[7] = 0;
            _cmd.Params[8] = 0;
            _cmd.Params[9] = 0;
            _cmd.Params[10] = 0;
            _cmd.Params[11] = 0;
            // oFDX must hold 16 bytes from nIndex; nothing is read back, so the reader's error
            // code is the only result.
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
        /// 获得卡系统信息，其中: 0为块锁定状态(置位为已锁定)；1,2为块数量（小端格式）；3为块大小；4为IC标识符(0x3e为Hitagu)；5-10为Mifare格式标识；11-12为AFI + DSFID。
        /// </summary>
        public bool GetSystemInfo(byte[] oSystemInfo, int nIndex, byte[] oUID)
        {
            // Twelve bytes, no block or data; the 13-byte information comes back in the reply.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_GETSYSTEMINFO;
            if (oUID == null)
                _cmd.Params[3] = 0;
            else
                _cmd.Params[3] = FLAG_UID;
            _cmd.Params[4] = 0;
            _cmd.Params[5] = 0;
            if (oUID != null)
            {
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);
            }

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }
            // The layout in the summary runs from byte 0 to byte 12, so fewer than 13 reply bytes
            // is a protocol error.
            if (_res.ParamsLen < 13)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // oSystemInfo needs 13 bytes from nIndex; nIndex 2, for example, fills indices 2–14.
            Array.Copy(_res.Params, 0, oSystemInfo, nIndex, 13);
            return true;
        }

        /// <summary>
        /// 获得卡系统信息，其中: 0为块锁定状态(置位为已锁定)；1,2为块数量（小端格式）；3为块大小；4为IC标识符(0x3e为Hitagu)；5-10为Mifare格式标识；11-12为AFI + DSFID。
        /// </summary>
        public bool GetSystemInfo(byte[] oSystemInfo, int nIndex)
        {
            // Unaddressed form with FLAG_UID clear.
            return GetSystemInfo(oSystemInfo, nIndex, null);
        }

        /// <summary>
        /// 执行Login命令
        /// </summary>
        public bool Login(byte[] oPwd, byte[] oUID)
        {
            // Same 16-byte layout as a block write, with the password in place of the block data.
            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6 + 4);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_LOGIN;
            if (oUID == null)
                _cmd.Params[3] = 0;
            else
                _cmd.Params[3] = FLAG_UID;
            _cmd.Params[4] = 0;
            // The MFC value travels in Params[5], the byte that ReadBlocks uses for its block
            // count.
            _cmd.Params[5] = MFC;
            if (oUID != null)
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);
            else
                _cmd.Params[6] = _cmd.Params[7] = _cmd.Params[8] = _cmd.Params[9] = _cmd.Params[10] = _cmd.Params[11] = 0x00; //保留位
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
        /// 执行Login命令
        /// </summary>
        public bool Login(byte[] oPwd)
        {
            // Unaddressed form with FLAG_UID clear.
            return Login(oPwd, null);
        }

        /// <summary>
        /// 读块数据。<paramref name="nBlock"/>为起始块(2K/4K/8K = 0/4/8)，<paramref name="nBlockCount"/>为读取的块数。
        /// 对于2K类型而言应总是从0开始读取4块，地址表达式为：块索引.4 -+- 块索引.3 -+- 块索引.2 -+- 块索引.1，其中4是用户数据块。
        /// </summary>
        /// <param name="nBlock">起始块地址(0-(2K/4K/8K= 3/7/15))</param>
        public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex, byte[] oUID)
        {
            // Counts outside 1–8 throw before anything is sent, so one call reads at most 32
            // bytes.
            if (nBlockCount == 0 || nBlockCount > 8)
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }

            Command _cmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 1 + 1 + 2 + 2 + 6);

            _cmd.Params[0] = INS_INVENTORY;
            _cmd.Params[1] = ICC_TYPE;
            _cmd.Params[2] = INS_READBLOCKS;
            if (oUID == null)
                _cmd.Params[3] = 0;
            else
                _cmd.Params[3] = FLAG_UID;
            // Start block in Params[4], block count in Params[5].
            _cmd.Params[4] = nBlock;
            _cmd.Params[5] = nBlockCount;
            if (oUID != null)
            {
                Array.Copy(oUID, 0, _cmd.Params, 6, 6);
            }

            Response _res = m_oDevice.ExecuteCmd(_cmd);

            if (_res.ErrorCode != 0)
            {
                m_iErrorCode = _res.ErrorCode;
                return false;
            }
            // Four bytes per block: a 3-block read needs at least 12 reply bytes or it throws.
            if (_res.ParamsLen < nBlockCount * 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // Copies exactly nBlockCount × 4 bytes to oDataBuff at nIndex.
            Array.Copy(_res.Params, 0, oDataBuff, nIndex, nBlockCount * 4);
            return true;
        }

        /// <summary>
        /// 读块数据。<paramref name="nBlock"/>为起始块(2K/4K/8K = 0/4/8)，<paramref name="nBlockCount"/>为读取的块数。
        /// 对于2K类型而言应总是从0开始读取4块，地址表达式为：块索引.4 -+- 块索引.3 -+- 块索引.2 -+- 块索引.1，其中4是用户数据块。
        /// </summary>
        /// <param name="nBlock">起始块地址(0-(2K/4K/8K= 3/7/15))</param>
        public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff, int nIndex)
        {
            // Unaddressed form with FLAG_UID clear.
            return ReadBlocks(nBlock, nBlockCount, oDataBuff, nIndex, null);
        }

        /// <summary>
        /// 读单个块数据
        /// </summary>
        /// <param name="nBlock">块地址(0-(2K/4K/8K= 3/7/15))</param>
        public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex, byte[] oUID)
        {
            // Single-block form: fills four bytes of DataBuff at nIndex.
            return ReadBlocks(nBlock, 1, DataBuff, nIndex, oUID);
        }

        /// <summary>
        /// 读单个块数据
        /// </summary>
        /// <param name="nBlock">块地址(0-(2K/4K/8K= 3/7/15))</param>
        public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex)
        {
            // Unaddressed form with FLAG_UID clear.
            return ReadBlock(nBlock, DataBuff, nIndex, null);
        }

        /// <summary>
        /// Finds and selects one tag: Inventory with flag bits 0x80 | FLAG_UID (0x90) and nUIDBits
        /// 0 writes the found UID into arrUID, and Select then uses that UID. Select runs only if
        /// Inventory succeeded. Returns the six-byte UID, or null if either step fails; a short
        /// Inventory reply still throws.
        /// </summary>
        public byte[] Active()
        {
            byte[] arrUID = new byte[6];

            if (Inventory(0x80 | FLAG_UID, arrUID, 0)
                && Select(arrUID))
            {
                return arrUID;
            }
            return null;
        }

        /// <summary>
        /// 写标签的密码
        /// </summary>
        public bool WritePwd(byte[] arrPwd, byte[] oUID)
        {
            // The password goes to block 254, then the same four bytes log in, both addressed to
            // oUID when one is given; Login runs only if the write succeeded.
            return (
                WriteBlock(254, arrPwd, 0, oUID)
             && Login(arrPwd, oUID));
        }

        /// <summary>
        /// 写标签的密码
        /// </summary>
        public bool WritePwd(byte[] arrPwd)
        {
            // Unaddressed form with FLAG_UID clear.
            return WritePwd(arrPwd, null);
        }

        /// <summary>
        /// 写标签的配置数据
        /// </summary>
        public bool WriteConfig(byte bytConfig, byte[] oUID)
        {
            // Only byte 0 carries the configuration; the other three bytes of block 255 are
            // written as zero.
            byte[] data = new byte[4] { bytConfig, 0, 0, 0 };
            if (!WriteBlock(255, data, 0, oUID)) return false;

            // The same array receives the read-back, so data[0] then holds what the tag returned.
            if (!ReadBlock(255, data, 0, oUID)) return false;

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
        /// 写标签的配置数据
        /// </summary>
        public bool WriteConfig(byte bytConfig)
        {
            // Unaddressed form with FLAG_UID clear.
            return WriteConfig(bytConfig, null);
        }

        /// <summary>
        /// 改写卡的ISO操作码数据,如果失败要新采用 FormatFDXB 方法改写
        /// </summary>
        public bool ChangeFDXB(ISO11784 oIsoData, byte[] oUID)
        {
            // Builds the 16-byte image that blocks 0–3 are compared against byte for byte.
            byte[] FDX = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] old = new byte[16];

            // The grouping makes this true if any of the four reads fails, so the check is the
            // same as four chained ANDs. Reads and writes are addressed to oUID when one is given.
            if (!(ReadBlock(0, old, 0, oUID)
                && ReadBlock(1, old, 4, oUID)
                && ReadBlock(2, old, 8, oUID))
                || !ReadBlock(3, old, 12, oUID))
            {
                return false;
            }

            // When the tag already holds the image, nothing is written and the check below passes
            // on the first read.
            if (!Assistant.IsEqual(old, 0, FDX, 0, 16))
            {
                if (!(WriteBlock(0, FDX, 0, oUID)
                    && WriteBlock(1, FDX, 4, oUID)
                    && WriteBlock(2, FDX, 8, oUID))
                    || !WriteBlock(3, FDX, 12, oUID))
                {
                    return false;
                }

                // Re-reads into old so the final comparison checks what the tag holds after the
                // writes.
                if (!(ReadBlock(0, old, 0, oUID)
                && ReadBlock(1, old, 4, oUID)
                && ReadBlock(2, old, 8, oUID))
                    || !ReadBlock(3, old, 12, oUID))
                {
                    return false;
                }
            }
            // A mismatch after writing sets ERRCODE_LF_UNKNOWN.
            if (!Assistant.IsEqual(old, 0, FDX, 0, 16))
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
            // Unaddressed form with FLAG_UID clear.
            return ChangeFDXB(oIsoData, null);
        }

        /// <summary>
        /// 设置/锁定卡的配置数据
        /// </summary>
        public bool ConfigFDXB(bool bLockConfig, bool bLockData, byte[] oUID)
        {
            byte[] data = new byte[4];

            if (!ReadBlock(255, data, 0, oUID))
            {
                return false;
            }

            // Keeps the bits in 0x38 of the current byte, clears 0x40, 0x80 and the low three
            // bits, then sets 0x05 (CONFIG_4K | CONFIG_BC). Example: 0x6B & 0x38 = 0x28, | 0x05 =
            // 0x2D.
            byte new_Config = (byte)((data[0] & 0x38) | 0x05);

            // Block 255 is written only when the byte changes, so an already configured tag gets
            // no write.
            if (new_Config != data[0])
            {
                data[0] = new_Config;

                if (!WriteBlock(255, data, 0, oUID))
                {
                    return false;
                }

                // The written byte must read back unchanged before any locking is attempted.
                if (!ReadBlock(255, data, 0, oUID) || data[0] != new_Config)
                {
                    return false;
                }
            }

            // The data blocks are locked before the config block. Locking block 255 first could
            // stop the config from being changed later.
            if (bLockData)
            {
                if (!(LockBlock(0, oUID)
                    && LockBlock(1, oUID)
                    && LockBlock(2, oUID)
                    && LockBlock(3, oUID)))
                {
                    return false;
                }
            }

            // Block 255 is locked last, after the configuration write and any data locks.
            if (bLockConfig)
            {
                if (!LockBlock(255, oUID))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 设置/锁定卡的配置数据
        /// </summary>
        public bool ConfigFDXB(bool bLockConfig, bool bLockData)
        {
            // Unaddressed form with FLAG_UID clear.
            return ConfigFDXB(bLockConfig, bLockData, null);
        }

        /// <summary>
        /// 将卡格式化为FDXB协议.
        /// </summary>
        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData, byte[] oUID)
        {
            // Converts the ISO11784 value into the 16-byte FDX image and formats from offset 0 of
            // it.
            byte[] fdx = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            return FormatFDXB(fdx, 0, bLockConfig, bLockData, oUID);
        }

        /// <summary>
        /// 将卡格式化为FDXB协议.
        /// </summary>
        public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            // Unaddressed form with FLAG_UID clear.
            return FormatFDXB(oIsoData, bLockConfig, bLockData, null);
        }

        /// <summary>
        /// 将卡格式化为FDXB协议.
        /// </summary>
        public bool FormatFDXB(byte[] oFDX, int nIndex, bool bLockConfig, bool bLockData)
        {
            // Unaddressed form with FLAG_UID clear.
            return FormatFDXB(oFDX, nIndex, bLockConfig, bLockData, null);
        }

        /// <summary>
        /// 使用nIndex指向的数据将卡格式化为FDXB协议。
        /// </summary>
        public bool FormatFDXB(byte[] oFDX, int nIndex, bool bLockConfig, bool bLockData, byte[] oUID)
        {
            byte[] data = new byte[16];

            // All four blocks are written before any read. Verification then compares 16 bytes, so
            // a partial write is reported as DeviceException.ERRCODE_LF_UNKNOWN only after the
            // write sequence succeeds.
            if (!(WriteBlock(0, oFDX, nIndex, oUID)
                && WriteBlock(1, oFDX, nIndex + 4, oUID)
                && WriteBlock(2, oFDX, nIndex + 8, oUID))
                || !WriteBlock(3, oFDX, nIndex + 12, oUID))
            {
                return false;
            }

            // Reads blocks 0–3 back into data; block 3 is read only when blocks 0–2 succeeded.
            if (!(ReadBlock(0, data, 0, oUID)
                && ReadBlock(1, data, 4, oUID)
                && ReadBlock(2, data, 8, oUID))
                || !ReadBlock(3, data, 12, oUID))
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
            // Only a verified image reaches ConfigFDXB, addressed to the same oUID.
            return ConfigFDXB(bLockConfig, bLockData, oUID);
        }

        /// <summary>
        /// 使用nIndex指向的数据将卡格式化为FDXB协议。
        /// </summary>
        public bool FormatFDXBInReady(ISO11784 oIsoData, bool bLock)
        {
            // Builds the image and sends it through the one-command FormatFDXBInReady, which has
            // no UID form and no read-back.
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
            // Unaddressed form with FLAG_UID clear.
            return CheckFDXB(oIsoData, bConfig, null);
        }

        /// <summary>
        /// 检查卡片内容是否一致
        /// </summary>
        /// <param name="oIsoData">数值和ftxb中的一致</param>
        /// <param name="bConfig">配置块是否需要检查</param>
        /// <param name="oUID">要检查的卡 UID</param>
        public bool CheckFDXB(ISO11784 oIsoData, bool bConfig,byte[] oUID)
        {
            byte[] fdx = Assistant.ToBytes(oIsoData.CreateFDXB(), 0, 16, true);
            byte[] check = new byte[16];

            // The grouping gives false if any of blocks 0–3 cannot be read.
            if (!(ReadBlock(0, check, 0, oUID)
                && ReadBlock(1, check, 4, oUID)
                && ReadBlock(2, check, 8, oUID))
                || !ReadBlock(3, check, 12, oUID))
            {
                return false;
            }

            // A data mismatch sets ERRCODE_LF_UNKNOWN before the configuration block is read.
            if (!Assistant.IsEqual(check, 0, fdx, 0, 16))
            {
                m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
                return false;
            }

            if (bConfig)
            {
                byte[] data = new byte[4];

                if (!ReadBlock(255, data, 0, oUID))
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
        public bool FuseFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData, byte[] oUID)
        {
            // Checks the data blocks only; ConfigFDXB below rewrites the configuration byte when
            // it differs.
            if (!CheckFDXB(oIsoData, false, oUID))
                return false;

            return ConfigFDXB(bLockConfig, bLockData, oUID);
        }

        /// <summary>
        /// 在确认oIsoData的数据和卡中一致时锁住卡
        /// </summary>
        public bool FuseFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
        {
            // Unaddressed form with FLAG_UID clear.
            return FuseFDXB(oIsoData, bLockConfig, bLockData, null);
        }

    }
}
