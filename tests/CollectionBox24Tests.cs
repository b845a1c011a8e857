/*
 * Checks the two frame styles the 24-channel box page sends and the helpers it uses to check
 * answers. Text-style frames run from 0x3A to a closing 0x0A, and the byte before 0x0A is the low
 * byte of the sum of the bytes between the start byte and that sum byte. Modbus RTU frames end in
 * a CRC sent low byte first, the reverse of what Crc16 returns. Register values are read
 * big-endian through BytesToUInt with two leading zero bytes.
 */
using System.Linq;
using Xunit;

namespace CommandHelper.Tests
{
    // 24路采集盒：页面 CollectionBox24.Page1 发出的指令，以及页面用 Cmd 的校验方法判断设备返回
    public class CollectionBox24Tests
    {
        readonly CollectionBox24Cmd cmd = new CollectionBox24Cmd();

        [Fact]
        public void ReadAddress_IsFixedBroadcastFrame()
        {
            // Sum of FF FF 5A: 255 + 255 + 90 = 600 = 0x258, sent as 0x58.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0x5A, 0x58, 0x0A }, cmd.ReadAddress());
        }

        [Fact]
        public void WriteAddress_CarriesNewAddressAndSum()
        {
            // Sum covers FF FF 7A 02 01 05 = 640 = 0x280, giving 0x80.
            Assert.Equal(new byte[] { 0x3A, 0xFF, 0xFF, 0x7A, 0x02, 0x01, 0x05, 0x80, 0x0A }, cmd.WriteAddress(5));
        }

        [Fact]
        public void ReadState_FrameAndAnswerSum()
        {
            Assert.Equal(new byte[] { 0x3A, 0x05, 0x43, 0x48, 0x0A }, cmd.ReadState(5));
            // 返回 2A 地址 43 18 24路状态 和 0A，页面对第1字节到倒数第3字节求和
            var answer = new byte[] { 0x2A, 0x05, 0x43, 0x18 }.Concat(Enumerable.Repeat(new byte[] { 1, 0 }, 12).SelectMany(x => x)).ToArray();
            // Skipping the 0x2A start byte: 5 + 0x43 + 0x18 + 12 × 1 = 108 = 0x6C.
            Assert.Equal(0x6C, cmd.CalcSum(answer.Skip(1).ToArray()));
        }

        [Fact]
        public void ReadStateModbus_FrameAndAnswerCrc()
        {
            // Function 04 reads 0x18 = 24 input registers from register 0; the answer's byte count
            // 0x30 = 48 holds two bytes per register.
            Assert.Equal(new byte[] { 0x05, 0x04, 0x00, 0x00, 0x00, 0x18, 0xF1, 0x84 }, cmd.ReadState_Modbus(5));
            // 53字节返回：05 04 30，24个寄存器（00 01 00 00 ...），CRC A4 C5；页面比较 crc[0]=末字节，crc[1]=倒数第2字节
            var answer = new byte[] { 0x05, 0x04, 0x30 }.Concat(Enumerable.Repeat(new byte[] { 0, 1, 0, 0 }, 12).SelectMany(x => x)).ToArray();
            Assert.Equal(new byte[] { 0xC5, 0xA4 }, cmd.Crc16(answer));
            Assert.Equal(1u, cmd.BytesToUInt(0, 0, answer[3], answer[4]));
        }

        [Fact]
        public void ReadAddressModbus_FrameAndAnswer()
        {
            // This request, with function 03 reading one register at 0, is the same frame as the
            // CRC example in BaseCmdTests.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, cmd.ReaAddress_Modbus());
            // 返回 01 03 02 00 07 F9 86：地址 7
            var answer = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x07 };
            Assert.Equal(new byte[] { 0x86, 0xF9 }, cmd.Crc16(answer));
            Assert.Equal(7u, cmd.BytesToUInt(0, 0, answer[3], answer[4]));
        }

        [Fact]
        public void WriteAddressModbus_CarriesNewAddressAndCrc()
        {
            // Function 06 writes the new address into register 0 of unit 1.
            Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x00, 0x00, 0x05, 0x49, 0xC9 }, cmd.WriteAddress_Modbus(5));
        }
    }
}
