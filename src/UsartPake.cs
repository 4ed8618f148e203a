using System;
using System.Collections.Generic;

namespace DordeNia
{
    /// <summary>
    /// 串口数据包: AA 55 | cmd | len (2 bytes, little-endian) | data | sum
    /// sum is the low byte of cmd + both len bytes + every data byte
    /// </summary>
    public class UsartPake
    {
        private List<Byte> RxBuffer = new List<Byte>();//收到但还没用的字节

        /// <summary>
        /// TxData must hold at least len bytes. The frame is len + 6 bytes, so len 3 gives 9 bytes.
        /// </summary>
        public static Byte[] MakePake(Byte[] TxData, byte cmd, int len)
        {
            Byte[] Pake = new Byte[len + 6];
            Pake[0] = 0xAA;
            Pake[1] = 0x55;
            Pake[2] = cmd;
            Pake[3] = (Byte)(len & 0xff);
            Pake[4] = (Byte)((len >> 8) & 0xff);
            Array.Copy(TxData, 0, Pake, 5, len);
            byte sum = 0;
            // The sum wraps at 256. It covers cmd, both len bytes and the data.
            for (int i = 2; i < len + 5; i++)
                sum += Pake[i];
            Pake[len + 5] = sum;
            return Pake;
        }

        public void AddBytes(Byte[] RxData, int len)
        {
            for (int i = 0; i < len; i++)
                RxBuffer.Add(RxData[i]);
        }

        /// <summary>
        /// 取出下一个完整的包; false while no whole good frame is kept
        /// </summary>
        public bool GetPake(out byte cmd, out Byte[] data)
        {
            cmd = 0;
            data = null;
            while (true)
            {
                int pos = 0;//找 AA 55
                // If no AA 55 is found, pos stops at the last byte. That byte is kept in case it
                // is an AA whose 55 has not arrived yet.
                while (pos + 1 < RxBuffer.Count && !(RxBuffer[pos] == 0xAA && RxBuffer[pos + 1] == 0x55))
                    pos++;
                RxBuffer.RemoveRange(0, pos);
                if (RxBuffer.Count < 6) return false;

                int len = RxBuffer[3] | (RxBuffer[4] << 8);
                // A partial frame stays in the buffer until more bytes are added.
                if (RxBuffer.Count < len + 6) return false;

                byte sum = 0;
                for (int i = 2; i < len + 5; i++)
                    sum += RxBuffer[i];
                if (sum != RxBuffer[len + 5])
                {
                    // Only the AA 55 is dropped, so a real frame starting inside the bad one is
                    // still found.
                    RxBuffer.RemoveRange(0, 2);//校验错, 从下一个 AA 55 开始
                    continue;
                }
                cmd = RxBuffer[2];
                data = RxBuffer.GetRange(5, len).ToArray();
                RxBuffer.RemoveRange(0, len + 6);
                return true;
            }
        }
    }
}
