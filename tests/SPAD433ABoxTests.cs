/*
 * Pins the exact bytes SPAD433ABoxCmd builds for address, parameter and Modbus-setting reads and
 * writes, comparing them as uppercase hex strings. It also checks that its Modbus CRC accepts an
 * FC06 key frame only when the frame is intact.
 */
using System;
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // SPAD433ABox：看板地址 1、按钮盒地址 2；帧以累加和（不含首字节）加 0A 结尾
    public class SPAD433ABoxTests
    {
        readonly SPAD433ABoxCmd cmd = new SPAD433ABoxCmd();

        static string Hex(byte[] frame) => Convert.ToHexString(frame);

        [Fact]
        public void ReadAddressCmd()
        {
            // Checksum worked: FF + FF + 5A = 0x258, whose low byte 58 comes just before the 0A
            // terminator.
            Assert.Equal("3AFFFF5A580A", Hex(cmd.GetReadAdressCmd()));
        }

        [Fact]
        public void WriteAddressCmd_CarriesBoardThenBox()
        {
            // The arguments arrive as (2, 1), but the payload after 02 is 01 02, so the board
            // address is written before the box address.
            Assert.Equal("3AFFFF7A0201027D0A", Hex(cmd.GetWriteAdressCmd(2, 1)));
        }

        [Fact]
        public void Params_ReadAndWriteChannelKeysCancel()
        {
            Assert.Equal("3A029A01019E0A", Hex(cmd.GetReadParaCmd(2, 1)));
            Assert.Equal("3A028A0401030201970A", Hex(cmd.GetWriteParaCmd(2, 1, 3, 2, 1)));
        }

        [Fact]
        public void Modbus_ReadAndWriteSettings()
        {
            Assert.Equal("3A02BA0101BE0A", Hex(cmd.GetReadModnusAdressCmd(2, 1)));
            Assert.Equal("3A02AA050101050102BB0A", Hex(cmd.GetWriteModnusAdressCmd(2, 1, 1, 5, 0x0102)));
        }

        // 按键监听：FC06 帧（键 4、状态 2）须 CRC 低字节在前相符才回送并显示
        [Theory]
        [InlineData("0106000104025B0B", true)]
        [InlineData("0106000104020B5B", false)]
        [InlineData("0106000104035B0B", false)]
        public void KeyMonitor_Fc06FrameCheckedByModbusCrc(string hex, bool accepted)
        {
            var frame = Convert.FromHexString(hex);
            // Only bytes 0..5 are hashed. The CRC comes back low byte first and must match bytes 6
            // and 7, so swapped CRC bytes or a changed state byte are refused.
            var crc = cmd.GetModbusCrc16(frame[..6]);
            Assert.Equal(accepted, frame[6] == crc[0] && frame[7] == crc[1]);
        }
    }
}
