/*
 * Pins SPCountButtonBoxCmd frames and parsers. A frame is two-byte addresses, product 02 (FF on
 * broadcast address frames), the function, a two-byte length, the data, and a sum over every byte
 * including the first. Index FF selects all four counters instead of one. Parsers return uint
 * dictionaries, or null when the function or sum is wrong.
 */
using Xunit;

namespace CommandHelper.Tests
{
    // 计数按钮盒页面：SPCountButtonBoxCmd，页面以 (App.DeviceLocalAddress, App.DeviceTargetAddress, 序号) 组帧
    public class SP_CountButtonBoxTests
    {
        readonly SPCountButtonBoxCmd cmd = new SPCountButtonBoxCmd();
        const uint Local = 0x0102, Target = 0x0003;

        [Fact]
        public void ReadAddress_SendsBroadcastAndParsesBothAddresses()
        {
            // Sum worked: 3A + five FF + 41 + 00 + 01 + 01 = 0x578, low byte 78.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x41, 0x00, 0x01, 0x01, 0x78 }, cmd.GetReadDeviceAdressCmd());
            // Bytes 10–11 hold the target (00 03 = 3) and bytes 12–13 hold the local address (01
            // 02 = 0x0102).
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0xFF, 0x41, 0x00, 0x05, 0x01, 0x00, 0x03, 0x01, 0x02, 0x7C };
            var result = cmd.HandleReadAddressResponse(answer, "T", "L");
            Assert.Equal(3u, result["T"]);
            Assert.Equal(0x0102u, result["L"]);
        }

        [Fact]
        public void WriteAddress_CarriesTargetThenLocal()
        {
            // The arguments are written in call order, each as two big-endian bytes after 01: 5
            // becomes 00 05, then 3 becomes 00 03.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x61, 0x00, 0x05, 0x01, 0x00, 0x05, 0x00, 0x03, 0xA4 },
                cmd.GetWriteDeviceAdressCmd(5, 3));
        }

        [Fact]
        public void ReadOneValue_SendsIndexAndParsesFourByteValue()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x43, 0x00, 0x01, 0x02, 0x88 }, cmd.GetReadDeviceValueCmd(Local, Target, 2));
            // Length 00 05 covers index 02 plus the four-byte big-endian value 00 00 30 39 =
            // 12345.
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x43, 0x00, 0x05, 0x02, 0x00, 0x00, 0x30, 0x39, 0xE5 };
            var result = cmd.HandleReadDeviceValue(answer, "N", "V");
            Assert.Equal(2u, result["N"]);
            Assert.Equal(12345u, result["V"]);
        }

        // “全部”与定时读计数值发送同一帧（序号0xFF）
        [Fact]
        public void ReadAllValues_SendsFFAndParsesFourValues()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x43, 0x00, 0x01, 0xFF, 0x85 }, cmd.GetReadDeviceValueCmd(Local, Target, 0xFF));
            // Length 0x11 = 17 covers index FF plus four counters of four bytes each.
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x43, 0x00, 0x11, 0xFF,
                0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x01, 0x00, 0x00, 0x01, 0x00, 0x00, 0x01, 0x02, 0x03, 0x04, 0x92 };
            var keys = new string[21];
            for (int i = 0; i < 21; i++) keys[i] = "K" + i;
            // All 21 names must be passed, but only K0 (the index) and K1–K4 (the counters) are
            // checked here.
            var result = cmd.HandleReadDeviceValueAll(answer, keys[0], keys[1], keys[2], keys[3], keys[4], keys[5], keys[6], keys[7], keys[8], keys[9], keys[10],
                keys[11], keys[12], keys[13], keys[14], keys[15], keys[16], keys[17], keys[18], keys[19], keys[20]);
            Assert.Equal(new uint[] { 0xFF, 1, 0x100, 0x10000, 0x01020304 }, new[] { result["K0"], result["K1"], result["K2"], result["K3"], result["K4"] });
        }

        [Fact]
        public void WriteValues_OneOrAllFour()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x63, 0x00, 0x05, 0x01, 0x00, 0x00, 0x03, 0xE8, 0x96 },
                cmd.GetWriteDeviceValueCmd(Local, Target, 1, 1000));
            // The all-counter write carries index FF and then the four values in argument order,
            // four bytes each, under length 0x11.
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x63, 0x00, 0x11, 0xFF, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02,
                0x00, 0x00, 0x00, 0x03, 0x01, 0x02, 0x03, 0x04, 0xC5 }, cmd.GetWriteDeviceValueAllCmd(Local, Target, 0xFF, 1, 2, 3, 0x01020304));
        }

        [Fact]
        public void ReadParameters_ParsesStepIntervalDelay()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x50, 0x00, 0x01, 0x03, 0x96 }, cmd.GetReadDeviceParaCmd(Local, Target, 3));
            // After index 03 come three two-byte values: 00 02 = 2 for the step, 00 1D = 29 for
            // the interval and 01 2C = 300 for the delay.
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x50, 0x00, 0x07, 0x03, 0x00, 0x02, 0x00, 0x1D, 0x01, 0x2C, 0xD8 };
            var result = cmd.HandleReadDevicePara(answer, "N", "S", "J", "Y");
            Assert.Equal(new uint[] { 3, 2, 29, 300 }, new[] { result["N"], result["S"], result["J"], result["Y"] });
        }

        // 页面把 0.29 秒、3.00 秒乘以100后发送
        [Fact]
        public void WriteParameters_CarriesTwoByteValues()
        {
            // Function 0x70 writes the same layout that 0x50 reads: the index, then three two-byte
            // values.
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x70, 0x00, 0x07, 0x01, 0x00, 0x02, 0x00, 0x1D, 0x01, 0x2C, 0x06 },
                cmd.GetWriteDeviceParaCmd(Local, Target, 1, 2, 29, 300));
        }

        /// <summary>
        /// Null input gets the same reason as empty input. The last two rows show function codes
        /// and sums reported in decimal (0x50 = 80, 0x43 = 67, 0xE5 = 229).
        /// </summary>
        public static TheoryData<byte[], byte?, string> Rejected => new TheoryData<byte[], byte?, string>
        {
            { null, null, "数据为空" },
            { new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x02, 0x43, 0x00, 0x01, 0x02, 0x88 }, null, "数据首字节不为0x2A" },
            { new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02 }, 0x43, "数据长度不匹配，数据长度不小于7" },
            { new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x43, 0x00, 0x05, 0x02, 0x00, 0x00, 0x30, 0x39, 0xE5 }, 0x50, "功能码不匹配，预期功能码 - 80，实际功能码 - 67" },
            { new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x43, 0x00, 0x05, 0x02, 0x00, 0x00, 0x30, 0x39, 0x00 }, null, "校验和不匹配，预期校验和 - 229，实际校验和 - 0" },
        };

        [Theory]
        [MemberData(nameof(Rejected))]
        public void CheckReceiceData_RejectsWithReason(byte[] data, byte? functionCode, string reason)
        {
            var result = cmd.CheckReceiceData(data, functionCode);
            Assert.Equal("false", result[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(reason, result[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }

        [Fact]
        public void Parsers_GiveNullForOtherFunctionOrBadSum()
        {
            var valueAnswer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x43, 0x00, 0x05, 0x02, 0x00, 0x00, 0x30, 0x39, 0xE5 };
            // A 0x43 value reply handed to the 0x50 parameter parser yields null. After the sum
            // byte is bumped, the matching value parser also yields null.
            Assert.Null(cmd.HandleReadDevicePara(valueAnswer, "N", "S", "J", "Y"));
            valueAnswer[14]++;
            Assert.Null(cmd.HandleReadDeviceValue(valueAnswer, "N", "V"));
        }
    }
}
