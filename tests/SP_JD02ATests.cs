/*
 * Pins SPJD02ACmd's status read and its parser, and checks that replies from another product, or
 * with a wrong function or sum, are refused.
 */
using Xunit;

namespace CommandHelper.Tests
{
    // 交流监控模块页面：SPJD02ACmd，页面以 (App.DeviceLocalAddress, 1) 组帧，产品标识符 0x0A
    public class SP_JD02ATests
    {
        readonly SPJD02ACmd cmd = new SPJD02ACmd();

        [Fact]
        public void ReadStatus_ParsesBothBranchesAndValues()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0x0A, 0x52, 0x00, 0x01, 0x01, 0x9C }, cmd.GetReadDeviceStatusCmd(0x0102, 1));
            // The data after 01 alternates a status byte and a two-byte value: 55, then 01 F4 =
            // 500, then AA, then 00 DC = 220. The keys are passed as S1, S2, V1, V2, not in byte
            // order.
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0A, 0x52, 0x00, 0x07, 0x01, 0x55, 0x01, 0xF4, 0xAA, 0x00, 0xDC, 0x62 };
            var r = cmd.HandleReadDeviceStatusResponse(answer, "S1", "S2", "V1", "V2");
            Assert.Equal(new uint[] { 0x55, 500, 0xAA, 220 }, new[] { r["S1"], r["V1"], r["S2"], r["V2"] });
        }

        [Fact]
        public void CheckReceiceData_RejectsOtherProduct()
        {
            var other = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0E, 0x52, 0x00, 0x07, 0x01, 0x55, 0x01, 0xF4, 0xAA, 0x00, 0xDC, 0x66 };
            // Only the product byte and the sum differ from a valid reply, so the product check
            // alone refuses it. 0x0A and 0x0E are reported as 10 and 14.
            Assert.Equal("产品标识符不匹配，预期产品标识符 - 10，实际产品标识符 - 14", cmd.CheckReceiceData(other)[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }

        [Fact]
        public void ReadStatusResponse_NullForOtherFunctionOrBadSum()
        {
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0A, 0x52, 0x00, 0x07, 0x01, 0x55, 0x01, 0xF4, 0xAA, 0x00, 0xDC, 0x62 };
            answer[16]++;
            Assert.Null(cmd.HandleReadDeviceStatusResponse(answer, "S1", "S2", "V1", "V2"));
            Assert.Null(cmd.HandleReadDeviceStatusResponse(new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0A, 0x21, 0x00, 0x01, 0x03, 0x5D }, "S1", "S2", "V1", "V2"));
        }
    }
}
