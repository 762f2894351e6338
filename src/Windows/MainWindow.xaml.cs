/*
 * The main shell window. On load it shows the system version, reads the record-server config and,
 * from its first entry, initializes a named-pipe manager and starts a socket server. Changing tabs
 * builds a new page for the selected tab and navigates the workspace frame to it. The language
 * toggle reloads strings and navigates to the current page again. StartServer and StopServer share
 * the ConnectionManager singleton and the _socketServer field, and OnClosed stops the server when
 * the window closes.
 */
using MahApps.Metro.Controls;
using RecordServer.Config;
using RecordServer.Lang;
using RecordServer.NamedPipes.CommPipe;
using RecordServer.NamedPipes.InterProcessComm;
using RecordServer.Pages;
using RecordServer.SocketServer;
using RecordServer.SocketServer.Basic;
using RecordServer.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace RecordServer
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Used as both the receive and the send buffer size for SocketServer.
        /// </summary>
        private const int BUFF_SIZE = 8192;
        /// <summary>
        /// 100 * 1024 = 102400 bytes, passed as the message size limit.
        /// </summary>
        private const int MAX_MSG_SIZE = 100 * 1024;
        private const int MAX_CONN = 20000;

        public bool IsRunning { get; private set; }

        public string Host { get; private set; }
        public int Port { get; private set; }
        public string AuthName { get; private set; }
        public string AuthPwd { get; private set; }

        private Page _currentPage = null;
        private SocketServer<FRSMessage> _socketServer = null;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void OnLangChange(object sender, MouseButtonEventArgs e)
        {
            Image image = (Image)sender;
            // The image's tag names the active language. A click flips between zh-Hans and en-US
            // and shows the image for the new language. Any other tag skips the switch and is
            // applied again unchanged.
            string tag = (String)image.Tag;
            switch (tag)
            {
                case "zh-Hans":
                    ImgLang.Source = new BitmapImage(new Uri("pack://application:,,,/Views/Images/btn_US.png", UriKind.Absolute));
                    tag = "en-US";
                    ImgLang.Tag = tag;
                    break;
                case "en-US":
                    ImgLang.Source = new BitmapImage(new Uri("pack://application:,,,/Views/Images/btn_CN.png", UriKind.Absolute));
                    tag = "zh-Hans";
                    ImgLang.Tag = tag;
                    break;
            }

            LangUtils.Language = tag;
            LangUtils.LoadLanguage(tag);
            if (_currentPage != null)
            {
                // Navigates again to the same page instance so it is shown after the new strings
                // are loaded.
                this.workSpace.NavigationService.Navigate(_currentPage);
            }
        }

        private void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = (TabControl)sender;
            TabItem tabItem = (TabItem)tabControl.SelectedItem;
            // SelectionChanged can fire with no tab selected, so a null item is skipped.
            if (tabItem != null)
            {
                string tag = (string)tabItem.Tag;
                switch (tag)
                {
                    case "FL":
                        // Each selection builds a new page, so page state is not kept across tab
                        // switches.
                        _currentPage = new FileList(this);
                        break;
                    case "LOG":
                        _currentPage = new Pages.Log(this);
                        break;
                    default:
                        // Any tag other than "FL" or "LOG", including null, opens Home.
                        _currentPage = new Home(this);
                        break;
                }
                this.workSpace.NavigationService.Navigate(_currentPage);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.sysVerLbl.Content = ConfigUtils.GetAppConfig(ConfigUtils.SYS_VER);

            RecordServerConfigList recordServerConfigList = RecordServerConfigList.Read(RecordServerConfig.CONFIG_FILE);
            // With no config entries, neither the pipe manager nor the socket server starts, and
            // IsRunning stays false.
            if (recordServerConfigList.Count > 0)
            {
                RecordServerConfig recordServerConfig = recordServerConfigList[0];
                IChannelManager pipeManager = new PipeManager(recordServerConfig.PipeName);
                pipeManager.Initialize();

                StartServer(recordServerConfig.ServerAddress, recordServerConfig.Port, recordServerConfig.AuthName, recordServerConfig.AuthPwd);
            }

            // Any language other than zh-Hans is shown as en-US.
            if (LangUtils.Language == "zh-Hans")
            {
                ImgLang.Source = new BitmapImage(new Uri("pack://application:,,,/Views/Images/btn_CN.png", UriKind.Absolute));
                ImgLang.Tag = "zh-Hans";
            }
            else
            {
                ImgLang.Source = new BitmapImage(new Uri("pack://application:,,,/Views/Images/btn_US.png", UriKind.Absolute));
                ImgLang.Tag = "en-US";
            }
        }

        public void StartServer(String srvAddr, int port, String authName, String authPwd)
        {
            this.Host = srvAddr;
            this.Port = port;
            this.AuthName = authName;
            this.AuthPwd = authPwd;

            ConnectionManager connectionManager = ConnectionManager.GetInstance();
            // The singleton's Host is set before the server is built with that manager.
            connectionManager.Host = srvAddr;
            _socketServer = new SocketServer<FRSMessage>(connectionManager, srvAddr, port, BUFF_SIZE, BUFF_SIZE, MAX_MSG_SIZE, MAX_CONN);
            _socketServer.Start();
            // IsRunning is set only after Start returns.
            IsRunning = true;
        }

        public void StopServer()
        {
            // Connections are torn down first. A null _socketServer, as when no config entry
            // existed, skips the stop step.
            ConnectionManager.GetInstance().Teardown();
            if (_socketServer != null)
            {
                _socketServer.Stop();
                _socketServer = null;
            }
            IsRunning = false;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            StopServer();
        }
    }
}
