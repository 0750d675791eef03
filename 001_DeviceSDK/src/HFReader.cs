namespace DeviceSDK {
	/// <summary>高频读头</summary>
	public class HFReader : Device
	{
		#region 构造函数

		/// <summary>创建新的HFReader类实例。</summary>
		public HFReader() {}

		/// <summary>创建新的HFReader类实例。</summary>
		/// <param name="oPort">数据包端口硬件通讯设备。</param>
		public HFReader( IPacketPort oPort) : base( oPort ) {}

		/// <summary>
		/// 创建一个新的HFReader类实例。
		/// </summary>
		/// <param name="strPortName">设备串口名称，如"COM1"。</param>
		/// <param name="strParams">串口设置字符串。设备波特率9600,n,8,1</param>
		public HFReader(string strPortName, string strParams) : base( strPortName, strParams ) {}

		#endregion
	}
}
