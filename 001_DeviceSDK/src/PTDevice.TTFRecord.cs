/*
 * Turns a text frame from the monitor into a Tag. The part before '=' names the type, and the rest
 * is the data.
 */
using System;
using DeviceSDK;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    public partial class PTDevice
    {
        public static class TTFRecord
        {
            /// <summary>
            /// Type names are compared exactly, so callers of this overload must pass upper-case
            /// names. ID64, FDXB, HDX and FDXM data is hex text, BARCODE data is kept as text, and
            /// any other name gives an UnknownTag.
            /// </summary>
            public static Tag Parse(string strType, string strData)
            {
                if (strType == "ID64")
                {
                    byte[] btTemp = Assistant.HexToBytes(strData);
                    return new ID64(btTemp, 0);
                }
                else if (strType == "FDXB")
                {
                    byte[] btTemp = Assistant.HexToBytes(strData);
                    // FDXB and HDX read the first 8 decoded bytes as one 64-bit value.
                    return new FDXB(Assistant.ToUInt64(btTemp, 0, true));
                }
                else if (strType == "HDX")
                {
                    byte[] btTemp = Assistant.HexToBytes(strData);
                    return new HDX(Assistant.ToUInt64(btTemp, 0, true));
                }
                else if (strType == "FDXM")
                {
                    byte[] btTemp = Assistant.HexToBytes(strData);
                    return FDXM.ParseFDXM(btTemp);
                }
                else if ((strType == "BARCODE"))
                {
                    return new Barcode(strData);
                }
                else
                {
                    return new UnknownTag(strType, strData);
                }
            }
            public static Tag Parse(string strTTF)
            {
                // A frame has the form "TYPE=DATA". A line with no '=' throws on strArray[1]. The
                // data keeps any further '='.
                string[] strArray = (strTTF).Split(new char[] { '=' }, 2);
                // Only the type is trimmed and upper-cased; the data is passed on unchanged.
                string strType = strArray[0].Trim().ToUpper();
                return Parse(strType, strArray[1]);
            }
        }
    }
}
