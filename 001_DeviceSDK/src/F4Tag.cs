/*
 * Reads a temperature-sensing tag through the inherited reader connection. SaveTData and GetTData
 * each send one interaction command and copy the first 4 reply bytes into the caller's buffer.
 * GetTemperature reads pages 0x3B and 0x3C into c1 and c2, then takes a raw reading either from
 * GetTData or from a stored page. It converts all three with CalculationTemperature. Device errors
 * are stored in m_iErrorCode and give a false result, while a reply shorter than 4 bytes throws
 * DeviceException.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// F4标签
    /// </summary>
    public class F4Tag : HitagS
    {
        #region APDU

        protected const byte INS_HTS_GETTEMP = 0x0B;

        protected const byte INS_HTS_ENABLESENSOR = 0x0C;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public F4Tag(Device oReader)
            : base(oReader)
        {
        }

        /// <summary>
        /// 向某一块写入测量温度
        /// </summary>
        public bool SaveTData(byte nSlot, byte tm, byte nPage, byte[] DataBuff, int nIndex)
        {
            // Parameters are slot, tag type, sub-instruction, tm and the target page; DataBuff
            // must hold nIndex + 4 bytes or Array.Copy throws.
            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x05);
            oCommand.Params[0] = nSlot;
            oCommand.Params[1] = ICC_TYPE_HTS;
            oCommand.Params[2] = INS_HTS_ENABLESENSOR;
            oCommand.Params[3] = tm;
            oCommand.Params[4] = nPage;

            Response oResp = this.m_oDevice.ExecuteCmd(oCommand);
            if (oResp.ErrorCode != 0)
            {
                m_iErrorCode = oResp.ErrorCode;
                return false;
            }

            if (oResp.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            Array.Copy(oResp.Params, 0, DataBuff, nIndex, 4);

            return true;
        }

        /// <summary>
        /// 读取最近一次测量温度
        /// </summary>
        public bool GetTData(byte nSlot, byte[] DataBuff, int nIndex)
        {
            Command oCommand = new Command(CLA_DEV_INTERACTION, INS_ICCEVENT, 0x03);
            oCommand.Params[0] = nSlot;
            oCommand.Params[1] = ICC_TYPE_HTS;
            oCommand.Params[2] = INS_HTS_GETTEMP;

            Response oResp = this.m_oDevice.ExecuteCmd(oCommand);
            if (oResp.ErrorCode != 0)
            {
                m_iErrorCode = oResp.ErrorCode;
                return false;
            }

            if (oResp.ParamsLen < 4)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }
            Array.Copy(oResp.Params, 0, DataBuff, nIndex, 4);

            return true;
        }

        /// <summary>
        /// 获取当前环境温度
        /// </summary>
        /// <param name="nSlot">0x00</param>
        /// <param name="nPage">需要获取温度的块</param>
        public bool GetTemperature(byte nSlot, byte nPage, out double temp)
        {
            // temp is set first because it is an out parameter, so every early false return leaves
            // it at 0.
            temp = 0;

            byte[] rdata = new byte[4];
            byte[] c1 = new byte[4];
            byte[] c2 = new byte[4];

            if (!ReadPage(nSlot, 0x3B, c1, 0))
                return false;

            if (!ReadPage(nSlot, 0x3C, c2, 0))
                return false;

            // Page 0 selects a fresh reading through GetTData and any other page is read as stored
            // data, so page 0 is never read as a stored sample here.
            if (0 == nPage)
            {
                if (!GetTData(nSlot, rdata, 0))
                    return false;
            }
            else
            {
                if (!ReadPage(nSlot, nPage, rdata, 0))
                    return false;
            }

            temp = CalculationTemperature(rdata, c1, c2);

            return true;
        }

        /// <summary>
        /// 计算温度
        /// 忽略芯片的温差
        /// </summary>
        public static double CalculationTemperature(byte[] tdata, byte[] c1, byte[] c2)
        {
            double K0, k1, K2;
            double T, Tu, Tdelta;

            // Each constant is a base plus a big-endian 16-bit fraction: K0 from c1 bytes 0-1 lies
            // in [14, 16), k1 from c2 bytes 2-3 in [608, 640), K2 from c2 bytes 0-1 in [270, 286).
            K0 = 14 + ((c1[0] * 256.0) + c1[1]) * 2.0 / 65536.0;

            k1 = 608 + ((c2[2] * 256.0) + c2[3]) * 32.0 / 65536.0;

            K2 = 270 + ((c2[0] * 256.0) + c2[1]) * 16.0 / 65536.0;
            // Tu is the low 5 bits of byte 2 (0..31); Tdelta joins the top 3 bits of byte 0 with
            // byte 1 shifted left 3 into an 11-bit count over 512, always below 4.
            Tu = tdata[2] & 0x1F;
            Tdelta = ((tdata[0] >> 5) + (tdata[1] << 3)) / 512.0;
            T = Tu + Tdelta;

            // Example: c1 = 80 00, c2 = 80 00 80 00 and tdata = 00 00 05 give K0 = 15, k1 = 624,
            // K2 = 278 and T = 5, so 624 * 15 / 20 - 278 = 190.
            double result = k1 * K0 / (K0 + T) - K2;

            return result;

        }

        /// <summary>
        /// 获取当前环境温度
        /// </summary>
        /// <param name="nPage">需要获取温度的块</param>
        public bool GetTemperature(byte nPage, out double temp)
        {
            return GetTemperature(0x00, nPage, out temp);
        }
    }
}
