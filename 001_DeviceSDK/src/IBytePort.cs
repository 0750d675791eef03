namespace DeviceSDK
{
    /// <summary>
    /// 以字节为单位读取的端口。ReadByte无数据时返回-1。
    /// </summary>
    public interface IBytePort
    {
        bool IsOpen { get; }
        int ReadByte();
    }
}
