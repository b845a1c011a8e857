// 替身（stand-in）：代替 SuperSocket 1.6 的 SuperSocket.SocketBase.Protocol，只含 TestTools 用到的成员。
namespace SuperSocket.SocketBase.Protocol
{
    public interface IRequestInfo
    {
        string Key { get; }
    }

    public enum FilterState
    {
        Normal = 0,
        Error = 1
    }

    public interface IReceiveFilter<TRequestInfo> where TRequestInfo : IRequestInfo
    {
        /// <summary>
        /// 从收到的数据中取出一个请求；rest 为本次未处理的字节数
        /// </summary>
        TRequestInfo Filter(byte[] readBuffer, int offset, int length, bool toBeCopied, out int rest);
        int LeftBufferSize { get; }
        IReceiveFilter<TRequestInfo> NextReceiveFilter { get; }
        FilterState State { get; }
        void Reset();
    }

    public interface IReceiveFilterFactory<TRequestInfo> where TRequestInfo : IRequestInfo
    {
        /// <summary>
        /// Takes no arguments here, unlike SuperSocket 1.6, whose CreateFilter receives the app
        /// server, the session and the remote endpoint.
        /// </summary>
        IReceiveFilter<TRequestInfo> CreateFilter();
    }

    /// <summary>
    /// 每个会话新建一个 TFilter
    /// </summary>
    public class DefaultReceiveFilterFactory<TFilter, TRequestInfo> : IReceiveFilterFactory<TRequestInfo>
        where TFilter : IReceiveFilter<TRequestInfo>, new()
        where TRequestInfo : IRequestInfo
    {
        public IReceiveFilter<TRequestInfo> CreateFilter()
        {
            return new TFilter();
        }
    }
}
