using System.Linq;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Xunit;

namespace DeviceSDK.Tests
{
    /// <summary>S7900X HDX memory chips (0xE6) and the IC card reader (class 0x10).</summary>
    public class ChipTests : CardTestBase
    {
        /// <summary>
        /// Four-byte password, appended after the fixed parameters of each protected command.
        /// </summary>
        private static readonly byte[] Pwd = { 0xA1, 0xA2, 0xA3, 0xA4 };

        [Fact]
        public void S7900XUidSelectBlocksLockStateAndTuning()
        {
            var chip = new S7900X(reader);
            port.Reply(0, Bytes(1, 8));
            Assert.Equal(Bytes(1, 8), chip.ReadUID());
            Assert.Equal(new byte[] { 0, 0xE6, 0x00, 0 }, Sent(0));

            port.Reply(0, Aid.TagBytes);
            Assert.Equal(Aid.AID, ((ISO11784)chip.Select(Pwd, 0)).AID);
            // Select sends function 1 with four zero bytes and the password, and decodes the reply
            // as an ISO11784.
            Assert.Equal(new byte[] { 0, 0xE6, 0x01, 0, 0, 0, 0, 0 }.Concat(Pwd), Sent(1));

            byte[] data = new byte[8];
            port.Reply(0, Bytes(1, 8));
            Assert.True(chip.StdReadBlocks(3, 2, data, 0));
            // Block reads send function 2, then 0, the first block, the count and two zeros; the
            // protected form, function 4, adds the password.
            Assert.Equal(new byte[] { 0, 0xE6, 0x02, 0, 3, 2, 0, 0 }, Sent(2));
            port.Reply(0, Bytes(1, 4));
            Assert.True(chip.PrtReadBlocks(3, 1, data, 4, Pwd, 0));
            Assert.Equal(new byte[] { 0, 0xE6, 0x04, 0, 3, 1, 0, 0 }.Concat(Pwd), Sent(3));
            port.Reply(0);
            Assert.True(chip.StdWriteBlock(3, data, 0, true));
            // StdWriteBlock puts its bool as 1 or 0 right after the function byte and sends the
            // four data bytes from the offset.
            Assert.Equal(new byte[] { 0, 0xE6, 0x03, 1, 3, 0, 0, 0, 1, 2, 3, 4 }, Sent(4));
            port.Reply(0);
            Assert.True(chip.PrtWriteBlock(3, data, 0, Pwd, 0, false));
            Assert.Equal(new byte[] { 0, 0xE6, 0x05, 0, 3, 0, 0, 0, 1, 2, 3, 4 }.Concat(Pwd), Sent(5));
            byte[] state = new byte[4];
            port.Reply(0, 0xFF, 0xFF, 0xFF, 0xFF);
            Assert.True(chip.ReadLockState(3, state, 0));
            Assert.Equal(0x06, Sent(6)[2]);
            byte[] tuning = new byte[16];
            port.Reply(0, Bytes(1, 16));
            Assert.True(chip.OnFlyTurning(2, 1, true, tuning));
            Assert.Equal(new byte[] { 0, 0xE6, 0x07, 0, 2, 1, 1 }, Sent(7));
            Assert.Equal(Bytes(1, 16), tuning);
            // A count of 5 is refused with ERRCODE_FUNCTION_PARAM before any command goes out; no
            // reply is queued, so a sent command would have failed with a receive error instead.
            Assert.Equal(DeviceException.ERRCODE_FUNCTION_PARAM, Assert.Throws<DeviceException>(() => chip.StdReadBlocks(0, 5, new byte[20], 0)).ErrorCode);
        }

        [Fact]
        public void S7900XConfirmReadUidFillsTheCallersArray()
        {
            var chip = new S7900X(reader);
            byte[] uid = new byte[8];
            port.Reply(0, Bytes(1, 8));
            port.Reply(0, Bytes(1, 8));
            // ConfirmReadUid reads the UID twice, the second time as two blocks from block 28.
            // Only equal reads give true and fill uid.
            Assert.True(chip.ConfirmReadUid(uid));
            Assert.Equal(Bytes(1, 8), uid);
            Assert.Equal(new byte[] { 0, 0xE6, 0x02, 0, 28, 2, 0, 0 }, Sent(1));
            port.Reply(0, Bytes(1, 8));
            port.Reply(0, Bytes(2, 8));
            Assert.False(chip.ConfirmReadUid(uid));
        }

        [Fact]
        public void S7900XWriteBlockVerifiesDataAndLock()
        {
            var chip = new S7900X(reader);
            byte[] data = { 1, 2, 3, 4 };
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0);
            port.Reply(0, 0xFF, 0xFF, 0xFF, 0xFF);
            port.Reply(0, data);
            Assert.True(chip.WriteBlock(5, data, 0, true));
            // c[6] is the function byte. The write is preceded by a lock-state read and a block
            // read and followed by both again; with lock requested, the lock reads 0xFF and the
            // data reads back equal, giving true.
            Assert.Equal(new byte[] { 0x06, 0x02, 0x03, 0x06, 0x02 }, port.Commands.Select(c => c[6]));
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0);
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0, 9, 9, 9, 9);
            // Here the data reads back as 9, 9, 9, 9, so WriteBlock returns false.
            Assert.False(chip.WriteBlock(5, data, 0, false));

            byte[] hdx = Assistant.ToBytes(Aid.CreateHDX(), 0, 16, true);
            port.Reply(0, hdx);
            // CheckHDX reads four blocks from block 24 (commands 0 to 9 were the two WriteBlock
            // calls) and compares them with the HDX image.
            Assert.True(chip.CheckHDX(Aid));
            Assert.Equal(new byte[] { 0, 0xE6, 0x02, 0, 24, 4, 0, 0 }, Sent(10));

            // The password flag of block 31 is taken from the data at its index: the password in
            // block 30 is read before the write and the read-back uses it.
            port.Reply(0, 0, 0, 0, 0);
            port.Reply(0, Pwd);
            port.Reply(0);
            port.Reply(0, 1, 2, 3, 4);
            // Commands 11 to 14 are the lock state, the block 30 read for the password, the write,
            // and a protected read of block 31 with that password.
            Assert.True(chip.WriteBlock(31, new byte[] { 9, 9, 9, 9, 1, 2, 3, 4 }, 4));
            Assert.Equal(new byte[] { 0, 0xE6, 0x02, 0, 30, 1, 0, 0 }, Sent(12));
            Assert.Equal(new byte[] { 0, 0xE6, 0x04, 0, 31, 1, 0, 0 }.Concat(Pwd), Sent(14));
        }

        [Fact]
        public void IcReaderPowersCardsAndSamRunsCommands()
        {
            var ic = new ICReader(port);
            ic.Open();
            var sam = new ICC_SAM(ic, 2);
            // The reply bytes become ATR; Reset replaces them and PowerOff sets ATR to null.
            port.Reply(0, 0x3B, 0x02, 0x14, 0x50);
            Assert.True(sam.PowerOn());
            Assert.Equal(new byte[] { 2, 0x00, 0x04, 0, 0x11 }, Sent(0, 0x10, 0x00));
            Assert.Equal(new byte[] { 0x3B, 0x02, 0x14, 0x50 }, sam.ATR);
            port.Reply(0, 0x3B, 0x00);
            Assert.True(sam.Reset(0x13, 1));
            Assert.Equal(new byte[] { 2, 0x00, 0x00, 1, 0x13 }, Sent(1, 0x10, 0x04));
            Assert.Equal(new byte[] { 0x3B, 0x00 }, sam.ATR);
            port.Reply(0, 0x11);
            // The property id is the fourth parameter (FIDI 0x00, BWI 0x02); get is function 2,
            // and set is function 3 followed by the value.
            Assert.True(sam.GetProperty(ICC_SAM.SAM_PROPERTY_FIDI, out byte fidi));
            Assert.Equal(0x11, fidi);
            Assert.Equal(new byte[] { 2, 0x00, 0x02, 0x00 }, Sent(2, 0x10, 0x04));
            port.Reply(0);
            Assert.True(sam.SetProperty(ICC_SAM.SAM_PROPERTY_BWI, 4));
            Assert.Equal(new byte[] { 2, 0x00, 0x03, 0x02, 4 }, Sent(3, 0x10, 0x04));
            byte[] apdu = { 0x00, 0x84, 0x00, 0x00, 0x08 };
            // ExecuteT0 (function 5) and ExecuteT1 (function 6) send the APDU slice given by
            // offset and length and return the whole reply, status bytes included.
            port.Reply(0, 1, 2, 3, 4, 5, 6, 7, 8, 0x90, 0x00);
            Assert.Equal(0x90, sam.ExecuteT0(apdu, 0, 5)[8]);
            Assert.Equal(new byte[] { 2, 0x00, 0x05, 0 }.Concat(apdu), Sent(4, 0x10, 0x04));
            port.Reply(0, 0x90, 0x00);
            Assert.Equal(new byte[] { 0x90, 0x00 }, sam.ExecuteT1(apdu, 1, 4));
            Assert.Equal(new byte[] { 2, 0x00, 0x06, 0 }.Concat(apdu.Skip(1)), Sent(5, 0x10, 0x04));
            port.Reply(0);
            sam.PowerOff();
            Assert.Null(sam.ATR);
            Assert.Equal(new byte[] { 2 }, Sent(6, 0x10, 0x01));

            // A memory card powers on at 5 V in the 4-byte form with its card type.
            var card = new ICC_SLE4442(ic, 1);
            port.Reply(0, 0xA2, 0x13);
            Assert.True(card.PowerOn());
            Assert.Equal(new byte[] { 0xA2, 0x13 }, card.ATR);
            Assert.Equal(new byte[] { 1, 2, 0x04, 0 }, Sent(7, 0x10, 0x00));

            port.Reply(0);
            ic.PowerOff(1);
            Assert.Equal(new byte[] { 1 }, Sent(8, 0x10, 0x01));
            // A reader error makes PowerOn return false with ErrorCode set, while PowerOff throws
            // a DeviceException carrying the code.
            port.Reply(0x0401);
            Assert.False(card.PowerOn());
            Assert.Equal(0x0401, card.ErrorCode);
            port.Reply(0x0402);
            Assert.Equal(0x0402, Assert.Throws<DeviceException>(() => card.PowerOff()).ErrorCode);
        }
    }
}
