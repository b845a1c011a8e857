using System;
using CommandHelper;
using Xunit;

namespace CommandHelper.Tests
{
    // CYNOREL200ACmd：3A | 目标(2) | 本地(2) | 03 | 命令 | 长度(2)=1+数据 | 序号 | 数据 | 累加和（页面 019/020/021/022 共用）
    public class Page019_CYNOREL200ATests
    {
        readonly CYNOREL200ACmd cmd = new CYNOREL200ACmd();

        static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        // 019 页面发送的参数（目标 = App.DeviceLocalAddress 取 0x0102，本地 1）
        public static TheoryData<string, Func<CYNOREL200ACmd, byte[]>, string> Frames => new TheoryData<string, Func<CYNOREL200ACmd, byte[]>, string>
        {
            { "读卡(ID)", c => c.GetReadCardCmd(0x0102, 1, 1), "3A 01 02 00 01 03 44 00 01 01 87" },
            { "读计数值", c => c.GetReadCountParamCmd(0x0102, 1, 9), "3A 01 02 00 01 03 51 00 01 09 9C" },
            { "写计数值", c => c.GetWriteCountCmd(0x0102, 1, 9, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 }),
                "3A 01 02 00 01 03 71 00 21 09 00 00 00 01 00 00 00 02 00 00 00 03 00 00 00 04 00 00 00 05 00 00 00 06 00 00 00 07 00 00 00 08 00" },
            { "写计数参数", c => c.GetWriteCountParamCmd(0x0102, 1, 0x13, new uint[] { 1, 2, 3, 4, 5, 6, 7, 8 },
                    new[] { 0.01, 0.01, 0.01, 0.01, 0.01, 0.01, 0.01, 0.01 }, new[] { 0.02, 0.02, 0.02, 0.02, 0.02, 0.02, 0.02, 0.02 }),
                "3A 01 02 00 01 03 71 00 31 13 00 01 00 01 00 02 00 02 00 01 00 02 00 03 00 01 00 02 00 04 00 01 00 02 00 05 00 01 00 02 00 06 00 01 00 02 00 07 00 01 00 02 00 08 00 01 00 02 32" },
            { "读输入状态", c => c.GetReadInputStateCmd(0x0102, 1, 0x11), "3A 01 02 00 01 03 49 00 01 11 9C" },
            { "读输出状态", c => c.GetReadOutputStateParamCmd(0x0102, 1, 9), "3A 01 02 00 01 03 4F 00 01 09 9A" },
            { "全开输出", c => c.GetWriteOutputStateCmd(0x0102, 1, 9, new uint[] { 1, 1, 1, 1, 1, 1, 1, 1 }),
                "3A 01 02 00 01 03 6F 00 09 09 01 01 01 01 01 01 01 01 CA" },
            { "单路输出", c => c.GetWriteOutputStateCmd(0x0102, 1, 3, new uint[] { 2 }), "3A 01 02 00 01 03 6F 00 02 03 02 B7" },
            { "写输出参数", c => c.GetWriteOutputParamCmd(0x0102, 1, 0x13, new uint[] { 1, 1, 1, 1, 1, 1, 1, 1 },
                    new[] { 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1 }, new[] { 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2 }),
                "3A 01 02 00 01 03 6F 00 19 13 01 01 02 01 01 02 01 01 02 01 01 02 01 01 02 01 01 02 01 01 02 01 01 02 FC" },
            { "读射频参数", c => c.GetReadRFParamCmd(0x0102, 1), "3A 01 02 00 01 03 50 00 01 07 99" },
            { "写射频参数", c => c.GetWriteRFParamCmd(0x0102, 1, 1, 2, 3), "3A 01 02 00 01 03 70 00 04 07 01 02 03 C2" },
            { "读挂载参数", c => c.GetReadMountCmd(0x0102, 1), "3A 01 02 00 01 03 50 00 01 08 9A" },
            { "写挂载参数", c => c.GetWriteMountCmd(0x0102, 1, new MountClass { Protocol = 0, CycleTime = 5f, EqupmentFlag = 10, EqupmentVersion = 2,
                    EqupmentNums = 4, CommInterface = 0, CommMothed = 1, PollDelay = 0.5f, PollReceive = 1.5f, BaudRate = 3, CheckDigit = 0, DataBits = 8, StopBits = 1 }),
                "3A 01 02 00 01 03 70 00 0E 08 00 32 0A 02 04 00 01 05 0F 03 00 08 01 2A" },
            { "端口测试", c => c.GetReadTestCmd(0x0102, 1, 3), "3A 01 02 00 01 03 21 00 01 03 66" },
        };

        [Theory]
        [MemberData(nameof(Frames))]
        public void Builder_GivesFrameLayout(string job, Func<CYNOREL200ACmd, byte[]> build, string expected)
        {
            Assert.Equal(Hex(expected), build(cmd));
        }
    }
}
