using System;
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // 020 SPYJZDW100B 页面：SPYJZDW100BCmd（继承 CYNOREL200ACmd）的指令帧与返回解析，参数同页面：
    // 目标 App.DeviceLocalAddress = 0x0102；本地多为 1，带方向计数与 AD 用 App.DeviceTargetAddress = 0x0203
    public class Page020_SPYJZDW100BTests
    {
        readonly SPYJZDW100BCmd cmd = new SPYJZDW100BCmd();

        static byte[] Hex(string s) => Convert.FromHexString(s.Replace(" ", ""));
        static string Rep(string s, int n) => string.Concat(Enumerable.Repeat(s, n));
        // 设备返回帧，末尾补累加和
        static byte[] Answer(string s) { var b = Hex(s); return b.Append((byte)b.Sum(x => x)).ToArray(); }

        [Fact]
        public void CountValues_ReadXh9Parses8_Write8()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 51 00 01 09 9C"), cmd.GetReadCountParamCmd(0x0102, 1, 9));
            Assert.Equal("16777216" + Rep(",7", 7), cmd.HandleReadCountResponse(Answer("2A 00 01 01 02 03 51 00 21 09 01 00 00 00" + Rep(" 00 00 00 07", 7)), "K")["K"]);
            Assert.Equal(Hex("3A 01 02 00 01 03 71 00 21 09 00 00 00 01 00 00 00 02 00 00 00 03 00 00 00 04 00 00 00 05 00 00 00 06 00 00 00 07 00 00 00 08 00"),
                cmd.GetWriteCountCmd(0x0102, 1, 9, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
        }

        [Fact]
        public void CountParams_ReadXh19Parses8_WriteDefaults()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 51 00 01 13 A6"), cmd.GetReadCountParamCmd(0x0102, 1, 19));
            var result = cmd.HandleReadCountParamResponse(Answer("2A 00 01 01 02 03 51 00 31 13" + Rep(" 00 02 00 05 01 2C", 8)), "S", "D", "C");
            Assert.Equal(Rep("2,", 7) + "2", result["S"]);
            Assert.Equal(Rep("0.05,", 7) + "0.05", result["D"]);
            Assert.Equal(Rep("3,", 7) + "3", result["C"]);
            Assert.Equal(Hex("3A 01 02 00 01 03 71 00 31 13" + Rep(" 00 01 00 01 00 01", 8) + " 0E"),
                cmd.GetWriteCountParamCmd(0x0102, 1, 19, Enumerable.Repeat(1u, 8).ToArray(), Enumerable.Repeat(0.01, 8).ToArray(), Enumerable.Repeat(0.01, 8).ToArray()));
        }

        [Fact]
        public void DirectionCounts_Read0x43GroupParsesInAndOut_Write0x63()
        {
            Assert.Equal(Hex("3A 01 02 02 03 03 43 00 01 02 8B"), cmd.GetReadFxCountCmd(0x0102, 0x0203, 2));
            var result = cmd.HandleReadFxCountResponse(Answer("2A 02 03 01 02 03 43 00 09 02 00 00 00 64 00 00 00 07"), "jin", "chu");
            Assert.Equal("100", result["jin"]);
            Assert.Equal("7", result["chu"]);
            Assert.Equal(Hex("3A 01 02 02 03 03 63 00 09 01 00 00 00 64 00 00 00 07 1D"), cmd.GetWriteFxCountCmd(0x0102, 0x0203, 1, 100, 7));
        }

        [Fact]
        public void PollInputStates_SendsXh17()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 49 00 01 11 9C"), cmd.GetReadInputStateCmd(0x0102, 1, 17));
        }

        [Fact]
        public void ReadOutputStates_Xh9_Parses8States()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 4F 00 01 09 9A"), cmd.GetReadOutputStateParamCmd(0x0102, 1, 9));
            Assert.Equal("1,0,2,1,0,0,1,1", cmd.HandleReadOutputStateCmdResponse(Answer("2A 00 01 01 02 03 4F 00 09 09 01 00 02 01 00 00 01 01"), "K")["K"]);
        }

        [Theory]
        [InlineData(9u, new uint[] { 0, 0, 0, 0, 0, 0, 0, 0 }, "3A 01 02 00 01 03 6F 00 09 09 00 00 00 00 00 00 00 00 C2")] // 全部关
        [InlineData(5u, new uint[] { 0 }, "3A 01 02 00 01 03 6F 00 02 05 00 B7")]                                        // 单路（点灯、轮询）
        public void SwitchOutputs_AllOrOne(uint xh, uint[] states, string frame)
        {
            Assert.Equal(Hex(frame), cmd.GetWriteOutputStateCmd(0x0102, 1, xh, states));
        }

        [Fact]
        public void OutputParams_ReadXh19Parses8_WriteDefaults()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 4F 00 01 13 A4"), cmd.GetReadOutputStateParamCmd(0x0102, 1, 19));
            var result = cmd.HandleReadOutputParamCmdResponse(Answer("2A 00 01 01 02 03 4F 00 19 13" + Rep(" 01 17 07", 8)), "S", "ON", "OFF");
            Assert.Equal(Rep("1,", 7) + "1", result["S"]);
            Assert.Equal(Rep("2.3,", 7) + "2.3", result["ON"]);
            Assert.Equal(Rep("0.7,", 7) + "0.7", result["OFF"]);
            Assert.Equal(Hex("3A 01 02 00 01 03 6F 00 19 13" + Rep(" 00 01 01", 8) + " EC"),
                cmd.GetWriteOutputParamCmd(0x0102, 1, 19, new uint[8], Enumerable.Repeat(0.1, 8).ToArray(), Enumerable.Repeat(0.1, 8).ToArray()));
        }

        [Theory]
        [InlineData("2A 02 03 01 02 03 55 00 09 11 01 02 00 00 0F FF 00 01", "258,0,4095,1")] // 全部4路
        [InlineData("2A 02 03 01 02 03 55 00 03 02 02 01", "513")]                         // 第2路
        [InlineData("2A 02 03 01 02 03 55 00 02 23 01", "1")]                              // AD模式：差分
        public void ReadAD_ParsesAllOneOrMode(string answer, string values)
        {
            Assert.Equal(values, cmd.HandleReadADResponse(Answer(answer), "K")["K"]);
        }

        [Fact]
        public void ADFrames_PollXh11_ModeXh23()
        {
            Assert.Equal(Hex("3A 01 02 02 03 03 55 00 01 11 AC"), cmd.GetReadADCmd(0x0102, 0x0203, 0x11));
            Assert.Equal(Hex("3A 01 02 02 03 03 55 00 01 23 BE"), cmd.GetReadADCmd(0x0102, 0x0203, 0x23));
            Assert.Equal(Hex("3A 01 02 02 03 03 75 00 02 23 01 E0"), cmd.GetWriteADCmd(0x0102, 0x0203, 0x23, 1));
        }

        [Fact]
        public void RFParams_ReadParsesSwitchChannelPower_Write()
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 50 00 01 07 99"), cmd.GetReadRFParamCmd(0x0102, 1));
            Assert.Equal("1,7,5", cmd.HandleReadRFParamCmdResponse(Answer("2A 00 01 01 02 03 50 00 04 07 01 07 05"), "K")["K"]);
            Assert.Equal(Hex("3A 01 02 00 01 03 70 00 04 07 01 07 05 C9"), cmd.GetWriteRFParamCmd(0x0102, 1, 1, 7, 5));
        }

        [Theory]
        [InlineData("2A 00 01 01 02 03 44 00 05 01 01 02 03 04", "16909060")]                         // ID卡 4字节
        [InlineData("2A 00 01 01 02 03 44 00 09 03 01 02 03 04 05 06 07 08", "72623859790382856")]    // 社保卡 8字节
        public void ReadCard_ParsesIdOrSocialSecurityNumber(string answer, string card)
        {
            Assert.Equal(Hex("3A 01 02 00 01 03 44 00 01 03 89"), cmd.GetReadCardCmd(0x0102, 1, 3));
            Assert.Equal(card, cmd.HandleReadCardCmdResponse(Answer(answer), "K")["K"]);
        }

        [Theory]
        [InlineData("2A 02 03 01 02 03 51 00 09 02 00 00 00 64 00 00 00 07", 0)] // 功能码不是 0x43
        [InlineData("2A 02 03 01 02 05 43 00 09 02 00 00 00 64 00 00 00 07", 0)] // 其他产品
        [InlineData("2A 02 03 01 02 03 43 00 09 02 00 00 00 64 00 00 00 07", 1)] // 校验和错
        [InlineData("2A 02 03 01 02 03 43 00 05 02 00 00 00 64", 0)]             // 只有进，没有出
        public void DirectionCountAnswer_Rejected(string frame, int sumOffset)
        {
            var answer = Answer(frame);
            answer[^1] += (byte)sumOffset;
            Assert.Null(cmd.HandleReadFxCountResponse(answer, "jin", "chu"));
        }
    }
}
