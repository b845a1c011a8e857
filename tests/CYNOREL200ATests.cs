/*
 * Checks each CYNOREL200ACmd request builder against the exact bytes the page sends, and feeds
 * hand-built device answers to the matching Handle…Response methods. Requests and answers share
 * one layout and end in the low byte of the sum of every earlier byte, start byte included. Answer
 * builds a reply from target 0x0001 to local 0x0102, so it passes the handlers' checks until a
 * test breaks one byte. Handlers put their result in a map under the key name passed in:
 * comma-joined text, a bool or a MountClass. The last theory shows that a broken answer gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // CYNOREL200ACmd：3A | 目标(2) | 本地(2) | 03 | 命令 | 长度(2)=1+数据 | 序号 | 数据 | 累加和（页面 CYNOREL200A、SPYJZDW100B、DORDAFEN、WG200B 共用）
    public class CYNOREL200ATests
    {
        readonly CYNOREL200ACmd cmd = new CYNOREL200ACmd();

        /// <summary>
        /// Spaces are stripped first because Convert.FromHexString accepts only hex digits and
        /// throws on anything else.
        /// </summary>
        internal static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        // 设备应答：2A | 目标(2) | 本地(2) | 03 | 命令 | 长度(2) | 序号 | 数据 | 累加和
        internal static byte[] Answer(byte fc, byte xh, params byte[] data)
        {
            // The length is written as 00 plus one byte, so this helper only builds answers with
            // fewer than 255 data bytes.
            var frame = new List<byte> { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x03, fc, 0x00, (byte)(data.Length + 1), xh };
            frame.AddRange(data);
            // The cast keeps the low byte of the sum, as the device does.
            frame.Add((byte)frame.Sum(b => b));
            return frame.ToArray();
        }

        // CYNOREL200A 页面发送的参数（目标 = App.DeviceLocalAddress 取 0x0102，本地 1）
        public static TheoryData<string, Func<CYNOREL200ACmd, byte[]>, string> Frames => new TheoryData<string, Func<CYNOREL200ACmd, byte[]>, string>
        {
            { "读卡(ID)", c => c.GetReadCardCmd(0x0102, 1, 1), "3A 01 02 00 01 03 44 00 01 01 87" },
            { "读计数值", c => c.GetReadCountParamCmd(0x0102, 1, 9), "3A 01 02 00 01 03 51 00 01 09 9C" },
            { "写计数值", c => c.GetWriteCountCmd(0x0102, 1, 9, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }),
                "3A 01 02 00 01 03 71 00 21 09 00 00 00 01 00 00 00 02 00 00 00 03 00 00 00 04 00 00 00 05 00 00 00 06 00 00 00 07 00 00 00 08 00" },
            { "写计数参数", c => c.GetWriteCountParamCmd(0x0102, 1, 0x13, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 },
                    new[] { 0.29, 0.29, 0.29, 0.29, 0.29, 0.29, 0.29, 0.29 }, new[] { 0.02, 0.02, 0.02, 0.02, 0.02, 0.02, 0.02, 0.02 }),
                "3A 01 02 00 01 03 71 00 31 13 00 01 00 1D 00 02 00 02 00 1D 00 02 00 03 00 1D 00 02 00 04 00 1D 00 02 00 05 00 1D 00 02 00 06 00 1D 00 02 00 07 00 1D 00 02 00 08 00 1D 00 02 12" },
            { "读输入状态", c => c.GetReadInputStateCmd(0x0102, 1, 0x11), "3A 01 02 00 01 03 49 00 01 11 9C" },
            { "读输出状态", c => c.GetReadOutputStateParamCmd(0x0102, 1, 9), "3A 01 02 00 01 03 4F 00 01 09 9A" },
            { "全开输出", c => c.GetWriteOutputStateCmd(0x0102, 1, 9, new uint[] { 1, 1, 1, 1, 1, 1, 1, 1 }),
                "3A 01 02 00 01 03 6F 00 09 09 01 01 01 01 01 01 01 01 CA" },
            { "单路输出", c => c.GetWriteOutputStateCmd(0x0102, 1, 3, new uint[] { 2 }), "3A 01 02 00 01 03 6F 00 02 03 02 B7" },
            { "写输出参数", c => c.GetWriteOutputParamCmd(0x0102, 1, 0x13, new uint[] { 1, 1, 1, 1, 1, 1, 1, 1 },
                    new[] { 0.29, 0.29, 0.29, 0.29, 0.29, 0.29, 0.29, 0.29 }, new[] { 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2 }),
                "3A 01 02 00 01 03 6F 00 19 13 01 03 02 01 03 02 01 03 02 01 03 02 01 03 02 01 03 02 01 03 02 01 03 02 0C" },
            { "读射频参数", c => c.GetReadRFParamCmd(0x0102, 1), "3A 01 02 00 01 03 50 00 01 07 99" },
            { "写射频参数", c => c.GetWriteRFParamCmd(0x0102, 1, 1, 2, 3), "3A 01 02 00 01 03 70 00 04 07 01 02 03 C2" },
            { "读挂载参数", c => c.GetReadMountCmd(0x0102, 1), "3A 01 02 00 01 03 50 00 01 08 9A" },
            { "写挂载参数", c => c.GetWriteMountCmd(0x0102, 1, new MountClass { Protocol = 0, CycleTime = 5f, EqupmentFlag = 10, EqupmentVersion = 2,
                    EqupmentNums = 4, CommInterface = 0, CommMothed = 1, PollDelay = 0.5f, PollReceive = 1.5f, BaudRate = 3, CheckDigit = 0, DataBits = 8, StopBits = 1 }),
                "3A 01 02 00 01 03 70 00 0E 08 00 32 0A 02 04 00 01 05 0F 03 00 08 01 2A" },
            { "端口测试", c => c.GetReadTestCmd(0x0102, 1, 3), "3A 01 02 00 01 03 21 00 01 03 66" },
        };

        [Theory]
        [MemberData(nameof(Frames))]
        public void Builder_GivesFrameLayout(string job, Func<CYNOREL200ACmd, byte[]> build, string expected)
        {
            // The job name is put on both sides so a failing row names its command; BitConverter's
            // dashes become spaces to match the expected strings.
            Assert.Equal($"{job}: {expected}", $"{job}: {BitConverter.ToString(build(cmd)).Replace('-', ' ')}");
        }

        [Theory]
        [InlineData(3, "00 00 00 00 00 01 E2 40", "123456")]   // 扫描枪：8字节
        [InlineData(1, "00 BC 61 4E", "12345678")]                 // ID/IC卡：4字节
        public void ReadCardAnswer_GivesCardNumber(byte xh, string data, string card)
        {
            Assert.Equal(card, cmd.HandleReadCardCmdResponse(Answer(0x44, xh, Hex(data)), "K")["K"]);
        }

        [Fact]
        public void ReadCountAnswer_GivesEightValues()
        {
            // Values are read as unsigned big-endian, so FFFFFFFF comes out as 4294967295, not −1.
            var answer = Answer(0x51, 9, Hex("00000001 00000100 00010000 01000000 00000000 00000005 00000006 FFFFFFFF"));
            Assert.Equal("1,256,65536,16777216,0,5,6,4294967295", cmd.HandleReadCountResponse(answer, "K")["K"]);
        }

        [Fact]
        public void ReadCountParamAnswer_GivesStepDelayClose()
        {
            // Each channel is step, delay, close as two bytes each; delay 5 and close 250 are
            // divided by 100 to give 0.05 and 2.5.
            var data = Enumerable.Range(1, 8).SelectMany(i => new byte[] { 0, (byte)i, 0, 5, 0, 0xFA }).ToArray();
            var result = cmd.HandleReadCountParamResponse(Answer(0x51, 0x13, data), "S", "D", "C");
            Assert.Equal("1,2,3,4,5,6,7,8", result["S"]);
            Assert.Equal(string.Join(",", Enumerable.Repeat("0.05", 8)), result["D"]);
            Assert.Equal(string.Join(",", Enumerable.Repeat("2.5", 8)), result["C"]);
        }

        [Fact]
        public void ReadOutputStateAnswer_GivesEightStates()
        {
            Assert.Equal("1,0,2,1,0,0,1,2", cmd.HandleReadOutputStateCmdResponse(Answer(0x4F, 9, 1, 0, 2, 1, 0, 0, 1, 2), "K")["K"]);
        }

        [Fact]
        public void ReadOutputParamAnswer_GivesEightSaveOnOff()
        {
            // Output times come back divided by 10: on time i gives 0.i and off time 15 gives 1.5,
            // while the save flag alternates 1 and 0.
            var data = Enumerable.Range(1, 8).SelectMany(i => new byte[] { (byte)(i % 2), (byte)i, 15 }).ToArray();
            var result = cmd.HandleReadOutputParamCmdResponse(Answer(0x4F, 0x13, data), "S", "ON", "OFF");
            Assert.Equal("1,0,1,0,1,0,1,0", result["S"]);
            Assert.Equal("0.1,0.2,0.3,0.4,0.5,0.6,0.7,0.8", result["ON"]);
            Assert.Equal(string.Join(",", Enumerable.Repeat("1.5", 8)), result["OFF"]);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void PortTestAnswer_IsPassedOnlyForZero(byte state, bool passed)
        {
            // The result is a bool, true only for state byte 0.
            Assert.Equal(passed, cmd.HandleReadTestCmdResponse(Answer(0x21, 3, state), "K")["K"]);
        }

        [Fact]
        public void ReadRFAnswer_GivesSwitchChannelPower()
        {
            Assert.Equal("1,7,3", cmd.HandleReadRFParamCmdResponse(Answer(0x50, 7, 1, 7, 3), "K")["K"]);
        }

        [Fact]
        public void ReadMountAnswer_GivesMountParams()
        {
            var m = cmd.HandleReadMountCmdResponse(Answer(0x50, 8, 1, 50, 10, 2, 4, 1, 0, 5, 15, 3, 2, 9, 2), "K")["K"];
            // Compared as objects, so the parsed fields must have these exact types: uint for
            // whole fields, float for CycleTime 50 → 5 and the poll times 5 → 0.5 and 15 → 1.5.
            Assert.Equal(new object[] { 1u, 5f, 10u, 2u, 4u, 1u, 0u, 0.5f, 1.5f, 3u, 2u, 9u, 2u },
                new object[] { m.Protocol, m.CycleTime, m.EqupmentFlag, m.EqupmentVersion, m.EqupmentNums, m.CommInterface, m.CommMothed,
                    m.PollDelay, m.PollReceive, m.BaudRate, m.CheckDigit, m.DataBits, m.StopBits });
        }

        // 应答检查：起始字、产品代码(03)、命令代码、累加和，任一不符则不解析
        [Theory]
        [InlineData(0, 0x3A)]
        [InlineData(5, 0x05)]
        [InlineData(6, 0x51)]
        [InlineData(13, 0x00)]
        public void Answer_IsRejectedOnWrongStartProductFunctionOrSum(int index, byte value)
        {
            // This answer is 14 bytes long, so index 13 is its sum byte, whose real value is 0x97;
            // index 5 is the product code 03 and index 6 the command 0x50.
            var answer = Answer(0x50, 7, 1, 7, 3);
            answer[index] = value;
            Assert.Null(cmd.HandleReadRFParamCmdResponse(answer, "K"));
        }
    }
}
