/*
 * Tests the reader-management commands of Device and the commands LFReader adds, on a
 * StandInReader with no card layer. Sent here returns the whole command (class, instruction and
 * two length bytes included), so the expected arrays show the full frame body. Each test queues
 * one reply per command in call order. Multi-byte numbers travel little-endian, as the expected
 * bytes show.
 */
using System;
using System.Linq;
using DeviceSDK;
using DeviceSDK.StandIn;
using Xunit;

namespace DeviceSDK.Tests
{
    public class DeviceTests
    {
        private readonly StandInReader port = new StandInReader();

        private byte[] Sent(int i)
        {
            return port.Commands[i];
        }

        [Fact]
        public void ReaderManagementCommandsAndReplies()
        {
            var device = new Device(port);
            Assert.True(device.Open());
            Assert.True(device.IsValid);

            port.Reply(0, 0x12, 0x34, 0x56, 0x78);
            // GetDeviceAddr shows its bytes in order as hex, while GetDeviceNo and GetDeviceState
            // read theirs little-endian: 78 56 34 12 gives "12345678", and 02 01 gives 0x0102.
            Assert.Equal("12345678", device.GetDeviceAddr());
            port.Reply(0, 0x78, 0x56, 0x34, 0x12);
            Assert.Equal("12345678", device.GetDeviceNo());
            port.Reply(0, 0x02, 0x01, 0, 0);
            Assert.Equal(0x0102, device.GetDeviceState());
            port.Reply(0, 0x50, 0x54);
            Assert.Equal("5054", device.GetDeviceType());
            port.Reply(0, 0x01, 0x0A);
            Assert.Equal("01.0A", device.GetDeviceVersion());
            port.Reply(0, 0x20, 0x08);
            Assert.Equal("2008", device.GetProxyId());
            port.Reply(0, 7);
            Assert.Equal(7, device.GetAuthCount());
            // All seven getters send class 0, instruction 0 and a single parameter byte naming the
            // item, listed here in call order.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x00, 0x04, 0x03, 0x12, 0x11 },
                Enumerable.Range(0, 7).Select(i => Sent(i)[4]).ToArray());
            Assert.All(Enumerable.Range(0, 7), i => Assert.Equal(new byte[] { 0x00, 0x00, 1, 0 }, Sent(i).Take(4)));

            port.Reply(0, 0xAB, 0xCD);
            // AddAuthItem sends the index as two bytes, then the id and the key as hex; the reply
            // must echo the key.
            device.AddAuthItem(3, "2008", "ABCD");
            Assert.Equal(new byte[] { 0x00, 0x0A, 6, 0, 3, 0, 0x20, 0x08, 0xAB, 0xCD }, Sent(7));

            port.Reply(0);
            // Each value goes as two little-endian bytes after two zeros: 2000 is 0x07D0, sent as
            // D0 07.
            device.DoBeep(2000, 2, 100, 50);
            Assert.Equal(new byte[] { 0x00, 0x03, 10, 0, 0, 0, 0xD0, 0x07, 2, 0, 100, 0, 50, 0 }, Sent(8));

            port.Reply(0);
            // The name is padded with zeros to eight bytes, and "0102" goes as the hex bytes 1 and
            // 2.
            device.Format("PWD", "0102");
            Assert.Equal(new byte[] { 0x00, 0x02, 10, 0, (byte)'P', (byte)'W', (byte)'D', 0, 0, 0, 0, 0, 1, 2 }, Sent(9));

            port.Reply(0);
            // The year goes as 26 and the milliseconds as two bytes, with 999 sent as E7 03.
            device.SetTime(new DateTime(2026, 12, 14, 8, 30, 15, 999));
            Assert.Equal(new byte[] { 0x00, 0x09, 8, 0, 26, 12, 14, 8, 30, 15, 0xE7, 0x03 }, Sent(10));
            port.Reply(0, 26, 12, 14, 8, 30, 15, 0xE7, 0x03);
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 15, 999), device.GetTime());
            // A six-byte time reply is also accepted and gives zero milliseconds.
            port.Reply(0, 26, 12, 14, 8, 30, 15);
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 15), device.GetTime());

            port.Reply(0, 9, 8, 7);
            // Address and count each go as four bytes; 0x1000 is sent as 00 10 00 00.
            Assert.Equal(new byte[] { 9, 8, 7 }, device.ReadData(0x1000, 3));
            Assert.Equal(new byte[] { 0x00, 0x04, 8, 0, 0x00, 0x10, 0, 0, 3, 0, 0, 0 }, Sent(13));
            port.Reply(0);
            device.WriteData(0x20, 2, new byte[] { 5, 6 });
            Assert.Equal(new byte[] { 0x00, 0x05, 10, 0, 0x20, 0, 0, 0, 2, 0, 0, 0, 5, 6 }, Sent(14));
        }

        [Fact]
        public void ReadIOAndWriteIOUseTheIOCommands()
        {
            var device = new Device(port);
            device.Open();
            port.Reply(0, 0x78, 0x56, 0x34, 0x12);
            Assert.Equal(0x12345678u, device.ReadIO(2));
            Assert.Equal(new byte[] { 0x00, 0x06, 4, 0, 2, 0, 0, 0 }, Sent(0));
            port.Reply(0);
            // WriteIO sends the index and the value as four bytes each; 0x0102 is sent as 02 01 00
            // 00.
            device.WriteIO(1, 0x0102);
            Assert.Equal(new byte[] { 0x00, 0x07, 8, 0, 1, 0, 0, 0, 2, 1, 0, 0 }, Sent(1));
        }

        [Fact]
        public void AuthItemThatIsNotEchoedIsRefused()
        {
            var device = new Device(port);
            device.Open();
            port.Reply(0, 0xAB, 0xCE);
            // The reply AB CE does not echo the key ABCD, so AddAuthItem throws
            // ERRCODE_FUNCTION_FAILED.
            Assert.Equal(DeviceException.ERRCODE_FUNCTION_FAILED, Assert.Throws<DeviceException>(() => device.AddAuthItem(0, "2008", "ABCD")).ErrorCode);
        }

        [Fact]
        public void ReadersAddTheirOwnCommandsOverDevice()
        {
            var lf = new LFReader(port);
            lf.Open();
            port.Reply(0);
            lf.LFConfig(0, 0x35, 0x24);
            port.Reply(0);
            lf.LFReset(500);
            // Given only the gain, the reader takes every chip type (08H).
            port.Reply(0);
            lf.LFConfig(0x24);
            Assert.Equal(new byte[] { 0, 0x08, 0, 0x24 }, Sent(2).Skip(4));
            port.Reply(0, 2);
            Assert.Equal(2, lf.GetScanMode());
            Assert.Equal(new byte[] { 0, 0x35, 0, 0x24 }, Sent(0).Skip(4));
            // LFReset puts its value in the last two of four bytes: 500 is 0x01F4, sent as F4 01.
            Assert.Equal(new byte[] { 0, 0, 0xF4, 0x01 }, Sent(1).Skip(4));
            // GetScanMode is a plain Device command with class 0, instruction 0 and parameters
            // 0x30 and 0.
            Assert.Equal(new byte[] { 0x00, 0x00, 2, 0, 0x30, 0 }, Sent(3));
            port.Reply(0);
            // An empty reply to GetScanMode throws ERRCODE_PROTOCOL_RSP, and a reader error on
            // LFReset throws with the reader's code.
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => lf.GetScanMode()).ErrorCode);
            port.Reply(0x0301);
            Assert.Equal(0x0301, Assert.Throws<DeviceException>(() => lf.LFReset(1)).ErrorCode);
        }
    }
}
