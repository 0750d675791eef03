/*
 * Abstract base for card classes. It holds the reader device, a slot number and the last error
 * code, which derived command methods fill in. Attach and Detach rebind the device after
 * construction.
 */
namespace DeviceSDK
{
    /// <summary>
    /// 卡类的基类，所有的卡类都必须继承该类
    /// </summary>
	public abstract class CardBase
	{
        /// <summary>
        /// 卡类命令都使用的类码0x11；低频标签的指令码为0x04。
        /// </summary>
        public const byte CLA_DEV_INTERACTION = 0x11;
        public const byte INS_ICCEVENT = 0x04;

        protected IDevice m_oDevice = null;
        protected byte m_nSlot = 0;
        /// <summary>
        /// Derived command methods set this only on failure and never reset it to 0, so after a
        /// later success it still holds the earlier error.
        /// </summary>
        protected int m_iErrorCode = 0;

        public IDevice Reader
        {
            get { return m_oDevice; }
        }

        /// <summary>
        /// 为读写头指定所要操作的卡座口
        /// </summary>
        /// <param name="oDevice"></param>
        /// <param name="nSlot"></param>
        public void Attach(IDevice oDevice, byte nSlot)
        {
            m_oDevice = oDevice;
            m_nSlot = nSlot;
        }

        public void Attach(IDevice oDevice)
        {
            m_oDevice = oDevice;
            m_nSlot = 0;
        }

        /// <summary>
        /// After Detach, m_oDevice is null. Any card command that calls m_oDevice.ExecuteCmd then
        /// throws NullReferenceException.
        /// </summary>
        public void Detach()
        {
            m_oDevice = null;
            m_nSlot = 0;
        }

        public byte Slot
        {
            get { return m_nSlot; }
        }

		protected CardBase()
		{
		}

        protected CardBase(IDevice oDevice)
            : this(oDevice,0)
		{
		}

        protected CardBase(IDevice oDevice, byte nSlot)
		{
            m_oDevice = oDevice;
            m_nSlot = nSlot;
		}

        public int ErrorCode
        {
            get
            {
                return m_iErrorCode;
            }
        }        
		
	}
}
