using System;
using System.Linq;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using DeviceSDK.StandIn;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>
    /// Card classes are driven through a Device on the stand-in reader: the tests check the
    /// command each method builds and what it decodes from the reply bytes.
    /// </summary>
    public abstract class CardTestBase
    {
        /// <summary>
        /// xUnit makes a new test-class instance for each test, so each test starts with an empty
        /// Commands list and an empty reply queue.
        /// </summary>
        protected readonly StandInReader port = new StandInReader();
        protected readonly Device reader;
        /// <summary>
        /// Shared sample animal id whose TagBytes, FDX-B and HDX images give the expected bytes;
        /// its Id is the country code followed by the national number, so 156 and 123456789012 give
        /// "156123456789012".
        /// </summary>
        protected static readonly ISO11784 Aid = new ISO11784(156, 123456789012);

        protected CardTestBase()
        {
            // The tests rely on Open sending no command, so command 0 in each test is the first
            // card call.
            reader = new Device(port);
            reader.Open();
        }

        /// <summary>Parameters of command i after class and instruction.</summary>
        protected byte[] Sent(int i, byte cla = 0x11, byte ins = 0x04)
        {
            // Checking class and instruction first makes an off-by-one command index fail here;
            // Skip(4) then drops those two bytes and the two length bytes. Most chips use
            // 0x11/0x04, while EM4026 passes instruction 0x05.
            Assert.Equal(cla, port.Commands[i][0]);
            Assert.Equal(ins, port.Commands[i][1]);
            return port.Commands[i].Skip(4).ToArray();
        }

        /// <summary>
        /// Consecutive byte values, for example Bytes(1, 4) is {1, 2, 3, 4}; the cast wraps values
        /// above 255.
        /// </summary>
        protected static byte[] Bytes(int from, int count)
        {
            return Enumerable.Range(from, count).Select(i => (byte)i).ToArray();
        }
    }

    public class CardTests : CardTestBase
    {

        [Fact]
        public void TtfTagReadsEachChipFamily()
        {
            var tag = new TTFTag(reader);
            // The first payload byte, followed by 0, picks the decoded type. 0x40 gives an
            // ISO11784 whose Trailer is the three bytes after the eight tag bytes, 0x20 an ID64,
            // 0x04 a hex string of the data and 0x41 an FDXM.
            port.Reply(0, new byte[] { 0x40, 0 }.Concat(Aid.TagBytes.Take(8)).Concat(new byte[] { 0x80, 0x75, 0x99 }).ToArray());
            var aid = (ISO11784)tag.ReadTTF();
            Assert.Equal(new byte[] { 0, 0xE0, 0x00 }, Sent(0));
            Assert.Equal("156123456789012", aid.Id);
            Assert.Equal(new byte[] { 0x80, 0x75, 0x99 }, aid.Trailer);
            port.Reply(0, 0x20, 0, 0x12, 0x34, 0x56, 0x78, 0x9A);
            Assert.Equal("123456789A", ((ID64)tag.ReadTTF()).Id);
            port.Reply(0, 0x04, 0, 1, 2, 3, 4, 5);
            Assert.Equal("0102030405", tag.ReadTTF());
            port.Reply(0, 0x41, 0, 42, 0, 0, 0, 0, (byte)'C', (byte)'N', 0, 0, 0, 1);
            // FDXM puts the two-letter country first and pads the number 42 to twelve digits.
            Assert.Equal("CN000000000042", ((FDXM)tag.ReadTTF()).Id);

            // ReadId64 sends its argument as the first parameter, and the third parameter is the
            // function: 1 here, 2 for ReadAID, 3 for ReadHDX and 4 for ReadFDXM, against 0 for
            // ReadTTF. The four ReadTTF calls above used commands 0 to 3.
            port.Reply(0, 0x12, 0x34, 0x56, 0x78, 0x9A);
            Assert.Equal("123456789A", tag.ReadId64(1).Id);
            Assert.Equal(new byte[] { 1, 0xE0, 0x01 }, Sent(4));
            port.Reply(0, Aid.TagBytes);
            Assert.Equal(Aid.AID, tag.ReadAID().AID);
            Assert.Equal(0x02, Sent(5)[2]);
            port.Reply(0, new byte[] { 0x10, 0 }.Concat(Aid.TagBytes).ToArray());
            Assert.Equal(Aid.AID, tag.ReadHDX().AID);
            Assert.Equal(0x03, Sent(6)[2]);
            port.Reply(0, 42, 0, 0, 0, 0, (byte)'C', (byte)'N', 0, 0, 0, 1);
            Assert.Equal("CN000000000042", tag.ReadFDXM().Id);
            Assert.Equal(0x04, Sent(7)[2]);

            // A reader error code with no payload makes ReadAID return null and keep the code in
            // ErrorCode instead of throwing.
            port.Reply(0x0301);
            Assert.Null(tag.ReadAID());
            Assert.Equal(0x0301, tag.ErrorCode);
            // An unknown type 0x77 and a three-byte HDX reply are both rejected with
            // ERRCODE_PROTOCOL_RSP.
            port.Reply(0, 0x77, 0);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => tag.ReadTTF()).ErrorCode);
            port.Reply(0, 1, 2, 3);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => tag.ReadHDX()).ErrorCode);
        }

        [Fact]
        public void HitagSActivatesAuthenticatesAndReadsAndWrites()
        {
            var tag = new HitagS(reader);
            // Active sends function 0 and splits the eight reply bytes. The first four are the
            // UID, shown in UIDString last byte first (01 02 03 04 gives "04030201"), and the last
            // four are the configuration.
            port.Reply(0, 0x01, 0x02, 0x03, 0x04, 0xAA, 0xBB, 0xCC, 0xDD);
            Assert.True(tag.Active(0, out byte[] config));
            Assert.Equal(new byte[] { 0, 0xE1, 0 }, Sent(0));
            Assert.Equal("04030201", tag.UIDString);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, config);

            // Auth depends on the earlier Active: its command carries that UID in received order,
            // then the six key bytes and three zeros, and it returns the reply bytes.
            port.Reply(0, 9, 8, 7, 6);
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, tag.Auth(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }));
            Assert.Equal(new byte[] { 0, 0xE1, 1, 1, 2, 3, 4, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0, 0, 0 }, Sent(1));

            // ReadPage fills four bytes at the offset, so page[0] and page[1] stay zero; WritePage
            // sends function 3, the page number and the four bytes from the offset.
            byte[] page = new byte[6];
            port.Reply(0, 5, 6, 7, 8);
            Assert.True(tag.ReadPage(4, page, 2));
            Assert.Equal(new byte[] { 0, 0, 5, 6, 7, 8 }, page);
            port.Reply(0);
            Assert.True(tag.WritePage(5, page, 2));
            Assert.Equal(new byte[] { 0, 0xE1, 3, 5, 5, 6, 7, 8 }, Sent(3));
            byte[] block = new byte[16];
            port.Reply(0, Bytes(1, 16));
            Assert.True(tag.ReadBlock(2, block, 0));
            Assert.Equal(Bytes(1, 16), block);
            port.Reply(0);
            Assert.True(tag.WriteBlock(3, block, 0));
            Assert.Equal(new byte[] { 0, 0xE1, 6, 3 }.Concat(Bytes(1, 16)), Sent(5));

            // FDX-B goes to block 1 high bit first; it is written only when it differs and is read back.
            byte[] fdxb = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, false);
            // On the first call block 1 reads as zeros, so ChangeFDXB writes it (command 7) and
            // reads it back (command 8) as the image.
            port.Reply(0, new byte[16]);
            port.Reply(0);
            port.Reply(0, fdxb);
            Assert.True(tag.ChangeFDXB(Aid));
            Assert.Equal(new byte[] { 0, 0xE1, 6, 1 }.Concat(fdxb), Sent(7));
            // On the second call block 1 already holds the image, so only the read is sent and the
            // count goes from 9 to 10.
            port.Reply(0, fdxb);
            Assert.True(tag.ChangeFDXB(Aid));
            Assert.Equal(10, port.Commands.Count);

            // Write FDX-B, then the configuration page and the fuse bits in page 1.
            port.Reply(0, 0, 0x00, 0, 0);
            port.Reply(0);
            port.Reply(0, 0, 0x48, 0, 0);
            // WriteConfig reads page 1 (command 10), writes it with its second byte set to 0x48
            // (command 11) and reads it back (command 12).
            Assert.True(tag.WriteConfig(0x48));
            Assert.Equal(new byte[] { 0, 0xE1, 3, 1, 0, 0x48, 0, 0 }, Sent(11));
            port.Reply(0, 0, 0x48, 0, 0);
            port.Reply(0);
            // FuseData reads page 1 and writes it back with 0x80 in the third byte. No read-back
            // follows, since a third command would find no queued reply.
            Assert.True(tag.FuseData(HitagS.HTS_FUSE_P4_5));
            Assert.Equal(new byte[] { 0, 0xE1, 3, 1, 0, 0x48, 0x80, 0 }, Sent(14));
        }

        [Fact]
        public void HitagSReadBackMismatchAndLockedConfigSetTagTest()
        {
            var tag = new HitagS(reader);
            // Block 1 still reads as zeros after the write, so ChangeFDXB returns false with
            // ERRCODE_LF_UNKNOWN.
            port.Reply(0, new byte[16]);
            port.Reply(0);
            port.Reply(0, new byte[16]);
            Assert.False(tag.ChangeFDXB(Aid));
            Assert.Equal(DeviceException.ERRCODE_LF_UNKNOWN, tag.ErrorCode);
            // With 0x02 in the second byte of page 1, WriteConfig stops after that one read, and
            // the next queued reply, 0x0305, goes to WritePage.
            port.Reply(0, 0, 0x02, 0, 0);
            Assert.False(tag.WriteConfig(0x48));
            Assert.Equal(DeviceException.ERRCODE_LF_UNKNOWN, tag.ErrorCode);
            port.Reply(0x0305);
            Assert.False(tag.WritePage(4, new byte[4], 0));
            Assert.Equal(0x0305, tag.ErrorCode);
            // A two-byte page reply is too short and throws instead of returning false.
            port.Reply(0, 1, 2);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => tag.ReadPage(4, new byte[4], 0)).ErrorCode);
        }

        [Fact]
        public void F4TagReadsTemperature()
        {
            var tag = new F4Tag(reader);
            // GetTemperature sends three commands: reads of pages 0x3B and 0x3C (function 2), then
            // function 0x0B.
            port.Reply(0, 0x80, 0x00, 0, 0);
            port.Reply(0, 0x80, 0x00, 0x80, 0x00);
            port.Reply(0, 0x20, 0x01, 0x05, 0);
            Assert.True(tag.GetTemperature(0, out double temp));
            Assert.Equal(new byte[] { 0, 0xE1, 2, 0x3B }, Sent(0));
            Assert.Equal(new byte[] { 0, 0xE1, 2, 0x3C }, Sent(1));
            Assert.Equal(new byte[] { 0, 0xE1, 0x0B }, Sent(2));
            // The expected value works out to about 189.59 (9360 / 20.017578125 − 278) and is
            // compared to nine decimal places.
            Assert.Equal(624 * 15.0 / (15 + 5 + 9 / 512.0) - 278, temp, 9);

            // SaveTData sends function 0x0C with its second and third arguments, then copies the
            // four reply bytes into data at the offset.
            port.Reply(0, 1, 2, 3, 4);
            byte[] data = new byte[4];
            Assert.True(tag.SaveTData(0, 2, 0x10, data, 0));
            Assert.Equal(new byte[] { 0, 0xE1, 0x0C, 2, 0x10 }, Sent(3));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data);
        }

        [Fact]
        public void Em4026PollsTags()
        {
            // EM4026 uses instruction 0x05 and chip byte 0xE2, so Sent is called with 0x11, 0x05.
            var tag = new EM4026(reader);
            port.Reply(0);
            tag.Start(true);
            Assert.Equal(new byte[] { 0, 0xE2, 0x00, 0x01 }, Sent(0, 0x11, 0x05));
            port.Reply(0, 2);
            Assert.Equal(2, tag.GetCount());
            // GetTag sends function 3 with the index and returns the first six of the seven reply
            // bytes.
            port.Reply(0, 1, 2, 3, 4, 5, 6, 7);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, tag.GetTag(1));
            Assert.Equal(new byte[] { 0, 0xE2, 0x03, 1 }, Sent(2, 0x11, 0x05));
            port.Reply(0);
            tag.Clear();
            port.Reply(0);
            tag.Stop();
            Assert.Equal(new byte[] { 0x05, 0x01 }, new[] { Sent(3, 0x11, 0x05)[2], Sent(4, 0x11, 0x05)[2] });
            // Unlike the TTFTag reads, GetCount throws on a reader error, keeping its code, and
            // throws ERRCODE_PROTOCOL_RSP on an empty reply.
            port.Reply(0x0302);
            Assert.Equal(0x0302, Assert.Throws<DeviceException>(() => tag.GetCount()).ErrorCode);
            port.Reply(0);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => tag.GetCount()).ErrorCode);
        }

        [Fact]
        public void Ata5575FormatsFdxbAndChecksIt()
        {
            var tag = new ATA5575(reader);
            // Reset sends function 0 with 0; Write sends function 1 with 0, the block number and
            // the value byte.
            port.Reply(0);
            Assert.True(tag.Reset());
            Assert.Equal(new byte[] { 0, 0xE7, 0, 0 }, Sent(0));
            port.Reply(0);
            Assert.True(tag.Write(3, 0x55));
            Assert.Equal(new byte[] { 0, 0xE7, 1, 0, 3, 0x55 }, Sent(1));

            // ReadId differs, so: unlock, 16 data writes, read back, lock, then the programmable
            // flag must be gone.
            port.Reply(0, new byte[11]);
            // These are the replies for the unlock and the 16 single-byte data writes, then the
            // read-back, the lock and the programmable check, which answers 0.
            for (int i = 0; i < 17; i++) port.Reply(0);
            port.Reply(0, Aid.TagBytes);
            port.Reply(0);
            port.Reply(0, 0);
            Assert.True(tag.FormatFdxb(true, Aid));
            byte[] fdxb = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            // Skip(4) drops the four leading parameter bytes. Data writes 4 to 19 each carry one
            // image byte at parameter 5, and command 22 uses function 3.
            Assert.Equal(new byte[] { 0x10, 0x90 }, Sent(3).Skip(4));
            Assert.Equal(fdxb, Enumerable.Range(4, 16).Select(i => Sent(i)[5]));
            Assert.Equal(new byte[] { 0x10, 0x96 }, Sent(21).Skip(4));
            Assert.Equal(0x03, Sent(22)[2]);

            // When ReadId already gives the tag bytes, FormatFdxb returns true after that one
            // read.
            port.Reply(0, Aid.TagBytes);
            Assert.True(tag.FormatFdxb(false, Aid));
            port.Reply(0, 1);
            Assert.True(tag.CheckProgramable(out bool programmable));
            Assert.True(programmable);
            // A two-byte ReadId reply gives null rather than an exception.
            port.Reply(0, 1, 2);
            Assert.Null(tag.ReadId());
            // A read-back of zeros after the writes makes FormatFdxb return false once the 19
            // queued replies are used.
            port.Reply(0, new byte[11]);
            for (int i = 0; i < 17; i++) port.Reply(0);
            port.Reply(0, new byte[11]);
            Assert.False(tag.FormatFdxb(false, Aid));
        }
    }
}
