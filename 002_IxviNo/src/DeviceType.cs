/*
 * Holds one entry of config/deviceType.json as built by Assistant.LoadDeviceType.
 */
namespace IxviNo
{
	public class DeviceType
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Prefix { get; set; }
		public int Mode { get; set; }
		public int[] TagTypes { get; set; }
		public string[] Types { get; set; }
	}

}
