using System.Linq;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>Hitag-µ (0xE4), EL8265 (0xE8), Hitag-Q and Hitag-Mo (0xE5) block cards.</summary>
    public class HitagTests : CardTestBase
    {
        /// <summary>
        /// Requests addressed to one tag carry these bytes at positions 6-11.
        /// </summary>
        private static readonly byte[] Uid = { 1, 2, 3, 4, 5, 6 };
        private static readonly byte[] Pwd = { 0xA1, 0xA2, 0xA3, 0xA4 };

        [Fact]
        public void HitaguInventorySelectLoginAndBlocks()
        {
            // MFC travels in byte 5 of the login request.
            var tag = new Hitagu(reader) { MFC = 0x04 };
            byte[] uid = new byte[6];
            port.Reply(0, Uid);
            Assert.True(tag.Inventory(Hitagu.FLAG_SLOT1, uid, 0));
            Assert.Equal(Uid, uid);
            Assert.Equal(new byte[] { 0, 0xE4, 0x00, 0x10, 0, 0, 0, 0, 0, 0, 0, 0 }, Sent(0));
            // UIDString prints the UID bytes in reverse order.
            Assert.Equal("060504030201", Hitagu.UIDString(uid));
            port.Reply(0);
            Assert.True(tag.Select(uid));
            // Select puts the UID right after the six-byte header.
            Assert.Equal(new byte[] { 0, 0xE4, 0x03, 0, 0, 0 }.Concat(Uid), Sent(1));
            port.Reply(0);
            Assert.True(tag.Login(Pwd, uid));
            // An addressed request has 0x10 in byte 3, with the UID and then the password after
            // the header.
            Assert.Equal(new byte[] { 0, 0xE4, 0x04, 0x10, 0, 0x04 }.Concat(Uid).Concat(Pwd), Sent(2));
            port.Reply(0, Uid);
            Assert.Equal(Uid, tag.ReadUID());
            Assert.Equal(new byte[] { 0, 0xE4, 0x05, 0, 0, 0 }, Sent(3));

            byte[] data = new byte[8];
            port.Reply(0, Bytes(1, 8));
            Assert.True(tag.ReadBlocks(2, 2, data, 0));
            // Without a UID, the block read leaves byte 3 and the UID field at zero.
            Assert.Equal(new byte[] { 0, 0xE4, 0x06, 0, 2, 2, 0, 0, 0, 0, 0, 0 }, Sent(4));
            port.Reply(0);
            Assert.True(tag.WriteBlock(2, data, 4, uid));
            // The block data is taken from index 4 of the array, that is bytes 5 to 8.
            Assert.Equal(new byte[] { 0, 0xE4, 0x07, 0x10, 2, 0 }.Concat(Uid).Concat(Bytes(5, 4)), Sent(5));
            port.Reply(0);
            Assert.True(tag.LockBlock(3));
            Assert.Equal(new byte[] { 0, 0xE4, 0x08, 0, 3, 0 }, Sent(6).Take(6));

            byte[] fdxb = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            port.Reply(0);
            Assert.True(tag.FormatFDXBInReady(Aid, true));
            // With the flag true, the format request carries 0x40 in byte 3 and the 16-byte image
            // after a 12-byte header.
            Assert.Equal(new byte[] { 0, 0xE4, 0x09, 0x40, 0, 0, 0, 0, 0, 0, 0, 0 }.Concat(fdxb), Sent(7));

            byte[] info = new byte[13];
            port.Reply(0, Bytes(20, 13));
            Assert.True(tag.GetSystemInfo(info, 0));
            Assert.Equal(Bytes(20, 13), info);
            Assert.Equal(0x0A, Sent(8)[2]);
            // Nine blocks in one read is refused with ERRCODE_FUNCTION_PARAM.
            Assert.Equal(DeviceException.ERRCODE_FUNCTION_PARAM, Assert.Throws<DeviceException>(() => tag.ReadBlocks(0, 9, new byte[36], 0)).ErrorCode);
        }

        [Fact]
        public void HitaguChangeFdxbWritesFourBlocksAndReadsThemBack()
        {
            var tag = new Hitagu(reader);
            byte[] fdxb = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            // ChangeFDXB uses four reads, four writes and four read-backs; the writes are Sent(4)
            // to Sent(7).
            for (int i = 0; i < 4; i++) port.Reply(0, 0, 0, 0, 0);
            for (int i = 0; i < 4; i++) port.Reply(0);
            for (int i = 0; i < 4; i++) port.Reply(0, fdxb.Skip(i * 4).Take(4).ToArray());
            Assert.True(tag.ChangeFDXB(Aid, Uid));
            for (int i = 0; i < 4; i++)
                Assert.Equal(fdxb.Skip(i * 4).Take(4), Sent(4 + i).Skip(12));
            // Every read and write is addressed to the given tag.
            Assert.All(Enumerable.Range(0, 12), i => Assert.Equal(new byte[] { 0x10 }.Concat(Uid), Sent(i).Skip(3).Take(1).Concat(Sent(i).Skip(6).Take(6))));
            // Configuring that tag locks its blocks by its UID too.
            port.Reply(0, 0x2D, 0, 0, 0);
            for (int i = 0; i < 4; i++) port.Reply(0);
            Assert.True(tag.ConfigFDXB(false, true, Uid));
            Assert.All(Enumerable.Range(13, 4), i => Assert.Equal(new byte[] { 0x08, 0x10, (byte)(i - 13), 0 }.Concat(Uid), Sent(i).Skip(2)));
            port.Commands.Clear();
            for (int i = 0; i < 4; i++) port.Reply(0, 0, 0, 0, 0);
            for (int i = 0; i < 4; i++) port.Reply(0);
            for (int i = 0; i < 4; i++) port.Reply(0, 0, 0, 0, 0);
            // Without a UID the same sequence runs, and a zero read-back fails with
            // ERRCODE_LF_UNKNOWN.
            Assert.False(tag.ChangeFDXB(Aid));
            Assert.Equal(DeviceException.ERRCODE_LF_UNKNOWN, tag.ErrorCode);
        }

        [Fact]
        public void El8265FormatsFromTheGivenIndexAndLocksTheAddressedTag()
        {
            var tag = new EL8265(reader);
            byte[] fdxb = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            // Ten acknowledged commands, starting with the four block writes, come before the four
            // read-backs.
            for (int i = 0; i < 10; i++) port.Reply(0);
            for (int i = 0; i < 4; i++) port.Reply(0, fdxb.Skip(i * 4).Take(4).ToArray());
            // The configuration the format writes (0x89, then zeros) is already there.
            port.Reply(0, 0x89, 0, 0, 0);
            for (int i = 0; i < 4; i++) port.Reply(0);
            // The image starts at index 4, so the leading 9s are never written.
            Assert.True(tag.FormatFDXB(0, new byte[] { 9, 9, 9, 9 }.Concat(fdxb).ToArray(), 4, false, true, Pwd, Uid));
            for (int i = 0; i < 4; i++)
                Assert.Equal(new byte[] { 0x10, (byte)i, 0 }.Concat(Uid).Concat(fdxb.Skip(i * 4).Take(4)), Sent(i).Skip(3));
            // The configuration read addresses 0xFF in byte 4.
            Assert.Equal(0xFF, Sent(14)[4]);
            Assert.All(Enumerable.Range(15, 4), i => Assert.Equal(new byte[] { 0x08, 0x10, (byte)(i - 15), 0 }.Concat(Uid), Sent(i).Skip(2)));
            // Nineteen commands are 10 acknowledged, 4 read-backs, 1 configuration read and 4
            // locks, so the configuration is not written again.
            Assert.Equal(19, port.Commands.Count);
        }

        [Fact]
        public void El8265InventoryLoginUidBlocksAndReset()
        {
            var tag = new EL8265(reader) { MFC = 0x04 };
            byte[] uid = new byte[6];
            port.Reply(0, Uid);
            Assert.True(tag.Inventory(EL8265.FLAG_SLOT1, uid, 0));
            Assert.Equal(new byte[] { 0, 0xE8, 0x00, 0x10, 0, 0 }, Sent(0).Take(6));
            port.Reply(0);
            Assert.True(tag.Login(1, Pwd, uid));
            // The first argument of Login goes into byte 0 of the request.
            Assert.Equal(new byte[] { 1, 0xE8, 0x04, 0x10, 0, 0x04 }.Concat(Uid).Concat(Pwd), Sent(1));
            // Reading the UID also selects the tag.
            port.Reply(0, Uid);
            port.Reply(0);
            Assert.Equal(Uid, tag.ReadUID());
            Assert.Equal(new byte[] { 0, 0xE8, 0x05, 0 }, Sent(2));
            // The second request, command 0x03, is the select.
            Assert.Equal(0x03, Sent(3)[2]);
            byte[] data = new byte[4];
            port.Reply(0, 9, 8, 7, 6);
            Assert.True(tag.ReadBlocks(5, 1, data, 0));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, data);
            port.Reply(0);
            Assert.True(tag.WriteBlock(5, data, 0));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, Sent(5).Skip(12));
            port.Reply(0);
            Assert.True(tag.LockBlock(5));
            port.Reply(0);
            Assert.True(tag.Reset());
            // EL8265 command codes: read 0x06, write 0x07, lock 0x08, reset 0x09.
            Assert.Equal(new byte[] { 0x06, 0x07, 0x08, 0x09 }, Enumerable.Range(4, 4).Select(i => Sent(i)[2]));
            port.Reply(0, 1, 2);
            // A two-byte UID reply throws ERRCODE_PROTOCOL_RSP.
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => tag.ReadUIDInReady()).ErrorCode);
        }

        [Fact]
        public void HitagQLoginSendsTheWholePasswordAndWritesBlocks()
        {
            var tag = new HitagQ(reader) { MFC = 0x04 };
            port.Reply(0);
            Assert.True(tag.Login(Pwd));
            // Without a UID, bytes 6-11 are zero and the whole four-byte password follows.
            Assert.Equal(new byte[] { 0, 0xE5, 0x00, 0, 0, 0x04, 0, 0, 0, 0, 0, 0 }.Concat(Pwd), Sent(0));
            port.Reply(0, Uid);
            Assert.Equal(Uid, tag.ReadUIDInReady());
            byte[] data = new byte[8];
            port.Reply(0, Bytes(1, 8));
            Assert.True(tag.ReadBlocks(0, 2, data, 0));
            Assert.Equal(new byte[] { 0, 0xE5, 0x02, 0, 0, 2 }, Sent(2).Take(6));
            port.Reply(0);
            Assert.True(tag.WriteBlock(1, data, 4));
            Assert.Equal(new byte[] { 0, 0xE5, 0x03, 0, 1, 0 }.Concat(new byte[6]).Concat(Bytes(5, 4)), Sent(3));
            port.Reply(0);
            Assert.True(tag.LockBlock(1));
            Assert.Equal(0x04, Sent(4)[2]);
            port.Reply(0);
            Assert.True(tag.FormatFDXBInReady(Aid, false));
            // The FDXB image follows the 12-byte header unchanged.
            Assert.Equal(Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true), Sent(5).Skip(12));
            port.Reply(0, 1, 2, 3);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => tag.ReadUIDInReady()).ErrorCode);
        }

        [Fact]
        public void HitagMoReadsUidBlocksAndChecksFdxb()
        {
            var tag = new HitagMo(reader);
            port.Reply(0, Uid);
            Assert.Equal("060504030201", HitagMo.UIDString(tag.ReadUIDInReady()));
            // Hitag-Mo shares the chip code 0xE5 with Hitag-Q.
            Assert.Equal(new byte[] { 0, 0xE5, 0x01 }, Sent(0).Take(3));
            byte[] data = new byte[4];
            port.Reply(0, 4, 3, 2, 1);
            Assert.True(tag.ReadBlocks(7, 1, data, 0));
            Assert.Equal(new byte[] { 0, 0xE5, 0x02, 0, 7, 1 }, Sent(1).Take(6));
            port.Reply(0);
            Assert.True(tag.WriteBlock(7, data, 0));
            Assert.Equal(data, Sent(2).Skip(12));
            port.Reply(0);
            Assert.True(tag.LockBlock(7));
            port.Reply(0);
            Assert.True(tag.FormatFDXBInReady(Aid, true));
            Assert.Equal(0x40, Sent(4)[3]);

            byte[] fdxb = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            for (int i = 0; i < 4; i++) port.Reply(0, fdxb.Skip(i * 4).Take(4).ToArray());
            Assert.True(tag.CheckFDXB(Aid));
            for (int i = 0; i < 4; i++) port.Reply(0, 0, 0, 0, 0);
            Assert.False(tag.CheckFDXB(Aid));
            Assert.Equal(DeviceException.ERRCODE_LF_UNKNOWN, tag.ErrorCode);
            // A read of zero blocks is refused, as a read of too many is.
            Assert.Equal(DeviceException.ERRCODE_FUNCTION_PARAM, Assert.Throws<DeviceException>(() => tag.ReadBlocks(0, 0, data, 0)).ErrorCode);
        }
    }
}
