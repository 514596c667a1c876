using System.Collections.Generic;

namespace BMSBatteryModels
{
    /// <summary>
    /// 字节拼接
    /// </summary>
    public class ByteArray
    {
        private readonly List<byte> list = new List<byte>();

        /// <summary>拼接后的字节</summary>
        public byte[] array
        {
            get { return list.ToArray(); }
        }

        /// <summary>追加字节</summary>
        public void Add(byte[] items)
        {
            list.AddRange(items);
        }
    }
}
