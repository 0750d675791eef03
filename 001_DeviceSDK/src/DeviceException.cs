/*
 * Exception carrying a numeric device error code. The constants group the codes by range: 0x20_
 * port communication, 0x21_ protocol, 0x22_ parameters and failed operations, 0x300 low-frequency
 * tag.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// 异常类
    /// </summary>
    public class DeviceException : ApplicationException
    {
        public const int S_OK = 0x00;								//函数执行成功
        public const int ERRCODE_LF_UNKNOWN = 0x300;              //低频错误

        public const int ERRCODE_COMM_OPEN = 0x201;               //通讯口打开失败
        public const int ERRCODE_COMM_RECV = 0x202;               //通讯口接收出错
        public const int ERRCODE_COMM_SEND = 0x203;               //通讯口发送出错
        public const int ERRCODE_COMM_PACKET = 0x20A;             //通讯接收到错误的数据
        public const int ERRCODE_COMM_CRC = 0x20B;                //通讯CRC校验错误
        public const int ERRCODE_COMM_THREAD = 0x20C;             //启动操作线程失败

        public const int ERRCODE_PROTOCOL_PACKET = 0x210;         //PACKET错误
        public const int ERRCODE_PROTOCOL_RSP = 0x211;            //读写器响应数据错误

        public const int ERRCODE_FUNCTION_PARAM = 0x220;          //函数参数出错
        public const int ERRCODE_FUNCTION_FAILED = 0x221;         //函数执行操作失败

        private int m_iError;

        public int ErrorCode
        {
            get { return m_iError; }
        }

        /// <summary>
        /// No message is passed to the base class here, so only the code identifies the error.
        /// </summary>
        public DeviceException(int iErroCode)
        {
            m_iError = iErroCode;
        }

        public DeviceException(int iErroCode, string strInfo)
            : base(strInfo)
        {
            m_iError = iErroCode;
        }

        public override string ToString()
        {
            // Only the code is printed, as four upper-case hex digits; the message is left out.
            // ERRCODE_FUNCTION_PARAM gives "Error Code is 0220".
            return "Error Code is " + m_iError.ToString("X4");
        }        
	}
}
