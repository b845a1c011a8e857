/*
 * Runs the main window of a device test tool. It opens a serial port, a TCP client or a TCP
 * server, loads device pages from assemblies named in Menu.xml, and routes traffic between those
 * channels and the current page. Every receive event passes through OnDataReceive, which logs the
 * bytes and then, on the UI thread, copies any read-address reply into the address boxes and hands
 * the data to currentPage. Outgoing frames go through SendToDevice to every open channel. The
 * address boxes feed App's two addresses via tbAddress_TextChanged.
 */
using CommandHelper;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using TestToolMain.Helper;
using TestToolMain.SuperSocket.Server;
using LogLevelEnum = TestToolMain.LogEntity.LogLevelEnum;

namespace TestToolMain
{
    /// <summary>
    /// 主窗体：打开串口/TCP客户端/TCP服务端，左侧菜单载入设备页面，把收到的数据交给当前页面
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These keys are used only to read the dictionary returned by HandleReadAddressResponse.
        /// </summary>
        const string TARGET_ADDRESS_KEY = "TargetAddress";
        const string LOCAL_ADDRESS_KEY = "LocalAddress";

        /// <summary>
        /// Builds the generic read-address and write-address frames, independent of which device
        /// page is shown.
        /// </summary>
        readonly BaseCmd baseCmd = new BaseCmd();
        readonly ObservableCollection<MyAppSession> sessions = new ObservableCollection<MyAppSession>();
        /// <summary>
        /// Kept apart from App.TcpHelper, which is set only while connected, so that a client still
        /// connecting can be disconnected.
        /// </summary>
        TcpHelper tcpHelper;
        /// <summary>
        /// The page that receives incoming data. It is null until a menu item loads one, and
        /// becomes null again after that page's separate window closes.
        /// </summary>
        BasePage currentPage;

        public MainWindow()
        {
            InitializeComponent();
            lbSystemLog.ItemsSource = App.SystemLogs;
            lbSerialPortLog.ItemsSource = App.SerialPortLogs;
            lbSessions.ItemsSource = sessions;
            cbPort.ItemsSource = SerialPort.GetPortNames();
            cbPort.SelectedIndex = 0;
            tbLocalAddress.Text = App.DeviceLocalAddress.ToString();
            tbTargetAddress.Text = App.DeviceTargetAddress.ToString();
            // Menu.xml is read here, so a missing or unreadable file stops the window from being
            // created.
            leftMenu.ItemsSource = LoadMenu();
        }

        /// <summary>
        /// 读取程序目录下的菜单文件
        /// </summary>
        static ObservableCollection<MenuNode> LoadMenu()
        {
            using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menu.xml")))
            {
                return (ObservableCollection<MenuNode>)new XmlSerializer(typeof(ObservableCollection<MenuNode>)).Deserialize(stream);
            }
        }

        private void leftMenu_MenuClick(MenuNode node)
        {
            if (node == null || string.IsNullOrEmpty(node.FormDll))
                return;
            // Relative paths are resolved against the program directory, not the current working
            // directory.
            var dll = Path.IsPathRooted(node.FormDll) ? node.FormDll : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, node.FormDll);
            BasePage page;
            try
            {
                // CreateInstance returns null when the type name is not found, which is handled
                // below. A type that is not a BasePage throws on the cast and is caught.
                page = (BasePage)Assembly.LoadFrom(dll).CreateInstance(node.FormName);
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside a page constructor arrive wrapped, so the inner message
                // is logged when there is one.
                App.AddSystemLog(LogLevelEnum.Error, "载入页面失败:" + (ex.InnerException ?? ex).Message);
                return;
            }
            if (page == null)
            {
                App.AddSystemLog(LogLevelEnum.Error, "未找到页面:" + node.FormName);
                return;
            }
            // The previous page is told it is hidden before the new page starts receiving data.
            currentPage?.OnPageHide();
            currentPage = page;
            if (node.Visible == 1)
            {
                var window = new Window() { Title = node.MenuName, Owner = this, Content = new Frame() { Content = page, NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden } };
                // Clears currentPage only if this page is still the current one. If another menu
                // item has replaced it in the meantime, closing this window must not detach the
                // newer page.
                window.Closed += (s, e) =>
                {
                    if (currentPage != page)
                        return;
                    page.OnPageHide();
                    currentPage = null;
                };
                window.Show();
            }
            else
            {
                // frmMain_Navigated then drops the old page from the navigation history.
                frmMain.Content = page;
            }
            // Called after the page has been placed in its window or frame.
            page.OnPageShow();
        }

        /// <summary>
        /// 收到数据：记录通讯日志，在界面线程交给当前页面；读地址的应答写入地址栏
        /// </summary>
        void OnDataReceive(string source, byte[] data, Action<BasePage> toPage)
        {
            // The bytes are logged on the receiving thread; everything that touches controls or
            // the page is queued to the UI thread below.
            App.AddSerialPortLog(LogLevelEnum.Info, source + " 接收:" + BaseCmd.ByteToHexString(data));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Any frame of 14 bytes or more is tried as a read-address reply, and shorter
                    // frames skip the attempt. Setting the boxes fires tbAddress_TextChanged,
                    // which updates App's addresses.
                    var address = data.Length >= 14 ? baseCmd.HandleReadAddressResponse(data, TARGET_ADDRESS_KEY, LOCAL_ADDRESS_KEY) : null;
                    if (address != null)
                    {
                        tbLocalAddress.Text = address[LOCAL_ADDRESS_KEY].ToString();
                        tbTargetAddress.Text = address[TARGET_ADDRESS_KEY].ToString();
                    }
                    // The page still receives the data even when it was an address reply.
                    if (currentPage != null)
                        toPage(currentPage);
                }
                catch (Exception ex)
                {
                    // Exceptions from a page's handler are logged here instead of escaping to the
                    // dispatcher.
                    App.AddSystemLog(LogLevelEnum.OtherException, "处理数据出错:" + ex.Message);
                }
            }));
        }

        void LogSended(string source, byte[] data)
        {
            App.AddSerialPortLog(LogLevelEnum.Info, source + " 发送:" + BaseCmd.ByteToHexString(data));
        }

        #region 串口
        private void cbPort_DropDownOpened(object sender, EventArgs e)
        {
            // The port list is refreshed each time the drop-down opens, so ports plugged in later
            // appear.
            cbPort.ItemsSource = SerialPort.GetPortNames();
        }

        private void btnSerialPort_Click(object sender, RoutedEventArgs e)
        {
            if (App.SerialPortHelper != null)
            {
                App.SerialPortHelper.DestoryHelper();
                App.SerialPortHelper = null;
                btnSerialPort.Content = "打开串口";
                App.AddSystemLog(LogLevelEnum.Info, "串口已关闭");
                return;
            }
            try
            {
                // The baud rate comes from the selected ComboBoxItem's text. A parse failure or an
                // open failure ends in the catch below, leaving App.SerialPortHelper null.
                var port = new SerialPort(cbPort.Text, int.Parse(((ComboBoxItem)cbBaudRate.SelectedItem).Content.ToString()));
                port.Open();
                var helper = new SerialPortHelper(port) { Name = port.PortName };
                // The closure passes the same bytes both to the log and to the page.
                helper.DataReceive += (s, data) => OnDataReceive(s.Name, data, page => page.OnSerialPortDataReceive(data));
                helper.DataSended += (s, data) => LogSended(s.Name, data);
                helper.SerialPortError += ex => App.AddSystemLog(LogLevelEnum.OtherException, "串口:" + ex.Message);
                App.SerialPortHelper = helper;
            }
            catch (Exception ex)
            {
                App.AddSystemLog(LogLevelEnum.Error, "打开串口失败:" + ex.Message);
                return;
            }
            btnSerialPort.Content = "关闭串口";
            App.AddSystemLog(LogLevelEnum.Info, "串口已打开:" + cbPort.Text);
        }
        #endregion

        #region TCP客户端
        private void btnTcpClient_Click(object sender, RoutedEventArgs e)
        {
            if (tcpHelper != null)
            {
                tcpHelper.DestoryHelper();
                tcpHelper = null;
                App.TcpHelper = null;
                btnTcpClient.Content = "连接";
                return;
            }
            // A bad port number returns here, leaving tcpHelper null.
            if (!int.TryParse(tbPort.Text, out int port))
            {
                App.AddSystemLog(LogLevelEnum.Error, "TCP端口不正确");
                return;
            }
            var helper = new TcpHelper(tbIp.Text, port) { Name = tbIp.Text + ":" + port };
            // Handlers are attached before StartConnect, so no early status or data event is
            // missed.
            helper.TcpStatusChange += TcpStatusChange;
            helper.DataReceive += (s, data) => OnDataReceive(s.Name, data, page => page.OnTcpClientDataReceive(data));
            helper.SendDone += result =>
            {
                if (result.IsSuccess)
                    LogSended(result.Sender.Name, result.SendCmd);
                else
                    App.AddSerialPortLog(LogLevelEnum.Fail, result.Sender.Name + " 发送失败:" + result.Reason);
            };
            tcpHelper = helper;
            btnTcpClient.Content = "断开";
            helper.StartConnect();
        }

        /// <summary>
        /// 连接成功时 App.TcpHelper 为该连接，连接失败或断开时为null（断开后需重新连接）
        /// </summary>
        void TcpStatusChange(TcpHelper sender, TcpHelper.TCPStatusEnum status)
        {
            // CONECTTING leaves App.TcpHelper as it was. Any other status except CONECTED clears
            // it, so SendToDevice stops using the client.
            if (status == TcpHelper.TCPStatusEnum.CONECTED)
                App.TcpHelper = sender;
            else if (status != TcpHelper.TCPStatusEnum.CONECTTING)
                App.TcpHelper = null;
            // Status events may arrive off the UI thread, so the text is set through the
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(() => tbTcpStatus.Text = status.ToString()));
        }
        #endregion

        #region TCP服务端
        private void btnTcpServer_Click(object sender, RoutedEventArgs e)
        {
            if (App.TcpServer != null)
            {
                var running = App.TcpServer;
                // Cleared before Stop, so App.TcpServerSendData and IsTcpServerHasSession see no
                // server while it shuts down.
                App.TcpServer = null;
                running.Stop();
                btnTcpServer.Content = "启动服务";
                App.AddSystemLog(LogLevelEnum.Info, "TCP服务已停止");
                return;
            }
            var server = new TcpServer();
            // Session list changes are marshalled to the UI thread because sessions is bound to
            // lbSessions.
            server.NewSessionConnected += session => Dispatcher.BeginInvoke(new Action(() => sessions.Add(session)));
            server.SessionClosed += (session, reason) => Dispatcher.BeginInvoke(new Action(() =>
            {
                sessions.Remove(session);
                // A closed session is also removed from the send selection.
                App.SelectedTcpSession.TryRemove(session.SessionID, out _);
            }));
            server.NewRequestReceived += (session, request) => OnDataReceive(session.MySessionName, request.body, page => page.OnTcpServerDataReceive(session.RemoteEndPoint, request.body));
            server.DateSended += (session, isSuccess, data) =>
            {
                if (isSuccess)
                    LogSended(session.MySessionName, data);
                else
                    App.AddSerialPortLog(LogLevelEnum.Fail, session.MySessionName + " 发送失败");
            };
            // The checks short-circuit in order: a bad port number skips Setup, and a failed Setup
            // skips Start. On any failure the server is not stored.
            if (!int.TryParse(tbServerPort.Text, out int port) || !server.Setup(port) || !server.Start())
            {
                App.AddSystemLog(LogLevelEnum.Error, "TCP服务启动失败，端口:" + tbServerPort.Text);
                return;
            }
            App.TcpServer = server;
            btnTcpServer.Content = "停止服务";
            App.AddSystemLog(LogLevelEnum.Info, "TCP服务已启动，端口:" + port);
        }

        private void Session_CheckChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var session = (MyAppSession)checkBox.Tag;
            // Only sessions still in the list can be selected, so a checkbox event for an already
            // closed session does not add it back.
            if (checkBox.IsChecked == true && sessions.Contains(session))
                App.SelectedTcpSession[session.SessionID] = session;
            else
                App.SelectedTcpSession.TryRemove(session.SessionID, out _);
        }
        #endregion

        #region 设备地址
        private void tbAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that is not a valid unsigned number leaves the previous address unchanged.
            if (uint.TryParse(tbLocalAddress.Text, out uint localAddress))
                App.DeviceLocalAddress = localAddress;
            if (uint.TryParse(tbTargetAddress.Text, out uint targetAddress))
                App.DeviceTargetAddress = targetAddress;
        }

        private void btnReadAddress_Click(object sender, RoutedEventArgs e)
        {
            // The product code comes from the current page, or is 0xFF when no page is loaded.
            SendToDevice(baseCmd.GetReadAddressCmd(currentPage?.GetProductCode() ?? (byte)0xFF));
        }

        private void btnWriteAddress_Click(object sender, RoutedEventArgs e)
        {
            SendToDevice(baseCmd.GetWriteAddressCmd(App.DeviceTargetAddress, App.DeviceLocalAddress, currentPage?.GetProductCode() ?? (byte)0xFF));
        }

        /// <summary>
        /// 发往所有已打开的通讯方式
        /// </summary>
        void SendToDevice(byte[] data)
        {
            // Every open channel gets the same bytes, and closed channels are skipped through the
            // null checks.
            App.SerialPortHelper?.SendData(data);
            App.TcpHelper?.SendDataSync(data);
            App.TcpServerSendData(data);
        }
        #endregion

        /// <summary>
        /// 不保留导航记录，换页后旧页面不再留在Frame中
        /// </summary>
        private void frmMain_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Removes every back entry after each navigation.
            while (frmMain.CanGoBack)
                frmMain.RemoveBackEntry();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            currentPage?.OnPageHide();
            App.SerialPortHelper?.DestoryHelper();
            // Uses the field rather than App.TcpHelper, so a client that is still connecting is
            // also destroyed.
            tcpHelper?.DestoryHelper();
            App.TcpServer?.Stop();
        }
    }
}
