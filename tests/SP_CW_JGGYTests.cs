/*
 * Pins SP_CW_JGGYCmd frames and parsers. A frame is 3A, the local and target addresses as two
 * bytes each, product 0E, the function, a two-byte length, the data, and a sum that includes the
 * first byte. Replies start with 2A and swap the addresses. Parsers return dictionaries or null,
 * and the two 5A-led setting frames carry no checksum.
 */
using Xunit;

namespace CommandHelper.Tests
{
    // 计次仪页面：SP_CW_JGGYCmd，页面以 (App.DeviceLocalAddress, App.DeviceTargetAddress) 组帧，产品标识符 0x0E
    public class SP_CW_JGGYTests
    {
        readonly SP_CW_JGGYCmd cmd = new SP_CW_JGGYCmd();
        const uint Local = 0x0102, Target = 0x0003;

        /// <summary>
        /// With no expected function code, an answer is accepted on its framing, product and sum,
        /// as the 0x21 reply to a 0x3F request shows.
        /// </summary>
        bool Accepted(byte[] answer) => cmd.CheckReceiceData(answer, null)[BaseCmd.KEY_DATA_IS_CORRECT] == "true";

        [Fact]
        public void Reset_SendsFromAddress1_AnswerAccepted()
        {
            // Sum worked: 3A + 01 + 02 + 00 + 01 + 0E + 52 + 00 + 01 + 01 = 0xA0. The reply sums
            // the same way from 2A to 0x90.
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0x0E, 0x52, 0x00, 0x01, 0x01, 0xA0 }, cmd.GetWriteDeviceResetCmd(Local, 1));
            Assert.True(Accepted(new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x52, 0x00, 0x01, 0x01, 0x90 }));
        }

        [Fact]
        public void Link_Sends3F_Answer21Accepted()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x0E, 0x3F, 0x00, 0x01, 0x01, 0x8F }, cmd.GetReadCountParamCmd(Local, Target));
            Assert.True(Accepted(new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x0E, 0x21, 0x00, 0x01, 0x01, 0x61 }));
        }

        [Fact]
        public void ReadDeviceInfo_ParsesSixAsciiBytes()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x0E, 0x56, 0x00, 0x01, 0x03, 0xA8 }, cmd.GetReadInfoCmd(Local, Target));
            // Length 00 07 covers type byte 03 and six ASCII bytes at indexes 10–15. The last
            // byte, 30, is the checksum.
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x0E, 0x56, 0x00, 0x07, 0x03, 0x4A, 0x47, 0x47, 0x59, 0x30, 0x31, 0x30 };
            Assert.Equal("JGGY01", cmd.HandleReadInfoResponse(answer, "A")["A"]);
        }

        [Fact]
        public void ReadState_ParsesStateByte()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x0E, 0x43, 0x00, 0x01, 0x01, 0x93 }, cmd.GetReadDeviceStateCmd(Local, Target));
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x0E, 0x43, 0x00, 0x02, 0x01, 0x01, 0x85 };
            Assert.Equal(1u, cmd.HandleReadStateResponse(answer, "S")["S"]);
        }

        [Fact]
        public void ReadCounts_ParsesSevenBytes()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x03, 0x0E, 0x44, 0x00, 0x01, 0x01, 0x94 }, cmd.GetReadDeviceContentCmd(Local, Target));
            var answer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x0E, 0x44, 0x00, 0x08, 0x01, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0xFF, 0x9F };
            // Each of the seven data bytes becomes its own decimal string, so FF ends up as 255.
            var r = cmd.HandleReadDeviceContentResponse(answer, "1", "2", "3", "4", "5", "6", "7");
            Assert.Equal("123456255", r["1"] + r["2"] + r["3"] + r["4"] + r["5"] + r["6"] + r["7"]);
        }

        // 下拉框第0项对应0x0A
        [Fact]
        public void SetFrequency_PutsValueInFourthByte()
        {
            // There is no address, length or checksum: the value sits at index 3 and the other
            // bytes are fixed.
            Assert.Equal(new byte[] { 0x5A, 0x06, 0x03, 0x0A, 0x00, 0x00 }, cmd.GetSetFrequencyCmd(0x0A));
        }

        [Fact]
        public void SaveSettings_SendsFixedFrame()
        {
            Assert.Equal(new byte[] { 0x5A, 0x04, 0x11, 0x00 }, cmd.GetSaveSetCmd());
        }

        [Fact]
        public void CheckReceiceData_RejectsOtherProductButAcceptsFF()
        {
            // Only the product byte and its matching sum differ from a valid state reply. Product
            // FF passes where 02 is refused, and the reason shows 0x0E as 14.
            var other = cmd.CheckReceiceData(new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x02, 0x43, 0x00, 0x02, 0x01, 0x01, 0x79 });
            Assert.Equal("产品标识符不匹配，预期产品标识符 - 14，实际产品标识符 - 2", other[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
            Assert.True(Accepted(new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0xFF, 0x43, 0x00, 0x02, 0x01, 0x01, 0x76 }));
        }

        [Fact]
        public void Parsers_GiveNullForOtherFunctionOrBadSum()
        {
            var stateAnswer = new byte[] { 0x2A, 0x00, 0x03, 0x01, 0x02, 0x0E, 0x43, 0x00, 0x02, 0x01, 0x01, 0x85 };
            Assert.Null(cmd.HandleReadDeviceContentResponse(stateAnswer, "1", "2", "3", "4", "5", "6", "7"));
            // Incrementing index 11 breaks the sum, so even the matching parser returns null.
            stateAnswer[11]++;
            Assert.Null(cmd.HandleReadStateResponse(stateAnswer, "S"));
        }
    }
}
