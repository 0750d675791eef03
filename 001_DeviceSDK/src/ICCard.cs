/*
 * Models IC cards in a reader slot, together with the reader itself. Each operation builds a
 * Command with class CLA_ICC and one of the INS_ICC_ instruction codes. It fills the data area
 * with the slot index first, then the card type and arguments, sends it through the device's
 * ExecuteCmd and checks the response error code. ICCard holds the shared power-on and power-off
 * logic and the ATR from the last successful power-on, and each card class supplies its type code.
 * The SAM class adds sub-commands for reset, properties and T=0/T=1 exchanges under
 * INS_ICC_COMMAND. Most methods store a nonzero error code in m_iErrorCode and return false or
 * null, while the power-off methods throw DeviceException instead.
 */
using System;

namespace DeviceSDK
{
    /// <summary>
    /// 表示IC卡基类。
    /// </summary>
    public abstract class ICCard : CardBase
    {
        #region 公共静态成员(集成电路说明)

        /// <summary>
        /// 电压模式。指定分析或执行APDU命令时的电压。
        /// </summary>
        public enum VoltMode : byte
        {
            /// <summary>
            /// Each value is a single-bit flag; the chosen value is cast to a byte and sent as one
            /// command parameter.
            /// </summary>
            VOLT_3V_5V = 0x00000001,
            VOLT_3V = 0x00000002,
            VOLT_5V = 0x00000004,
        };

        #endregion

        #region 保护成员
        
        /// <summary>
        /// 复位命令。
        /// </summary>
        internal const byte INS_ICC_POWERON = 0;

        /// <summary>
        /// 下电命令。
        /// </summary>
        internal const byte INS_ICC_POWEROFF = 1;

        /// <summary>
        /// 取卡座状态。
        /// </summary>
        internal const byte INS_ICC_GETSLOTSTATE = 2;

        /// <summary>
        /// 指令命令。
        /// </summary>
        internal const byte INS_ICC_COMMAND = 4;

        #endregion

        #region 公共动态成员

        /// <summary>
        /// 复位。兼容命令。
        /// </summary>
        /// <returns>返回是否成功。</returns>
        public abstract bool PowerOn();

        /// <summary>
        /// 只读属性。返回ATR。
        /// </summary>
        public byte[] ATR { get { return m_atr; } }
        /// <summary>
        /// Set by a successful PowerOn or SAM Reset and cleared by PowerOff. It is null before the
        /// first power-on and keeps its old value after a failed one.
        /// </summary>
        protected byte[] m_atr = null;

        #endregion

        #region 构造函数

        protected ICCard()
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="oDevice">IC卡设备。</param>
        protected ICCard(IDevice oDevice)
            :
            base(oDevice)
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="oDevice">IC卡设备。</param>
        /// <param name="nSlot">卡座索引。</param>
        protected ICCard(IDevice oDevice, byte nSlot)
            :
            base(oDevice,nSlot)
        {
            m_oDevice = oDevice;
        }

        #endregion

        #region 保护方法

        /// <summary>
        /// 复位。
        /// </summary>
        /// <param name="nVoltMode">电压模式。</param>
        /// <param name="nCardType">集成电路类型。</param>
        /// <returns>返回是否成功。</returns>
        protected bool PowerOn(VoltMode nVoltMode, byte nCardType)
        {
            Command cmd;
            Response resp;

            // The data area is [slot, card type, voltage mode, 0], 4 bytes; for example, an
            // SLE4442 card in slot 0 at 5 V sends 00 02 04 00.
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_POWERON, 4);
            cmd.Params[0] = Slot;
            cmd.Params[1] = nCardType;
            cmd.Params[2] = (byte)nVoltMode;
            cmd.Params[3] = 0x00;
            resp = m_oDevice.ExecuteCmd(cmd);
            // A nonzero code is kept in m_iErrorCode for the caller, and the ATR is left as it
            // was.
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return false;
            }
            else
            {
                // The response data is cloned, so the stored ATR does not share the response's
                // array.
                m_atr = (byte[])resp.Params.Clone();
                return true;
            }
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 取消电。
        /// </summary>
        public virtual void PowerOff()
        {
            Command cmd;
            Response resp;

            // The ATR is cleared before sending, so it is null after this call even when the
            // device reports an error and DeviceException is thrown.
            m_atr = null;
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_POWEROFF, 1);
            cmd.Params[0] = m_nSlot;
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                throw new DeviceException(resp.ErrorCode);
            }
        }
        #endregion
    }
//================================SAM================================================
    /// <summary>
    /// 表示SAM卡对象。
    /// </summary>
    public class ICC_SAM : ICCard
    {
        #region 保护成员

        /// <summary>
        /// Card type byte 0 sits in data byte 1 of every SAM command below.
        /// </summary>
        private const byte ICC_TYPE_SAM = 0x00;

        /// <summary>
        /// Sub-instruction codes, placed in data byte 2 of an INS_ICC_COMMAND command after the
        /// slot and the card type.
        /// </summary>
        protected const byte SUBINS_SAM_RESET = 0x00;
        protected const byte SUBINS_SAM_PARSEATR = 0x01;
        protected const byte SUBINS_SAM_GETPROPERTY = 0x02;
        protected const byte SUBINS_SAM_SETPROPERTY = 0x03;
        protected const byte SUBINS_SAM_PPS = 0x04;
        protected const byte SUBINS_SAM_T0 = 0x05;
        protected const byte SUBINS_SAM_T1 = 0x06;

        #endregion

        #region 构造函数

        /// <summary>
        /// 构建SAM卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        public ICC_SAM(IDevice oDevice)
            :
            base(oDevice, 0)
        {
        }

        /// <summary>
        /// 构建SAM卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        /// <param name="nSlot">卡座索引。默认为0，表示第一个卡座。</param>
        public ICC_SAM(IDevice oDevice, byte nSlot)
            :
            base(oDevice, nSlot)
        {
        }

        #endregion

        #region 公共静态成员(用于GetProperty和SetProperty)
        /// <summary>
        /// FiDi。
        /// </summary>
        public const byte SAM_PROPERTY_FIDI = 0x00;

        /// <summary>
        /// GT-R。
        /// </summary>
        public const byte SAM_PROPERTY_GTR = 0x01;

        /// <summary>
        /// BWI。
        /// </summary>
        public const byte SAM_PROPERTY_BWI = 0x02;

        /// <summary>
        /// N。
        /// </summary>
        public const byte SAM_PROPERTY_N = 0x03;

        /// <summary>
        /// LRC。
        /// </summary>
        public const byte SAM_PROPERTY_LRC = 0x04;


        #endregion

        #region 公共动态成员

        /// <summary>
        /// 复位。
        /// </summary>
        /// <returns>返回是否成功。</returns>
        public override bool PowerOn()
        {
            // Powers on at 5 V with FiDi 0x11 and reset mode 0, using the five-byte SAM form
            // instead of the four-byte base form.
            return PowerOn(VoltMode.VOLT_5V, 0x11, 0);
        }

        /// <summary>
        /// ACR38S复位SAM卡槽命令
        /// </summary>
        /// <param name="nVoltMode">电压模式</param>
        /// <param name="nFiDi">波特率因子代码</param>
        /// <param name="nResetMode">复位模式</param>
        /// <returns>成功为true,失败为false</returns>
        public bool PowerOn(VoltMode nVoltMode, byte nFiDi, byte nResetMode)
        {
            Command cmd;
            Response resp;

            // The data area is [slot, 0, voltage mode, reset mode, FiDi], one byte more than the
            // base PowerOn. For example, slot 1 at 5 V with FiDi 0x11 and mode 0 sends 01 00 04 00
            // 11.
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_POWERON, 5);
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = (byte)nVoltMode;
            cmd.Params[3] = nResetMode;
            cmd.Params[4] = nFiDi;      //波特率因子
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return false;
            }
            else
            {
                // Clones the response data, as the base PowerOn does.
                m_atr = (byte[])resp.Params.Clone();
                return true;
            }
        }

        /// <summary>
        /// 复位。
        /// </summary>
        /// <returns>返回是否成功。</returns>
        public bool Reset()
        {
            // Uses the same FiDi 0x11 and reset mode 0 as PowerOn().
            return Reset(0x11, 0);
        }


        /// <summary>
        /// ACR38S模式复位SAM卡槽命令
        /// </summary>
        /// <param name="nFiDi">波特率因子代码</param>
        /// <param name="nResetMode">复位模式</param>
        /// <returns>成功为true,失败为false</returns>
        public bool Reset(byte nFiDi, byte nResetMode)
        {
            Command cmd;
            Response resp;

            // Unlike PowerOn, this goes through INS_ICC_COMMAND with sub-instruction
            // SUBINS_SAM_RESET; the data is [slot, 0, 0, reset mode, FiDi].
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_COMMAND, 5);
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = SUBINS_SAM_RESET;
            cmd.Params[3] = nResetMode;
            cmd.Params[4] = nFiDi;                           //波特率因子
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return false;
            }
            else
            {
                // On success, the response data array becomes the ATR directly, without the clone
                // that PowerOn makes.
                m_atr = resp.Params;
                return true;
            }
        }

        /// <summary>
        /// 获取属性值。
        /// </summary>
        /// <param name="propertyId">属性编号。</param>
        /// <returns>如果成功则返回实际数据。</returns>
        public byte[] GetProperty(byte propertyId)
        {
            Command cmd;
            Response resp;

            // The data is [slot, 0, SUBINS_SAM_GETPROPERTY, property ID], where the ID is one of
            // the SAM_PROPERTY_ constants.
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_COMMAND, 4);
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = SUBINS_SAM_GETPROPERTY;
            cmd.Params[3] = propertyId;
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                // Null means a device error. On success, the response data is returned as it is,
                // whatever its length.
                return null;
            }
            else
                return resp.Params;
        }

        /// <summary>
        /// 获取属性值。
        /// </summary>
        /// <param name="propertyId">属性编号。</param>
        /// <param name="bytVal">如果成功则返回实际数据。</param>
        /// <returns>是否成功。</returns>
        public bool GetProperty(byte propertyId, out byte bytVal)
        {
            Command cmd;
            Response resp;

            cmd = new Command(ICReader.CLA_ICC, INS_ICC_COMMAND, 4);
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = SUBINS_SAM_GETPROPERTY;
            cmd.Params[3] = propertyId;
            // The out value has to be assigned on every path, so it starts at 0 and stays 0 on any
            // failure.
            bytVal = 0x00;

            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return false;
            }
            else if (resp.ParamsLen == 0)
            {
                return false;
            }
            else
            {
                // Only the first response byte is kept; any further bytes are ignored.
                bytVal = resp.Params[0];
                return true;
            }
        }
        
        /// <summary>
        /// 设置SAM卡槽属性值。
        /// </summary>
        /// <param name="propertyId">属性编号。</param>
        /// <param name="bytVal">一字节的数据。</param>
        /// <returns>返回是否成功。</returns>
        public bool SetProperty(byte propertyId,byte bytVal)
        {
            Command cmd;
            Response resp;

            // The data is [slot, 0, SUBINS_SAM_SETPROPERTY, property ID, value]. Success means a
            // zero error code alone; no response data is read.
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_COMMAND, 5);
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = SUBINS_SAM_SETPROPERTY;
            cmd.Params[3] = propertyId;
            cmd.Params[4] = bytVal;
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// 执行T0。
        /// </summary>
        /// <param name="oTpdu">H，L，Data。</param>
        /// <param name="iOffset">Tpdu的偏移量。</param>
        /// <param name="iLen">Tpdu的长度。</param>
        /// <returns></returns>
        public byte[] ExecuteT0(byte[] oTpdu, int iOffset, int iLen)
        {
            Command cmd;
            Response resp;

            // The data area is the prefix [slot, 0, SUBINS_SAM_T0, 0] followed by the TPDU bytes,
            // so iLen 5 gives 9 data bytes and a PacketSize of 13. Array.Copy throws if iOffset
            // and iLen reach outside oTpdu.
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_COMMAND, (short)(4 + iLen));
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = SUBINS_SAM_T0;
            cmd.Params[3] = 0;
            Array.Copy(oTpdu, iOffset, cmd.Params, 4, iLen);
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return null;
            }
            // Returns the card's response data; null means a device error, which is stored in
            // m_iErrorCode.
            return resp.Params;
        }

        /// <summary>
        /// 执行T1。
        /// </summary>
        /// <param name="oTpdu">H，L，Data。</param>
        /// <param name="iOffset">Tpdu的偏移量。</param>
        /// <param name="iLen">Tpdu的长度。</param>
        /// <returns></returns>
        public byte[] ExecuteT1(byte[] oTpdu, int iOffset, int iLen)
        {
            Command cmd;
            Response resp;

            // Same layout and checks as ExecuteT0; only the SUBINS_SAM_T1 sub-instruction differs.
            cmd = new Command(ICReader.CLA_ICC, INS_ICC_COMMAND, (short)(4 + iLen));
            cmd.Params[0] = Slot;
            cmd.Params[1] = ICC_TYPE_SAM;
            cmd.Params[2] = SUBINS_SAM_T1;
            cmd.Params[3] = 0;
            Array.Copy(oTpdu, iOffset, cmd.Params, 4, iLen);
            resp = m_oDevice.ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                m_iErrorCode = resp.ErrorCode;
                return null;
            }
            return resp.Params;
        }
        #endregion
    }

//============================SC1604==========================
    /// <summary>
    /// 表示SC1604卡对象。
    /// </summary>
    public class ICC_SC1604 : ICCard
    {
        /// <summary>
        /// The type code sent as data byte 1 by the base PowerOn.
        /// </summary>
        private const byte ICC_TYPE_SC1604 = 0x01;

        #region 构造函数

        /// <summary>
        /// 构建SC1604卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        public ICC_SC1604(IDevice oDevice)
            :
            base(oDevice, 0)
        {
        }

        /// <summary>
        /// 构建SC1604卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        /// <param name="nSlot">卡座索引。默认为0，表示第一个卡座。</param>
        public ICC_SC1604(IDevice oDevice, byte nSlot)
            :
            base(oDevice, nSlot)
        {
        }

        #endregion

        #region 公共动态成员

        /// <summary>
        /// 执行ACR38S模式复位操作
        /// </summary>
        /// <returns>成功为true,失败为false</returns>
        public override bool PowerOn()
        {            
           // Powers on at 5 V with type 1 through the four-byte base command.
           return PowerOn(VoltMode.VOLT_5V, ICC_TYPE_SC1604);
        }
        #endregion

    }

//============================SLE4442==========================
    /// <summary>
    /// 表示SLE4442卡对象。
    /// </summary>
    public class ICC_SLE4442 : ICCard
    {
        /// <summary>
        /// Type code 2, sent by PowerOn in data byte 1.
        /// </summary>
        private const byte ICC_TYPE_SLE4442 = 0x02;
        #region 构造函数

        /// <summary>
        /// 构建SLE4442卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        public ICC_SLE4442(IDevice oDevice)
            :
            base(oDevice, 0)
        {
        }

        /// <summary>
        /// 构建SLE4442卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        /// <param name="nSlot">卡座索引。默认为0，表示第一个卡座。</param>
        public ICC_SLE4442(IDevice oDevice, byte nSlot)
            :
            base(oDevice, nSlot)
        {
        }

        #endregion

        #region 公共动态成员

        /// <summary>
        /// 执行ACR38S模式复位操作
        /// </summary>
        /// <returns>成功为true,失败为false</returns>
        public override bool PowerOn()
        {
            return PowerOn(VoltMode.VOLT_5V,ICC_TYPE_SLE4442);
        }
        #endregion
    }

//============================SLE4428==========================
    /// <summary>
    /// 表示SLE4428卡对象。
    /// </summary>
    public class ICC_SLE4428 : ICCard
    {
        /// <summary>
        /// Type code 3, sent by PowerOn in data byte 1.
        /// </summary>
        private const byte ICC_TYPE_SLE4428 = 0x03;
        #region 构造函数

        /// <summary>
        /// 构建SLE4428卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        public ICC_SLE4428(IDevice oDevice)
            :
            base(oDevice, 0)
        {
        }

        /// <summary>
        /// 构建SLE4428卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        /// <param name="nSlot">卡座索引。默认为0，表示第一个卡座。</param>
        public ICC_SLE4428(IDevice oDevice, byte nSlot)
            :
            base(oDevice, nSlot)
        {
        }

        #endregion

        #region 公共动态成员

        /// <summary>
        /// 执行ACR38S模式复位操作
        /// </summary>
        /// <returns>成功为true,失败为false</returns>
        public override bool PowerOn()
        {
            return PowerOn(VoltMode.VOLT_5V,ICC_TYPE_SLE4428);
        }
        #endregion
    }

//=======================================================
    /// <summary>
    /// 表示AT24卡对象。
    /// </summary>
    public class ICC_AT24 : ICCard
    {
        /// <summary>
        /// Type code 4, sent by PowerOn in data byte 1.
        /// </summary>
        private const byte ICC_TYPE_AT24 = 0x04;

        #region 构造函数

        /// <summary>
        /// 构建AT24卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        public ICC_AT24(IDevice oDevice)
            :
            base(oDevice, 0)
        {
        }

        /// <summary>
        /// 构建AT24卡对象。
        /// </summary>
        /// <param name="oDevice">操作设备。</param>
        /// <param name="nSlot">卡座索引。默认为0，表示第一个卡座。</param>
        public ICC_AT24(IDevice oDevice, byte nSlot)
            :
            base(oDevice, nSlot)
        {
        }

        #endregion

        #region 公共动态成员

        /// <summary>
        /// 执行ACR38S模式复位操作
        /// </summary>
        /// <returns>成功为true,失败为false</returns>
        public override bool PowerOn()
        {
            return PowerOn(VoltMode.VOLT_5V, ICC_TYPE_AT24);
        }
        #endregion
    }

    /// <summary>
    /// 读卡器的摘要说明。
    /// </summary>
    public class ICReader : Device
    {
        #region 保护成员

        /// <summary>
        /// Class byte used by every IC card command here. It is internal so that the card classes
        /// can reach it.
        /// </summary>
        internal const byte CLA_ICC = 0x10;

        #endregion

        #region 构造函数

        public ICReader()
        {
        }

        public ICReader(IPacketPort oPort)
            :
            base(oPort)
        {
        }

        public ICReader(string strPortName, string strParams)
            :
            base(strPortName, strParams)
        {
        }

        #endregion

        #region 公共动态成员

        /// <summary>
        /// 取消电。
        /// </summary>
        /// <param name="nSlot">插槽索引。</param>
        public void PowerOff(byte nSlot)
        {
            Command cmd;
            Response resp;

            // The same one-byte [slot] power-off command as ICCard.PowerOff, but sent through this
            // reader's own ExecuteCmd and without touching any card's ATR.
            cmd = new Command(ICReader.CLA_ICC, ICCard.INS_ICC_POWEROFF, 1);
            cmd.Params[0] = nSlot;
            resp = ExecuteCmd(cmd);
            if (resp.ErrorCode != 0x00)
            {
                throw new DeviceException(resp.ErrorCode);
            }
        }

        /// <summary>
        /// 取消电。
        /// </summary>
        public void PowerOff()
        {
            // Slot 0 is the first slot.
            PowerOff(0);
        }

        #endregion
    }
}
