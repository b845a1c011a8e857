/*
 * Checks BaseCmd's broadcast read and write address frames, its parsing of a read-address answer,
 * the shared answer check and Crc16. Requests start with 0x3A and four 0xFF bytes, answers with
 * 0x2A, and both end in the low byte of the sum of every earlier byte. WithSum appends that sum so
 * a test frame passes the sum check, and each Rejected row breaks one rule and gives the exact
 * reason text expected.
 */
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // BaseCmd：所有页面共用的读写地址指令、返回数据检查与校验
    public class BaseCmdTests
    {
        readonly BaseCmd cmd = new BaseCmd();

        [Fact]
        public void ReadAddressCmd_CarriesProductCodeAndSum()
        {
            // Sum includes the start byte: 0x3A + 4 × 0xFF + 0x12 + 0x41 + 0x01 = 58 + 1020 + 18 +
            // 65 + 1 = 1162 = 0x48A, whose low byte 0x8A ends the frame.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0xFF, 0xFF, 0x12, 0x41, 0x00, 0x01, 0x00, 0x8A }, cmd.GetReadAddressCmd(0x12));
        }

        [Fact]
        public void WriteAddressCmd_CarriesTargetThenLocalAddress()
        {
            // Five data bytes follow the length 00 05: a 0x00, the target 0x0102 as 01 02, then
            // local address 3 as 00 03; the sum 1204 = 0x4B4 gives 0xB4.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0xFF, 0xFF, 0x12, 0x61, 0x00, 0x05, 0x00, 0x01, 0x02, 0x00, 0x03, 0xB4 },
                cmd.GetWriteAddressCmd(0x0102, 3, 0x12));
        }

        [Fact]
        public void ReadAddressResponse_GivesBothAddresses()
        {
            // The answer carries the same five data bytes as the write frame; its sum 42 + 2 + 18
            // + 65 + 5 + 6 = 138 = 0x8A matches the last byte.
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x01, 0x12, 0x41, 0x00, 0x05, 0x00, 0x01, 0x02, 0x00, 0x03, 0x8A };
            var result = cmd.HandleReadAddressResponse(answer, "T", "L");
            Assert.Equal(0x0102u, result["T"]);
            Assert.Equal(3u, result["L"]);
            // With the sum byte off by one the handler returns null instead of a map.
            answer[14]++;
            Assert.Null(cmd.HandleReadAddressResponse(answer, "T", "L"));
        }

        static byte[] WithSum(params byte[] data)
        {
            var ret = new byte[data.Length + 1];
            data.CopyTo(ret, 0);
            ret[data.Length] = new BaseCmd().CalcSum(data);
            return ret;
        }

        /// <summary>
        /// Numbers in the reasons are decimal: 0x61 is 97, 0x41 is 65, and the expected sum 128 is
        /// 0x2A + 1 + 1 + 0x12 + 0x41 + 1; a null function or product code in a row means that
        /// check is never reached.
        /// </summary>
        public static TheoryData<byte[], byte?, byte?, string> Rejected => new TheoryData<byte[], byte?, byte?, string>
        {
            { null, null, null, "数据为空" },
            { new byte[0], null, null, "数据为空" },
            { WithSum(0x3A, 0, 1, 0, 1, 0x12, 0x41, 0, 1, 0), null, null, "数据首字节不为0x2A" },
            { new byte[] { 0x2A, 0, 1, 0, 1 }, null, null, "数据长度不匹配，数据长度不小于7" },
            { WithSum(0x2A, 0, 1, 0, 1, 0x12, 0x41, 0, 1, 0), 0x61, null, "功能码不匹配，预期功能码 - 97，实际功能码 - 65" },
            { WithSum(0x2A, 0, 1, 0, 1, 0x12, 0x41, 0, 1, 0), 0x41, 0x13, "产品标识符不匹配，预期产品标识符 - 19，实际产品标识符 - 18" },
            { new byte[] { 0x2A, 0, 1, 0, 1, 0x12, 0x41, 0, 1, 0, 0x00 }, 0x41, 0x12, "校验和不匹配，预期校验和 - 128，实际校验和 - 0" },
        };

        [Theory]
        [MemberData(nameof(Rejected))]
        public void CheckReceiceData_RejectsWithReason(byte[] data, byte? functionCode, byte? productCode, string reason)
        {
            var result = cmd.CheckReceiceData(data, functionCode, productCode);
            // Failure is flagged with the string "false" in the result map, next to a reason
            // string under its own key.
            Assert.Equal("false", result[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(reason, result[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }

        [Fact]
        public void CheckReceiceData_AcceptsMatchingFrameAndAnyProduct()
        {
            Assert.Equal(BaseCmd.CORRECT_FLAGE, cmd.CheckReceiceData(WithSum(0x2A, 0, 1, 0, 1, 0x12, 0x41, 0, 1, 0), 0x41, 0x12)[BaseCmd.KEY_DATA_IS_CORRECT]);
            // A product byte of 0xFF passes even though 0x12 is expected.
            Assert.Equal(BaseCmd.CORRECT_FLAGE, cmd.CheckReceiceData(WithSum(0x2A, 0, 1, 0, 1, 0xFF, 0x41, 0, 1, 0), 0x41, 0x12)[BaseCmd.KEY_DATA_IS_CORRECT]);
        }

        [Fact]
        public void Crc16_IsModbusCrcHighByteFirst()
        {
            // Modbus 01 03 00 00 00 01 的 CRC 为 84 0A（低字节在前）
            Assert.Equal(new byte[] { 0x0A, 0x84 }, cmd.Crc16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 }));
        }
    }
}
