/*
 * Tests the EM4205, EM4115 and KT2031 page cards, which share chip byte 0xE3: login, page reads
 * and writes, protection, and the FDX-B, FDXM and pigeon images. Multi-page formats are checked by
 * queuing every reply the card method needs, in its order: the four page writes, their read-backs,
 * a configuration page read, write and read-back, then a protect. The two helpers queue and assert
 * the common four-page part. Several checks look at the command count to show that a page already
 * matching is not written.
 */
using System;
using System.IO;
using System.Linq;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>EM4205, EM4115 and KT2031 (chip 0xE3) page cards.</summary>
    public class EmCardTests : CardTestBase
    {
        /// <summary>Queues the replies to writing 16 bytes as four pages and reading them back.</summary>
        private void WritesAndReadBack(byte[] image)
        {
            // All four writes come before the four read-backs, so the acks are queued first; each
            // read-back reply is the matching 4-byte slice of the image.
            for (int i = 0; i < 4; i++) port.Reply(0);
            for (int i = 0; i < 4; i++) port.Reply(0, image.Skip(i * 4).Take(4).ToArray());
        }

        private void AssertPageWrites(int first, byte firstPage, byte[] image, byte encoder)
        {
            // A page write is function 0x02, the encoder byte, the page number and three zeros,
            // then that page's four image bytes; commands first to first+3 hold pages firstPage to
            // firstPage+3.
            for (int i = 0; i < 4; i++)
                Assert.Equal(new byte[] { 0, 0xE3, 0x02, encoder, (byte)(firstPage + i), 0, 0, 0 }.Concat(image.Skip(i * 4).Take(4)), Sent(first + i));
        }

        [Fact]
        public void Em4205PagesLoginProtectAndFdxbFormat()
        {
            var tag = new EM4205(reader);
            port.Reply(0);
            Assert.True(tag.Login(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(new byte[] { 0, 0xE3, 0x00, 0x22, 1, 2, 3, 4 }, Sent(0));
            port.Reply(0, 0x8F, 0x00, 0x02, 0x00);
            // Page values are little-endian: 8F 00 02 00 reads as 0x0002008F, and 0x04030201 is
            // written as 1, 2, 3, 4.
            Assert.True(tag.ReadPage(4, out uint config));
            Assert.Equal(0x0002008Fu, config);
            port.Reply(0);
            Assert.True(tag.WritePage(3, 0x04030201));
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 3, 0, 0, 0, 1, 2, 3, 4 }, Sent(2));
            port.Reply(0);
            // Protect is function 0x03 followed by the four lock bytes.
            Assert.True(tag.Protect(new byte[] { 0x33, 0, 0, 0 }, 0));
            Assert.Equal(new byte[] { 0, 0xE3, 0x03, 0x22, 0x33, 0, 0, 0 }, Sent(3));

            // Format: four pages 5-8, read back, configuration page 4, then the lock word.
            byte[] image = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            WritesAndReadBack(image);
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0);
            port.Reply(0, 0x8F, 0x00, 0x02, 0x00);
            port.Reply(0);
            // Commands 4-7 write pages 5-8 and 8-11 read them back. Command 12 reads page 4, 13
            // writes 8F 00 02 00 over its zeros, 14 reads it back, and 15 protects with lock byte
            // 0x13.
            Assert.True(tag.FormatFDXB(Aid, true, false));
            AssertPageWrites(4, 5, image, 0x22);
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 4, 0, 0, 0, 0x8F, 0x00, 0x02, 0x00 }, Sent(13));
            Assert.Equal(new byte[] { 0, 0xE3, 0x03, 0x22, 0x13, 0, 0, 0 }, Sent(15));

            for (int i = 0; i < 4; i++) port.Reply(0, image.Skip(i * 4).Take(4).ToArray());
            port.Reply(0, 0x8F, 0x00, 0x02, 0x00);
            // CheckFDXB reads the four pages and the configuration page, and true needs both to
            // match.
            Assert.True(tag.CheckFDXB(Aid, true));
        }

        [Fact]
        public void Em4205PigeonAndFdxmImages()
        {
            var tag = new EM4205(reader);
            var code = new ID64(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A }, 0);
            byte[] key = Assistant.ToBytes(code.CreateFDX(), 0, 8, false);
            // Pages 5, 6 and 7 hold 4 + 2 + 2 bytes; only the pages that differ are written.
            port.Reply(0, key.Take(4).ToArray());
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0, key[6], key[7], 0, 0);
            port.Reply(0);
            port.Reply(0, key[4], key[5], 0, 0);
            // Commands 0-2 read pages 5-7. Only page 6 differs, so command 3 writes it and command
            // 4 reads it back, five commands in all.
            Assert.True(tag.ChangePigeon(code));
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 6, 0, 0, 0, key[4], key[5], 0, 0 }, Sent(3));
            Assert.Equal(5, port.Commands.Count);
            // A configured pigeon tag is locked with the pigeon lock word.
            port.Reply(0, 0x5F, 0, 0, 0x04);
            port.Reply(0);
            // After the configuration read, ConfigPigeon protects with lock byte 0x63 instead of
            // the 0x13 of the FDX-B format.
            Assert.True(tag.ConfigPigeon(false, true));
            Assert.Equal(new byte[] { 0, 0xE3, 0x03, 0x22, 0x63, 0, 0, 0 }, Sent(6));
            // Clearing Commands restarts the indices, so the FDXM writes are checked from command
            // 0.
            port.Commands.Clear();

            var fdxm = new FDXM("CN", 42);
            byte[] image = Assistant.ToBytes(new FDXM("CN", 42).CreateFDXM(0, null), 0, 16, true);
            WritesAndReadBack(image);
            Assert.True(tag.ChangeFDXM(fdxm, 0, null));
            AssertPageWrites(0, 5, image, 0x22);
        }

        [Fact]
        public void Em4115WritesFdxbToPagesSixToNine()
        {
            var tag = new EM4115(reader);
            port.Reply(0);
            Assert.True(tag.Login(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(new byte[] { 0, 0xE3, 0x00, 0x22, 1, 2, 3, 4 }, Sent(0));
            byte[] image = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            WritesAndReadBack(image);
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0);
            port.Reply(0, 0x10, 0, 0, 0);
            port.Reply(0);
            // EM4115 writes its image to pages 6-9 (commands 1-4) and its configuration 10 00 00
            // 00 to page 5 (command 10), then protects with E3 01 (command 12).
            Assert.True(tag.FormatFDXB(Aid, false, true));
            AssertPageWrites(1, 6, image, 0x22);
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 5, 0, 0, 0, 0x10, 0, 0, 0 }, Sent(10));
            Assert.Equal(new byte[] { 0, 0xE3, 0x03, 0x22, 0xE3, 0x01, 0, 0 }, Sent(12));

            port.Reply(0, 1, 2, 3, 4);
            byte[] pwd = new byte[4];
            Assert.True(tag.ReadPage(2, pwd, 0));
            // The write log beside the program keeps the password out.
            string log = AppDomain.CurrentDomain.BaseDirectory + "Program.txt";
            File.Delete(log);
            port.Reply(0);
            // WritePwd is a write of page 2 (command 14), and its log line masks the value.
            Assert.True(tag.WritePwd(pwd));
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 2, 0, 0, 0, 1, 2, 3, 4 }, Sent(14));
            Assert.Equal("page=2,val=****", File.ReadAllText(log).Trim());
            // A log that cannot be opened does not stop the write.
            File.Delete(log);
            // A directory at the log path makes the log impossible to open as a file.
            Directory.CreateDirectory(log);
            try
            {
                port.Reply(0);
                Assert.True(tag.WritePage(3, pwd, 0));
                // The write still goes out, bringing the count to 16 commands.
                Assert.Equal(16, port.Commands.Count);
            }
            finally
            {
                Directory.Delete(log);
            }

            // A failed read and a failed fallback read leave the next try on the requested coding.
            port.Reply(0x0306);
            port.Reply(0x0306);
            for (int i = 0; i < 3; i++) port.Reply(0, 1, 2, 3, 4);
            // Sent(i)[3] is the encoder byte: 0x22 fails, the 0x11 fallback fails, then the next
            // three commands use 0x22 again and give the data.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, tag.Active2(0, 0x22));
            Assert.Equal(new byte[] { 0x22, 0x11, 0x22, 0x22, 0x22 }, Enumerable.Range(16, 5).Select(i => Sent(i)[3]));
        }

        [Fact]
        public void Kt2031WritesPagesAndItsConfiguration()
        {
            var tag = new KT2031(reader);
            port.Reply(0);
            Assert.True(tag.Login(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(new byte[] { 0, 0xE3, 0x00, 0x22, 1, 2, 3, 4 }, Sent(0));
            port.Reply(0);
            Assert.True(tag.WritePage(2, new byte[] { 9, 8, 7, 6 }, 0));
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 2, 0, 0, 0, 9, 8, 7, 6 }, Sent(1));

            // Format: pages 6-9 and read back, then configuration page 10 keeping the login bits.
            byte[] image = Assistant.ToBytes(Aid.CreateFDXB(), 0, 16, true);
            WritesAndReadBack(image);
            port.Reply(0, 0, 0, 0x04, 0);
            port.Reply(0);
            port.Reply(0, 0x8F, 0, 0x06, 0);
            // Page 10 reads 00 00 04 00 and is written as 8F 00 06 00: the 0x04 in the third byte
            // is kept and 0x02 added.
            Assert.True(tag.FormatFDXB(0, Aid));
            AssertPageWrites(2, 6, image, 0x22);
            Assert.Equal(new byte[] { 0, 0xE3, 0x02, 0x22, 10, 0, 0, 0, 0x8F, 0, 0x06, 0 }, Sent(11));

            port.Reply(0, 0x8F, 0, 0x02, 0);
            // With the configuration already 8F 00 02 00, ConfigFDXB sends only its read, so the
            // count goes from 13 to 14.
            Assert.True(tag.ConfigFDXB(0));
            Assert.Equal(14, port.Commands.Count);
            // The tag just configured passes the check, which reads the page that was configured.
            for (int i = 0; i < 4; i++) port.Reply(0, image.Skip(i * 4).Take(4).ToArray());
            port.Reply(0, 0x8F, 0, 0x02, 0);
            Assert.True(tag.CheckFDXB(0, Aid, true));
            // Parameter 4 is the page number, so the check reads the same page that ConfigFDXB
            // read.
            Assert.Equal(Sent(13)[4], Sent(18)[4]);
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0);
            port.Reply(0, 0, 0, 0, 0);
            // The configuration still reads zeros after the write, so ConfigFDXB fails with
            // ERRCODE_LF_UNKNOWN.
            Assert.False(tag.ConfigFDXB(0));
            Assert.Equal(DeviceException.ERRCODE_LF_UNKNOWN, tag.ErrorCode);
        }

        [Fact]
        public void PageCardsReportReadBackMismatchAndShortReplies()
        {
            var tag = new KT2031(reader);
            WritesAndReadBack(new byte[16]);
            // All pages read back as zeros, unlike the image, so ChangeFDXB returns false with
            // ERRCODE_LF_UNKNOWN.
            Assert.False(tag.ChangeFDXB(0, Aid));
            Assert.Equal(DeviceException.ERRCODE_LF_UNKNOWN, tag.ErrorCode);
            port.Reply(0x0306);
            // A reader error gives false and keeps the code, while a one-byte page reply throws
            // ERRCODE_PROTOCOL_RSP.
            Assert.False(tag.ReadPage(4, out uint _));
            Assert.Equal(0x0306, tag.ErrorCode);
            port.Reply(0, 1);
            Assert.Equal(DeviceException.ERRCODE_PROTOCOL_RSP, Assert.Throws<DeviceException>(() => new EM4205(reader).ReadPage(4, new byte[4], 0)).ErrorCode);
        }
    }
}
