/*
 * Represents one log line with its time, level and text. App.AddLog creates each entry with the
 * current time and inserts it at the top of a log list.
 */
using System;

namespace TestToolMain
{
    /// <summary>
    /// 日志条目：时间、级别、内容
    /// </summary>
    public class LogEntity
    {
        public enum LogLevelEnum
        {
            Info,
            info,
            INFO,
            信息,
            Debug,
            DEBUG,
            Message,
            Main,
            Important,
            Warning,
            Error,
            Fail,
            Other,
            OtherException
        }

        public DateTime Time { get; set; }
        public LogLevelEnum Level { get; set; }
        public string Msg { get; set; }
    }
}
