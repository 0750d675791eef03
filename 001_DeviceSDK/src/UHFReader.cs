namespace DeviceSDK {
	/// <summary>超高频读头</summary>
	public class UHFReader : Device
	{

		#region 构造函数
		
		/// <summary>创建新的UHFReader类实例。</summary>
		public UHFReader() {}
		
		/// <summary>创建新的UHFReader类实例。</summary>
		/// <param name="oPort">数据包端口硬件通讯设备。</param>
		public UHFReader( IPacketPort oPort) : base( oPort ) {}

		/// <summary>
		/// 创建一个新的UHFReader类实例。
		/// </summary>
		/// <param name="strPortName">设备串口名称，如"COM1"。</param>
		/// <param name="strParams">串口设置字符串。设备波特率9600,n,8,1</param>
		public UHFReader(string strPortName, string strParams) : base( strPortName, strParams ) {}

		#endregion
	}
}
