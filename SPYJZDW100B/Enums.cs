namespace SPYJZDW100B
{
    /// <summary>
    /// AD采集模式
    /// </summary>
    public enum AD_PatternEnum
    {
        单端 = 0,
        差分 = 1
    }

    /// <summary>
    /// 读AD的序号（0x55的xh）
    /// </summary>
    public enum ADEnum
    {
        Sample_1 = 1,
        Sample_2 = 2,
        Sample_3 = 3,
        Sample_4 = 4,
        Sample_All = 0x11, //读全部4路
        Pattern = 0x23     //AD采集模式
    }

    /// <summary>
    /// 输出状态
    /// </summary>
    public enum HardwareState
    {
        /// <summary>
        /// Values match the State integers stored per output slot; -1 is drawn grey until a reply
        /// arrives.
        /// </summary>
        INIT = -1,             //未知
        CLOSE_BLACK = 0,       //关闭
        FIRST_ALARM_GREEN = 1, //开启
        GREEN_FLASH = 2        //闪烁
    }
}
