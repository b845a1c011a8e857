/*
 * Covers both protocols of SPBP375YRWRPCmd: a 3A/2A frame ending in a one-byte sum plus 0A, and
 * Modbus frames with a CRC. A failed own-protocol read returns 9999, and CheckReceiceData gives
 * the reason; a failed Modbus read returns 99991, 99992 or 99993.
 */
using Xunit;

namespace CommandHelper.Tests
{
    // 开合闸（SP_BP375YRWRP.MainPage）：协议1 为自定义协议（和校验），协议2 为 Modbus（CRC）
    public class SP_BP375YRWRPTests
    {
        readonly SPBP375YRWRPCmd cmd = new SPBP375YRWRPCmd();

        [Fact]
        public void ReadStatus_OwnProtocol_FrameAndAnswer()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x43, 0x44, 0x0A }, cmd.GetReadStatusCmd(1));
            // The sum 01 + 43 + 01 + 01 = 0x46 matches, and the parsed status is 1.
            Assert.Equal(1u, cmd.HandleReadStatusResponse(new byte[] { 0x2A, 0x01, 0x43, 0x01, 0x01, 0x46, 0x0A }));
        }

        [Fact]
        public void WriteStatus_OwnProtocol_FrameAndAnswer()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x63, 0x02, 0x01, 0x01, 0x68, 0x0A }, cmd.GetWriteStatusCmd(1, 1));
            Assert.Equal(BaseCmd.CORRECT_FLAGE, cmd.CheckReceiceData(new byte[] { 0x2A, 0x01, 0x63, 0x02, 0x01, 0x01, 0x68, 0x0A })[BaseCmd.KEY_DATA_IS_CORRECT]);
        }

        [Fact]
        public void ReadState_Modbus_FrameAndAnswer()
        {
            // This is a Modbus read of one register at address 0 on device 1. The final two bytes
            // are the CRC, low byte first.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, cmd.GetReadStateCmd(1));
            Assert.Equal(1u, cmd.HandleReadStateResponse(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 }, 1));
        }

        [Fact]
        public void WriteState_Modbus_Frame()
        {
            Assert.Equal(new byte[] { 0x02, 0x06, 0x00, 0x00, 0x00, 0x01, 0x48, 0x39 }, cmd.GetWriteStateCmd(2, 1));
        }

        /// <summary>
        /// Codes by failure: 99991 for a device address other than the requested 1, 99992 for a
        /// function code other than 03, and 99993 for a bad CRC or a reply too short to hold one.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x02, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 }, 99991u)]
        [InlineData(new byte[] { 0x01, 0x04, 0x02, 0x00, 0x01, 0x79, 0x84 }, 99992u)]
        [InlineData(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x84, 0x0A }, 99993u)]
        [InlineData(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01 }, 99993u)] // 应答不完整
        public void ReadState_Modbus_RejectsAddressFunctionAndCrc(byte[] answer, uint code)
        {
            Assert.Equal(code, cmd.HandleReadStateResponse(answer, 1));
        }

        [Theory]
        [InlineData(new byte[] { 0x3A, 0x01, 0x43, 0x01, 0x01, 0x46, 0x0A }, "数据首字节不为0x2A")]
        [InlineData(new byte[] { 0x2A, 0x01, 0x43, 0x0A }, "数据长度不匹配，数据长度不小于5")]
        [InlineData(new byte[] { 0x2A, 0x01, 0x63, 0x01, 0x01, 0x66, 0x0A }, "功能码不匹配，预期功能码 - 67，实际功能码 - 99")]
        [InlineData(new byte[] { 0x2A, 0x01, 0x43, 0x01, 0x01, 0x47, 0x0A }, "校验和不匹配，预期校验和 - 70，实际校验和 - 71")]
        public void ReadStatus_OwnProtocol_RejectsWithReason(byte[] answer, string reason)
        {
            // The failures are tested in order. Reason texts give codes and sums in decimal, for
            // example 0x43 = 67, 0x63 = 99 and 0x46 = 70.
            Assert.Equal(9999u, cmd.HandleReadStatusResponse(answer));
            Assert.Equal(reason, cmd.CheckReceiceData(answer, SPBP375YRWRPCmd.ACTION_READ_STATUS)[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }
    }
}
