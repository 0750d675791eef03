using System.Security.Cryptography;

namespace DeviceSDK.Miscellaneous
{
    /// <summary>
    /// 单块(8字节)DES加密，ECB方式，无填充。
    /// </summary>
    public class SimpleDES
    {
        private byte[] m_key = new byte[8];

        public void LoadKey(byte[] key, int index)
        {
            System.Array.Copy(key, index, m_key, 0, 8);
        }

        public void Encrypt(byte[] input, int inIndex, byte[] output, int outIndex)
        {
            using (DES des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                using (ICryptoTransform enc = des.CreateEncryptor(m_key, new byte[8]))
                {
                    enc.TransformBlock(input, inIndex, 8, output, outIndex);
                }
            }
        }
    }
}
