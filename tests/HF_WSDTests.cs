/*
 * Checks the temperature and humidity module's frames: the status poll and its BCD answer, the
 * address and alarm-range frames built from decimal digit strings read as hex, and three time-sync
 * commands built from the current clock. AtSameSecond rebuilds a frame until the clock's second
 * has not changed around the call, so each test can rebuild the expected bytes from the time it
 * recorded.
 */
using System;
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // 温湿度采集（HF_WSD.MainPage）：校时指令取当前时间，轮询、写地址、报警范围由页面用 BaseCmd 方法拼出
    public class HF_WSDTests
    {
        readonly HF_WSDCmd cmd = new HF_WSDCmd();

        // 在同一秒内生成的指令才与期望比较
        static (DateTime, byte[]) AtSameSecond(Func<byte[]> make)
        {
            while (true)
            {
                var t = DateTime.Now;
                var frame = make();
                // Without the retry, a frame built just after a second ticks over would hold a
                // different time from t.
                if (DateTime.Now.Second == t.Second) return (t, frame);
            }
        }

        /// <summary>
        /// Packs two decimal digits into one byte: 25 gives 2 × 16 + 5 = 0x25.
        /// </summary>
        static byte Bcd(int v) => (byte)(v / 10 * 16 + v % 10);

        /// <summary>
        /// DayOfWeek counts Sunday as 0, so it is mapped to 7 and Monday to Saturday keep 1 to 6.
        /// </summary>
        static byte Week(DateTime t) => (byte)(t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek);

        /// <summary>
        /// Aggregate has no seed, so this throws on an empty array; every call here passes at least
        /// one byte.
        /// </summary>
        static byte Xor(params byte[] data) => data.Aggregate((a, b) => (byte)(a ^ b));

        [Fact]
        public void StatusPoll_FrameAndBcdAnswer()
        {
            Assert.Equal(new byte[] { 0xAA, 0xF9, 0x99, 0x66, 0x99, 0x66, 0x00, 0xAB }, cmd.HexStringToByte("AA F9 99 66 99 66 00 AB"));
            // 0x42 返回中温度 02 55 为 BCD：25.5
            Assert.Equal(25.5f, int.Parse(BaseCmd.ByteToHexString(new byte[] { 0x02, 0x55 })) / 10f);
        }

        [Fact]
        public void WriteAddressAndAlarmRange_BcdDigitsAndXor()
        {
            // 写地址：地址 5 的十进制数字串按十六进制取字节，异或 05 05 FA FA
            Assert.Equal(new byte[] { 0x00, 0x05 }, cmd.HexStringToByte(5u.ToString().PadLeft(4, '0')));
            Assert.Equal(0, cmd.Get_CheckXor(new byte[] { 0x05, 0x05, 0xFA, 0xFA }));
            // 报警范围：温度下限 10.5、上限 35.0 -> AA F2 99 01 05 03 50 CE
            Assert.Equal(new byte[] { 0x01, 0x05 }, cmd.HexStringToByte((10.5f * 10).ToString().PadLeft(4, '0')));
            Assert.Equal(0xCE, cmd.Get_CheckXor(new byte[] { 0x99, 0x01, 0x05, 0x03, 0x50 }));
        }

        [Fact]
        public void TimeSync_DateThenTimeFrames()
        {
            var (t, date) = AtSameSecond(cmd.GetDateTimeSyncCmd);
            // Date bytes are BCD: two-digit year, month, day, then the week number; the XOR covers
            // the 0x99 marker and these four.
            var d = new byte[] { 0x99, Bcd(t.Year % 100), Bcd(t.Month), Bcd(t.Day), Week(t) };
            Assert.Equal(new byte[] { 0xAA, 0xF0 }.Concat(d).Concat(new[] { Xor(d) }), date);
            var (u, time) = AtSameSecond(cmd.LeiJiaoShiTwo);
            // Time bytes are BCD hour, minute and second followed by a fixed 0x01.
            var h = new byte[] { 0x99, Bcd(u.Hour), Bcd(u.Minute), Bcd(u.Second), 0x01 };
            Assert.Equal(new byte[] { 0xAA, 0xF1 }.Concat(h).Concat(new[] { Xor(h) }), time);
        }

        [Fact]
        public void OldTimeSync_LowAddressByteAndSum()
        {
            var (t, frame) = AtSameSecond(() => cmd.GetCalibrationCmd(0x0102));
            // Only the low address byte 0x02 goes out, and the year is split into two plain binary
            // bytes (century and year in century), not BCD; the sum skips 0x3A and a 0x0A closes
            // the frame.
            var e = new byte[] { 0x3A, 0x02, 0x74, 0x08, (byte)(t.Year / 100), (byte)(t.Year % 100), (byte)t.Month, (byte)t.Day, Week(t), (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
            Assert.Equal(e.Concat(new[] { (byte)e.Skip(1).Sum(b => b), (byte)0x0A }), frame);
        }

        [Fact]
        public void NewTimeSync_SumsAddressBytes()
        {
            var (t, frame) = AtSameSecond(() => cmd.NewJiaoShi(0x0102, 0x0304));
            // Both full addresses go out, length 00 09 covers the 01 byte and eight time bytes,
            // and unlike the old frame the sum includes 0x3A and no 0x0A follows.
            var e = new byte[] { 0x3A, 0x01, 0x02, 0x03, 0x04, 0x01, 0x74, 0x00, 0x09, 0x01, (byte)(t.Year / 100), (byte)(t.Year % 100), (byte)t.Month, (byte)t.Day, Week(t), (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
            Assert.Equal(e.Concat(new[] { (byte)e.Sum(b => b) }), frame);
        }
    }
}
