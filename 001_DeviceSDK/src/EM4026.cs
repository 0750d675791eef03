/*
 * Runs an asynchronous polling session for EM4206-type tags on the reader. Polling is started, the
 * number of scanned tags is read, each tag is fetched by index, and the stored tags can be cleared
 * and polling stopped. Each operation sends one async LF card command whose parameters are a
 * leading 0x00, the 0xE2 card type and a sub-instruction code. Any non-OK device status is thrown
 * as a DeviceException rather than returned.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// 标签操作类
    /// </summary>
    public class EM4026 : TTFTag
    {
        //ICC Type
        private const byte ICC_TYPE_EM4206 = 0xE2;

        //Card Commaond Instruction
        private const byte INS_EM4206_START = 0x00;
        private const byte INS_EM4206_STOP = 0x01;
        private const byte INS_EM4206_GETCOUNT = 0x02;
        private const byte INS_EM4206_GETTAG = 0x03;
        private const byte INS_EM4206_CLEAR = 0x05;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="oReader">设备实例</param>
        public EM4026(Device oReader)
            : base(oReader)
        {
        }

        /// <summary>
        /// 启动轮询
        /// </summary>
        public void Start()
        {
            // Same as Start(false), so parameter byte 3 is sent as 0x00.
            Start(false);
        }

        /// <summary>
        ///  启动轮询
        /// </summary>
        /// <param name="bSwitchOff">
        /// 是否在START相关指令发送完毕后自动关闭射频
        /// </param>
        public void Start(bool bSwitchOff)
        {
            Command cmd;
            Response ret;

            // The last argument matches the number of Params bytes filled below: four here and in
            // GetTag, three for Stop, Clear and GetCount.
            cmd = new Command(CLA_DEV_INTERACTION, LFReader.INS_LF_CARD_ASYNC, 0x04);
            cmd.Params[0] = 0x00;
            cmd.Params[1] = ICC_TYPE_EM4206;
            cmd.Params[2] = INS_EM4206_START;

            if (bSwitchOff)
            {
                cmd.Params[3] = 0x01;  // close RF
            }
            else
            {
                cmd.Params[3] = 0x00;
            }

            // Only the status is checked here; any parameters returned with a successful response
            // are ignored.
            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                throw new DeviceException(ret.ErrorCode);
            }
        }

        /// <summary>
        /// 停止轮询
        /// </summary>
        public void Stop()
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, LFReader.INS_LF_CARD_ASYNC, 0x03);
            cmd.Params[0] = 0x00;
            cmd.Params[1] = ICC_TYPE_EM4206;
            cmd.Params[2] = INS_EM4206_STOP;

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                throw new DeviceException(ret.ErrorCode);
            }
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void Clear()
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, LFReader.INS_LF_CARD_ASYNC, 0x03);
            cmd.Params[0] = 0x00;
            cmd.Params[1] = ICC_TYPE_EM4206;
            cmd.Params[2] = INS_EM4206_CLEAR;

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                throw new DeviceException(ret.ErrorCode);
            }
        }

        /// <summary>
        /// 获取已经扫描到的标签数
        /// </summary>
        /// <returns>标签数</returns>
        public byte GetCount()
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, LFReader.INS_LF_CARD_ASYNC, 0x03);
            cmd.Params[0] = 0x00;
            cmd.Params[1] = ICC_TYPE_EM4206;
            cmd.Params[2] = INS_EM4206_GETCOUNT;

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                throw new DeviceException(ret.ErrorCode);
            }

            // The count is a single byte, so at most 255 tags can be reported. An empty response
            // is a protocol error and is not read as zero.
            if (ret.ParamsLen < 1)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }

            return ret.Params[0];
        }

        /// <summary>
        /// 获取标签
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>标签数据（6字节）</returns>
        public byte[] GetTag(byte index)
        {
            Command cmd;
            Response ret;

            cmd = new Command(CLA_DEV_INTERACTION, LFReader.INS_LF_CARD_ASYNC, 0x04);
            cmd.Params[0] = 0x00;
            cmd.Params[1] = ICC_TYPE_EM4206;
            cmd.Params[2] = INS_EM4206_GETTAG;
            // The index goes out as one raw byte with no check against GetCount; whatever status
            // the device returns is thrown as in the other calls.
            cmd.Params[3] = index;

            ret = m_oDevice.ExecuteCmd(cmd);
            if (ret.ErrorCode != DeviceException.S_OK)
            {
                throw new DeviceException(ret.ErrorCode);
            }

            // Fewer than 6 parameter bytes is a protocol error. Any bytes after the sixth are
            // dropped by the copy below.
            if (ret.ParamsLen < 6)
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }

            // The tag bytes are copied into a new array, so the returned value does not share the
            // response buffer.
            byte[] tag = new byte[6];
            Array.Copy(ret.Params, tag, 6);

            return tag;
        }
    }
}
