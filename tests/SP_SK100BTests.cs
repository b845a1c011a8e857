/*
 * Checks SPSK100BCmd. Its 0x3A commands carry two-byte addresses, a function code, a length, a
 * sequence byte and a low-byte sum, and the tests also cover how answers are parsed. The card
 * handler accepts both a 0x2A answer and a frame the reader pushes itself starting with 0x3A. The
 * tests also show the acknowledgements sent back: one in the same framing and one as a Modbus
 * function-16 reply.
 */
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SP_SK100B：读/写设备参数、读卡、读卡器主动上送卡号（3A 帧与 Modbus FC16）的应答
    public class SP_SK100BTests
    {
        readonly SPSK100BCmd cmd = new SPSK100BCmd();

        [Fact]
        public void ReadDeviceParam_AnswerGivesFourValues()
        {
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x50, 0x00, 0x01, 0x01, 0x91 }, cmd.GetReadDeviceParamCmd(5, 1));
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x05, 0x0E, 0x50, 0x00, 0x06, 0x01, 0x01, 0x01, 0x03, 0x01, 0x2C, 0xC7 };
            // After sequence 01, the bytes 01, 01 and 03 give M, P and A, and 01 2C gives R = 300.
            var result = cmd.HandleReadDeviceParamCmdResponse(answer, "M", "P", "A", "R");
            Assert.Equal(new uint[] { 1, 1, 3, 300 }, new[] { result["M"], result["P"], result["A"], result["R"] });
        }

        [Fact]
        public void WriteDeviceParam_CarriesFourValues()
        {
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x70, 0x00, 0x06, 0x01, 0x01, 0x01, 0x03, 0x01, 0x2C, 0xE8 },
                cmd.GetWriteDeviceParamCmd(5, 1, 1, 1, 3, 300));
        }

        [Theory]
        [InlineData(256u, 0u)]
        [InlineData(1u, 65536u)]
        public void WriteDeviceParam_NullWhenValueDoesNotFit(uint address, uint register)
        {
            // The third value must fit in one byte (256 fails) and the fourth in two bytes (65536
            // fails), otherwise null is returned instead of a frame.
            Assert.Null(cmd.GetWriteDeviceParamCmd(5, 1, 1, 1, address, register));
        }

        [Fact]
        public void ReadCard_AnswerGivesCardNumber()
        {
            Assert.Equal(new byte[] { 0x3A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x44, 0x00, 0x01, 0x01, 0x85 }, cmd.GetReadCardCmd(5, 1));
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x00, 0x05, 0xFF, 0x44, 0x00, 0x05, 0x01, 0x00, 0x89, 0x5F, 0xDE, 0x3F };
            // The four data bytes 00 89 5F DE form the big-endian number 0x00895FDE = 9002974,
            // which is returned as decimal text.
            Assert.Equal("9002974", cmd.HandleReadCardCmdResponse(answer, "C")["C"]);
        }

        /// <summary>
        /// This has the same content as the card answer but starts with 0x3A, so the sum includes
        /// 0x3A: 0x33F - 0x2A + 0x3A = 0x34F, kept as 0x4F.
        /// </summary>
        static readonly byte[] Pushed = { 0x3A, 0x00, 0x01, 0x00, 0x05, 0xFF, 0x44, 0x00, 0x05, 0x01, 0x00, 0x89, 0x5F, 0xDE, 0x4F };

        [Fact]
        public void PushedCard_IsReadAndAcknowledged()
        {
            Assert.Equal("9002974", cmd.HandleReadCardCmdResponse(Pushed, "C")["C"]);
            Assert.Equal(0x3A, Pushed[0]); // 检查不改动原数据：页面随后按首字节 3A 分支
            // The acknowledgement starts with 0x2A and puts the reader's address (byte 4) first
            // and the pushed frame's target (byte 2) second. Its sum is 0x175, kept as 0x75.
            Assert.Equal(new byte[] { 0x2A, 0x00, 0x05, 0x00, 0x01, 0xFF, 0x44, 0x00, 0x01, 0x01, 0x75 }, cmd.GetIDICResponseCmd(Pushed[4], Pushed[2]));
        }

        [Theory]
        [InlineData(14, 0x3F)]  // 3A 帧按 2A 帧的累加和：校验和错
        [InlineData(0, 0x3B)]   // 首字节既不是 2A 也不是 3A
        [InlineData(6, 0x50)]   // 功能码不是 44
        public void PushedCard_RejectsBadFrame(int index, byte value)
        {
            var frame = (byte[])Pushed.Clone();
            frame[index] = value;
            Assert.Null(cmd.HandleReadCardCmdResponse(frame, "C"));
        }

        [Fact]
        public void ModbusFC16Card_AcknowledgedWithTwoRegisters()
        {
            // For device 1, this echoes starting register 0 and quantity 2 in the form of a
            // function-16 response.
            Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x00, 0x00, 0x02, 0x41, 0xC8 }, cmd.GetIDICResponseCmd_Modbus(0x01));
        }
    }
}
