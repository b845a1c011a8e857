/*
 * Pins the frame GetReadWSDCmd builds and the two addresses HandleReadAdressResponse reads from a
 * reply.
 */
using Xunit;

namespace CommandHelper.Tests
{
    // SPMHT2RS4852Cmd：3A + 地址 + 功能码 + 数据 + 校验和 + 0A，校验和为首字节与校验和之间各字节的累加和
    public class SPMHT2RS4852CmdTests
    {
        readonly SPMHT2RS4852Cmd cmd = new SPMHT2RS4852Cmd();

        [Fact]
        public void ReadWSDCmd_CarriesFunctionCode78()
        {
            // The second argument AA is placed before the first, FF. AA + FF + 78 + 00 = 0x221, so
            // the checksum byte is 21.
            Assert.Equal(new byte[] { 0x3A, 0xAA, 0xFF, 0x78, 0x00, 0x21, 0x0A }, cmd.GetReadWSDCmd(0xFF, 0xAA, 0));
        }

        [Fact]
        public void ReadAdressAnswer_SumExcludesChecksumByte()
        {
            var result = cmd.HandleReadAdressResponse(new byte[] { 0x3A, 0x01, 0x5A, 0xAA, 0x05, 0x0A }, "Board", "Box");
            Assert.Equal("1", result["Board"]);
            Assert.Equal("170", result["Box"]);
        }
    }
}
