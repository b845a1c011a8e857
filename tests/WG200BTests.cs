/*
 * Checks the commands and answer parsing that WG200BCmd adds, using Answer and Hex imported from
 * CYNOREL200ATests. Frames carry target 0x0102, local address 1, product code 03 and a function
 * code, and built frames are compared as hex text separated by spaces.
 */
using System;
using System.Linq;
using CommandHelper;
using Xunit;
using static CommandHelper.Tests.CYNOREL200ATests;

namespace CommandHelper.Tests
{
    // WG200BCmd：页面 WG200B 自有的指令（其余计数/输出/射频/读卡/端口测试指令继承 CYNOREL200ACmd，见 CYNOREL200ATests）
    public class WG200BTests
    {
        readonly WG200BCmd cmd = new WG200BCmd();

        /// <summary>
        /// Each row pairs a job name, a builder call and the expected frame. The 10-input read uses
        /// xh 17, the AD scheme uses the fixed xh 0x23, and the temperature read uses function 0x48
        /// with sequence 1 (sum 0x8B).
        /// </summary>
        public static TheoryData<string, Func<WG200BCmd, byte[]>, string> Frames => new TheoryData<string, Func<WG200BCmd, byte[]>, string>
        {
            { "读10路输入状态", c => c.GetReadInputStateCmd10(0x0102, 1, 17), "3A 01 02 00 01 03 49 00 01 11 9C" },
            { "读AD采样方案", c => c.GetReadADParamCmd(0x0102, 1), "3A 01 02 00 01 03 55 00 01 23 BA" },
            { "写AD采样方案", c => c.GetWriteADParamCmd(0x0102, 1, 2), "3A 01 02 00 01 03 75 00 02 23 02 DD" },
            { "读温度", c => c.GetReadTemperatureCmd(0x0102, 1), "3A 01 02 00 01 03 48 00 01 01 8B" },
        };

        [Theory]
        [MemberData(nameof(Frames))]
        public void Builder_GivesFrameLayout(string job, Func<WG200BCmd, byte[]> build, string expected)
        {
            // BitConverter writes hyphens, which are replaced by spaces to match. Putting the job
            // name on both sides makes a failing row show which command it was.
            Assert.Equal($"{job}: {expected}", $"{job}: {BitConverter.ToString(build(cmd)).Replace('-', ' ')}");
        }

        [Theory]
        [InlineData("00 FD", "25.3")]   // 13字节应答：温度 = 数据/10
        [InlineData("00 FD 00", null)]  // 长度不符
        public void ReadTemperatureAnswer_GivesTenths(string data, string temperature)
        {
            // The value 0x00FD = 253 gives "25.3", while a three-byte value is rejected with null.
            Assert.Equal(temperature, cmd.ReadTemperatureResponse(Answer(0x48, 1, Hex(data)), "K"));
        }

        [Fact]
        public void ReadOutputParamAnswer_GivesSixSaveOnOff()
        {
            // Eight groups of (i mod 2, i, 15) are sent, but only the first six reach the results,
            // with ON as i/10 and OFF as 15/10 = 1.5.
            var data = Enumerable.Range(1, 8).SelectMany(i => new byte[] { (byte)(i % 2), (byte)i, 15 }).ToArray();
            var result = cmd.HandleReadOutputParamCmdResponse(Answer(0x4F, 0x13, data), "S", "ON", "OFF");
            Assert.Equal("1,0,1,0,1,0", result["S"]);
            Assert.Equal("0.1,0.2,0.3,0.4,0.5,0.6", result["ON"]);
            Assert.Equal("1.5,1.5,1.5,1.5,1.5,1.5", result["OFF"]);
        }

        // 应答须为产品代码 03、命令代码 4F、累加和正确，否则不解析
        [Theory]
        [InlineData(5, 0x03, true)]
        [InlineData(5, 0x05, false)]
        [InlineData(6, 0x51, false)]
        [InlineData(13, 0x00, false)]
        public void ReadOutputParamAnswer_ChecksProductFunctionAndSum(int index, byte value, bool parsed)
        {
            // Answer(0x4F, 1, 1, 2, 3) must parse unchanged, so writing 0x03 at index 5 is a
            // control row. The other rows break the product code, the function code or the sum.
            var answer = Answer(0x4F, 1, 1, 2, 3);
            answer[index] = value;
            Assert.Equal(parsed, cmd.HandleReadOutputParamCmdResponse(answer, "S", "ON", "OFF") != null);
        }
    }
}
