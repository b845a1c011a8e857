namespace CommandHelper.MessageData
{
    /// <summary>
    /// M-Bus通讯测控模块返回数据的功能码（下标2），取值同 SPMCWZSPACmd 的 ACTION_ 常量
    /// </summary>
    public enum CmdType
    {
        /// <summary>
        /// These members are bound to the SPMCWZSPACmd constants, so changing a constant changes
        /// the enum value too.
        /// </summary>
        ReadAddr = SPMCWZSPACmd.ACTION_READ_ADDRESS,//读地址 0x41
        WriteAddr = SPMCWZSPACmd.ACTION_WRITE_ADDRESS,//写地址 0x61
        ReadState = SPMCWZSPACmd.ACTION_READ_STATE,//读状态 0x4F
        WriteState = SPMCWZSPACmd.ACTION_WRITE_STATE,//写状态 0x6F
    }
}
