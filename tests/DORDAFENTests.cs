/*
 * Checks that the CYNOREL200ACmd builders which SPYJZDW100BCmd inherits keep full 8-group frames
 * when given fewer channels, filling the missing groups with zero bytes. It also checks that
 * byteToasc turns a missing serial reply into null.
 */
using System;
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // DORDAFEN 页面：SPYJZDW100BCmd 里只用继承的 CYNOREL200ACmd 指令，参数与 CYNOREL200A 相同的见 CYNOREL200ATests；
    // 这里是它不同的参数：4 路计数、5 路输出，写入时补 0 到帧里的 8 组（目标 0x0102，本地 Cardxh = 1）
    public class DORDAFENTests
    {
        readonly SPYJZDW100BCmd cmd = new SPYJZDW100BCmd();

        static byte[] Hex(string s) => Convert.FromHexString(s.Replace(" ", ""));
        static string Rep(string s, int n) => string.Concat(Enumerable.Repeat(s, n));

        /// <summary>
        /// Padding sizes: 4 count channels leave 16 zero bytes (4 × 4) in the value frame and 24 (4
        /// × 6) in the parameter frame, 5 output channels leave 9 (3 × 3), while the length fields
        /// stay 0x21, 0x31 and 0x19 as for 8 channels.
        /// </summary>
        public static TheoryData<Func<SPYJZDW100BCmd, byte[]>, string> Padded => new TheoryData<Func<SPYJZDW100BCmd, byte[]>, string>
        {
            // 写计数值：4 路
            { c => c.GetWriteCountCmd(0x0102, 1, 9, new uint[] { 1, 2, 3, 4 }),
                "3A 01 02 00 01 03 71 00 21 09 00 00 00 01 00 00 00 02 00 00 00 03 00 00 00 04" + Rep(" 00", 16) + " E6" },
            // 还原默认的计数参数：4 路
            { c => c.GetWriteCountParamCmd(0x0102, 1, 19, new uint[] { 1, 1, 1, 1 }, new[] { 0.01, 0.01, 0.01, 0.01 }, new[] { 0.01, 0.01, 0.01, 0.01 }),
                "3A 01 02 00 01 03 71 00 31 13" + Rep(" 00 01 00 01 00 01", 4) + Rep(" 00", 24) + " 02" },
            // 还原默认的输出参数：5 路
            { c => c.GetWriteOutputParamCmd(0x0102, 1, 19, new uint[5], Enumerable.Repeat(0.1, 5).ToArray(), Enumerable.Repeat(0.1, 5).ToArray()),
                "3A 01 02 00 01 03 6F 00 19 13" + Rep(" 00 01 01", 5) + Rep(" 00", 9) + " E6" },
        };

        [Theory]
        [MemberData(nameof(Padded))]
        public void FewerChannels_PaddedTo8Groups(Func<SPYJZDW100BCmd, byte[]> build, string frame)
        {
            Assert.Equal(Hex(frame), build(cmd));
        }

        // 232 测试与互通测试：串口打不开时收到的是 null，转换结果为 null，页面按测试失败处理
        [Fact]
        public void ByteToAsc_NothingReceived_Null()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Assert.Null(cmd.byteToasc(null));
        }
    }
}
