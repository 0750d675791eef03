namespace DeviceSDK
{
    /// <summary>
    /// 通讯端口的公共部分。
    /// </summary>
    public interface ICommPort
    {
        string PortName { get; }
        int Timeout { get; set; }
        bool Open();
        void Close();
        bool IsOpen { get; }
    }
}
