/*
 * Checks SPMPT2RS485Cmd frames. Each holds a two-byte target address (0x0102 here), local address
 * 1, 0xFF, a function code, length 1 and a sequence byte that selects the request or channel,
 * ending with the low byte of the sum. Handlers check the function code and return values under
 * key names chosen by the caller.
 */
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SP-MPT2RS485（洗碗机）：读温湿度、读AD通道1-6、AD校准（复位/联机/版本号继承自 SPAD8TRS485Cmd，见 SP_AD8TRS485Tests）
    public class SP_MPT2RS485Tests
    {
        readonly SPMPT2RS485Cmd cmd = new SPMPT2RS485Cmd();

        [Fact]
        public void ReadTHValue_GivesSignedTempsAndHumidity()
        {
            // The sum is 0x3A+0x01+0x02+0x01+0xFF+0x48+0x01+0x03 = 0x189, kept as 0x89.
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0xFF, 0x48, 0x00, 0x01, 0x03, 0x89 }, cmd.GetReadTHValueCmd(0x0102, 1, 3));
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x48, 0x00, 0x07, 0x03, 0xFF, 0x9C, 0x02, 0x58, 0x00, 0xFA, 0x7D };
            var result = cmd.HandleReadTHValueResponse(answer, "T", "H", "T2");
            // Values stay as raw signed integers in tenths, with no scaling to text: 0xFF9C =
            // -100, 0x0258 = 600 and 0x00FA = 250.
            Assert.Equal(-100, result["T"]);
            Assert.Equal(600, result["H"]);
            Assert.Equal(250, result["T2"]);
        }

        [Fact]
        public void ReadADChannel6Cmd()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0xFF, 0x49, 0x00, 0x01, 0x06, 0x8D }, cmd.GetReadADValueCmd(0x0102, 1, 6));
        }

        // 通道5、6 带第二个值，其余通道只有一个值
        [Theory]
        [InlineData(new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x49, 0x00, 0x05, 0x05, 0xFF, 0x38, 0x01, 0xF4, 0xBB }, 0xFF38u, true)]
        [InlineData(new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x49, 0x00, 0x03, 0x01, 0x01, 0xF4, 0x7E }, 500u, false)]
        public void ReadADValue_SecondValueOnChannels5And6(byte[] answer, uint value, bool hasSecond)
        {
            // Channel 5 has length 5 (the sequence byte plus two words). It is read unsigned, so
            // 0xFF38 stays 65336, and 0x01F4 = 500 becomes V2. Channel 1 has length 3 and no V2
            // key.
            var result = cmd.HandleReadADValueResponse(answer, "V", "V2");
            Assert.Equal(value, result["V"]);
            Assert.Equal(hasSecond, result.ContainsKey("V2"));
            if (hasSecond) Assert.Equal(500u, result["V2"]);
        }

        [Fact]
        public void WriteADCmd_CalibratesWithSequenceOnly()
        {
            // Calibration uses function 0x69, which is the read-AD code 0x49 plus 0x20, and
            // carries only the sequence byte.
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0xFF, 0x69, 0x00, 0x01, 0x01, 0xA8 }, cmd.GetWriteADCmd(0x0102, 1, 1));
        }

        [Fact]
        public void Handlers_RejectOtherFunctionCode()
        {
            var adAnswer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x49, 0x00, 0x05, 0x05, 0xFF, 0x38, 0x01, 0xF4, 0xBB };
            var thAnswer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x48, 0x00, 0x07, 0x03, 0xFF, 0x9C, 0x02, 0x58, 0x00, 0xFA, 0x7D };
            // Each handler returns null for the other handler's otherwise valid answer.
            Assert.Null(cmd.HandleReadTHValueResponse(adAnswer, "T", "H", "T2"));
            Assert.Null(cmd.HandleReadADValueResponse(thAnswer, "V", "V2"));
        }
    }
}
