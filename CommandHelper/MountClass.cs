namespace CommandHelper
{
    /// <summary>
    /// 挂接设备参数
    /// </summary>
    public class MountClass
    {

        /// <summary>
        /// 通讯协议代码
        /// </summary>
        public uint Protocol { get; set; }

        /// <summary>
        /// 通讯周期
        /// </summary>
        public float CycleTime { get; set; }
        /// <summary>
        /// 设备标识：1字节,0x09
        /// </summary>
        public uint EqupmentFlag { get; set; }

        /// <summary>
        /// 设备版本：2字节,0x0141
        /// </summary>
        public uint EqupmentVersion { get; set; }

        /// <summary>
        /// 支持增加设备数量：1字节,0 to 255
        /// </summary>
        public uint EqupmentNums { get; set; }

        /// <summary>
        /// 通讯接口类型：1字节,0/1
        /// </summary>
        public uint CommInterface { get; set; }

        /// <summary>
        /// 通讯方式：1字节,0/1
        /// </summary>
        public uint CommMothed { get; set; }

        /// <summary>
        /// 轮询发送间隔：2字节,0 to 65535
        /// </summary>
        public float PollDelay { get; set; }

        /// <summary>
        /// 轮询接收延时：2字节,0 to 65535
        /// </summary>
        public float PollReceive { get; set; }

        /// <summary>
        /// 通讯参数-波特率,bit0-bit4
        /// </summary>
        public uint BaudRate { get; set; }

        /// <summary>
        /// 通讯参数-校验位,bit5-bit7
        /// </summary>
        public uint CheckDigit { get; set; }

        /// <summary>
        /// 通讯参数-数据位,bit8-bit9
        /// </summary>
        public uint DataBits { get; set; }
        
        /// <summary>
        /// 通讯参数-停止位,bit10-bit11
        /// </summary>
        public uint StopBits { get; set; }

    }
}
