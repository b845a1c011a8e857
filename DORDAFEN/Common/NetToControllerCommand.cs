namespace TestToolMain.Action_Code
{
    /// <summary>
    /// 上位机发往控制器的命令码
    /// </summary>
    public enum NetToControllerCommand
    {
        /// <summary>
        /// Each value is the function-code byte, found at index 6 of a frame; MainPage.ReceiveByte
        /// switches on it.
        /// </summary>
        ReadHardwareInfo = 0x44,         //读硬件信息
        ReadCountParam = 0x51,           //读计数和计数参数
        WriteCountParam = 0x71,          //写计数和计数参数
        ReadInputState = 0x49,           //读取输入状态
        ReadOutputStateAndParam = 0x4F,  //读输出状态和输出参数
        WriteOutputStateAndParam = 0x6F, //写输出状态和输出参数
        ReadCardAddress = 0x41,          //读地址
        WriteCardAddress = 0x61,         //写地址
        SendData = 0x21                  //卡号
    }
}
