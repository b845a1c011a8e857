using System;
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // 021 DORDAFEN 页面：与 020 同用 SPYJZDW100BCmd，读指令与解析同 020（见 Page020 测试）；
    // 这里是它不同的参数：4 路计数、5 路输出写入时补 0 到帧里的 8 组（目标 0x0102，本地 Cardxh = 1）
    public class Page021_DORDAFENTests
    {
        readonly SPYJZDW100BCmd cmd = new SPYJZDW100BCmd();

        static byte[] Hex(string s) => Convert.FromHexString(s.Replace(" ", ""));
        static string Rep(string s, int n) => string.Concat(Enumerable.Repeat(s, n));

        [Fact]
        public void WriteCountValues_4CountsPaddedTo8()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 71 00 21 09 00 00 00 01 00 00 00 02 00 00 00 03 00 00 00 04" + Rep(" 00", 16) + " E6"),
                cmd.GetWriteCountCmd(0x0102, 1, 9, new uint[] { 1, 2, 3, 4 }));
        }

        [Fact]
        public void RestoreDefaults_CountParamsFor4Channels()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 71 00 31 13" + Rep(" 00 01 00 01 00 01", 4) + Rep(" 00", 24) + " 02"),
                cmd.GetWriteCountParamCmd(0x0102, 1, 19, new uint[] { 1, 1, 1, 1 }, new[] { 0.01, 0.01, 0.01, 0.01 }, new[] { 0.01, 0.01, 0.01, 0.01 }));
        }

        [Fact]
        public void RestoreDefaults_OutputParamsFor5Outputs()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 6F 00 19 13" + Rep(" 00 01 01", 5) + Rep(" 00", 9) + " E6"),
                cmd.GetWriteOutputParamCmd(0x0102, 1, 19, new uint[5], Enumerable.Repeat(0.1, 5).ToArray(), Enumerable.Repeat(0.1, 5).ToArray()));
        }
    }
}
