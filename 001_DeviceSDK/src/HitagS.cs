using System;
using DeviceSDK.Miscellaneous;


namespace DeviceSDK
{
	/// <summary>
	/// Summary description for HitagS.
	/// </summary>
	public class HitagS : TTFTag
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="oReader"></param>
		public HitagS(Device oReader) : base(oReader) {}

		//FDXB格式
		//numeric_id (38 bit)
		//country_code (10 bit)
		//national_code (11 bit)
		//data_block (1 bit)
		//animal_application (1 bit)
		//reserved (2 bit)
		//crc (16 bit)
		//= 64 bit

		//FDXM格式
		//bALERT (2 bit)
		//physical_id (3 bit)
		//ID_type (1 bit)
		//customer_id (7 bit)
		//key_index (8 bit)
		//signature (79 bit)
		//dependability_bit (1 bit)
		//cont_check (7 bit)
		//= total 109 bit
		
		/// <summary>
		/// TAG类型
		/// </summary>
		protected const byte ICC_TYPE_HTS = 0xE1;

		#region Commands types
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_ACTIVE		= 0;
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_AUTH		= 1;
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_READPAGE	= 2;
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_WRITEPAGE	= 3;
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_DEACTIVE	= 4;
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_READBLOCK	= 5;
		/// <summary>
		/// 
		/// </summary>
		protected const byte INS_HTS_WRITEBLOCK	= 6;
		#endregion

		#region Constants
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_CODEMASK	= 0x7C;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_PLAIN	= 0x00;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_AUTH	= 0x80;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_MC		= 0x00;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_BC		= 0x40;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_4K		= 0x00;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_8K		= 0x10;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_2K		= 0x20;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_PIGEON2K = 0x30;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_RTF	= 0x00;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_TTF64	= 0x04;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_TTF128	= 0x08;
		/// <summary>
		/// hts config pages code
		/// </summary>
		public const byte HTS_CONFIG_TTF32	= 0x0C;
		
		/// <summary>
		/// hts config pages lock mask
		/// </summary>
		public const byte HTS_CONFIG_LOCK	= 0x02;
		/// <summary>
		/// hts config pages lkp mask
		/// </summary>
		public const byte HTS_CONFIG_LKP	= 0x01;

		/// <summary>
		/// hts fuse pages 4,5 mask
		/// </summary>
		public const byte HTS_FUSE_P4_5	    = 0x80;
		/// <summary>
		/// hts fuse pages 6,7 mask
		/// </summary>
		public const byte HTS_FUSE_P6_7	    = 0x40;
		/// <summary>
		/// hts fuse pages 8-11 mask
		/// </summary>
		public const byte HTS_FUSE_P8_11	= 0x20;
		/// <summary>
		/// hts fuse pages 12-15 mask
		/// </summary>
		public const byte HTS_FUSE_P12_15	= 0x10;
		/// <summary>
		/// hts fuse pages 16-23 mask
		/// </summary>
		public const byte HTS_FUSE_P16_23	= 0x08;
		/// <summary>
		/// hts fuse pages 24-31 mask
		/// </summary>
		public const byte HTS_FUSE_P24_31	= 0x04;
		/// <summary>
		/// hts fuse pages 32-47 mask
		/// </summary>
		public const byte HTS_FUSE_P32_47	= 0x02;
		/// <summary>
		/// hts fuse pages 48-63 mask
		/// </summary>
		public const byte HTS_FUSE_P48_63	= 0x01;
		#endregion

		//define the property
		/// <summary>
		/// 保存读到的UID
		/// </summary>
		protected byte[] m_uid = null;
		/// <summary>
		/// 返回读到的UID
		/// </summary>
		public byte[] UID { get { return m_uid; } }

		/// <summary>
		/// 返回UID的16进制字符串
		/// </summary>
		public string UIDString 
		{
			get 
			{ 
				// Null until Active succeeds. The text lists the UID bytes in reverse array order,
				// so m_uid {0x01,0x02,0x03,0x04} gives "04030201".
				if (m_uid == null) return null;
				else return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}",m_uid[3],m_uid[2],m_uid[1],m_uid[0]); 
			}
		}

		/// <summary>
		/// 激活TAG
		/// </summary>
		/// <returns>成功返回true</returns>
		public bool Active()
		{
			byte[] nConfigs;
			// The configuration bytes are discarded; only the success flag and the stored UID
			// remain.
			return Active(out nConfigs);
		}
		/// <summary>
		/// 激活TAG并返回该TAG的配置数据
		/// </summary>
		/// <param name="nSlot">天线号，0表示缺省</param>
		/// <param name="nConfigs"></param>
		/// <returns>成功返回true</returns>
		public bool Active(byte nSlot, out byte[] nConfigs)
		{
			// Clearing the UID first means a failed or throwing activation leaves no UID from an
			// earlier tag for Auth or UIDString to pick up.
			m_uid = null;
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 3);
			//set the command params
			oCmd.Params[0] = nSlot;	//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;	//type = 0xE1,
			oCmd.Params[2] = INS_HTS_ACTIVE;

			//send command
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				// A device-reported error gives false, with the code kept in m_iErrorCode. A reply
				// too short to parse throws DeviceException 529 instead. The read methods below
				// follow the same split; the write methods check only the error code.
				m_iErrorCode = oResp.ErrorCode;
				nConfigs = null;
				return false;
			}
			// The reply carries 4 UID bytes followed by 4 configuration bytes, and any further
			// bytes are ignored.
			if (oResp.ParamsLen < 8)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);	
		
			m_uid = new byte[4];
			System.Array.Copy(oResp.Params,	0,	m_uid,	0,	4);
			nConfigs = new byte[4];
			System.Array.Copy(oResp.Params,	4,	nConfigs,	0,	4);
			return true;
		}

		/// <summary>
		/// 激活TAG并返回该TAG的配置数据
		/// </summary>
		/// <param name="nConfigs"></param>
		/// <returns>成功返回true</returns>
		public bool Active(out byte[] nConfigs)
		{
			return Active(0, out nConfigs);
		}

		/// <summary>
		/// 认证操，
		/// </summary>
		/// <param name="key">6 byte</param>
		/// <returns></returns>
		public byte[] Auth(byte[] key)
		{
			return Auth(0, key);
		}
		/// <summary>
		/// 认证操作
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="key">认证密钥</param>
		/// <returns>认证成功将返回挑战应答码，失败时返回null</returns>
		public byte[] Auth(byte nSlot, byte[] key)
		{
			// Needs a prior successful Active, because the UID sent is the one Active stored.
			// m_uid is indexed directly, so a null UID throws NullReferenceException. key must
			// hold at least 6 bytes, and only the first 6 are sent.
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 16);
			oCmd.Params[0] = nSlot;		//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;		//type = 0xE1,
			oCmd.Params[2] = INS_HTS_AUTH;
			oCmd.Params[3] = m_uid[0];		//spec uid
			oCmd.Params[4] = m_uid[1];		//spec uid
			oCmd.Params[5] = m_uid[2];		//spec uid
			oCmd.Params[6] = m_uid[3];		//spec uid
			oCmd.Params[7] = key[0];		//key
			oCmd.Params[8] = key[1];		//key
			oCmd.Params[9] = key[2];		//key
			oCmd.Params[10] = key[3];		//key
			oCmd.Params[11] = key[4];		//key
			oCmd.Params[12] = key[5];		//key

			//pass the command to the device and execute
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				m_iErrorCode = oResp.ErrorCode;
				return null;
			}
			if (oResp.ParamsLen < 4)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);	

			// Only the first 4 reply bytes are returned.
			byte[] data = new byte[4];
			data[0] = oResp.Params[0];
			data[1] = oResp.Params[1];
			data[2] = oResp.Params[2];
			data[3] = oResp.Params[3];
			return data;
		}

		/// <summary>
		/// 读取指定的page
		/// </summary>
		/// <param name="nSlot">天线号，0为缺省</param>
		/// <param name="nPage">page编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool ReadPage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
		{
			// A page is 4 bytes. DataBuff needs room for 4 bytes from nIndex, or Array.Copy throws
			// after the tag has already been read.
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 4);
			//set the command params
			oCmd.Params[0] = nSlot;		//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;		//type = 0xE1,
			oCmd.Params[2] = INS_HTS_READPAGE;
			oCmd.Params[3] = nPage;

			//send command
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				m_iErrorCode = oResp.ErrorCode;
				return false;
			}
			if (oResp.ParamsLen < 4)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);	
		
			System.Array.Copy(oResp.Params,	0,	DataBuff,	nIndex,		4);

			return true;
		}
		/// <summary>
		/// 读取指定的page
		/// </summary>
		/// <param name="nPage">page编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool ReadPage(byte nPage, byte[] DataBuff, int nIndex)
		{
			return ReadPage(0, nPage, DataBuff, nIndex);
		}

		/// <summary>
		/// 写指定的page
		/// </summary>
		/// <param name="nSlot">天线号，0为缺省</param>
		/// <param name="nPage">page编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool WritePage(byte nSlot, byte nPage, byte[] DataBuff, int nIndex)
		{
			// The parameters are the 4 header bytes followed by the 4 data bytes taken from
			// DataBuff at nIndex. Nothing is read back here, so true means only that the device
			// reported no error.
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 8);
			//set the command params
			oCmd.Params[0] = nSlot;		//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;		//type = 0xE1,
			oCmd.Params[2] = INS_HTS_WRITEPAGE;
			oCmd.Params[3] = nPage;
			System.Array.Copy(DataBuff,	nIndex,		oCmd.Params,	4,	4);

			//send command
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				m_iErrorCode = oResp.ErrorCode;
				return false;
			}
			return true;
		}
		/// <summary>
		/// 写指定的page
		/// </summary>
		/// <param name="nPage">page编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool WritePage(byte nPage, byte[] DataBuff, int nIndex)
		{
			return WritePage(0, nPage, DataBuff, nIndex);
		}

		/// <summary>
		/// 读取指定的block
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="nBlock">block编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool ReadBlock(byte nSlot, byte nBlock, byte[] DataBuff, int nIndex)
		{
			// A block is 16 bytes, four pages' worth. DataBuff needs 16 bytes of room from nIndex.
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 4);
			//set the command params
			oCmd.Params[0] = nSlot;		//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;		//type = 0xE1,
			oCmd.Params[2] = INS_HTS_READBLOCK;
			oCmd.Params[3] =nBlock;

			//send command
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				m_iErrorCode = oResp.ErrorCode;
				return false;
			}
			if (oResp.ParamsLen < 16)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);	
		
			System.Array.Copy(oResp.Params,	0,	DataBuff,	nIndex,		16);

			return true;
		}
		/// <summary>
		/// 读取指定的block
		/// </summary>
		/// <param name="nBlock">block编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool ReadBlock(byte nBlock, byte[] DataBuff, int nIndex)
		{
			return ReadBlock(0, nBlock, DataBuff, nIndex);
		}
		/// <summary>
		/// 写指定的block
		/// </summary>
		/// <param name="nSlot">天线号，0为缺省</param>
		/// <param name="nBlock">page编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool WriteBlock(byte nSlot, byte nBlock, byte[] DataBuff, int nIndex)
		{
			// Sends 4 header bytes plus 16 data bytes from DataBuff at nIndex, with no read-back.
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 20);
			//set the command params
			oCmd.Params[0] = nSlot;		//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;		//type = 0xE1,
			oCmd.Params[2] = INS_HTS_WRITEBLOCK;
			oCmd.Params[3] = nBlock;
			System.Array.Copy(DataBuff,	nIndex,		oCmd.Params,	4,	16);

			//send command
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				m_iErrorCode = oResp.ErrorCode;
				return false;
			}
			return true;
		}
		/// <summary>
		/// 写指定的block
		/// </summary>
		/// <param name="nBlock">block编号</param>
		/// <param name="DataBuff">数据缓冲</param>
		/// <param name="nIndex">缓冲偏移量</param>
		public bool WriteBlock(byte nBlock, byte[] DataBuff, int nIndex)
		{
			return WriteBlock(0, nBlock, DataBuff, nIndex);
		}

		/// <summary>
		/// 去激活所有射频区内与指定slot相应的
		/// microchip_type为ISO15693_MC_HITAG_S的TAG
		/// </summary>
		/// <returns></returns>
		public bool Deactive()
		{
			// Always addresses slot 0; this method has no slot overload.
			Command oCmd = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 3);
			//set the command params
			oCmd.Params[0] = 0;		//slot no = 0
			oCmd.Params[1] = ICC_TYPE_HTS;		//type = 0xE1,
			oCmd.Params[2] = INS_HTS_DEACTIVE;
			
			Response oResp = m_oDevice.ExecuteCmd(oCmd);
			//check result
			if (oResp.ErrorCode != 0)
			{
				m_iErrorCode = oResp.ErrorCode;
				return false;
			}
			return true;
		}

		/// <summary>
		/// 烧掉handler设置的数据(fuse),需要区读写时先要调用setparams和auth函数
		/// </summary>
		/// <param name="bMask">FUSE屏蔽位(默认HTS_FUSE_P4_5时为使4、5页数据不可改写)</param>
		/// <returns></returns>
		public bool FuseData(byte bMask)
		{
			return FuseData(0, bMask);
		}

		/// <summary>
		/// 烧掉handler设置的数据(fuse),需要区读写时先要调用setparams和auth函数
		/// </summary>
		/// <param name="nSlot">天线号，0为缺省</param>
		/// <param name="bMask">FUSE屏蔽位(默认HTS_FUSE_P4_5时为使4、5页数据不可改写)</param>
		/// <returns></returns>
		public bool FuseData(byte nSlot, byte bMask)
		{
			//读取设置页
			byte[] WriteBuff = new byte[4];
			// Read-modify-write of page 1. The mask is ORed into byte 2, so fuse bits already set
			// stay set and none can be cleared here. Bytes 0, 1 and 3 are written back as read,
			// which keeps the configuration byte that WriteConfig maintains. No read-back follows.
			if (!ReadPage(nSlot, 1, WriteBuff, 0)) return false;

			//计算FUSE并写入
			WriteBuff[2] |= bMask;
			return WritePage(nSlot, 1, WriteBuff, 0);
		}

		/// <summary>
		/// 执行handler设置的配置锁定,需要区读写时先要调用setparams和auth函数
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="bytConfig">配置值</param>
		public bool WriteConfig(byte nSlot, byte bytConfig)
		{
			// Page 1 byte 1 holds the configuration. The other three bytes are rewritten exactly
			// as read, so the fuse byte is kept.
			byte[] pageData = new byte[4];
			if (!ReadPage(nSlot, 1, pageData, 0))
			{
				return false;
			}
			
			//当前值编码与预期一致,则返回真
			if (pageData[1] == bytConfig) return true;
			// A matching value counts as success, including the same code with the lock bit 0x02
			// added. For bytConfig 0x48, a stored 0x4A returns true with no write.
			if (pageData[1] == (bytConfig|0x02)) return true;

			//若配置已经锁定但编码(除锁定位)不一致,则返回假
			if (0x02 == (pageData[1] & 0x02))
			{
				// The lock bit is set but the code differs, so no write is tried. For example, a
				// stored 0x0A against a requested 0x48 ends here. 768 marks a mismatch throughout
				// this class.
				m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
				return false;
			}
			
			//改写配置页并可能锁定
			pageData[1] = bytConfig;
			// Bits outside bytConfig, such as LKP 0x01, are replaced by whatever bytConfig holds.
			// If bytConfig carries the lock bit, this single write sets the code and the lock bit
			// together.
			if (!WritePage(nSlot, 1, pageData, 0)) 
				return false ;//写失败则返回

			//读回配置页并判断写入是否正确
			if (!ReadPage(nSlot, 1, pageData, 0)) return false;
			// The read-back must match exactly, lock bit included.
			if (pageData[1] == bytConfig) return true;
			else 
			{
				m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
				return false;
			}	
		}
		/// <summary>
		/// 执行handler设置的配置锁定,需要区读写时先要调用setparams和auth函数
		/// </summary>
		/// <param name="bytConfig">配置值</param>
		public bool WriteConfig(byte bytConfig)
		{
			return WriteConfig(0, bytConfig);
		}

		/// <summary>
		/// 把防疫编码设置到TAG中但不锁定
		/// </summary>
		/// <param name="oIsoData"></param>
		/// <returns></returns>
		public bool ChangeFDXB(ISO11784 oIsoData)
		{
			return ChangeFDXB(0, oIsoData);
		}

		/// <summary>
		/// 把防疫编码设置到TAG中但不锁定
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="oIsoData">防疫数据</param>
		/// <returns></returns>
		public bool ChangeFDXB(byte nSlot, ISO11784 oIsoData)
		{
			// Builds the expected 16 bytes for block 1. The write is skipped when the block
			// already matches, so a tag that already holds this code succeeds without being
			// written.
			byte[] pageData = Assistant.ToBytes(oIsoData.CreateFDXB(),0,16,false);
			//预期值
			byte[] readBuff = new byte[16];

			if (!ReadBlock(nSlot,1,readBuff,0)) return false;
			//与预期值不一致之处,则写
			if (!Assistant.IsEqual(readBuff,0,pageData,0,16)) 
			{
				if (!WriteBlock(nSlot,1,pageData,0)) return false;
				// Re-reads so the final comparison checks what the tag stored, not what was sent.
				if (!ReadBlock(nSlot,1,readBuff,0)) return false;
			}		
			//若仍然不等则返回假
			if (!Assistant.IsEqual(readBuff,0,pageData,0,16))
			{
				// Reached when the block still differs after the write.
				m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
				return false;
			}		

			return true;
		}

		//把防盗编码设置到TAG中
		/// <summary>
		/// 把防盗编码设置到TAG中
		/// </summary>
		/// <param name="oFDXMData">防盗数据</param>
		/// <param name="keyIndex">加密密钥索引</param>
		/// <param name="key">加密密钥</param>
		/// <returns></returns>
		public bool ChangeFDXM(FDXM oFDXMData,byte keyIndex,byte[] key)
		{
			return ChangeFDXM(0,oFDXMData,keyIndex,key);
		}
		/// <summary>
		/// 把防盗编码设置到TAG中
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="oFDXMData">防盗数据</param>
		/// <param name="keyIndex">加密密钥索引</param>
		/// <param name="key">加密密钥</param>
		/// <returns></returns>
		public bool ChangeFDXM(byte nSlot, FDXM oFDXMData,byte keyIndex,byte[] key)
		{
			// Same write-if-different and read-back flow as ChangeFDXB, with block 1 built by
			// CreateFDXM from the key index and key.
			byte[] pageData = Assistant.ToBytes(oFDXMData.CreateFDXM(keyIndex, key),0,16,false);
			//预期值
			byte[] readBuff = new byte[16];

			if (!ReadBlock(nSlot,1,readBuff,0)) return false;
			//与预期值不一致之处,则写
			if (!Assistant.IsEqual(readBuff,0,pageData,0,16))
			{
				if (!WriteBlock(nSlot,1,pageData,0)) return false;
				if (!ReadBlock(nSlot,1,readBuff,0)) return false;
			}		
			//若仍然不等则返回假
			if (!Assistant.IsEqual(readBuff,0,pageData,0,16))
			{
				m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
				return false;
			}		

			return true;
		}

		/// <summary>
		/// 检查防疫编码
		/// </summary>
		/// <param name="oIsoData">防疫数据</param>
		/// <param name="bConfig">是否同时检查配置</param>
		/// <returns></returns>
		public bool CheckFDXB(ISO11784 oIsoData, bool bConfig)
		{
			return CheckFDXB(0, oIsoData, bConfig) ;
		}
		/// <summary>
		/// 检查防疫编码
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="oIsoData">防疫数据</param>
		/// <param name="bConfig">是否同时检查配置</param>
		/// <returns></returns>
		public bool CheckFDXB(byte nSlot, ISO11784 oIsoData, bool bConfig)
		{
			// Compares block 1 with the expected 16 bytes and sets 768 on a mismatch.
			byte[] pageData = Assistant.ToBytes(oIsoData.CreateFDXB(),0,16,false);
			//预期值
			byte[] readBuff = new byte[16];
			if (!ReadBlock(nSlot,1,readBuff,0)) return false;

			//与预期值比较,若不等则返回假
			if (!Assistant.IsEqual(readBuff,0,pageData,0,16))
			{
				m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
				return false;
			}

			//检查页面0，1，2
			if (bConfig)
			{
				// Only page 1 is read; its byte 1 is the configuration byte.
				readBuff = new byte[4];
				if (!ReadPage(nSlot,1,readBuff,0)) return false;
				// Mask 0x7C drops the AUTH bit 0x80 and the LOCK and LKP bits, so locked and
				// unlocked tags pass alike. 0x48 is HTS_CONFIG_BC | HTS_CONFIG_TTF128, the value
				// ConfigFDXB writes. A failure here leaves m_iErrorCode unchanged.
				if ((readBuff[1] & 0x7C) != 0x48) return false;
			}
			return true;
		}

		/// <summary>
		/// 检查防盗编码
		/// </summary>
		/// <param name="oFDXMData">防盗数据</param>
		/// <param name="bConfig">是否同时检查配置</param>
		/// <param name="keyIndex">加密密钥索引</param>
		/// <param name="key">加密密钥</param>
		/// <returns></returns>
		public bool CheckFDXM(FDXM oFDXMData, bool bConfig, byte keyIndex, byte[] key)
		{
			return CheckFDXM(0,oFDXMData,bConfig,keyIndex,key);
		}
		/// <summary>
		/// 检查防盗编码
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="oFDXMData">防盗数据</param>
		/// <param name="bConfig">是否同时检查配置</param>
		/// <param name="keyIndex">加密密钥索引</param>
		/// <param name="key">加密密钥</param>
		/// <returns></returns>
		public bool CheckFDXM(byte nSlot, FDXM oFDXMData, bool bConfig, byte keyIndex, byte[] key)
		{
			// Same flow as CheckFDXB, with the expected block built by CreateFDXM.
			byte[] pageData = Assistant.ToBytes(oFDXMData.CreateFDXM(keyIndex,key),0,16,false);
			//预期值
			byte[] readBuff = new byte[16];
			if (!ReadBlock(nSlot,1,readBuff,0)) return false;
			if (!Assistant.IsEqual(readBuff,0,pageData,0,16))
			{
				m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
				return false;
			} 

			//检查页面0，1，2
			if (bConfig)
			{
				readBuff = new byte[4];
				if (!ReadPage(nSlot,1,readBuff,0)) return false;
				// 8 is HTS_CONFIG_MC | HTS_CONFIG_TTF128, the value ConfigFDXM writes. As in
				// CheckFDXB, the lock and AUTH bits are masked out and m_iErrorCode is left
				// unchanged on failure.
				if ((readBuff[1] & 0x7C) != 8) return false;
			}
			return true;
		}
	
		/// <summary>
		/// 对已写入防盗或防疫编码的TAG进行配置
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="bLockConfig">是否锁定配置</param>
		/// <param name="bLockData">是否烧熔数据，以阻止下次写入</param>
		/// <returns></returns>
		public bool ConfigFDXM(byte nSlot, bool bLockConfig, bool bLockData)
		{
			//配置内容
			byte config;

			//配置bank2
			if (bLockConfig) config = HTS_CONFIG_MC | HTS_CONFIG_TTF128 | HTS_CONFIG_LOCK; //128 bits, lock
			else config = HTS_CONFIG_MC | HTS_CONFIG_TTF128; //128 bits, unlock
			
			// The config byte is 0x08, or 0x0A with the lock bit. The configuration is written
			// before any fusing, so a rejected configuration stops the method before anything is
			// fused.
			if (!WriteConfig(nSlot, config)) return false;
			// Fusing pages 4 to 7 (mask 0xC0) goes through FuseData, which ORs into the existing
			// fuse bits.
			if (bLockData)
			{
				//数据烧熔
				return FuseData(nSlot, HTS_FUSE_P4_5|HTS_FUSE_P6_7);
			}
			else return true;
		}
		public bool ConfigFDXM( bool bLockConfig, bool bLockData)
		{
			return ConfigFDXM(0, bLockConfig, bLockData);
		}

		/// <summary>
		/// 对已写入防盗或防疫编码的TAG进行配置
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="bLockConfig">是否锁定配置</param>
		/// <param name="bLockData">是否烧熔数据，以阻止下次写入</param>
		/// <returns></returns>
		public bool ConfigFDXB(byte nSlot, bool bLockConfig, bool bLockData)
		{
			//配置内容
			byte config;

			//配置bank2
			if (bLockConfig) config =  HTS_CONFIG_BC | HTS_CONFIG_TTF128 | HTS_CONFIG_LOCK; //128 bits, lock
			else config = HTS_CONFIG_BC | HTS_CONFIG_TTF128; //128 bits, unlock

			// The config byte is 0x48, or 0x4A with the lock bit. The order matches ConfigFDXM:
			// configure first, then fuse pages 4 to 7.
			if (!WriteConfig(nSlot, config)) return false;
			if (bLockData)
			{
				//数据烧熔
				return FuseData(nSlot, HTS_FUSE_P4_5|HTS_FUSE_P6_7);
			}
			else return true;
		}
		public bool ConfigFDXB( bool bLockConfig, bool bLockData)
		{
			return ConfigFDXB(0, bLockConfig, bLockData);
		}

		/// <summary>
		/// 对已写入编码的TAG进行锁定操作
		/// </summary>
		/// <param name="oIsoData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FuseFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
		{
			return FuseFDXB(0,oIsoData,bLockConfig,bLockData);
		}

		/// <summary>
		/// 对已写入编码的TAG进行锁定操作
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oIsoData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FuseFDXB(byte nSlot, ISO11784 oIsoData, bool bLockConfig, bool bLockData)
		{
			//检查FDXB，不检查配置数据
			if (!CheckFDXB(nSlot,oIsoData,false)) return false;
			
			// The code is verified before configuring, so a tag holding different data is never
			// configured or fused. The configuration is not checked because ConfigFDXB rewrites
			// it.
			return ConfigFDXB(nSlot, bLockConfig, bLockData);
		}
		/// <summary>
		/// 对已写入编码的TAG进行锁定操作
		/// </summary>
		/// <param name="oFDXMData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <param name="keyIndex"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool FuseFDXM(FDXM oFDXMData, bool bLockConfig, bool bLockData, byte keyIndex,	byte[] key)
		{
			return FuseFDXM(0,oFDXMData,bLockConfig,bLockData,keyIndex,key);
		}
		/// <summary>
		/// 对已写入编码的TAG进行锁定操作
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oFDXMData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <param name="keyIndex"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool FuseFDXM(byte nSlot, FDXM oFDXMData, bool bLockConfig, bool bLockData, byte keyIndex, byte[] key)
		{
			//检查FDXM，不检查配置数据
			if (!CheckFDXM(nSlot,oFDXMData,false,keyIndex,key)) return false;
			
			// Verifies the FDXM block first, then configures and optionally fuses, as FuseFDXB
			// does.
			return ConfigFDXM(nSlot, bLockConfig, bLockData);
		}

		/// <summary>
		/// 防疫码格式化
		/// </summary>
		/// <param name="oIsoData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FormatFDXB(ISO11784 oIsoData, bool bLockConfig, bool bLockData)
		{
			return FormatFDXB(0,oIsoData,bLockConfig,bLockData);
		}

		/// <summary>
		/// 防疫码格式化
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oIsoData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FormatFDXB(byte nSlot, ISO11784 oIsoData, bool bLockConfig, bool bLockData)
		{
			//改写编码
			if (!ChangeFDXB(nSlot, oIsoData)) return false;
			// ConfigFDXB runs only after ChangeFDXB has verified block 1 by read-back.
			return ConfigFDXB(nSlot, bLockConfig, bLockData);
		}

		/// <summary>
		/// 防盗码格式化
		/// </summary>
		/// <param name="oFDXMData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <param name="keyIndex"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool FormatFDXM(FDXM oFDXMData, bool bLockConfig, bool bLockData, byte keyIndex, byte[] key)
		{
			return FormatFDXM(0,oFDXMData,bLockConfig,bLockData,keyIndex,key);
		}
		/// <summary>
		/// 防盗码格式化
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oFDXMData"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <param name="keyIndex"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool FormatFDXM(byte nSlot, FDXM oFDXMData, bool bLockConfig, bool bLockData, byte keyIndex, byte[] key)
		{
			//改写编码
			if (!ChangeFDXM(nSlot, oFDXMData,keyIndex,key)) return false;
			// ConfigFDXM runs only after ChangeFDXM has verified block 1 by read-back.
			return ConfigFDXM(nSlot, bLockConfig, bLockData);
		}

		/// <summary>
		/// 把ID64编码设置到TAG中，但不锁定
		/// </summary>
		/// <param name="oId64"></param>
		/// <returns></returns>
		public bool ChangeId64(ID64 oId64)
		{
			return ChangeId64(0,oId64);
		}

		/// <summary>
		/// 把ID64编码设置到TAG中，但不锁定
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="oId64">ID64编码数据</param>
		/// <returns></returns>
		public bool ChangeId64(byte nSlot, ID64 oId64)
		{
			// The code occupies pages 4 and 5 only, the same pages ConfigId64 and ConfigPigeon
			// fuse with HTS_FUSE_P4_5.
			byte[] pageData = Assistant.ToBytes(oId64.CreateFDX(),0,8,true);
			//预期值
			byte[] readBuff = new byte[8];

			// Both pages are read before any write so that each can be compared on its own.
			if (!ReadPage(nSlot,4,readBuff,0) || !ReadPage(nSlot,5,readBuff,4)) return false;
			//与预期值不一致之处,则写
			if (!Assistant.IsEqual(readBuff,0,pageData,0,4)) 
			{
				// Each page is written and verified separately, so only a differing page is
				// written. If page 5 fails, page 4 may already hold the new value.
				if (!WritePage(nSlot,4,pageData,0)) 
					return false;
				if (!ReadPage(nSlot,4,readBuff,0))
					return false;
				if (!Assistant.IsEqual(readBuff,0,pageData,0,4))
				{
					m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
					return false;
				}
			}
			if (!Assistant.IsEqual(readBuff,4,pageData,4,4)) 
			{
				if (!WritePage(nSlot,5,pageData,4)) 
					return false;
				if (!ReadPage(nSlot,5,readBuff,4)) 
					return false;
				if (!Assistant.IsEqual(readBuff,4,pageData,4,4))
				{
					m_iErrorCode = DeviceException.ERRCODE_LF_UNKNOWN;
					return false;
				}
			}	
			return true;
		}

		/// <summary>
		/// 检查ID64数据
		/// </summary>
		/// <param name="oId64"></param>
		/// <returns></returns>
		public bool CheckId64(ID64 oId64)
		{
			return CheckId64(0,oId64);
		}

		/// <summary>
		/// 检查ID64数据
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="oId64"></param>
		/// <returns></returns>
		public bool CheckId64(byte nSlot, ID64 oId64)
		{
			byte[] pageData = Assistant.ToBytes(oId64.CreateFDX(),0,8,true);
			//预期值
			byte[] readBuff = new byte[8];

			// Unlike CheckFDXB, a mismatch returns false without setting m_iErrorCode.
			if (!ReadPage(nSlot,4,readBuff,0) || !ReadPage(nSlot,5,readBuff,4)) 
				return false;
			//与预期值比较
			return Assistant.IsEqual(readBuff,0,pageData,0,8);
		}

		/// <summary>
		/// 对已写入ID64编码的TAG进行配置
		/// </summary>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool ConfigId64(bool bLockConfig, bool bLockData)
		{
			return ConfigId64(0,bLockConfig,bLockData);
		}

		/// <summary>
		/// 对已写入ID64编码的TAG进行配置
		/// </summary>
		/// <param name="nSlot">天线号</param>
		/// <param name="bLockConfig">是否锁定配置</param>
		/// <param name="bLockData">是否烧熔数据</param>
		/// <returns></returns>
		public bool ConfigId64(byte nSlot, bool bLockConfig, bool bLockData)
		{
			//配置内容
			byte config;

			//配置bank2
			if (bLockConfig) config = HTS_CONFIG_2K | HTS_CONFIG_TTF64 | HTS_CONFIG_LOCK; //64 bits, lock
			else config = HTS_CONFIG_2K | HTS_CONFIG_TTF64; //64 bits, unlock

			// The config byte is 0x24, or 0x26 with the lock bit. Only pages 4 and 5 are fused,
			// since the code spans 8 bytes.
			if (!WriteConfig(nSlot, config))
				return false;

			if (bLockData)
			{
				//数据烧熔,对程序有影响
				return FuseData(nSlot, HTS_FUSE_P4_5);
			}

			return true;
		}
		
		/// <summary>
		/// 对已写入ID64编码的TAG进行锁定操作
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FuseId64(ID64 oCode, bool bLockConfig, bool bLockData)
		{
			return FuseId64(0,oCode,bLockConfig,bLockData);
		}

		/// <summary>
		/// 对已写入ID64编码的TAG进行锁定操作
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FuseId64(byte nSlot, ID64 oCode, bool bLockConfig, bool bLockData)
		{
			//先检查编码
			if (!CheckId64(nSlot,oCode)) return false ;
			
			// Verifies pages 4 and 5 before configuring, so a tag holding a different code is left
			// untouched.
			return ConfigId64(nSlot,bLockConfig,bLockData);
		}

		/// <summary>
		/// ID64码格式化
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FormatId64(ID64 oCode, bool bLockConfig, bool bLockData)
		{
			return FormatId64(0,oCode,bLockConfig,bLockData);
		}

		/// <summary>
		/// ID64码格式化
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FormatId64(byte nSlot, ID64 oCode, bool bLockConfig, bool bLockData)
		{
			//改写编码
			if (!ChangeId64(nSlot,oCode)) return false;
			// Configures only after ChangeId64 has verified both pages.
			return ConfigId64(nSlot,bLockConfig,bLockData);
		}

		/// <summary>
		/// 对已写入Pigeon编码进行配置
		/// </summary>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool ConfigPigeon(bool bLockConfig, bool bLockData)
		{
			return ConfigPigeon(0,bLockConfig,bLockData);
		}

		/// <summary>
		/// 对已写入Pigeon编码进行配置
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool ConfigPigeon(byte nSlot, bool bLockConfig, bool bLockData)
		{
			//配置内容
			byte bytConfig;

			//配置
			if (bLockConfig) bytConfig = HTS_CONFIG_PIGEON2K | HTS_CONFIG_TTF64 | HTS_CONFIG_LOCK;	//2048 bits, lock
			else bytConfig = HTS_CONFIG_PIGEON2K | HTS_CONFIG_TTF64;	//2048 bits, unlock

			// The config byte is 0x34, or 0x36 with the lock bit. The code sits in the same two
			// pages as ID64, so only HTS_FUSE_P4_5 is fused.
			if (!WriteConfig(nSlot, bytConfig))
				return false;

			if (bLockData)	
			{
				//数据烧熔
				return FuseData(nSlot, HTS_FUSE_P4_5);
			}

			return true;
		}
		
		/// <summary>
		/// 对已写入Pigeon编码的TAG进行锁定操作
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FusePigeon(ID64 oCode, bool bLockConfig, bool bLockData)
		{
			return FusePigeon(0,oCode,bLockConfig,bLockData);
		}

		/// <summary>
		/// 对已写入Pigeon编码的TAG进行锁定操作
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FusePigeon(byte nSlot, ID64 oCode, bool bLockConfig, bool bLockData)
		{
			//先检查编码
			if (!CheckId64(nSlot,oCode)) 
				return false;
			
			// The pigeon code is passed as ID64 and checked in pages 4 and 5 by CheckId64.
			return ConfigPigeon(nSlot, bLockConfig, bLockData);
		}

		/// <summary>
		/// Pigeon码格式化
		/// </summary>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FormatPigeon(ID64 oCode, bool bLockConfig, bool bLockData)
		{
			return FormatPigeon(0,oCode,bLockConfig,bLockData);
		}

		/// <summary>
		/// Pigeon码格式化
		/// </summary>
		/// <param name="nSlot"></param>
		/// <param name="oCode"></param>
		/// <param name="bLockConfig"></param>
		/// <param name="bLockData"></param>
		/// <returns></returns>
		public bool FormatPigeon(byte nSlot, ID64 oCode, bool bLockConfig, bool bLockData)
		{
			//改写编码
			if (!ChangeId64(nSlot,oCode)) 
				return false;
			// Writes through ChangeId64, then applies the pigeon configuration instead of the ID64
			// one.
			return ConfigPigeon(nSlot, bLockConfig, bLockData);
		}
		
	}//end of HitagS
}
