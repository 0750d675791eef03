/*
 * Drives one family of tag chips through the reader's ICC event command. Every request starts with
 * slot 0x00, ICC_TYPE and a sub-instruction byte, and goes out through the inherited m_oDevice.
 * Low-level calls each send one command: an error the device reports is stored in m_iErrorCode and
 * comes back as null or false, while a reply too short to parse throws DeviceException. The
 * WriteBlock overloads combine those calls into read, compare, write, read back and compare, so a
 * block that already holds the data is not rewritten. The HDX, UID, password and configuration
 * helpers use fixed blocks: 24–27 for HDX data, 28–29 for the UID copy, 30 for the password and 31
 * for the configuration word.
 */
using System;

using DeviceSDK.Miscellaneous;

namespace DeviceSDK 
{
	/// <summary>
	/// S79000X系列CPU卡类
	/// </summary>
	public class S7900X : TTFTag
	{
		/// <summary>读取全部类型电子芯片的</summary>
		private const byte ICC_TYPE			= 0xE6;

		/// <summary>
		/// Sub-instruction codes go in Params[2] of each ICC event command; Params[1] stays
		/// ICC_TYPE for all of them and the byte here selects the operation.
		/// </summary>
		private const byte INS_READUID = 0x00;

		private const byte INS_SELECT = 0x01;
		private const byte INS_STDREADBLOCKS = 0x02;
		private const byte INS_STDWRITEBLOCK = 0x03;
		private const byte INS_PRTREADBLOCKS = 0x04;
		private const byte INS_PRTWRITEBLOCK = 0x05;
		private const byte INS_READLOCKSTATE = 0x06;
		private const byte INS_ONFLYTURNING  = 0x07;

		/// <summary>
		/// Masks for the 32-bit configuration word in block 31, as ReadConfig assembles it with
		/// byte 0 lowest. All five fall in bytes 2 and 3, the only bytes SetConfig changes. PWDFLAG
		/// is bit 2 of byte 3, the bit the WriteBlock overloads test when writing block 31.
		/// </summary>
		public uint WPRFLAG = 0x00800000;//写保护凝结标示符
		public uint FDRFLAG = 0x01000000;//卡片功能禁用标志符
		public uint OTPFLAG = 0x02000000;//一次性可编程永久写标示符
		public uint PWDFLAG = 0x04000000;//装配防冲撞保护标示符
		public uint ROAFLAG = 0x08000000;//卡片向后兼容只读标志符

		#region 构造函数
		
		/// <summary>创建新的S7900X类实例。</summary>
		/// <param name="oReader">读头。</param>
		public S7900X(Device oReader) :base(oReader) {}

		#endregion


		/// <summary>
		/// 将序列化的UID转换为"00000000000000000"形式的字符串表达。
		/// </summary>
		/// <param name="oUID">序列化的UID。</param>
		/// <returns>字符串UID。</returns>
		public static string UIDString(byte[] oUID)
		{
			// Prints the eight bytes in reverse order, oUID[7] first, each as two uppercase hex
			// digits, giving 16 characters. For { 0x01, 0x02, ..., 0x08 } the result is
			// "0807060504030201". The array needs at least eight elements.
			return string.Format( "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}",
				oUID[7], oUID[6], oUID[5], oUID[4], oUID[3], oUID[2], oUID[1], oUID[0]);
		}

		/// <summary>
		/// 获取当前电子芯片的唯一标志符。
		/// </summary>
		/// <returns>获取到的唯一标志符。</returns>
		public byte[] ReadUID()
		{
			// Params[3] is zero for this request; the reply carries the 8-byte UID at the start of
			// Params.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 4);
			cmd.Params[0] = 0x00;
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_READUID;
			cmd.Params[3] = 0x00;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			// A failure reported by the device is kept in m_iErrorCode and returned as null; only
			// a reply shorter than eight bytes throws.
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			if(rsp.ParamsLen < 8)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			// The UID is copied into a new array, so the caller holds no reference to rsp.Params.
			byte[] oTmpUID = new byte[8];
			Array.Copy(rsp.Params, oTmpUID, 8);
			return oTmpUID;
		}

		/// <summary>
		/// 选择一张电子芯片。
		/// </summary>
		/// <param name="oPwdBuff">密码，从Index位开始的四个字节有效。</param>
		/// <param name="nIndex">密码的索引。</param>
		/// <returns>选中的芯片相关的信息。</returns>
		public object Select(byte[] oPwdBuff,int nIndex)
		{
			// Twelve parameter bytes: the header in 0–3, bytes 4–7 not set here, and the four
			// password bytes oPwdBuff[nIndex..nIndex+3] in 8–11. oPwdBuff must therefore have four
			// bytes from nIndex on.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 12);
			cmd.Params[0] = 0x00;		
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_SELECT;
			cmd.Params[3] = 0x00;	
			Array.Copy(oPwdBuff,nIndex,cmd.Params,8,4);
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			// The reply is read as an 8-byte AID in the machine's byte order from Params[0..7],
			// followed by three trailer bytes in Params[8..10]. ReadAID in the base class reads
			// the same layout.
			ISO11784 oISO = new ISO11784();
			oISO.AID = BitConverter.ToUInt64(rsp.Params, 0);
			oISO.Trailer[0] = rsp.Params[8];
			oISO.Trailer[1] = rsp.Params[9];
			oISO.Trailer[2] = rsp.Params[10];
			return oISO;
		}
		
		/// <summary>
		/// 标准写入方式－写一个块。
		/// </summary>
		/// <param name="nBlock">要写入的块。</param>
		/// <param name="oDataBuff">要写入的数据。</param>
		/// <param name="nIndex">数据的索引。</param>
		/// <param name="bLock">是否写保护。</param>
		public bool StdWriteBlock(byte nBlock,byte[] oDataBuff, int nIndex,bool bLock)
		{
			// Params[3] is 1 to ask for write protection of the block, Params[4] is the block
			// number, 5–11 are zeroed, and the data goes to 8–11.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 12);
			cmd.Params[0] = 0x00;		
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_STDWRITEBLOCK;
			if(bLock)
				cmd.Params[3] = 0x01;
			else
				cmd.Params[3] = 0x00;	
			cmd.Params[4] = nBlock;
			Array.Clear(cmd.Params,5,7);
			// Copies at most four bytes. If fewer remain after nIndex, the rest of Params[8..11]
			// stays zero from the Clear above. Example: a 6-byte buffer with nIndex 4 copies two
			// bytes and sends them followed by two zeros. nIndex must not exceed the buffer
			// length.
			Array.Copy(oDataBuff,nIndex,cmd.Params,8,oDataBuff.Length-nIndex>4 ? 4 : oDataBuff.Length-nIndex);

			Response rsp = m_oDevice.ExecuteCmd(cmd);
			// Returns false with the device's code in m_iErrorCode; that field is the only place
			// the reason is kept.
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return false;
			}
			return true;
		}

		/// <summary>
		/// 私有方式－写一个块。
		/// </summary>
		/// <param name="nBlock">要写入的块。</param>
		/// <param name="oDataBuff">要写入的数据。</param>
		/// <param name="nDataIndex">数据的索引。</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <param name="bLock">是否写保护。</param>
		public bool PrtWriteBlock(byte nBlock,byte[] oDataBuff, int nDataIndex, byte[] oPwdBuff, int nPwdIndex ,bool bLock)
		{
			// Same layout as StdWriteBlock, plus the four password bytes in Params[12..15], so the
			// command is 16 bytes long.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 16);
			cmd.Params[0] = 0x00;		
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_PRTWRITEBLOCK;
			if(bLock)
				cmd.Params[3] = 0x01;
			else
				cmd.Params[3] = 0x00;
			cmd.Params[4] = nBlock;
			// Clearing 5..15 zero-fills both the data slot and the password slot before the
			// copies, so a short buffer leaves trailing zeros in either one.
			Array.Clear(cmd.Params,5,11);
			Array.Copy(oDataBuff,nDataIndex,cmd.Params,8,oDataBuff.Length-nDataIndex>4 ? 4 : oDataBuff.Length-nDataIndex);
			Array.Copy(oPwdBuff,nPwdIndex,cmd.Params,12,oPwdBuff.Length-nPwdIndex>4 ? 4 : oPwdBuff.Length-nPwdIndex);
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return false;
			}
			return true;
		}


		/// <summary>
		/// 标准读取方式。读多块。
		/// </summary>
		/// <param name="nBlock">读取的起始块号。</param>
		/// <param name="nBlockCount">读取的块数量。</param>
		/// <param name="oDataBuff">返回的数据。</param>
		/// <param name="nIndex">返回的数据的索引。</param>
		public bool StdReadBlocks(byte nBlock,byte nBlockCount, byte[] oDataBuff ,int nIndex)
		{
			// One to four blocks of four bytes each, so a call returns at most 16 data bytes. A
			// count of 0 or more than 4 throws before anything is sent.
			if(nBlockCount == 0 || nBlockCount > 4)
			{
				throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);	
			}

			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 8);
			cmd.Params[0] = 0x00;		
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_STDREADBLOCKS;
			cmd.Params[3] = 0x00;	
			cmd.Params[4] = nBlock;
			cmd.Params[5] = nBlockCount;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return false;
			}
			// Example: nBlockCount 3 needs at least 12 reply bytes, which are copied to
			// oDataBuff[nIndex..nIndex+11]; the caller's buffer must have that room.
			if(rsp.ParamsLen < nBlockCount*4)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			Array.Copy(rsp.Params,0,oDataBuff,nIndex,nBlockCount*4);

			return true;
		}

		/// <summary>
		/// 私有读取方式。读多块。
		/// </summary>
		/// <param name="nBlock">读取的起始块号。</param>
		/// <param name="nBlockCount">读取的块数量。</param>
		/// <param name="oDataBuff">返回的数据。</param>
		/// <param name="nDataIndex">返回的数据的索引。</param>
		/// <param name="oPwdBuff">密码。</param>
		/// <param name="nPwdIndex">密码的索引。密码占四个字节。</param>
		public bool PrtReadBlocks(byte nBlock,byte nBlockCount, byte[] oDataBuff ,int nDataIndex, byte[] oPwdBuff, int nPwdIndex)
		{
			if(nBlockCount == 0 || nBlockCount > 4)
			{
				throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);	
			}

			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 12);
			cmd.Params[0] = 0x00;		
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_PRTREADBLOCKS;
			cmd.Params[3] = 0x00;	
			cmd.Params[4] = nBlock;
			cmd.Params[5] = nBlockCount;
			// Bytes 6 and 7 are zero. The password sits in Params[8..11] and is zero-filled if
			// fewer than four password bytes remain after nPwdIndex.
			cmd.Params[6] = 0x00;
			cmd.Params[7] = 0x00;
			Array.Clear(cmd.Params,8,4);
			Array.Copy(oPwdBuff,nPwdIndex,cmd.Params,8,oPwdBuff.Length-nPwdIndex>4 ? 4 : oPwdBuff.Length-nPwdIndex);
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return false;
			}
			if(rsp.ParamsLen < nBlockCount*4)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			Array.Copy(rsp.Params,0,oDataBuff,nDataIndex,nBlockCount*4);
			
			return true;
		}


		/// <summary>
		/// 读取指定数据块是否被锁。
		/// </summary>
		/// <param name="nBlock">要读取的数据块。</param>
		/// <param name="oStateBuff">如果被锁返回zeros[4],如果没锁返回oneds[4]。</param>
		/// <param name="nIndex">存放数据块状态的索引。</param>
		public bool ReadLockState(byte nBlock, byte[] oStateBuff, int nIndex)
		{
			// Asks for the lock state of one block, and the four reply bytes are copied unchanged.
			// The WriteBlock overloads read all four as 0xFF as the state that matches a bLock of
			// true.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 8);
			cmd.Params[0] = 0x00;		
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_READLOCKSTATE;
			cmd.Params[3] = 0x00;	
			cmd.Params[4] = nBlock;
			cmd.Params[5] = 0x00;
			cmd.Params[6] = 0x00;
			cmd.Params[7] = 0x00;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return false;
			}
			if(rsp.ParamsLen < 4)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			Array.Copy(rsp.Params,0,oStateBuff,nIndex,4);
            return true;
		}

		/// <summary>
		/// 动态调谐。
		/// </summary>
		/// <param name="CT">卡类型。</param>
		/// <param name="mode">模式。</param>
		/// <param name="use">是否启用。</param>
		/// <param name="val">返回的16个字节数据。</param>
		/// <returns>执行结果。</returns>
		public bool OnFlyTurning(byte CT, byte mode, bool use, byte[] val) 
		{
			// Seven parameter bytes: the header, the card type CT, the mode, and 1 or 0 for use.
			// The reply must carry at least 16 bytes, which go to val[0..15], so val needs at
			// least 16 elements.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 7);
			cmd.Params[0] = 0x00;
			cmd.Params[1] = ICC_TYPE;
			cmd.Params[2] = INS_ONFLYTURNING;
			cmd.Params[3] = 0x00;	     
			cmd.Params[4] = CT;
			cmd.Params[5] = mode;
			if(use)
				cmd.Params[6] = 0x01;
			else
				cmd.Params[6] = 0x00;

			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return false;
			}
			if(rsp.ParamsLen < 16)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);

			Array.Copy(rsp.Params, 0, val, 0, 16);

			return true;
		}

		#region 其他SDK的方式类致的方法
		/// <summary>
		/// 标准读取方式。读多块。
		/// </summary>
		/// <param name="nBlock">读取的起始块号。</param>
		/// <param name="nBlockCount">读取的块数量。</param>
		/// <param name="oDataBuff">返回的数据。</param>
		/// <param name="nIndex">返回的数据的索引。</param>
		public bool ReadBlocks(byte nBlock,byte nBlockCount, byte[] oDataBuff ,int nIndex)
		{
			// Plain alias for StdReadBlocks, with the same one-to-four range check and the same
			// exceptions.
			return StdReadBlocks(nBlock,nBlockCount,oDataBuff, nIndex);
		}

		/// <summary>
		/// 私有读取方式。读多块。
		/// </summary>
		/// <param name="nBlock">读取的起始块号。</param>
		/// <param name="nBlockCount">读取的块数量。</param>
		/// <param name="oDataBuff">返回的数据。</param>
		/// <param name="nDataIndex">返回的数据的索引。</param>
		/// <param name="oPwdBuff">密码。</param>
		/// <param name="nPwdIndex">密码的索引。密码占四个字节。</param>
		public bool ReadBlocks(byte nBlock, byte nBlockCount, byte[] oDataBuff , int nDataIndex, byte[] oPwdBuff, int nPwdIndex)
		{
			// Plain alias for PrtReadBlocks; every argument is passed through unchanged.
			return PrtReadBlocks(nBlock,nBlockCount,oDataBuff,nDataIndex,oPwdBuff ,nPwdIndex);
		}


		/// <summary>
		/// 写一块。
		/// </summary>
		/// <param name="nBlock">要写入的块。</param>
		/// <param name="oDataBuff">要写入的数据。</param>
		/// <param name="nDataIndex">数据的索引。</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <param name="bLock">是否写保护。</param>
		public bool WriteBlock(byte nBlock,byte[] oDataBuff, int nDataIndex, byte[] oPwdBuff, int nPwdIndex ,bool bLock)
		{
			// Three scratch buffers: the block as read from the card, the intended four bytes
			// zero-padded for comparison, and the block's lock state.
			byte[] oCardData	= new byte[4];
			byte[] oCmpData	= new byte[4];
			byte[] oLockState	= new byte[4];

			// Lock state and current content are read first, so an unchanged block can be answered
			// without a write.
			if(!ReadLockState(nBlock,oLockState,0))
				return false;
			if(!PrtReadBlocks(nBlock,1,oCardData,0,oPwdBuff ,nPwdIndex))
				return false;
			Array.Clear(oCmpData,0,4);
			Array.Copy(oDataBuff,nDataIndex,oCmpData,0,oDataBuff.Length-nDataIndex>4 ? 4 : oDataBuff.Length-nDataIndex);
			// The block already holds the data. Locked with a lock wanted is success, and locked
			// with no lock wanted is failure, because this path never clears a lock. Unlocked with
			// no lock wanted is success. Unlocked with a lock wanted falls through, so the same
			// data is written again with the lock flag set.
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				if(oLockState[0] == 0xFF && oLockState[1] == 0xFF&& oLockState[2] == 0xFF && oLockState[3] == 0xFF)
				{
					if(bLock)
						return true;
					else
						return false;
				}
				else
				{
					if(!bLock)
					{
						return true;
					}
				}
			}
			// A failure in the write or in either read-back returns false, with m_iErrorCode set
			// by the call that failed.
			if(!PrtWriteBlock(nBlock,oDataBuff,nDataIndex,oPwdBuff ,nPwdIndex,bLock))
				return false;
			if(!PrtReadBlocks(nBlock,1,oCardData,0,oPwdBuff ,nPwdIndex))
				return false;
			if(!ReadLockState(nBlock,oLockState,0))
				return false;
			// The result is true only if the read-back equals the intended bytes and the lock
			// state agrees with bLock. Example: with bLock true, a state other than four 0xFF
			// bytes gives false even though the data matches.
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				if(oLockState[0] == 0xFF && oLockState[1] == 0xFF&& oLockState[2] == 0xFF && oLockState[3] == 0xFF)
				{
					if(bLock)
						return true;
					else
						return false;
				}
				else
				{
					if(bLock)
						return false;
					else
						return true;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// 写一块。
		/// </summary>
		/// <param name="nBlock">要写入的块。</param>
		/// <param name="oDataBuff">要写入的数据。</param>
		/// <param name="nDataIndex">数据的索引。</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		public bool WriteBlock(byte nBlock,byte[] oDataBuff, int nDataIndex, byte[] oPwdBuff, int nPwdIndex)
		{
			// Password variant without a lock flag. A block whose four bytes already match is
			// success with no write, and the write asks for no lock.
			byte[] oCardData	= new byte[4];
			byte[] oCmpData	= new byte[4];

			if(!PrtReadBlocks(nBlock,1,oCardData,0,oPwdBuff ,nPwdIndex))
				return false;
			Array.Clear(oCmpData,0,4);
			Array.Copy(oDataBuff,nDataIndex,oCmpData,0,oDataBuff.Length-nDataIndex>4 ? 4 : oDataBuff.Length-nDataIndex);
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				return true;
			}
			if(!PrtWriteBlock(nBlock,oDataBuff,nDataIndex,oPwdBuff ,nPwdIndex,false))
				return false;
			if(!PrtReadBlocks(nBlock,1,oCardData,0,oPwdBuff ,nPwdIndex))
				return false;
			// Success means the read-back equals the intended bytes. A mismatch returns false
			// without setting m_iErrorCode.
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// 写一块。
		/// </summary>
		/// <param name="nBlock">要写入的块。</param>
		/// <param name="oDataBuff">要写入的数据。</param>
		/// <param name="nDataIndex">数据的索引。</param>
		/// <param name="bLock">是否写保护。</param>
		public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nDataIndex, bool bLock)
		{
			byte[] oCardData	= new byte[4];
			byte[] oCmpData	= new byte[4];
			byte[] oLockState	= new byte[4];
			// Only the first four bytes of oPassword are filled, from block 30, and PrtReadBlocks
			// later uses those four at index 0.
			byte[] oPassword	= new byte[8];
			if(!ReadLockState(nBlock,oLockState,0))
				return false;
			if(!StdReadBlocks(nBlock,1,oCardData,0))
				return false;
			Array.Clear(oCmpData,0,4);
			Array.Copy(oDataBuff,nDataIndex,oCmpData,0,oDataBuff.Length-nDataIndex>4 ? 4 : oDataBuff.Length-nDataIndex);
			// Same early decision as the password overload, based on the plain reads above.
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				if(oLockState[0] == 0xFF && oLockState[1] == 0xFF&& oLockState[2] == 0xFF && oLockState[3] == 0xFF)
				{
					if(bLock)
						return true;
					else
						return false;
				}
				else
				{
					if(!bLock)
					{
						return true;
					}
				}
			}
			// Writing block 31 with bit 2 of byte 3 set (PWDFLAG) makes later reads need a
			// password, so block 30 is read before the write while a plain read still works.
			if(nBlock == 31 && (oDataBuff[nDataIndex + 3]&4) == 4)
			{
				if(!StdReadBlocks(30,1,oPassword,0))
				    return false;
			}
			// The write itself uses the plain command even when PWDFLAG is being set; only the
			// read-back below switches to the password.
			if(!StdWriteBlock(nBlock,oDataBuff,nDataIndex,bLock))
				return false;
			if(!ReadLockState(nBlock,oLockState,0))
				return false;
			// The read-back uses the plain command unless this write put PWDFLAG into block 31. In
			// that case the password fetched from block 30 before the write is used.
			if(nBlock != 31 || !((oDataBuff[nDataIndex + 3]&4) == 4))
			{
				if(!StdReadBlocks(nBlock,1,oCardData,0))
					return false;
			}
			else
			{
				if(!PrtReadBlocks(nBlock,1,oCardData,0,oPassword,0))
					return false;
			}
			// Same final check as the password overload: the data must match, and the lock state
			// must agree with bLock.
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				if(oLockState[0] == 0xFF && oLockState[1] == 0xFF&& oLockState[2] == 0xFF && oLockState[3] == 0xFF)
				{
					if(bLock)
						return true;
					else
						return false;
				}
				else
				{
					if(bLock)
						return false;
					else
						return true;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// 写一块。
		/// </summary>
		/// <param name="nBlock">要写入的块。</param>
		/// <param name="oDataBuff">要写入的数据。</param>
		/// <param name="nDataIndex">数据的索引。</param>
		public bool WriteBlock(byte nBlock, byte[] oDataBuff, int nDataIndex)
		{
			// Plain variant without a lock flag. It pairs the early-match shortcut of the other
			// overloads with the block-31 password handling of the bLock overload, and writes with
			// no lock.
			byte[] oCardData	= new byte[4];
			byte[] oCmpData	= new byte[4];
			byte[] oPassword	= new byte[8];
			if(!StdReadBlocks(nBlock,1,oCardData,0))
				return false;
			Array.Clear(oCmpData,0,4);
			Array.Copy(oDataBuff,nDataIndex,oCmpData,0,oDataBuff.Length-nDataIndex>4 ? 4 : oDataBuff.Length-nDataIndex);
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				return true;
			}

			// Same PWDFLAG test as the bLock overload. Block 30 is fetched while a plain read of
			// the card still works.
			if(nBlock == 31 && (oDataBuff[nDataIndex + 3]&4) == 4)
			{
				if(!StdReadBlocks(30,1,oPassword,0))
					return false;
			}
			if(!StdWriteBlock(nBlock,oDataBuff,nDataIndex,false))
				return false;
			if(nBlock != 31 || !((oDataBuff[nDataIndex + 3]&4) == 4))
			{
				if(!StdReadBlocks(nBlock,1,oCardData,0))
					return false;
			}
			else
			{
				if(!PrtReadBlocks(nBlock,1,oCardData,0,oPassword,0))
					return false;
			}

			// True only when the read-back matches the intended bytes; no lock state is checked in
			// this overload.
			if(Assistant.IsEqual(oCardData,0,oCmpData,0,4))
			{
				return true;
			}
			else
				return false;
		}
		#endregion

		/// <summary>
		/// 确认返回的ID能作为存储卡的唯一标识。
		/// </summary>
		/// <param name="oUID">通过参数返回的ID值</param>
		/// <returns>能否作为唯一标识。</returns>
		public bool ConfirmReadUid(byte[] oUID)
		{
			// ReadUID returns null on a device error, so this case returns false without throwing;
			// a short UID reply still throws from ReadUID.
			byte[] oRead = ReadUID();
			if (oRead == null)
				return false;
			// The UID is copied into the caller's array, which needs room for 8 bytes.
			Array.Copy(oRead, oUID, 8);
			// Blocks 28 and 29 give eight bytes, compared in stored order with the UID as the
			// reply delivered it. Example: UID 01 02 03 04 05 06 07 08 passes only if block 28
			// holds 01 02 03 04 and block 29 holds 05 06 07 08. oUID keeps the UID even when the
			// comparison fails.
			byte[] oData = new byte[8];
			if(!ReadBlocks(28, 2, oData, 0))
				return false;
			if( Assistant.IsEqual(oData, 0, oUID, 0,8 ) )
				return true;
			else
				return false;
		}

		/// <summary>
		/// 确认返回的ID能作为存储卡的唯一标识(私有读取方式)。
		/// </summary>
		/// <param name="oUID">通过参数返回的ID值</param>
		/// <param name="oPwdBuf">密码</param>
		/// <param name="nIndex">密码索引。占四个字节。</param>
		/// <returns>能否作为唯一标识。</returns>
		public bool ConfirmReadUid(byte[] oUID,byte[] oPwdBuf, int nIndex)
		{
			// Same check as the overload above, but blocks 28–29 are read with the password at
			// oPwdBuf[nIndex..nIndex+3].
			byte[] oRead = ReadUID();
			if (oRead == null)
				return false;
			Array.Copy(oRead, oUID, 8);
			byte[] oData = new byte[8];
			if(!ReadBlocks(28, 2, oData, 0,oPwdBuf ,nIndex))
				return false;
			if( Assistant.IsEqual(oData, 0, oUID, 0,8 ) )
				return true;
			else
				return false;
		}

		/// <summary>
		/// 写HDX数据到存储卡内。
		/// </summary>
		/// <param name="oIsoData">HDX数据</param>
		/// <param name="bLock">是否执行写保护。</param>
		/// <returns>执行结果。</returns>
		public bool WriteHDX(ISO11784 oIsoData, bool bLock)
		{
			// The result of CreateHDX becomes 16 bytes, written as four 4-byte slices to blocks 24
			// to 27 from offsets 0, 4, 8 and 12.
			byte[] trailer = Assistant.ToBytes(oIsoData.CreateHDX(), 0, 16, true);
			byte[] oBuff= new byte[16];
			// The condition is false exactly when all four writes succeed. Because && and ||
			// short-circuit, the first failing write ends the sequence, and blocks already written
			// keep their new data. Each slice goes through the verifying WriteBlock, so an
			// unchanged block is rewritten only to add a lock.
			if(!( WriteBlock(24,trailer,0,bLock) &&
				WriteBlock(25,trailer,4,bLock) &&
				WriteBlock(26,trailer,8,bLock)) ||
				!WriteBlock(27,trailer,12,bLock)	)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// 写HDX数据到存储卡内。
		/// </summary>
		/// <param name="oIsoData">HDX数据</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <param name="bLock">是否执行写保护。</param>
		/// <returns>执行结果。</returns>
		public bool WriteHDX(ISO11784 oIsoData, byte[] oPwdBuff, int nPwdIndex ,bool bLock)
		{
			// Same sequence through the password-based WriteBlock, so every read and write of
			// blocks 24–27 carries the password.
			byte[] trailer = Assistant.ToBytes(oIsoData.CreateHDX(), 0, 16, true);
			byte[] oBuff= new byte[16];
			if(!( WriteBlock(24,trailer,0, oPwdBuff ,nPwdIndex,bLock) &&
				WriteBlock(25,trailer,4,oPwdBuff,nPwdIndex,bLock) &&
				WriteBlock(26,trailer,8, oPwdBuff ,nPwdIndex,bLock)) ||
				!WriteBlock(27,trailer,12, oPwdBuff ,nPwdIndex,bLock)	)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 写HDX数据到存储卡内。
		/// </summary>
		/// <param name="oIsoData">HDX数据
		/// </param>
		/// <returns>执行结果。</returns>
		public bool WriteHDX(ISO11784 oIsoData)
		{
			byte[] trailer = Assistant.ToBytes(oIsoData.CreateHDX(), 0, 16, true);
			byte[] buff= new byte[16];
			// All four blocks are read in one call, the StdReadBlocks maximum. The writes happen
			// only if the 16 bytes differ from the encoded data, so a card that already holds it
			// returns true with no write.
			if(!ReadBlocks(24,4,buff,0))
			{
				return false;
			}
			if(!Assistant.IsEqual(buff,0,trailer,0,16))
			{
				if(!( WriteBlock(24,trailer,0) &&
					WriteBlock(25,trailer,4) &&
					WriteBlock(26,trailer,8)) ||
					!WriteBlock(27,trailer,12) )
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// 写HDX数据到存储卡内。
		/// </summary>
		/// <param name="oIsoData">HDX数据</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <returns>执行结果。</returns>
		public bool WriteHDX(ISO11784 oIsoData,byte[] oPwdBuff,int nPwdIndex)
		{
			byte[] trailer = Assistant.ToBytes(oIsoData.CreateHDX(), 0, 16, true);
			byte[] buff= new byte[16];
			// Password form of the same compare-then-write; the first read and every block write
			// use oPwdBuff[nPwdIndex..nPwdIndex+3].
			if(!ReadBlocks(24,4,buff,0, oPwdBuff ,nPwdIndex))
			{
				return false;
			}
			if(!Assistant.IsEqual(buff,0,trailer,0,16))
			{
				if(!( WriteBlock(24,trailer,0, oPwdBuff ,nPwdIndex) &&
					WriteBlock(25,trailer,4,oPwdBuff,nPwdIndex) &&
					WriteBlock(26,trailer,8, oPwdBuff ,nPwdIndex)) ||
					!WriteBlock(27,trailer,12, oPwdBuff ,nPwdIndex) )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 检查存储卡里的HDX数据。
		/// </summary>
		/// <param name="oIsoData">HDX数据</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <returns>执行结果。</returns>
		public bool CheckHDX(ISO11784 oIsoData, byte[] oPwdBuff, int nPwdIndex)
		{
			// Encodes the data as WriteHDX does and compares it with blocks 24–27. A failed read
			// and a mismatch both return false, but only the failed read leaves a new code in
			// m_iErrorCode.
			byte[] trailer = Assistant.ToBytes(oIsoData.CreateHDX(), 0, 16, true);
			byte[] buff= new byte[16];
			if(!ReadBlocks(24,4,buff,0, oPwdBuff ,nPwdIndex))
			{
				return false;
			}
			if(!Assistant.IsEqual(buff,0,trailer,0,16))
				return false;
			return true;
		}

		/// <summary>
		/// 检查存储卡里的HDX数据。
		/// </summary>
		/// <param name="oIsoData">HDX数据
		/// 
		/// </param>
		/// <returns>执行结果。</returns>
		public bool CheckHDX(ISO11784 oIsoData)
		{
			byte[] trailer = Assistant.ToBytes(oIsoData.CreateHDX(), 0, 16, true);
			byte[] buff= new byte[16];
			// Plain-read form of the same check; nothing is written.
			if(!ReadBlocks(24,4,buff,0))
			{
				return false;
			}
			if(!Assistant.IsEqual(buff,0,trailer,0,16))
				return false;
			return true;
		}

		/// <summary>
		/// 写密码
		/// </summary>
		/// <param name="oPwdNeedWrite">要写入的密码，从nPwdIndex开始的4个字节。</param>
		/// <param name="nPwdIndex">要写入的密码的索引。</param>
		/// 
		/// <param name="bLock">是否写保护。</param>
		public bool WritePWD(byte[] oPwdNeedWrite, int nPwdIndex ,bool bLock)
		{
			// Block 30 holds the password, and this is WriteBlock on that block, so the
			// comparison, lock and verification rules above apply. Block 30 is not 31, so the
			// plain read-back is always used.
			return WriteBlock(30,oPwdNeedWrite,nPwdIndex,bLock);
		}

		/// <summary>
		/// 写密码
		/// </summary>
		/// <param name="oPwdNeedWrite">要写入的密码，从nPwdIndex开始的4个字节。</param>
		/// <param name="nDataIndex">要写入的密码的索引。</param>
		/// <param name="oPwdBuff">密码。</param>
		/// <param name="nPwdIndex">密码索引。</param>
		/// <param name="bLock">是否写保护。</param>
		public bool WritePWD(byte[] oPwdNeedWrite, int nDataIndex ,byte[] oPwdBuff, int nPwdIndex, bool bLock)
		{
			// oPwdNeedWrite supplies the new four bytes, and oPwdBuff the password that the card's
			// reads and writes are sent with.
			return WriteBlock(30,oPwdNeedWrite,nDataIndex,oPwdBuff,nPwdIndex,bLock);
		}

		/// <summary>
		/// 写密码
		/// </summary>
		/// <param name="oPwdNeedWrite">要写入的密码，从nPwdIndex开始的4个字节。</param>
		/// <param name="nPwdIndex">要写入的密码的索引。</param>
		public bool WritePWD(byte[] oPwdNeedWrite, int nPwdIndex)
		{
			return WriteBlock(30,oPwdNeedWrite,nPwdIndex);
		}
		
		/// <summary>
		/// 写密码
		/// </summary>
		/// <param name="oPwdNeedWrite">要写入的密码，从nPwdIndex开始的4个字节。</param>
		/// <param name="nDataIndex">要写入的密码的索引。</param>
		/// <param name="oPwdBuff">密码。</param>
		/// <param name="nPwdIndex">密码索引。</param>
		public bool WritePWD(byte[] oPwdNeedWrite, int nDataIndex, byte[] oPwdBuff, int nPwdIndex)
		{
			return WriteBlock(30,oPwdNeedWrite,nDataIndex,oPwdBuff,nPwdIndex);
		}

		/// <summary>
		/// 设置存储卡的配置字节。
		/// </summary>
		/// <param name="nFlag">要设置的配置字节。可取的值如下：
		/// S7900X.WPRFLAG 设置/取消卡最后32个字节写保护。
		/// S7900X.FDRFLAG 设置/取消卡射频标识符锁定( 设置后卡无效)。
		/// S7900X.OTPFLAG 设置/取消一次性可编程的永久性写保护。
		/// S7900X.PWDFLAG 设置/取消安装防冲撞的保护措施。
		/// S7900X.ROAFLAG 设置/取消卡的只读可兼容属性。
		/// </param>
		/// <param name="bSet">TRUE为设置，FALSE为清除</param>
		public bool SetConfig(uint nFlag, bool bSet, bool bLock)
		{
			// Read-modify-write of the configuration word in block 31; bytes 0 and 1 are written
			// back as they were read.
			byte[] cout=new byte[4];
			if(!ReadBlocks(31,1,cout,0))
				return false;
			if(bSet)
			{
				// Dividing by 0x10000 and 0x1000000 shifts the mask down 16 and 24 bits, and the
				// byte cast keeps the low eight. Example: PWDFLAG 0x04000000 gives 0x0400, cast to
				// 0x00, for byte 2, and 0x04 for byte 3, so only bit 2 of cout[3] is set. Masks
				// can be combined with |.
				cout[2] |= (byte)(nFlag/0x00010000);
				cout[3] |= (byte)(nFlag/0x01000000);
			}
			else
			{
				// Clearing ANDs with the inverted bytes; a mask byte of zero inverts to 0xFF and
				// leaves its byte alone. Example: WPRFLAG 0x00800000 ANDs cout[2] with 0x7F and
				// cout[3] with 0xFF.
				cout[2] &= (byte)~(nFlag/0x00010000);
				cout[3] &= (byte)~(nFlag/0x01000000);
			}
			// The new word goes through WriteBlock, so whenever it has PWDFLAG set, the block-31
			// branch reads the password from block 30 before writing.
			return WriteBlock(31,cout,0,bLock);
		}
		
		/// <summary>
		/// 设置存储卡的配置字节。
		/// </summary>
		/// <param name="nFlag">要设置的配置字节。可取的值如下：
		/// S7900X.WPRFLAG 设置/取消卡最后32个字节写保护。
		/// S7900X.FDRFLAG 设置/取消卡射频标识符锁定( 设置后卡无效)。
		/// S7900X.OTPFLAG 设置/取消一次性可编程的永久性写保护。
		/// S7900X.PWDFLAG 设置/取消安装防冲撞的保护措施。
		/// S7900X.ROAFLAG 设置/取消卡的只读可兼容属性。
		/// </param>
		/// <param name="bSet">TRUE为设置，FALSE为清除</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <param name="bLock">是否写保护。</param>
		public bool SetConfig(uint nFlag, bool bSet, byte[] oPwdBuff, int nPwdIndex, bool bLock)
		{
			byte[] cout=new byte[4];
			// Password form: the read and the write of block 31 both send
			// oPwdBuff[nPwdIndex..nPwdIndex+3].
			if(!ReadBlocks(31,1,cout,0, oPwdBuff, nPwdIndex))
				return false;
			if(bSet)
			{
				cout[2] |= (byte)(nFlag/0x00010000);
				cout[3] |= (byte)(nFlag/0x01000000);
			}
			else
			{
				cout[2] &= (byte)~(nFlag/0x00010000);
				cout[3] &= (byte)~(nFlag/0x01000000);
			}
			return WriteBlock(31,cout,0, oPwdBuff, nPwdIndex,bLock);
		}

		/// <summary>
		/// 设置存储卡的配置字节。
		/// </summary>
		/// <param name="nFlag">要设置的配置字节。可取的值如下：
		/// S7900X.WPRFLAG 设置/取消卡最后32个字节写保护。
		/// S7900X.FDRFLAG 设置/取消卡射频标识符锁定( 设置后卡无效)。
		/// S7900X.OTPFLAG 设置/取消一次性可编程的永久性写保护。
		/// S7900X.PWDFLAG 设置/取消安装防冲撞的保护措施。
		/// S7900X.ROAFLAG 设置/取消卡的只读可兼容属性。
		/// </param>
		/// <param name="bSet">TRUE为设置，FALSE为清除</param>
		public bool SetConfig(uint nFlag, bool bSet)
		{
			byte[] cout=new byte[4];
			// Same bit arithmetic as above. The no-lock WriteBlock also takes the block-30
			// password path when the new word has PWDFLAG set.
			if(!ReadBlocks(31,1,cout,0))
				return false;
			if(bSet)
			{
				cout[2] |= (byte)(nFlag/0x00010000);
				cout[3] |= (byte)(nFlag/0x01000000);
			}
			else
			{
				cout[2] &= (byte)~(nFlag/0x00010000);
				cout[3] &= (byte)~(nFlag/0x01000000);
			}
			return WriteBlock(31,cout,0);
		}
		
		/// <summary>
		/// 设置存储卡的配置字节。
		/// </summary>
		/// <param name="nFlag">要设置的配置字节。可取的值如下：
		/// S7900X.WPRFLAG 设置/取消卡最后32个字节写保护。
		/// S7900X.FDRFLAG 设置/取消卡射频标识符锁定( 设置后卡无效)。
		/// S7900X.OTPFLAG 设置/取消一次性可编程的永久性写保护。
		/// S7900X.PWDFLAG 设置/取消安装防冲撞的保护措施。
		/// S7900X.ROAFLAG 设置/取消卡的只读可兼容属性。
		/// </param>
		/// <param name="bSet">TRUE为设置，FALSE为清除</param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		public bool SetConfig(uint nFlag, bool bSet, byte[] oPwdBuff, int nPwdIndex)
		{
			byte[] cout=new byte[4];
			// Same read-modify-write, with every access to block 31 carrying the password.
			if(!ReadBlocks(31,1,cout,0, oPwdBuff, nPwdIndex))
				return false;
			if(bSet)
			{
				cout[2] |= (byte)(nFlag/0x00010000);
				cout[3] |= (byte)(nFlag/0x01000000);
			}
			else
			{
				cout[2] &= (byte)~(nFlag/0x00010000);
				cout[3] &= (byte)~(nFlag/0x01000000);
			}
			return WriteBlock(31,cout,0, oPwdBuff, nPwdIndex);
		}

		/// <summary>
		/// 获取存储卡的配置字节。
		/// </summary>
		/// <param name="nFlag">通过参数返回的配置字节。对应的值如下：
		/// S7900X.WPRFLAG 设置/取消卡最后32个字节写保护。
		/// S7900X.FDRFLAG 设置/取消卡射频标识符锁定( 设置后卡无效)。
		/// S7900X.OTPFLAG 设置/取消一次性可编程的永久性写保护。
		/// S7900X.PWDFLAG 设置/取消安装防冲撞的保护措施。
		/// S7900X.ROAFLAG 设置/取消卡的只读可兼容属性。
		/// </param>
		/// <param name="oPwdBuff">密码</param>
		/// <param name="nPwdIndex">密码索引。密码占四个字节。</param>
		/// <return>读取成功或失败。</return>
		public bool ReadConfig(out uint nFlag, byte[] oPwdBuff, int nPwdIndex)
		{
			byte[] cout = new byte[4];
			// On a failed read nFlag is 0, which is also what a card with no bits set reports, so
			// only the return value separates the two.
			if(!ReadBlocks(31, 1, cout, 0, oPwdBuff, nPwdIndex))
			{
				nFlag = 0;
				return false;
			}
			else
			{
				// Assembles the word with cout[0] as the lowest byte. Example: { 0x00, 0x00, 0x80,
				// 0x04 } gives 0x04800000, which is WPRFLAG | PWDFLAG.
				nFlag = cout[0]+cout[1]*0x100u+cout[2]*0x00010000u+cout[3]*0x01000000u;
				return true;
			}
		}
		
		/// <summary>
		/// 获取存储卡的配置字节。
		/// </summary>
		/// <param name="nFlag">通过参数返回的配置字节。对应的值如下：
		/// S7900X.WPRFLAG 设置/取消卡最后32个字节写保护。
		/// S7900X.FDRFLAG 设置/取消卡射频标识符锁定( 设置后卡无效)。
		/// S7900X.OTPFLAG 设置/取消一次性可编程的永久性写保护。
		/// S7900X.PWDFLAG 设置/取消安装防冲撞的保护措施。
		/// S7900X.ROAFLAG 设置/取消卡的只读可兼容属性。
		/// </param>
		/// <return>读取成功或失败。</return>
		public bool ReadConfig(out uint nFlag)
		{
			byte[] cout=new byte[4];
			// Plain-read form; nFlag is 0 when the read fails.
			if(!ReadBlocks(31,1,cout,0))
			{
				nFlag = 0;
				return false;
			}
			else
			{
				nFlag = cout[0]+cout[1]*0x100u+cout[2]*0x00010000u+cout[3]*0x01000000u;
				return true;
			}
		}

	}
}
