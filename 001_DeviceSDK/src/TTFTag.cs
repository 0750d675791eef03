/*
 * Reads identifiers from several tag kinds through the reader's ICC event command, with
 * ICC_TYPE_TTF in Params[1] and a sub-instruction in Params[2] that selects the kind. Each method
 * sends one command through m_oDevice. A device-reported error is stored in m_iErrorCode and
 * returns null, while a reply too short or of an unknown kind throws DeviceException. Replies
 * become ISO11784, FDXM or ID64 objects or a hex string, and the payload offset depends on the
 * sub-instruction.
 */
using System;

using DeviceSDK.Miscellaneous;

namespace DeviceSDK {

	/// <summary>
	/// TTF读存储卡电子芯片
	/// </summary>
	public class TTFTag : CardBase
	{
		/// <summary>读取全部类型存储卡电子芯片。</summary>
		private const byte ICC_TYPE_TTF  = 0xE0;

		/// <summary>读取5种类型的存储卡电子芯片。</summary>
		private const byte INS_TTF_ALL = 0x00;
		/// <summary>读取MC2K64类型存储卡电子芯片。</summary>
		private const byte INS_TTF_MC2K64	= 0x01;
		/// <summary>读取BC4K128类型存储卡电子芯片。</summary>
		private const byte INS_TTF_BC4K128	= 0x02;		
		/// <summary>读取HDX类型存储卡电子芯片。</summary>
		private const byte INS_TTF_HDX		= 0x03;
		/// <summary>读取MC4K128类型存储卡电子芯片。</summary>
		private const byte INS_TTF_MC4K128	= 0x04;		

		/// <summary>
		/// 创建一个新的TTFTag类实例。
		/// </summary>
		public TTFTag(IDevice oDevice) : base(oDevice){}


		/// <summary>
		/// 读取唯一标识。
		/// </summary>
		/// <returns>芯片ID标识。</returns>
		public object ReadTTF()
		{
			return ReadTTF(0x00);
		}

		/// <summary>
		/// 读取唯一标识。
		/// </summary>
		/// <param name="nSlot">要读取的类型。读头槽位。</param>
		/// <returns>芯片ID标识。</returns>
		public object ReadTTF(byte nSlot)
		{
			// Params[0] carries the reader slot; the overload without arguments passes 0x00.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 3);
			cmd.Params[0] = nSlot;
			cmd.Params[1] = ICC_TYPE_TTF;
			cmd.Params[2] = INS_TTF_ALL;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			if(rsp.Params == null)  //判断是否为空?
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			// Params[0] tags the kind of tag found and Params[1] is skipped, so the payload starts
			// at Params[2]. Each branch checks its own minimum length, and an unknown tag throws.
			if(rsp.Params[0]==0x41)	
			{ //FDXM类
				if(rsp.ParamsLen < 13)
					throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
				return FDXM.ParseFDXM(rsp.Params, 2);
			}
			else if(rsp.Params[0]==0x40)
			{ //ISO11784/5兼容动物芯片
				if(rsp.ParamsLen < 13)
					throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
				// Bytes 2–9 are the AID in the machine's byte order and 10–12 the trailer, hence
				// the 13-byte minimum.
				ISO11784 ret = new ISO11784();
				ret.AID = BitConverter.ToUInt64(rsp.Params, 2);
				ret.Trailer[0] = rsp.Params[10];
				ret.Trailer[1] = rsp.Params[11];
				ret.Trailer[2] = rsp.Params[12];
				return ret;
			}
			else if(rsp.Params[0]==0x20)
			{ //BroadCast 64
				if(rsp.ParamsLen < 7)
					throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
				return new ID64(rsp.Params,2);
			}
			else if(rsp.Params[0]==0x04)
			{ //PHILIPS 存储卡
				if(rsp.ParamsLen < 7)
					throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
                // Five payload bytes become ten uppercase hex digits; for 0x01 0xAB 0x00 0x10 0xFF
                // the result is "01AB0010FF". The return type is object, so callers must test
                // which of the four kinds they received.
                return rsp.Params[2].ToString("X2") + rsp.Params[3].ToString("X2") + rsp.Params[4].ToString("X2") + rsp.Params[5].ToString("X2") + rsp.Params[6].ToString("X2");
            }
            else
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
        }

		/// <summary>
		/// 读取BroadCast64芯片ID64。
		/// </summary>
		/// <returns>芯片ID64。</returns>
		private ID64 ReadId64()
		{
			// Private convenience overload fixed to slot 0x00; outside callers use the slot
			// overload.
			return ReadId64(0x00);
		}

		/// <summary>
		/// 读取BroadCast64芯片ID64。
		/// </summary>
		/// <param name="nSlot">读头槽位。</param>
		/// <returns>芯片ID64。</returns>
		public ID64 ReadId64(byte nSlot)
		{
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 3);
			cmd.Params[0] = nSlot;
			cmd.Params[1] = ICC_TYPE_TTF;
			cmd.Params[2] = INS_TTF_MC2K64;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			if(rsp.ParamsLen < 5)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			// This reply has no tag bytes, so the ID64 payload starts at Params[0].
			return new ID64(rsp.Params, 0);
		}

		/// <summary>
		/// 从ISO11784/5动物芯片中读取Animal_ID（AID）。
		/// </summary>
		/// <returns>Animal_ID（AID）。</returns>
		public ISO11784 ReadAID()
		{
			return ReadAID(0x00);
		}

		/// <summary>
		/// 读取ISO11784/5动物芯片中的数据。
		/// </summary>
		/// <param name="nSlot">读头槽位。</param>
		/// <returns>国家编码(TCN),动物识别号(AID)。</returns>
		public ISO11784 ReadAID(byte nSlot)
		{
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 3);
			cmd.Params[0] = nSlot;
			cmd.Params[1] = ICC_TYPE_TTF;
			cmd.Params[2] = INS_TTF_BC4K128;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			// Payload at offset 0: the AID in Params[0..7] and the trailer in Params[8..10].
			if(rsp.ParamsLen < 11)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			ISO11784 oISO = new ISO11784();
			oISO.AID = BitConverter.ToUInt64(rsp.Params, 0);
			oISO.Trailer[0] = rsp.Params[8];
			oISO.Trailer[1] = rsp.Params[9];
			oISO.Trailer[2] = rsp.Params[10];
			return oISO;
		}

		/// <summary>
		/// 从HDX芯片读取Animal_ID（AID）。
		/// </summary>
		/// <returns>Animal_ID（AID）。</returns>
		public ISO11784 ReadHDX()
		{
			return ReadHDX(0x00);
		}

		/// <summary>
		/// 从HDX芯片读取Animal_ID（AID）。
		/// </summary>
		/// <param name="nSlot">读头槽位。</param>
		/// <returns>Animal_ID（AID）。</returns>
		public ISO11784 ReadHDX(byte nSlot)
		{
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 3);
			cmd.Params[0] = nSlot;
			cmd.Params[1] = ICC_TYPE_TTF;
			cmd.Params[2] = INS_TTF_HDX;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			if(rsp.ParamsLen < 13)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            ISO11784 oISO = new ISO11784();
            // Unlike ReadAID, this reply has two leading bytes, so the AID starts at Params[2].
            oISO.AID = BitConverter.ToUInt64(rsp.Params, 2);
            oISO.Trailer[0] = rsp.Params[10];
            oISO.Trailer[1] = rsp.Params[11];
            oISO.Trailer[2] = rsp.Params[12];
            return oISO;
		}

		/// <summary>
		/// 从FDX_B芯片中读取内部子码
		/// </summary>
		/// <returns>内部子码。</returns>
		public FDXM ReadFDXM()
		{
			return ReadFDXM(0x00);
		}

		/// <summary>
		/// 从FDX_B芯片中读取内部子码
		/// </summary>
		/// <param name="nSlot">读头槽位。</param>
		/// <returns>内部子码。</returns>
		public FDXM ReadFDXM(byte nSlot)
		{
			// This command has four parameter bytes, one more than the other reads; Params[3] is
			// not set here.
			Command cmd = new Command(CLA_DEV_INTERACTION, CardBase.INS_ICCEVENT, 4);
			cmd.Params[0] = nSlot;
			cmd.Params[1] = ICC_TYPE_TTF;
			cmd.Params[2] = INS_TTF_MC4K128;
			Response rsp = m_oDevice.ExecuteCmd(cmd);
			if( rsp.ErrorCode != DeviceException.S_OK)
			{
				m_iErrorCode = rsp.ErrorCode;
				return null;
			}
			if(rsp.Params == null)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			if(rsp.ParamsLen < 11)
				throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
			// A value of 2 or more in Params[8] returns null just as a device error does, but
			// m_iErrorCode keeps its earlier value in this case.
			if(rsp.Params[8]>=2)
				return null;
			return FDXM.ParseFDXM(rsp.Params,0);
		}
	}
}
