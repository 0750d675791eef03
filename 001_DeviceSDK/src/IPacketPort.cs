using System;

namespace DeviceSDK
{
    /// <summary>
    /// 以FV数据包为单位收发的端口。
    /// </summary>
    public interface IPacketPort : IDisposable
    {
        bool Open();
        void Close();
        bool IsOpen { get; }
        void Clear();
        byte MaxPacketSize { get; }
        void SendPacket(FVPacket oPacket);
        FVPacket ReceivePacket();
    }
}
