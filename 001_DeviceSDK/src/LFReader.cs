namespace DeviceSDK {
	/// <summary>低频读头(兼容所有ISO11784/85动物芯片)。</summary>
	public class LFReader : Device
	{

		#region 读头命令字

		/// <summary>设备命令字</summary>
		internal const byte CLA_LF				= 0x11;
		/// <summary>配置</summary>
		internal const byte INS_LF_CONFIG		= 0x00;
		/// <summary>复位</summary>
		internal const byte INS_LF_RESET		= 0x01;
		/// <summary>读取当前数据设定值</summary>
		internal const byte INS_LF_GETATTR		= 0x02;
		/// <summary>设定随后解读的数据的格式</summary>
		internal const byte INS_LF_SETATTR		= 0x03;
		/// <summary>读取动物芯片内存储的数据</summary>
		internal const byte INS_LF_CARD			= 0x04;
		/// <summary>循环读取动物芯片内存储的数据(异步)</summary>
		internal const byte INS_LF_CARD_ASYNC	= 0x05;

		#endregion

		#region 构造函数

		/// <summary>创建新的LFReader类实例。</summary>
		public LFReader() {}

		/// <summary>
		/// 创建新的LFReader类实例。
		/// </summary>
		public LFReader(IPacketPort oPort) : base( oPort ) {}

		/// <summary>
		/// 创建一个新的LFReader类实例。
		/// </summary>
		/// <param name="strPortName">设备串口名称，如"COM1"。</param>
		/// <param name="strParams">串口设置字符串。设备波特率9600,n,8,1</param>
		public LFReader(string strPortName, string strParams) : base( strPortName, strParams ) {}

		#endregion

		#region 方法

		/// <summary>
		/// 出厂默认的配置信息中，LF选项就包含了此四个参数。通常只需要设定线圈感应的增益参数。
		/// 但是由于购买的产品中可能会不包含出厂默认的配置信息，所以发生用户通讯口被重置的情况时，用户也能够直接通过这两个命令再次配置感应开关的参数，从而达到正常使用的目的。
		/// 缺省为同时兼容所有类型的电子芯片（动物芯片，会客证等）。缺省的天线增益值为24dB。
		/// <seealso cword="LFReader.GetScanMode">GetScanMode方法</seealso>
		/// </summary>
		/// <param name="nGain">天线增益。取值"FCD1H" 为 24dB，"0D93H" 为 30dB，"0B89H" 为 36dB。</param>
		public void LFConfig(byte nGain)
		{
			this.LFConfig( 0x00,  0x08, nGain);
		}
		/// <summary>
		/// 出厂默认的配置信息中，LF选项就包含了此四个参数。通常只需要设定线圈感应的增益参数。
		/// 但是由于购买的产品中可能会不包含出厂默认的配置信息，所以发生用户通讯口被重置的情况时，用户也能够直接通过这两个命令再次配置感应开关的参数，从而达到正常使用的目的。
		/// 缺省为同时兼容所有类型的电子芯片（动物芯片，会客证等）。缺省的天线增益值为24dB。
		/// <seealso cword="LFReader.GetScanMode">GetScanMode方法</seealso>
		/// </summary>
		/// <param name="nSlot">读卡器类型。为兼容需要，目前仅指定为 0x00表示支持单槽读头。</param>
		/// <param name="nGain">天线增益。取值"FCD1H" 为 24dB，"0D93H" 为 30dB，"0B89H" 为 36dB。</param>
		public void LFConfig(byte nSlot, byte nGain)
		{
			this.LFConfig( nSlot,  0x08, nGain);
		}
		/// <summary>
		/// 出厂默认的配置信息中，LF选项就包含了此四个参数。通常只需要设定线圈感应的增益参数。
		/// 但是由于购买的产品中可能会不包含出厂默认的配置信息，所以发生用户通讯口被重置的情况时，用户也能够直接通过这两个命令再次配置感应开关的参数，从而达到正常使用的目的。
		/// 缺省为同时兼容所有类型的电子芯片（动物芯片，会客证等）。缺省的天线增益值为24dB。
		/// <seealso cword="LFReader.GetScanMode">GetScanMode方法</seealso>
		/// </summary>
		/// <param name="nSlot">读卡器类型。为兼容需要，目前仅指定为 0x00表示支持单槽读头。</param>
		/// <param name="nCardType">指定首选的感应的电子芯片类型。
		/// nSlot为0 的低频读头支持三种类型： 
		/// 指定为ICC_TYPE_UNKNOWN(08H)可以兼容所有类型的电子芯片（动物芯片，会客证等）。
		/// 指定为ICC_TYPE_ISO11784(35H)时首先读取动物芯片。
		/// 指定为ICC_TYPE_FDX_M(37H)时首先FDXM动物芯片。
		/// </param>
		/// <param name="nGain">天线增益。取值"FCD1H" 为 24dB，"0D93H" 为 30dB，"0B89H" 为 36dB。</param>
		public void LFConfig(byte nSlot, byte nCardType, byte nGain)
		{
			// Layout is slot, preferred chip type, a reserved zero byte, then gain; the shorter
			// overloads pass 08H, all chip types, for the chip type.
			Command cmd = new Command(CLA_LF, INS_LF_CONFIG, 4);
            cmd.Params[0] = nSlot;
            cmd.Params[1] = nCardType;
			cmd.Params[2] = 0x00;
            cmd.Params[3] = nGain;
			Response rsp = ExecuteCmd(cmd);
            if (rsp.ErrorCode != DeviceException.S_OK)
                throw new DeviceException( rsp.ErrorCode );
		}
		/// <summary>低频读头复位。</summary>
		/// <param name="_ms">复位时间。</param>
		public void LFReset(short _ms)
		{
			// Slot 0x00 is the only value the other LFConfig and LFReset overloads ever send.
			this.LFReset(0x00, _ms);
		}
		/// <summary>低频读头复位。</summary>
		/// <param name="nSlot">读卡器类型。为兼容需要，目前仅指定为 0x00表示支持单槽读头。</param>
		/// <param name="_ms">复位时间。</param>
		public void LFReset(byte nSlot, short _ms)
		{
			Command cmd = new Command(CLA_LF, INS_LF_RESET, 4);
            cmd.Params[0] = nSlot;
            cmd.Params[1] = 0x00;
			// The reset time goes out little-endian: low byte first, then high byte, so 500 ms is
			// sent as 0xF4, 0x01.
			cmd.Params[2] = (byte)_ms;
			cmd.Params[3] = (byte)(_ms>>8);
			Response rsp = ExecuteCmd(cmd);
            if( rsp.ErrorCode != DeviceException.S_OK)
				throw new DeviceException( rsp.ErrorCode );
		}

        /// <summary>
		/// 从读头中检索存储动物芯片ICC_TYPE_FDX_M信息都采用哪种输出格式。
		/// 出厂默认的设置输出时会添加国家代码和区域代码。
		/// </summary>
		public byte GetScanMode()
		{
			return this.GetScanMode(0x00);
		}
		/// <summary>
		/// 从动物芯片读头第一感应线圈中检索存储动物芯片ICC_TYPE_FDX_M信息都采用哪种输出格式。
		/// 出厂默认的设置输出时会添加国家代码和区域代码。
		/// </summary>
		/// <param name="nSlot">读卡器类型。为兼容需要，目前仅指定为 0x00表示支持单槽读头。</param>
		public byte GetScanMode(byte nSlot)
		{
			// This is an attribute query (CLA_COMMON, INS_GETATTR) with 0x30 as its first parameter,
			// not CLA_LF, so it goes through a different command path than the other reader
			// commands.
			Command cmd = new Command(CLA_COMMON, INS_GETATTR, 2);
			cmd.Params[0] = 0x30;
            cmd.Params[1] = nSlot;
			Response rsp = ExecuteCmd(cmd);
            if( rsp.ErrorCode != DeviceException.S_OK)
				throw new DeviceException( rsp.ErrorCode );
			// A successful reply must carry at least one byte; an empty payload is reported as
			// ERRCODE_PROTOCOL_RSP rather than returning zero.
			if(rsp.ParamsLen < 1)
				throw new DeviceException( DeviceException.ERRCODE_PROTOCOL_RSP );
			return rsp.Params[0];
		}

		#endregion
	}
}
