/*
 * Checks SPCARDCmd against fixed byte arrays: the broadcast address read and write, card reads by
 * card type, parsing of address and card-number replies, and the reasons CheckReceiceData gives
 * for rejecting a reply. Replies are parsed into dictionaries keyed by the names the caller
 * passes, with string values.
 */
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SPCARD 读卡器：读写地址、选卡类型读卡（发送帧 CRC 高字节在前；返回帧 CRC 不含首字节、低字节在前）
    public class SPCARDTests
    {
        readonly SPCARDCmd cmd = new SPCARDCmd();

        [Fact]
        public void ReadAddressCmd()
        {
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x41, 0x00, 0x01, 0x00, 0x90, 0x40 }, cmd.GetReadAdressCmd());
        }

        [Fact]
        public void WriteAddressCmd_CarriesAimThenLocal()
        {
            // Both addresses go out as two-byte big-endian values after 00 05 00: aim 2 first as
            // 00 02, then local 3 as 00 03.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x61, 0x00, 0x05, 0x00, 0x00, 0x02, 0x00, 0x03, 0xB0, 0xF7 },
                cmd.GetWriteAdressCmd(2, 3));
        }

        [Fact]
        public void ReadAddressResponse_GivesBothAddresses()
        {
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x02, 0xFF, 0x41, 0x00, 0x05, 0x00, 0x00, 0x02, 0x00, 0x03, 0x3E, 0x7E };
            // The two addresses are read from bytes 10–13 as big-endian pairs. The trailing 3E 7E
            // must be in this order, as the swapped case in Rejected shows.
            var result = cmd.HandleReadAdressResponse(answer, "A", "L");
            Assert.Equal("2", result["A"]);
            Assert.Equal("3", result["L"]);
        }

        // 卡类型（身份证 1 / IC 卡 2 / 社保卡 3）在第 9 字节
        [Theory]
        [InlineData(1u, 0x70, 0x40)]
        [InlineData(2u, 0x71, 0x00)]
        [InlineData(3u, 0xB1, 0xC1)]
        public void ReadCardCmd_CarriesCardType(uint xh, byte crcHi, byte crcLo)
        {
            // The first argument fills bytes 1–2 and the second fills bytes 3–4. Only the type
            // byte differs between rows, so each row carries its own CRC.
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x02, 0x00, 0x01, 0x03, 0x44, 0x00, 0x01, (byte)xh, crcHi, crcLo }, cmd.GetReadCardParaCmd(2, 1, xh));
        }

        /// <summary>
        /// The length field counts the type byte plus the card bytes: 00 05 for type 1 with four
        /// bytes, 00 09 for type 3 with eight, both rendered as hex digits.
        /// </summary>
        public static TheoryData<byte[], string> CardAnswers => new TheoryData<byte[], string>
        {
            { new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x02, 0x03, 0x44, 0x00, 0x05, 0x01, 0x12, 0x34, 0x56, 0x78, 0x08, 0x70 }, "12345678" },
            { new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x02, 0x03, 0x44, 0x00, 0x09, 0x03, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x73, 0x0A }, "0102030405060708" },
        };

        [Theory]
        [MemberData(nameof(CardAnswers))]
        public void ReadCardResponse_GivesCardNumberByType(byte[] answer, string card)
        {
            Assert.Equal(card, cmd.HandleReadCardParaResponse(answer, "K")["K"]);
        }

        /// <summary>
        /// Rows follow the order of the checks: empty data, wrong first byte, fewer than seven
        /// bytes when a function code is given, function code mismatch (reported in decimal, 0x44 =
        /// 68 and 0x41 = 65), then a CRC with its two bytes swapped.
        /// </summary>
        public static TheoryData<byte[], byte?, string> Rejected => new TheoryData<byte[], byte?, string>
        {
            { new byte[0], null, "数据为空" },
            { new byte[] { 0x3A, 0x00, 0x01, 0x00, 0x02, 0xFF, 0x41, 0x00, 0x05, 0x00, 0x00, 0x02, 0x00, 0x03, 0x3E, 0x7E }, null, "数据首字节不为0x2A" },
            { new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x02, 0xFF }, 0x44, "数据长度不匹配，数据长度不小于7" },
            { new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x02, 0xFF, 0x41, 0x00, 0x05, 0x00, 0x00, 0x02, 0x00, 0x03, 0x3E, 0x7E }, 0x44, "功能码不匹配，预期功能码 - 68，实际功能码 - 65" },
            { new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x02, 0xFF, 0x41, 0x00, 0x05, 0x00, 0x00, 0x02, 0x00, 0x03, 0x7E, 0x3E }, null, "校验和不匹配" },
        };

        [Theory]
        [MemberData(nameof(Rejected))]
        public void CheckReceiceData_RejectsWithReason(byte[] data, byte? functionCode, string reason)
        {
            var result = cmd.CheckReceiceData(data, functionCode);
            Assert.Equal("false", result[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(reason, result[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }
    }
}
