/*
 * Checks the eleven-byte 0x3A commands of SPMHT2RS485Cmd and how its 0x2A answers are parsed. A
 * command holds a two-byte target address, a two-byte local address, 0xFF, a function code, a
 * two-byte length, a sequence byte and the low byte of the sum of all earlier bytes. Answers swap
 * the two addresses.
 */
using System.Collections.Generic;
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SP_MHT2RS485：复位/联机、读设备1/2信息、读温湿度，页面以 (设备地址, 1) 调用
    public class SP_MHT2RS485Tests
    {
        readonly SPMHT2RS485Cmd cmd = new SPMHT2RS485Cmd();

        [Fact]
        public void ResetAndConnectCmds_UseSAndQuestionMark()
        {
            // The reset sum is 0x3A+0x05+0x01+0xFF+0x53+0x01+0x01 = 0x194, kept as 0x94, and the
            // connect frame uses '?' (0x3F) for 0x80.
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x53, 0x00, 0x01, 0x01, 0x94 }, cmd.GetWriteDeviceResetCmd(5, 1));
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x3F, 0x00, 0x01, 0x01, 0x80 }, cmd.GetWriteDeviceConnectCmd(5, 1));
        }

        [Fact]
        public void ReadDeviceInfo_OneFramePerDevice_AnswerIsText()
        {
            // Device info needs one frame per device, and the two frames differ only in the
            // sequence byte (1 or 2) and so in the checksum.
            Assert.Equal(new List<byte[]>
            {
                new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x56, 0x00, 0x01, 0x01, 0x97 },
                new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x56, 0x00, 0x01, 0x02, 0x98 },
            }, cmd.GetReadDeviceInfoCmd(5, 1));
            // Length 5 covers sequence byte 02 plus four data bytes, which are read as the text
            // "V1.2".
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x05, 0x0E, 0x56, 0x00, 0x05, 0x02, 0x56, 0x31, 0x2E, 0x32, 0x82 };
            Assert.Equal("V1.2", cmd.HandleReadDeviceInfoResponse(answer, "I")["I"]);
        }

        /// <summary>
        /// After sequence 01 come three big-endian signed 16-bit values: 0xFF85 = -123, 0x0237 =
        /// 567 and 0x00FA = 250. Each is divided by ten and printed with one decimal, so 250 gives
        /// "25.0".
        /// </summary>
        static readonly byte[] WsdAnswer = { 0x2A, 0x00, 0x01, 0x00, 0x05, 0xFF, 0x48, 0x00, 0x07, 0x01, 0xFF, 0x85, 0x02, 0x37, 0x00, 0xFA, 0x36 };

        [Fact]
        public void ReadWSD_SignedTemperaturesInTenths()
        {
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x48, 0x00, 0x01, 0x01, 0x89 }, cmd.GetReadWSDValueCmd(5, 1));
            var result = cmd.HandleReadWSDValueResponse(WsdAnswer, "T", "H", "T2");
            Assert.Equal(new[] { "-12.3", "56.7", "25.0" }, new[] { result["T"], result["H"], result["T2"] });
        }

        [Theory]
        [InlineData(6, 0x56)]   // 功能码不是 'H'
        [InlineData(16, 0x37)]  // 校验和错
        [InlineData(0, 0x3A)]   // 首字节不是 2A
        public void ReadWSD_RejectsBadAnswer(int index, byte value)
        {
            // Cloning means each row changes only its own copy of the shared answer.
            var answer = (byte[])WsdAnswer.Clone();
            answer[index] = value;
            Assert.Null(cmd.HandleReadWSDValueResponse(answer, "T", "H", "T2"));
        }
    }
}
