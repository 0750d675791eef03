namespace DeviceSDK
{
    /// <summary>
    /// 读写器接口：卡类通过它向读写器发送命令并取得响应。
    /// </summary>
    public interface IDevice
    {
        Response ExecuteCmd(Command oCmd);
    }
}
