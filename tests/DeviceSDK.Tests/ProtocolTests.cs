using System;
using System.Collections.Generic;
using System.Linq;
using DeviceSDK;
using DeviceSDK.StandIn;
using Xunit;

namespace DeviceSDK.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void PacketRoundTripsThroughItsBytesWithCrc()
        {
            var packet = new FVPacket(0x21, 1, 3);
            packet.Params[0] = 0x41; packet.Params[1] = 0x02; packet.Params[2] = 0x17;
            byte[] bytes = new byte[packet.PacketSize];
            Assert.Equal(8, packet.ToBytes(bytes, 0));

            var back = new FVPacket(bytes, 0, 8);
            Assert.Equal(0x21, back.Ctl);
            Assert.Equal(new byte[] { 0x41, 0x02, 0x17 }, back.Params);
            Assert.True(back.IsLastPacket());

            bytes[7] ^= 0x01;
            Assert.Equal(DeviceException.ERRCODE_COMM_CRC, Assert.Throws<DeviceException>(() => new FVPacket(bytes, 0, 8)).ErrorCode);
        }

        [Fact]
        public void ResponseJoinsFramesAfterTheHeader()
        {
            var first = new FVPacket(0x60, 0x21, 6);
            Array.Copy(new byte[] { 0x05, 0x01, 0x04, 0x00, 0xAA, 0xBB }, first.Params, 6);
            var second = new FVPacket(0x60, 0x22, 2);
            second.Params[0] = 0xCC; second.Params[1] = 0xDD;

            var rsp = Response.CreateFromPackets(new List<FVPacket> { first, second });
            Assert.Equal(261, rsp.ErrorCode);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, rsp.Params);
            Assert.Equal(DeviceException.ERRCODE_COMM_RECV, Assert.Throws<DeviceException>(() => Response.CreateFromPackets(new List<FVPacket>())).ErrorCode);
        }

        [Fact]
        public void LongCommandIsSplitIntoFramesThatRebuildIt()
        {
            var port = new StandInReader { MaxPacketSize = 16 };
            var device = new Device(port);
            device.Open();
            byte[] data = new byte[30];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)(i + 1);
            port.Reply(0);
            device.WriteData(0x1000, 30, data);

            Assert.Equal(3, port.Sent.Count);
            Assert.Equal(new byte[] { 0x30, 0x31, 0x32 }, port.Sent.ConvertAll(p => p.MultiFrame).ToArray());
            byte[] cmd = port.Commands[0];
            Assert.Equal(4 + 8 + 30, cmd.Length);
            Assert.Equal(new byte[] { 0x00, 0x05, 38, 0, 0x00, 0x10, 0, 0, 30, 0, 0, 0 }, cmd.Take(12).ToArray());
            Assert.Equal(data, cmd.Skip(12).ToArray());
        }

        [Fact]
        public void LongReplyIsReadFromSeveralFrames()
        {
            var port = new StandInReader { MaxPacketSize = 16 };
            var device = new Device(port);
            device.Open();
            byte[] data = new byte[40];
            new Random(7).NextBytes(data);
            port.Reply(0, data);
            Assert.Equal(data, device.ReadData(0, 40));
        }

        [Fact]
        public void DeviceErrorCodeAndShortReplyBecomeExceptions()
        {
            var port = new StandInReader();
            var device = new Device(port);
            device.Open();
            port.Reply(0x0305);
            Assert.Equal(0x0305, Assert.Throws<DeviceException>(() => device.GetDeviceAddr()).ErrorCode);
            port.Reply(0, 1, 2);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_PACKET, Assert.Throws<DeviceException>(() => device.GetDeviceAddr()).ErrorCode);
            port.Reply(0, 1, 2, 3);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => device.ReadData(0, 4)).ErrorCode);
            Assert.Equal("Error Code is 0211", new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP).ToString());
        }
    }
}
