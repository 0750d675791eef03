/*
 * Wraps a command/response device protocol. Each public method builds a Command from the common
 * class byte, an instruction code and a parameter length, fills the parameter bytes with
 * multi-byte numbers low byte first, sends it through the inherited ExecuteCmd, and decodes the
 * Response. A nonzero response error code is thrown as a DeviceException carrying that code, and
 * methods that read reply data check the returned length before indexing it. The attribute getters
 * share one instruction and differ only in the selector byte in their single parameter. Every
 * method is virtual, so a subclass can replace one command and reuse the rest.
 */
using System;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    public class Device : DeviceBase
    {
        #region Constant
        /// <summary>
        /// Class byte sent with every command in this class; the INS_ values are instruction codes,
        /// and the ATTR_ values are selectors placed in parameter 0 of an INS_GETATTR command.
        /// </summary>
        protected const byte CLA_COMMON = 0x00;
        protected const byte INS_GETATTR = 0x00;
        protected const byte INS_SETATTR = 0x01;

        protected const byte ATTR_STATE = 0x00; //设备状态
        protected const byte ATTR_DEVICENO = 0x01; //设备编号
        protected const byte ATTR_DEVICEADDR = 0x02; //设备地址
        protected const byte ATTR_DEVICEVER = 0x03; //设备固件版本号
        protected const byte ATTR_DEVICETYPE = 0x04; //设备类型		
        protected const byte ATTR_AUTHCOUNT = 0x11;//总认证次数
        protected const byte ATTR_PROXYID = 0x12;//厂商代码		

        protected const byte INS_DEVICERESET = 0x02;
        protected const byte INS_BEEP = 0x03;
        protected const byte INS_DEVICEREAD = 0x04;
        protected const byte INS_DEVICEWRITE = 0x05;
        protected const byte INS_IOREAD = 0x06;
        protected const byte INS_IOWRITE = 0x07;
        protected const byte INS_GETTIME = 0x08;
        protected const byte INS_SETTIME = 0x09;
        protected const byte INS_ADD_AUTHITEM = 0x0A;
        #endregion

        #region Constructor
        public Device()
        {

        }

        public Device(IPacketPort oPort)
            : base(oPort)
        {
        }

        public Device(string strPortName, string strParams)
            : base(strPortName, strParams)
        {
        }
        #endregion

        #region Function
        //Get device address
        public virtual string GetDeviceAddr()
        {
            // One parameter byte, the attribute selector; the same pattern is repeated by every
            // getter below.
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);

            oCmd.Params[0] = ATTR_DEVICEADDR;

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            // Unlike GetDeviceNo, the four bytes are passed in the order received rather than
            // reversed.
            return Assistant.ToHexString(oResponse.Params, 0, 4);
        }

        public virtual string GetDeviceNo()
        {
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);

            oCmd.Params[0] = ATTR_DEVICENO;

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            // The device number arrives low byte first, so the bytes are printed in reverse: reply
            // bytes 78 56 34 12 give "12345678".
            return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", oResponse.Params[3],
                oResponse.Params[2], oResponse.Params[1], oResponse.Params[0]);

        }

        public virtual int GetDeviceState()
        {
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);
            oCmd.Params[0] = ATTR_STATE;

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            // The state is four reply bytes starting at offset 0, converted through
            // Assistant.ToInt32; the length check above guarantees all four exist.
            return Assistant.ToInt32(oResponse.Params, 0, true);
        }

        public virtual string GetDeviceType()
        {
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);

            oCmd.Params[0] = ATTR_DEVICETYPE;

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 2)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            // The device type is two bytes rendered as hex, so a reply longer than two bytes is
            // truncated to its first two.
            return Assistant.ToHexString(oResponse.Params, 0, 2);
        }


        public virtual string GetDeviceVersion()
        {
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);

            oCmd.Params[0] = ATTR_DEVICEVER;

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 2)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            // Major and minor parts are each printed as two hex digits, so reply bytes 01 0A give
            // "01.0A", not "1.10".
            return String.Format("{0:X2}.{1:X2}", oResponse.Params[0], oResponse.Params[1]);
        }

        public virtual void DoBeep(short Freq, short iCount, short iOn, short iOff)
        {
            // Ten parameter bytes: two zero bytes, then frequency, count, on time and off time as
            // 16-bit values, low byte first. Freq 2000 (0x07D0) becomes D0 07.
            Command oCmd = new Command(CLA_COMMON, INS_BEEP, 0x0A);

            oCmd.Params[0] = 0;
            oCmd.Params[1] = 0;
            oCmd.Params[2] = (byte)Freq;
            oCmd.Params[3] = (byte)(Freq >> 8);
            oCmd.Params[4] = (byte)iCount;
            oCmd.Params[5] = (byte)(iCount >> 8);
            oCmd.Params[6] = (byte)iOn;
            oCmd.Params[7] = (byte)(iOn >> 8);
            oCmd.Params[8] = (byte)iOff;
            oCmd.Params[9] = (byte)(iOff >> 8);

            Response oResponse = ExecuteCmd(oCmd);

            // Only the error code is checked; a beep reply carries no data that is read.
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
        }

        #region New Add
        public virtual string GetProxyId()
        {
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);
            oCmd.Params[0] = ATTR_PROXYID;

            Response oResponse = ExecuteCmd(oCmd);
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // The vendor code is two bytes returned as hex.
            if (oResponse.ParamsLen < 2)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            return Assistant.ToHexString(oResponse.Params, 0, 2);
        }

        public virtual byte GetAuthCount()
        {
            Command oCmd = new Command(CLA_COMMON, INS_GETATTR, 0x01);
            oCmd.Params[0] = ATTR_AUTHCOUNT;

            Response oResponse = ExecuteCmd(oCmd);
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            if (oResponse.ParamsLen < 1)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_PACKET);
            }
            // Returned as a single byte, so the count read here is limited to 0 to 255.
            return oResponse.Params[0];
        }

        public virtual void AddAuthItem(byte index, string proxyId, string authItem)
        {
            // Layout is index, a zero byte, two vendor-code bytes, then the item bytes, so the
            // parameter length is 4 plus the item length.
            byte[] authItemBytes = Assistant.HexToBytes(authItem);
            Command oCmd = new Command(CLA_COMMON, INS_ADD_AUTHITEM, (Int16)(4 + authItemBytes.Length));
            oCmd.Params[0] = index;
            oCmd.Params[1] = 0x00;

            // Only the first two decoded bytes of proxyId are sent; it must decode to at least two
            // bytes or the indexing below throws IndexOutOfRangeException.
            byte[] authId = Assistant.HexToBytes(proxyId);

            oCmd.Params[2] = authId[0];
            oCmd.Params[3] = authId[1];

            Array.Copy(authItemBytes, 0, oCmd.Params, 4, authItemBytes.Length);
            Response oResponse = ExecuteCmd(oCmd);
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // The device must echo the item bytes exactly: a different reply length or any
            // differing byte is reported as ERRCODE_FUNCTION_FAILED even when the error code was
            // zero.
            if (authItemBytes.Length != oResponse.Params.Length)
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_FAILED);
            for (int i = 0; i < authItemBytes.Length; ++i)
            {
                if (authItemBytes[i] != oResponse.Params[i])
                    throw new DeviceException(DeviceException.ERRCODE_FUNCTION_FAILED);

            }

        }
        #endregion

        #region WorkingCmd
        public virtual void Format(string strPwd, string strInfo)
        {
            // A null strInfo is sent as no info bytes, giving an 8-byte command holding only the
            // password field.
            byte[] oInfo = null;
            if (strInfo == null)
            {
                oInfo = new byte[] { };
            }
            else
            {
                oInfo = Assistant.HexToBytes(strInfo);
            }
            Command oCmd = new Command(CLA_COMMON, INS_DEVICERESET, (Int16)(8 + oInfo.Length));
            // The password field is fixed at 8 bytes; longer passwords are cut to 8 characters and
            // each character is narrowed to its low byte. strPwd must not be null.
            for (int i = 0; (i < 8) && (i < strPwd.Length); ++i)
            {
                oCmd.Params[i] = (byte)strPwd[i];
            }
            // Info bytes always start at offset 8, after the full password field, even when the
            // password is shorter than 8 characters.
            if (strInfo != null)
            {
                Array.Copy(oInfo, 0, oCmd.Params, 8, oInfo.Length);
            }
            Response oResponse = ExecuteCmd(oCmd);
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
        }

        public virtual UInt32 ReadIO(int nPort)
        {
            // The port number is sent as a 32-bit value, low byte first.
            Command oCmd = new Command(CLA_COMMON, INS_IOREAD, 0x04);
            oCmd.Params[0] = (byte)nPort;
            oCmd.Params[1] = (byte)(nPort >> 8);
            oCmd.Params[2] = (byte)(nPort >> 16);
            oCmd.Params[3] = (byte)(nPort >> 24);
            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 4)
            {
                // A short reply here raises ERRCODE_PROTOCOL_RSP, not the ERRCODE_PROTOCOL_PACKET
                // used by the attribute getters.
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // The four bytes are joined low byte first: reply 01 02 00 00 gives 0x0201, that is
            // 513.
            UInt32 nValue = oResponse.Params[0] + (UInt32)oResponse.Params[1] * 0x100 + (UInt32)oResponse.Params[2] * 0x10000 + (UInt32)oResponse.Params[3] * 0x1000000;
            return nValue;
        }

        public virtual void WriteIO(UInt32 nPort, UInt32 nValue)
        {
            // Eight bytes: the port in bytes 0 to 3 and the value in bytes 4 to 7, each low byte
            // first.
            Command oCmd = new Command(CLA_COMMON, INS_IOWRITE, 0x08);

            oCmd.Params[0] = (byte)nPort;
            oCmd.Params[1] = (byte)(nPort >> 8);
            oCmd.Params[2] = (byte)(nPort >> 16);
            oCmd.Params[3] = (byte)(nPort >> 24);

            oCmd.Params[4] = (byte)nValue;
            oCmd.Params[5] = (byte)(nValue >> 8);
            oCmd.Params[6] = (byte)(nValue >> 16);
            oCmd.Params[7] = (byte)(nValue >> 24);

            Response oResponse = ExecuteCmd(oCmd);

            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
        }

        public virtual void SetTime(DateTime dt)
        {
            Command oCmd = new Command(CLA_COMMON, INS_SETTIME, 0x08);

            // Only the last two digits of the year are sent: 2024 becomes 24. GetTime adds 2000
            // back, so a year outside 2000 to 2099 does not round-trip.
            oCmd.Params[0] = (byte)(dt.Year % 100);
            oCmd.Params[1] = (byte)dt.Month;
            oCmd.Params[2] = (byte)dt.Day;
            oCmd.Params[3] = (byte)dt.Hour;
            oCmd.Params[4] = (byte)dt.Minute;
            oCmd.Params[5] = (byte)dt.Second;
            // Milliseconds need up to 10 bits, so they take two bytes: 999 (0x03E7) becomes E7 03.
            oCmd.Params[6] = (byte)dt.Millisecond;
            oCmd.Params[7] = (byte)(dt.Millisecond >> 8);

            Response oResponse = ExecuteCmd(oCmd);
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
        }

        public virtual DateTime GetTime()
        {
            // No parameters; the device returns its clock in the layout SetTime writes.
            Command oCmd = new Command(CLA_COMMON, INS_GETTIME, 0x00);

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
            // If parameters Length is error, then throw exception
            if (oResponse.ParamsLen < 6)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }

            DateTime dt;
            // Six bytes give a time to the second; eight or more add milliseconds from bytes 6 and
            // 7. DateTime throws ArgumentOutOfRangeException if the device returns an impossible
            // field such as month 0.
            if (oResponse.ParamsLen < 8)
            {
                dt = new DateTime(2000 + oResponse.Params[0], oResponse.Params[1],
                    oResponse.Params[2], oResponse.Params[3], oResponse.Params[4], oResponse.Params[5]);
            }
            else
            {
                dt = new DateTime(2000 + oResponse.Params[0], oResponse.Params[1],
                    oResponse.Params[2], oResponse.Params[3], oResponse.Params[4], oResponse.Params[5],
                    oResponse.Params[6] + oResponse.Params[7] * 256);
            }

            return dt;
        }

        public virtual void ReadData(UInt32 nAddr, byte[] oDataBuff, UInt32 nOffeset, UInt32 nLen)
        {
            // Eight bytes: start address then byte count, each as a 32-bit value low byte first.
            Command oCmd = new Command(CLA_COMMON, INS_DEVICEREAD, 0x08);


            oCmd.Params[0] = (byte)nAddr;
            oCmd.Params[1] = (byte)(nAddr >> 8);
            oCmd.Params[2] = (byte)(nAddr >> 16);
            oCmd.Params[3] = (byte)(nAddr >> 24);

            oCmd.Params[4] = (byte)nLen;
            oCmd.Params[5] = (byte)(nLen >> 8);
            oCmd.Params[6] = (byte)(nLen >> 16);
            oCmd.Params[7] = (byte)(nLen >> 24);

            Response oResponse = ExecuteCmd(oCmd);
            // Check error code
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }

            // The reply must hold at least nLen bytes; any extra reply bytes are ignored.
            if (oResponse.ParamsLen < nLen)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            // The caller's buffer must have nLen bytes free from nOffeset, or Array.Copy throws
            // ArgumentException.
            Array.Copy(oResponse.Params, 0, oDataBuff, nOffeset, nLen);
        }

        public virtual byte[] ReadData(UInt32 nAddr, UInt32 nLen)
        {
            // Allocates a buffer of exactly nLen bytes and fills it from offset 0 through the
            // overload above.
            byte[] oBuf = new byte[nLen];
            ReadData(nAddr, oBuf, 0, nLen);
            return oBuf;
        }


        public virtual void WriteData(UInt32 nAddr, UInt32 nLen, byte[] oDataBuff, UInt32 nOffeset)
        {
            // Header is address and length as in ReadData, followed by nLen data bytes, so the
            // parameter length is 8 plus nLen.
            Command oCmd = new Command(CLA_COMMON, INS_DEVICEWRITE, (Int16)(0x08 + nLen));

            oCmd.Params[0] = (byte)nAddr;
            oCmd.Params[1] = (byte)(nAddr >> 8);
            oCmd.Params[2] = (byte)(nAddr >> 16);
            oCmd.Params[3] = (byte)(nAddr >> 24);

            oCmd.Params[4] = (byte)nLen;
            oCmd.Params[5] = (byte)(nLen >> 8);
            oCmd.Params[6] = (byte)(nLen >> 16);
            oCmd.Params[7] = (byte)(nLen >> 24);

            // With a null buffer, the data bytes are not copied, but the declared length and the
            // nLen field still include them.
            if (oDataBuff != null)
            {
                Array.Copy(oDataBuff, nOffeset, oCmd.Params, 8, nLen);
            }

            Response oResponse = ExecuteCmd(oCmd);
            if (oResponse.ErrorCode != 0)
            {
                throw new DeviceException(oResponse.ErrorCode);
            }
        }

        public virtual void WriteData(UInt32 nAddr, UInt32 nLen, byte[] oDataBuff)
        {
            // Copies from the start of oDataBuff; the buffer must hold at least nLen bytes.
            WriteData(nAddr, nLen, oDataBuff, 0);
        }
        #endregion
        #endregion
    }
}
