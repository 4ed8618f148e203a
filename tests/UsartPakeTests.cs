/*
 * Builds frames with MakePake, feeds their bytes to a UsartPake in separate reads, and checks that
 * GetPake returns each good frame's command and data once and then false.
 */
using System;
using Xunit;

namespace DordeNia.Tests
{
    public class UsartPakeTests
    {
        private static UsartPake Received(params Byte[][] reads)
        {
            UsartPake rx = new UsartPake();
            foreach (Byte[] r in reads)
                rx.AddBytes(r, r.Length);
            return rx;
        }

        private static Byte[] Frame(byte cmd, params Byte[] data)
        {
            // The three spare bytes check that MakePake copies only the first len bytes.
            Byte[] TxData = new Byte[data.Length + 3];//SenderPakeToUsart sends only the first len bytes
            data.CopyTo(TxData, 0);
            return UsartPake.MakePake(TxData, cmd, data.Length);
        }

        [Fact]
        public void FrameIsReadBackWithItsCommandAndData()
        {
            Byte[] frame = Frame(0x10, 40, 0xFF, 0x01);
            // The sum is 0x10 + 3 + 40 + 0xFF + 1 = 315, and its low byte is 59; the length goes
            // low byte first as 3, 0.
            Assert.Equal(new Byte[] { 0xAA, 0x55, 0x10, 3, 0, 40, 0xFF, 0x01, unchecked((Byte)(0x10 + 3 + 40 + 0xFF + 0x01)) }, frame);

            byte cmd;
            Byte[] data;
            UsartPake rx = Received(frame);
            Assert.True(rx.GetPake(out cmd, out data));
            Assert.Equal(0x10, cmd);
            Assert.Equal(new Byte[] { 40, 0xFF, 0x01 }, data);
            Assert.False(rx.GetPake(out cmd, out data));
        }

        [Fact]
        public void FrameInTwoReadsIsReadOnceWhole()
        {
            // Since 300 is 0x12C, the length field uses both bytes (0x2C, 0x01). The first 7 bytes
            // hold the header and length but not the 306-byte frame, so GetPake must wait for the
            // rest.
            Byte[] frame = Frame(0x02, new Byte[300]);
            UsartPake rx = Received(frame[..7]);
            byte cmd;
            Byte[] data;
            Assert.False(rx.GetPake(out cmd, out data));
            rx.AddBytes(frame[7..], frame.Length - 7);
            Assert.True(rx.GetPake(out cmd, out data));
            Assert.Equal(300, data.Length);
            Assert.False(rx.GetPake(out cmd, out data));
        }

        [Fact]
        public void BadSumIsDroppedAndTheNextFrameRead()
        {
            Byte[] bad = Frame(0x01, 1, 2, 3);
            bad[bad.Length - 1]++;
            // The lone 0xAA is followed by 0x13, so the search skips it. When the bad frame's sum
            // fails, only its AA 55 is removed, and the search then finds the next frame's header.
            UsartPake rx = Received(new Byte[] { 0x00, 0xAA, 0x13 }, bad, Frame(0x20, 9, 8));
            byte cmd;
            Byte[] data;
            Assert.True(rx.GetPake(out cmd, out data));
            Assert.Equal(0x20, cmd);
            Assert.Equal(new Byte[] { 9, 8 }, data);
            Assert.False(rx.GetPake(out cmd, out data));
        }
    }
}
