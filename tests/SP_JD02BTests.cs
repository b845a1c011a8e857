/*
 * Pins SPJD02BCmd frames for configuration, monitoring and test. It parses configuration and
 * monitor replies into string dictionaries, with resistances carried as hundredths. Replies with
 * another product, function or sum are refused.
 */
using Xunit;

namespace CommandHelper.Tests
{
    // 静电监控模块页面：SPJD02BCmd，页面以 (App.DeviceLocalAddress, 1) 组帧，产品标识符 0x0A
    public class SP_JD02BTests
    {
        readonly SPJD02BCmd cmd = new SPJD02BCmd();
        const uint Local = 0x0102;

        [Fact]
        public void ReadConfiguration_ParsesSwitchChannelPowerAndLimits()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0x0A, 0x50, 0x00, 0x01, 0x07, 0xA0 }, cmd.GetReadConfigurationParamCmd(Local, 1u));
            // After 07 come switch 01, channel 03 and power 00, then the two-byte limits 04 57 =
            // 1111 shown as 11.11 and 00 32 = 50 shown as 0.5.
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0A, 0x50, 0x00, 0x08, 0x07, 0x01, 0x03, 0x00, 0x04, 0x57, 0x00, 0x32, 0x28 };
            var r = cmd.HandleReadConfigurationParamCmdResponse(answer, "S", "C", "P", "U", "L");
            Assert.Equal(new[] { "1", "3", "0", "11.11", "0.5" }, new[] { r["S"], r["C"], r["P"], r["U"], r["L"] });
        }

        // 页面无线功率固定为0，报警上下限按 Mohm 乘以100
        [Fact]
        public void WriteConfiguration_CarriesLimitsTimes100()
        {
            // The decimals 11.11 and 0.5 are multiplied by 100 into 04 57 and 00 32, matching the
            // bytes the read parser decodes.
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0x0A, 0x70, 0x00, 0x08, 0x07, 0x01, 0x03, 0x00, 0x04, 0x57, 0x00, 0x32, 0x58 },
                cmd.GetWriteConfigurationParamCmd(Local, 1u, 1, 3, 0u, 11.11m, 0.5m));
        }

        [Fact]
        public void ReadElectrostaticMonitor_ParsesBothChannels()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0x0A, 0x52, 0x00, 0x01, 0x01, 0x9C }, cmd.GetReadElectrostaticMonitorCmd(Local, 1u));
            // Each channel takes a status byte and a two-byte resistance: 00 with 04 57, then 01
            // with 00 32.
            var answer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0A, 0x52, 0x00, 0x07, 0x01, 0x00, 0x04, 0x57, 0x01, 0x00, 0x32, 0x20 };
            var r = cmd.HandleReadElectrostaticMonitorCmdResponse(answer, "S1", "R1", "S2", "R2");
            Assert.Equal(new[] { "0", "11.11", "1", "0.5" }, new[] { r["S1"], r["R1"], r["S2"], r["R2"] });
        }

        [Fact]
        public void Test_Sends21()
        {
            Assert.Equal(new byte[] { 0x3A, 0x01, 0x02, 0x00, 0x01, 0x0A, 0x21, 0x00, 0x01, 0x03, 0x6D }, cmd.GetTestCmd(Local, 1u));
        }

        [Fact]
        public void CheckReceiceData_RejectsOtherProduct()
        {
            var other = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x02, 0x50, 0x00, 0x08, 0x07, 0x01, 0x03, 0x00, 0x04, 0x57, 0x00, 0x32, 0x20 };
            // Product 02 is refused, with expected and actual reported in decimal as 10 and 2.
            Assert.Equal("产品标识符不匹配，预期产品标识符 - 10，实际产品标识符 - 2", cmd.CheckReceiceData(other, null)[BaseCmd.KEY_DATA_NOT_CORRECT_REASON]);
        }

        [Fact]
        public void Parsers_GiveNullForOtherFunctionOrBadSum()
        {
            var configAnswer = new byte[] { 0x2A, 0x00, 0x01, 0x01, 0x02, 0x0A, 0x50, 0x00, 0x08, 0x07, 0x01, 0x03, 0x00, 0x04, 0x57, 0x00, 0x32, 0x28 };
            // A 0x50 configuration reply is refused by the 0x52 monitor parser. Bumping index 17
            // then breaks the sum for the configuration parser too.
            Assert.Null(cmd.HandleReadElectrostaticMonitorCmdResponse(configAnswer, "S1", "R1", "S2", "R2"));
            configAnswer[17]++;
            Assert.Null(cmd.HandleReadConfigurationParamCmdResponse(configAnswer, "S", "C", "P", "U", "L"));
        }
    }
}
