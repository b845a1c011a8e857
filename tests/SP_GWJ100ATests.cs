/*
 * Pins SPGWJ100ACmd frames and parsers for card, count, output, call and name functions, comparing
 * frames as hex strings. Multi-channel functions return a list with one frame per channel,
 * numbered from 1 or from 0B upward. Frames end in the low byte of a sum that includes the leading
 * 3A. Parsers return string dictionaries, with timings scaled down by 100 or 10.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SP_GWJ100A：页面发往设备地址 5（App.DeviceLocalAddress），本机地址 1；帧以累加和结尾
    public class SP_GWJ100ATests
    {
        readonly SPGWJ100ACmd cmd = new SPGWJ100ACmd();

        static string Hex(byte[] frame) => Convert.ToHexString(frame);
        static string[] Hex(List<byte[]> frames) => frames.Select(Convert.ToHexString).ToArray();
        static byte[] Bytes(string hex) => Convert.FromHexString(hex);

        [Fact]
        public void ReadCard_SendsCardTypeAsXuHao()
        {
            // Card type 4 travels as the data byte, and the sum is 3A + 05 + 01 + 03 + 44 + 01 +
            // 04 = 0x8C.
            Assert.Equal("3A0005000103440001048C", Hex(cmd.GetReadCardContentCmd(5, 1, 4)));
        }

        // 0x44 应答：身份证 01 取 4 字节、扫描枪 03 取 8 字节（十六进制），其余按 4 字节整数
        [Theory]
        [InlineData("2A0001000503440005011234567891", "12345678")]
        [InlineData("2A0001000503440009030102030405060708A7", "0102030405060708")]
        [InlineData("2A000100050344000504000003E86B", "1000")]
        public void ReadCardAnswer_GivesCardNumberByType(string answer, string card)
        {
            Assert.Equal(card, cmd.HandleReadCardContentResponse(Bytes(answer), "K")["K"]);
        }

        [Fact]
        public void WriteCardCount_CarriesTypeThenCount()
        {
            // The arguments are (count 1000, type 4), but the frame carries type 04 before 00 00
            // 03 E8.
            Assert.Equal("3A000500010364000504000003E89B", Hex(cmd.GetWriteCardContentCmd(5, 1, 1000, 4)));
        }

        [Fact]
        public void PollCountValues_AsksBothChannelsAndParsesValue()
        {
            Assert.Equal(new[] { "3A00050001035100010196", "3A00050001035100010297" }, Hex(cmd.GetReadCountContentCmd(5, 1)));
            // After type 02, the four bytes 00 01 86 A0 read as 100000.
            var res = cmd.HandleReadCountContentResponse(Bytes("2A000100050351000502000186A0B2"), "T", "V");
            Assert.Equal("2", res["T"]);
            Assert.Equal("100000", res["V"]);
        }

        [Fact]
        public void WriteCountValues_OneFramePerChannel()
        {
            // The i-th list value goes to channel i + 1 as four big-endian bytes: 12 becomes 00 00
            // 00 0C and 65536 becomes 00 01 00 00.
            Assert.Equal(new[] { "3A0005000103710005010000000CC6", "3A00050001037100050200010000BC" },
                Hex(cmd.GetWriteCountContentCmd(5, 1, new List<uint> { 12, 65536 })));
        }

        [Fact]
        public void CountParams_ReadAndWrite()
        {
            Assert.Equal(new[] { "3A00050001035100010BA0", "3A00050001035100010CA1" }, Hex(cmd.GetReadJiShuParamsCmd(5, 1)));
            // After channel 0C come three two-byte values: 00 03 = 3, 00 96 = 150 shown as 1.50,
            // and 01 2C = 300 shown as 3.00.
            var res = cmd.HandleReadJiShuParamsResponse(Bytes("2A00010005035100070C00030096012C5D"), "T", "S", "J", "B");
            Assert.Equal(new[] { "12", "3", "1.50", "3.00" }, new[] { res["T"], res["S"], res["J"], res["B"] });
            // 页面按 1/100 秒写：1.50 → 150
            Assert.Equal(new[] { "3A00050001037100070B00020096001977", "3A00050001037100070C0003012C0005FC" },
                Hex(cmd.GetWriteJiShuParamsCmd(5, 1, new List<uint> { 2, 3 }, new List<uint> { 150, 300 }, new List<uint> { 25, 5 })));
        }

        [Fact]
        public void RestoreDefaults_OutputParamsStep()
        {
            // strTouints turns the text of 1.0 into the value 1. The four frames then carry state
            // 0, 1 and 1 for channels 0B–0E.
            var one = cmd.strTouints(1.0.ToString());
            var ones = new List<uint> { one, one, one, one };
            Assert.Equal(new[] { "3A00050001036F00040B000101C3", "3A00050001036F00040C000101C4", "3A00050001036F00040D000101C5", "3A00050001036F00040E000101C6" },
                Hex(cmd.GetWriteShuChuParamsCmd(5, 1, new List<uint> { 0, 0, 0, 0 }, ones, ones)));
        }

        [Fact]
        public void ReadOutputStates_AsksFourChannelsAndParsesState()
        {
            Assert.Equal(new[] { "3A00050001034F00010194", "3A00050001034F00010295", "3A00050001034F00010396", "3A00050001034F00010497" },
                Hex(cmd.GetReadShuChuStateCmd(5, 1)));
            var res = cmd.HandleReadShuChuStateResponse(Bytes("2A00010005034F0002030289"), "T", "O");
            Assert.Equal(("3", "2"), (res["T"], res["O"]));
        }

        [Fact]
        public void SwitchAllOutputsOn()
        {
            // Output states share function 6F with output parameters, but they use length 00 02
            // and channels 01–04 instead of 0B–0E.
            Assert.Equal(new[] { "3A00050001036F00020101B6", "3A00050001036F00020201B7", "3A00050001036F00020301B8", "3A00050001036F00020401B9" },
                Hex(cmd.GetWriteShuChuStateCmd(5, 1, new List<uint> { 1, 1, 1, 1 })));
        }

        // 轮流开关与点击指示灯：单路输出
        [Fact]
        public void SwitchOneOutput()
        {
            Assert.Equal("3A00050001036F00020301B8", Hex(cmd.GetWriteShuChuStateOneCmd(5, 1, cmd.strTouints("3"), 1)));
        }

        [Fact]
        public void OutputParams_ReadAndWrite()
        {
            Assert.Equal(new[] { "3A00050001034F00010B9E", "3A00050001034F00010C9F", "3A00050001034F00010DA0", "3A00050001034F00010EA1" },
                Hex(cmd.GetReadShuChuParamsCmd(5, 1)));
            // Here timings are in tenths: 0F = 15 shows as 1.5 and 1E = 30 as 3.0, one byte each
            // after the state byte.
            var res = cmd.HandleReadShuChuParamsResponse(Bytes("2A00010005034F00050D010F1EC2"), "T", "S", "O", "B");
            Assert.Equal(new[] { "13", "1", "1.5", "3.0" }, new[] { res["T"], res["S"], res["O"], res["B"] });
            // 页面两次对调列表：导通 1.5 → 15、断开 3.0 → 30 落在各自字节
            var opens = new List<uint> { 15, 10, 10, 0 };
            var breaks = new List<uint> { 30, 10, 10, 99 };
            // Frame i takes the i-th state, open and break values as one byte each, so channel 0E
            // carries 01 00 63.
            Assert.Equal(new[] { "3A00050001036F00040B010F1EEF", "3A00050001036F00040C000A0AD6", "3A00050001036F00040D000A0AD7", "3A00050001036F00040E01006328" },
                Hex(cmd.GetWriteShuChuParamsCmd(5, 1, new List<uint> { 1, 0, 0, 1 }, opens, breaks)));
        }

        [Fact]
        public void ReadCallStates_AsksFiveChannelsAndParsesState()
        {
            Assert.Equal(new[] { "3A00050001035300010198", "3A00050001035300010299", "3A0005000103530001039A", "3A0005000103530001049B", "3A0005000103530001059C" },
                Hex(cmd.GetReadHuJiaoStateCmd(5, 1)));
            var res = cmd.HandleReadHuJiaoStateResponse(Bytes("2A000100050353000304010290"), "T", "S", "C");
            Assert.Equal(new[] { "4", "1", "2" }, new[] { res["T"], res["S"], res["C"] });
        }

        [Fact]
        public void WriteCallNames_LengthCoversChannelAndName()
        {
            var names = new[] { "A", "BC", "D", "E", "F" }.Select(n => System.Text.Encoding.ASCII.GetBytes(n)).ToList();
            // The length counts the channel byte plus the name bytes: A gives 00 02 and BC gives
            // 00 03.
            Assert.Equal(new[] { "3A00050001037200020141F9", "3A00050001037200030242433F", "3A00050001037200020344FE", "3A0005000103720002044500", "3A0005000103720002054602" },
                Hex(cmd.GetWriteXiangMuNameCmd(5, 1, names)));
        }

        [Fact]
        public void EditParamSwitch()
        {
            Assert.Equal("3A00050001037000020601BC", Hex(cmd.GetWriteEditParasCmd(5, 1, 1)));
        }

        // 设备主动上报 0x73：页面交换报文中的两个地址并回送同一路号
        [Fact]
        public void CallReport_IsAcknowledgedWithSwappedAddresses()
        {
            var report = Bytes("2A000100050373000102A9");
            Assert.Equal(BaseCmd.CORRECT_FLAGE, cmd.CheckReceiceData(report)[BaseCmd.KEY_DATA_IS_CORRECT]);
            // Bytes 3–4 of the report become the first address and bytes 1–2 the second, with
            // report[9] as the channel, so the ack starts 3A 00 05 00 01.
            Assert.Equal("3A000500010373000102B9", Hex(cmd.GetWriteCallStateCmd(report.Skip(3).Take(2).ToArray(), report.Skip(1).Take(2).ToArray(), report[9])));
        }

        // 应答检查：产品码 03 或 FF，功能码须符，累加和须符
        [Theory]
        [InlineData("2A00010005FF51000502000186A0AE", true)]
        [InlineData("2A000100050451000502000186A0B3", false)]
        [InlineData("2A00010005034F0002030289", false)]
        [InlineData("2A000100050351000502000186A0B3", false)]
        public void Answers_CheckedForProductFunctionAndSum(string answer, bool accepted)
        {
            // In order: product FF is accepted with sum AE; product 04 is refused although its sum
            // B3 fits; a 4F reply is refused by the count parser; sum B3 is refused where B2 is
            // right.
            Assert.Equal(accepted, cmd.HandleReadCountContentResponse(Bytes(answer), "T", "V") != null);
        }
    }
}
