/*
 * Checks the five-byte frames of SPMCWZSPACmd. Commands begin with 0x3A and answers with 0x2A.
 * Byte 1 holds the address, byte 2 the function code and byte 3 one data value. Byte 4 is the low
 * byte of the sum of bytes 0 to 3. Each test builds a command, then passes a matching answer to a
 * handler or to CheckReceiceData, and the theory covers every rejection reason in turn.
 */
using CommandHelper.MessageData;
using Xunit;

namespace CommandHelper.Tests
{
    // M-Bus通讯测控模块（SP_MCW_ZSPA.MainPage）：返回按 (CmdType)bytes[2] 分发
    public class SP_MCW_ZSPATests
    {
        readonly SPMCWZSPACmd cmd = new SPMCWZSPACmd();

        [Fact]
        public void ReadAddress_FrameAndAnswer()
        {
            // The address byte is 0xFF here and the argument 1 goes into byte 3. The checksum is
            // 0x3A+0xFF+0x41+0x01 = 0x17B, and only 0x7B is kept.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0x41, 0x01, 0x7B }, cmd.GetReadAddressCmd(1));
            var answer = new byte[] { 0x2A, 0x05, 0x41, 0x05, 0x75 };
            Assert.Equal(CmdType.ReadAddr, (CmdType)answer[2]);
            Assert.Equal(5u, cmd.HandleReadAddressResponse(answer, "L", "")["L"]);
        }

        [Fact]
        public void ReadState_FrameAndAnswer()
        {
            Assert.Equal(new byte[] { 0x3A, 0x05, 0x4F, 0x01, 0x8F }, cmd.GetReadStateCmd(5));
            var answer = new byte[] { 0x2A, 0x05, 0x4F, 0x03, 0x81 };
            Assert.Equal(CmdType.ReadState, (CmdType)answer[2]);
            Assert.Equal(3u, cmd.HandleReadStateResponse(answer, "S")["S"]);
            // A read-address answer (function 0x41) passed to the state handler gives null instead
            // of a value.
            Assert.Null(cmd.HandleReadStateResponse(new byte[] { 0x2A, 0x05, 0x41, 0x05, 0x75 }, "S"));
        }

        [Fact]
        public void WriteAddress_FrameAndAnswer()
        {
            // The new address 5 goes into byte 3 with 0xFF in byte 1, and the other two arguments
            // do not appear anywhere in the frame.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0x61, 0x05, 0x9F }, cmd.GetWriteAddressCmd(5, 0, 1));
            var answer = new byte[] { 0x2A, 0x05, 0x61, 0x05, 0x95 };
            Assert.Equal(BaseCmd.CORRECT_FLAGE, cmd.CheckReceiceData(answer)[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(CmdType.WriteAddr, (CmdType)answer[2]);
        }

        [Fact]
        public void WriteState_FrameAndAnswer()
        {
            Assert.Equal(new byte[] { 0x3A, 0x05, 0x6F, 0x01, 0xAF }, cmd.GetWriteStateCmd(5, 1));
            var answer = new byte[] { 0x2A, 0x05, 0x6F, 0x01, 0x9F };
            Assert.Equal(BaseCmd.CORRECT_FLAGE, cmd.CheckReceiceData(answer)[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(CmdType.WriteState, (CmdType)answer[2]);
        }

        /// <summary>
        /// The 0x3A row has a correct sum (0x91), so only its first byte fails. Reasons print codes
        /// and sums in decimal: 0x2A+0x05+0x4F+0x03 = 129 is expected, against 0x80 = 128 received.
        /// </summary>
        [Theory]
        [InlineData(new byte[0], null, "数据为空")]
        [InlineData(new byte[] { 0x2A, 0x05, 0x4F, 0x81 }, null, "数据长度不匹配，数据长度不小于5")]
        [InlineData(new byte[] { 0x3A, 0x05, 0x4F, 0x03, 0x91 }, null, "数据首字节不为0x2A")]
        [InlineData(new byte[] { 0x2A, 0x05, 0x41, 0x05, 0x75 }, 0x4F, "功能码不匹配，预期功能码 - 79，实际功能码 - 65")]
        [InlineData(new byte[] { 0x2A, 0x05, 0x4F, 0x03, 0x80 }, null, "校验和不匹配，预期校验和 - 129，实际校验和 - 128")]
        public void CheckReceiceData_RejectsWithReason(byte[] data, int? functionCode, string reason)
        {
            // The theory takes the function code as int? because 0x4F in an attribute is an int
            // literal, so it is narrowed to byte? for the call.
            var result = cmd.CheckReceiceData(data, (byte?)functionCode);
            Assert.Equal("false", result[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(reason, result[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }
    }
}
