using System.Net;
using System.Windows.Controls;

namespace TestToolMain
{
    /// <summary>
    /// 所有设备页面的基类，主窗体把收到的数据交给当前页面
    /// </summary>
    public class BasePage : Page
    {
        /// <summary>
        /// Every hook is empty by default, so a page overrides only the channels it uses. A page
        /// that does not override GetProductCode reports 0xFF.
        /// </summary>
        public BasePage()
        {
        }

        /// <summary>
        /// 串口收到数据
        /// </summary>
        public virtual void OnSerialPortDataReceive(byte[] data)
        {
        }

        /// <summary>
        /// TCP客户端收到数据
        /// </summary>
        public virtual void OnTcpClientDataReceive(byte[] data)
        {
        }

        /// <summary>
        /// TCP服务端收到某个连接的数据
        /// </summary>
        public virtual void OnTcpServerDataReceive(IPEndPoint endPoint, byte[] data)
        {
        }

        /// <summary>
        /// 产品标识符，0xFF 为任意产品
        /// </summary>
        public virtual byte GetProductCode()
        {
            return 0xFF;
        }

        /// <summary>
        /// 页面显示
        /// </summary>
        public virtual void OnPageShow()
        {
        }

        /// <summary>
        /// 页面隐藏
        /// </summary>
        public virtual void OnPageHide()
        {
        }
    }
}
