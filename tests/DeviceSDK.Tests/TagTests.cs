/*
 * Round-trips animal-tag frames through the DeviceSDK codecs: ISO 11784 text and FDX-B, HDX bytes,
 * 64-bit FDX with its bit reversal, and FDXM both plain and DES-encrypted. Each test builds a
 * frame from known values and checks its layout or parses it back, often from a shifted or padded
 * capture. The FDX-B and FDX tests also flip one bit and expect the parser to return null rather
 * than a wrong id.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Xunit;

namespace DeviceSDK.Tests
{
    public class TagTests
    {
        /// <summary>The same bits read from another point of a repeating stream.</summary>
        private static BitArray Rotate(BitArray bits, int by)
        {
            // Element i takes bits[(i + by) % Length]: with 128 bits and by 37, index 0 holds bit
            // 37 and index 91 wraps to bit 0, as if reading began 37 bits into the stream.
            return new BitArray(Enumerable.Range(0, bits.Length).Select(i => bits[(i + by) % bits.Length]).ToArray());
        }

        [Fact]
        public void Iso11784TextAndFdxbFrameRoundTrip()
        {
            var aid = ISO11784.ParseAID("156123456789012");
            // The format is given five values, the 3-digit country and the 12-digit number shown
            // as four zero-padded groups of three.
            Assert.Equal("156-123-456-789-012", aid.ToString("{0}-{1:d3}-{2:d3}-{3:d3}-{4:d3}"));
            // Non-zero trailer bytes make the round trip cover the trailer as well as the id.
            aid.Trailer[0] = 0x80;
            aid.Trailer[1] = 0x75;

            var bits = aid.CreateFDXB();
            Assert.Equal(128, bits.Length);
            // The frame can start anywhere in a repeating stream.
            var back = ISO11784.ParseFDXB(Rotate(bits, 37));
            Assert.Equal(aid.AID, back.AID);
            Assert.Equal(aid.Trailer, back.Trailer);
            // The header's 1 at bit 9, its zeros wrapping past the end.
            Assert.Equal(aid.AID, ISO11784.ParseFDXB(Rotate(bits, 1)).AID);
            // The flip is made in the unrotated frame, so the parser meets a damaged frame at
            // offset 0 and must reject it.
            bits[20] = !bits[20];
            Assert.Null(ISO11784.ParseFDXB(bits));
        }

        [Fact]
        public void HdxFrameHoldsTheAidAfterItsHeader()
        {
            var hdx = new HDX(156, 123456789012);
            // The asserts fix the 16-byte layout: 0x7E at byte 2, the id's eight BitConverter
            // bytes at 3 to 10, the CRC of those eight bytes low byte first at 11 and 12, and 0x7E
            // again at 13.
            byte[] frame = Assistant.ToBytes(hdx.CreateHDX(), 0, 16, true);
            Assert.Equal(0x7E, frame[2]);
            Assert.Equal(BitConverter.GetBytes(hdx.AID), frame.Skip(3).Take(8));
            int crc = Assistant.GetCrc16L(frame, 3, 8);
            Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8), (byte)0x7E }, frame.Skip(11).Take(3));
        }

        [Fact]
        public void Id64FdxFrameRoundTripAndReverse()
        {
            var id = new ID64(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A }, 0);
            var bits = id.CreateFDX();
            Assert.Equal(64, bits.Length);
            Assert.Equal("123456789A", ID64.ParseFDX(bits).Id);
            // A capture longer than one frame, the frame after other bits.
            var capture = new BitArray(new bool[16].Concat(bits.Cast<bool>()).ToArray());
            Assert.Equal("123456789A", ID64.ParseFDX(capture).Id);
            bits[12] = !bits[12];
            Assert.Null(ID64.ParseFDX(bits));

            id.Reverse();
            // Reverse mirrors the bits inside each byte and keeps the byte order: 0x12 = 00010010
            // becomes 01001000 = 0x48, and 0x9A becomes 0x59.
            Assert.Equal("482C6A1E59", id.Id);
        }

        [Fact]
        public void FdxmPlainAndEncryptedFrames()
        {
            var plain = new FDXM("CN", 42);
            // The number is zero-padded to twelve digits after the two-letter prefix.
            Assert.Equal("CN000000000042", plain.Id);
            var parsed = FDXM.Parse(plain.CreateFDXM(0, null));
            Assert.Equal("CN000000000042", parsed.Id);
            Assert.Equal(new byte[] { 0, 0, 1 }, parsed.Trailer);
            Assert.Equal("CN000000000042", FDXM.Parse(Rotate(plain.CreateFDXM(0, null), 1)).Id);

            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            var secret = FDXM.Parse(new FDXM("CN", 42).CreateFDXM(3, key));
            Assert.Equal(1, secret.CodeMode);
            Assert.Equal(new byte[] { 1, 0, 3 }, secret.Trailer);
            using (var des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                // The encrypted frame's Data must equal the plain frame's eight data bytes put
                // through DES in ECB mode without padding; ECB uses no IV, so the zero IV plays no
                // part.
                byte[] expected = des.CreateEncryptor(key, new byte[8]).TransformFinalBlock(plain.Data, 0, 8);
                Assert.Equal(expected, secret.Data);
            }
        }
    }
}
