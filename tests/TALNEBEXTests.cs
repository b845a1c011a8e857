/*
 * Checks TALNEBEXCmd using the page's arguments: target 0x0102, local address 1 and product code
 * 03 in byte 5. A command is 0x3A, the addresses, the product code, a function code, a two-byte
 * length, a sequence byte xh and the data, ending with the low byte of the sum. Write commands use
 * the read function code plus 0x20. Answers are built with Answer, and the parsers return
 * comma-joined text with one entry per channel.
 */
using System;
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // TALNEBEX 页面：TALNEBEXCmd 的指令帧与返回解析，参数同页面（目标地址 App.DeviceLocalAddress = 0x0102，本地地址 1）
    public class TALNEBEXTests
    {
        readonly TALNEBEXCmd cmd = new TALNEBEXCmd();

        static byte[] Hex(string s) => Convert.FromHexString(s.Replace(" ", ""));
        static string Rep(string s, int n) => string.Concat(Enumerable.Repeat(s, n));
        // 设备返回帧，末尾补累加和
        static byte[] Answer(string s) { var b = Hex(s); return b.Append((byte)b.Sum(x => x)).ToArray(); }

        [Fact]
        public void PollCountValues_SendsXh9_Parses8BigEndianCounts()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 51 00 01 09 9C"), cmd.GetReadCountParamCmd(0x0102, 1, 9));
            // Length 0x21 is the sequence byte plus eight four-byte big-endian counts, so 01 00 00
            // 00 reads as 16777216.
            var answer = Answer("2A 00 01 01 02 03 51 00 21 09 01 00 00 00" + Rep(" 00 00 00 07", 7));
            Assert.Equal("16777216,7,7,7,7,7,7,7", cmd.HandleReadCountResponse(answer, "K")["K"]);
        }

        [Fact]
        public void WriteCountValues_Sends8Counts()
        {
            // The header bytes sum to 220 and the counts 1 to 8 add 36, giving 0x100, so the
            // checksum byte wraps to 00.
            Assert.Equal(Hex("3A 01 02 00 01 03 71 00 21 09 00 00 00 01 00 00 00 02 00 00 00 03 00 00 00 04 00 00 00 05 00 00 00 06 00 00 00 07 00 00 00 08 00"),
                cmd.GetWriteCountCmd(0x0102, 1, 9, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
        }

        [Fact]
        public void ReadCountParams_Xh19_ParsesAll8Channels()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 51 00 01 13 A6"), cmd.GetReadCountParamCmd(0x0102, 1, 19));
            // Each channel has three two-byte words: the first (2) is kept as it is, while 0x1D =
            // 29 and 0x39 = 57 are divided by 100.
            var result = cmd.HandleReadCountParamResponse(Answer("2A 00 01 01 02 03 51 00 31 13" + Rep(" 00 02 00 1D 00 39", 8)), "S", "D", "C");
            Assert.Equal(Rep("2,", 7) + "2", result["S"]);
            Assert.Equal(Rep("0.29,", 7) + "0.29", result["D"]);
            Assert.Equal(Rep("0.57,", 7) + "0.57", result["C"]);
        }

        [Fact]
        public void WriteCountParams_SecondsTimes100Rounded()
        {
            // 0.29 s → 29，0.57 s → 57（截断会得 28、56）；同一组数组再次组帧（如重发）结果不变
            double[] delays = Enumerable.Repeat(0.29, 8).ToArray(), closes = Enumerable.Repeat(0.57, 8).ToArray();
            // The checksum 0xCA comes from header 246 plus channel numbers 36 plus eight times (29
            // + 57), giving 970 = 0x3CA.
            for (int n = 0; n < 2; n++)
                Assert.Equal(Hex("3A 01 02 00 01 03 71 00 31 13 00 01 00 1D 00 39 00 02 00 1D 00 39 00 03 00 1D 00 39 00 04 00 1D 00 39 00 05 00 1D 00 39 00 06 00 1D 00 39 00 07 00 1D 00 39 00 08 00 1D 00 39 CA"),
                    cmd.GetWriteCountParamCmd(0x0102, 1, 19, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }, delays, closes));
        }

        [Fact]
        public void PollInputStates_SendsXh17()
        {
            // Input states use function 0x49 with xh 17 (0x11).
            Assert.Equal(Hex("3A 01 02 00 01 03 49 00 01 11 9C"), cmd.GetReadInputStateCmd(0x0102, 1, 17));
        }

        [Fact]
        public void ReadOutputStates_Xh9_Parses8States()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 4F 00 01 09 9A"), cmd.GetReadOutputStateParamCmd(0x0102, 1, 9));
            // Length 9 holds xh plus one state byte per output, and a state byte may be 2 as well
            // as 0 or 1.
            Assert.Equal("1,0,2,1,0,0,1,1", cmd.HandleReadOutputStateCmdResponse(Answer("2A 00 01 01 02 03 4F 00 09 09 01 00 02 01 00 00 01 01"), "K")["K"]);
        }

        [Theory]
        [InlineData(9u, new uint[] { 1, 1, 1, 1, 1, 1, 1, 1 }, "3A 01 02 00 01 03 6F 00 09 09 01 01 01 01 01 01 01 01 CA")] // 全部
        [InlineData(3u, new uint[] { 1 }, "3A 01 02 00 01 03 6F 00 02 03 01 B6")]                                        // 单路（点灯、轮询）
        public void SwitchOutputs_AllOrOne(uint xh, uint[] states, string frame)
        {
            // Xh 9 sets all eight outputs with length 9. Xh 3 carries one state with length 2, and
            // its sum is 65 + 0x6F + 2 + 3 + 1 = 0xB6.
            Assert.Equal(Hex(frame), cmd.GetWriteOutputStateCmd(0x0102, 1, xh, states));
        }

        [Fact]
        public void ReadOutputParams_Xh19_ParsesTenthsOfSeconds()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 4F 00 01 13 A4"), cmd.GetReadOutputStateParamCmd(0x0102, 1, 19));
            // Each channel takes three bytes: the state, an on time of 0x17 = 23 and an off time
            // of 7, both in tenths of a second.
            var result = cmd.HandleReadOutputParamCmdResponse(Answer("2A 00 01 01 02 03 4F 00 19 13" + Rep(" 01 17 07", 8)), "S", "ON", "OFF");
            Assert.Equal(Rep("1,", 7) + "1", result["S"]);
            Assert.Equal(Rep("2.3,", 7) + "2.3", result["ON"]);
            Assert.Equal(Rep("0.7,", 7) + "0.7", result["OFF"]);
        }

        [Fact]
        public void WriteOutputParams_SecondsTimes10Rounded()
        {
            // 0.29 s → 3（截断会得 2）；同一组数组再次组帧结果不变
            double[] ons = Enumerable.Repeat(0.29, 8).ToArray(), offs = Enumerable.Repeat(0.7, 8).ToArray();
            // Each channel packs 1, round(0.29×10) = 3 and 0.7×10 = 7, so the data adds 8×11 = 88
            // to header 220, giving 0x134, kept as 0x34.
            for (int n = 0; n < 2; n++)
                Assert.Equal(Hex("3A 01 02 00 01 03 6F 00 19 13" + Rep(" 01 03 07", 8) + " 34"),
                    cmd.GetWriteOutputParamCmd(0x0102, 1, 19, Enumerable.Repeat(1u, 8).ToArray(), ons, offs));
        }

        [Fact]
        public void PollADValues_Xh17_Parses4Values()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 55 00 01 11 A8"), cmd.GetReadADValuesCmd(0x0102, 1, 17));
            // The four big-endian words are 0x0102 = 258, 0, 0x0FFF = 4095 and 1.
            Assert.Equal("258,0,4095,1", cmd.HandleReadADValuesResponse(Answer("2A 00 01 01 02 03 55 00 09 11 01 02 00 00 0F FF 00 01"), "K")["K"]);
        }

        [Fact]
        public void ADMode_ReadAndWriteXh23()
        {
            // The AD scheme uses a fixed xh of 0x23 rather than one passed in, and the write adds
            // a one-byte mode (2 here).
            Assert.Equal(Hex("3A 01 02 00 01 03 55 00 01 23 BA"), cmd.GetReadADParamCmd(0x0102, 1));
            Assert.Equal(Hex("3A 01 02 00 01 03 75 00 02 23 02 DD"), cmd.GetWriteADParamCmd(0x0102, 1, 2));
        }

        // 应答检查由 BaseCmd 做（见 BaseCmdTests）；这里是 TALNEBEXCmd 自己的：功能码、产品代码 03、读全部时长度不足
        [Theory]
        [InlineData("2A 00 01 01 02 03 49 00 05 01 00 00 00 07")]  // 功能码不是 0x51
        [InlineData("2A 00 01 01 02 05 51 00 05 01 00 00 00 07")]  // 其他产品
        [InlineData("2A 00 01 01 02 03 51 00 05 09 00 00 00 07")]  // 读全部却只有 1 组
        public void CountAnswer_Rejected(string frame)
        {
            // Answer keeps every sum correct, so each rejection comes from the function code, the
            // product code, or xh 9 with length 5, where all eight counts would need 33.
            Assert.Null(cmd.HandleReadCountResponse(Answer(frame), "K"));
        }
    }
}
