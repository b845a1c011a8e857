/*
 * Pins SPYJZDW100BCmd's direction-count and AD frames and how it parses their replies. Answer
 * appends the low byte of the sum of every byte, leading 2A included, so only the payload of each
 * reply is written out.
 */
using System;
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // SPYJZDW100B 页面：SPYJZDW100BCmd 自己的指令（带方向计数 0x43/0x63、AD 0x55/0x75），参数同页面：
    // 目标 App.DeviceLocalAddress = 0x0102，本地 App.DeviceTargetAddress = 0x0203。
    // 计数、输入、输出、射频、读卡用继承的 CYNOREL200ACmd，参数与 CYNOREL200A 相同，见 CYNOREL200ATests
    public class SPYJZDW100BTests
    {
        readonly SPYJZDW100BCmd cmd = new SPYJZDW100BCmd();

        static byte[] Hex(string s) => Convert.FromHexString(s.Replace(" ", ""));
        // 设备返回帧，末尾补累加和
        static byte[] Answer(string s) { var b = Hex(s); return b.Append((byte)b.Sum(x => x)).ToArray(); }

        [Fact]
        public void DirectionCounts_Read0x43GroupParsesInAndOut_Write0x63()
        {
            // Here the sum includes the leading 3A: 3A + 01 + 02 + 02 + 03 + 03 + 43 + 00 + 01 +
            // 02 = 0x8B.
            Assert.Equal(Hex("3A 01 02 02 03 03 43 00 01 02 8B"), cmd.GetReadFxCountCmd(0x0102, 0x0203, 2));
            // The in and out counts are four-byte big-endian values after type byte 02: 00 00 00
            // 64 = 100 and 00 00 00 07 = 7.
            var result = cmd.HandleReadFxCountResponse(Answer("2A 02 03 01 02 03 43 00 09 02 00 00 00 64 00 00 00 07"), "jin", "chu");
            Assert.Equal("100", result["jin"]);
            Assert.Equal("7", result["chu"]);
            Assert.Equal(Hex("3A 01 02 02 03 03 63 00 09 01 00 00 00 64 00 00 00 07 1D"), cmd.GetWriteFxCountCmd(0x0102, 0x0203, 1, 100, 7));
        }

        /// <summary>
        /// Type 0x11 yields four two-byte values joined by commas (0F FF = 4095). Type 0x02 yields
        /// a single channel (02 01 = 513), and 0x23 yields the one-byte mode.
        /// </summary>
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

        [Theory]
        [InlineData("2A 02 03 01 02 03 51 00 09 02 00 00 00 64 00 00 00 07")] // 功能码不是 0x43
        [InlineData("2A 02 03 01 02 03 43 00 05 02 00 00 00 64")]             // 只有进，没有出
        public void DirectionCountAnswer_Rejected(string frame)
        {
            // A reply with another function code, or one with no out count, makes the parser
            // return null instead of a dictionary.
            Assert.Null(cmd.HandleReadFxCountResponse(Answer(frame), "jin", "chu"));
        }
    }
}
