/*
 * Checks SPMK2RS485Cmd, which builds Modbus RTU requests: device address, function code, register,
 * value or count, and a CRC sent low byte first. It checks answers by length, function code and
 * CRC, and the parsers return null for any frame that check rejects.
 */
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SP_MK2RS485：Modbus RTU 读/写本机地址、读开关1/2
    public class SP_MK2RS485Tests
    {
        readonly SPMK2RS485Cmd cmd = new SPMK2RS485Cmd();

        [Fact]
        public void ReadLocalAdress_AnswerGivesDeviceAndRegisterAddress()
        {
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, cmd.GetReadLocalAdress());
            // A comes from the answering device address in byte 0, and L comes from the two-byte
            // register value 0x0007.
            var result = cmd.HandleReadLocalAdressResponse(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x07, 0xF9, 0x86 }, "A", "L");
            Assert.Equal(1u, result["A"]);
            Assert.Equal(7u, result["L"]);
        }

        [Fact]
        public void WriteLocalAdress_WritesNewAddressToDevice()
        {
            // Function 6 writes the value 5 into register 0 of device 1.
            Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x00, 0x00, 0x05, 0x49, 0xC9 }, cmd.GetWriteLocalAdress(1, 5));
        }

        [Fact]
        public void ReadSwitches_OneRegisterEach()
        {
            // Switch one is register 2 and switch two is register 3, and both are read from device
            // 5 with a count of 1.
            Assert.Equal(new byte[] { 0x05, 0x03, 0x00, 0x02, 0x00, 0x01, 0x24, 0x4E }, cmd.GetReadSwitchOneCmd(5));
            Assert.Equal(new byte[] { 0x05, 0x03, 0x00, 0x03, 0x00, 0x01, 0x75, 0x8E }, cmd.GetReadSwitchTwoCmd(5));
            Assert.Equal(1u, cmd.HandleReadSwitchOneResponse(new byte[] { 0x05, 0x03, 0x02, 0x00, 0x01, 0x88, 0x44 }, "S")["S"]);
        }

        /// <summary>
        /// The CRC reason prints hex bytes in frame order, 88 44 expected and 44 88 received,
        /// whereas function codes are printed in decimal.
        /// </summary>
        [Theory]
        [InlineData(new byte[0], null, "数据为空")]
        [InlineData(new byte[] { 0x05, 0x03, 0x88, 0x44 }, null, "数据长度不匹配，数据长度不小于5")]
        [InlineData(new byte[] { 0x05, 0x06, 0x00, 0x00, 0x00, 0x05, 0x48, 0x4D }, (byte)0x03, "功能码不匹配，预期功能码 - 3，实际功能码 - 6")]
        [InlineData(new byte[] { 0x05, 0x03, 0x02, 0x00, 0x01, 0x44, 0x88 }, null, "校验和不匹配，预期校验和 - 8844，实际校验和 - 4488")]
        public void CheckReceiceData_RejectsWithReason(byte[] data, byte? functionCode, string reason)
        {
            var result = cmd.CheckReceiceData(data, functionCode);
            Assert.Equal("false", result[BaseCmd.KEY_DATA_IS_CORRECT]);
            Assert.Equal(reason, result[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
            Assert.Null(cmd.HandleReadSwitchOneResponse(data, "S"));
        }

        [Fact]
        public void CheckReceiceData_AcceptsWriteEchoWithoutFunctionCode()
        {
            // With no function code passed, a valid function-6 echo is accepted, so the function
            // check applies only when a code is given.
            Assert.Equal("true", cmd.CheckReceiceData(new byte[] { 0x05, 0x06, 0x00, 0x00, 0x00, 0x05, 0x48, 0x4D })[BaseCmd.KEY_DATA_IS_CORRECT]);
        }
    }
}
