/*
 * Sets up the server control page. On load it reads the last used address and port from Track.xml,
 * shows the stored recording count and the database creation time, and fills the address list with
 * the machine's addresses. Port text is filtered twice: PortCheck screens keys, and PortChange
 * parses the result and shows the in-use tip. OnOffServer starts or stops the server held by the
 * parent window, and on start it writes the chosen address and port back to Track.xml so the next
 * load offers them again. Whether the inputs can be edited always follows the parent window's
 * running state.
 */
using RecordServer.DataAPI;
using RecordServer.Lang;
using RecordServer.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace RecordServer.Pages
{
    /// <summary>
    /// Home.xaml 的交互逻辑
    /// </summary>
    public partial class Home : Page
    {
        /// <summary>
        /// The owner window holds the server and its running state, host and port, and every
        /// handler here reads it.
        /// </summary>
        private MainWindow _parentWindow = null;
        private AudioHandler _audioHdl =  null;
        /// <summary>
        /// These are the entries read from Track.xml. Only the first is used, as _track, and one is
        /// created on the first start when the file had none.
        /// </summary>
        private TrackList _trackList = null;
        private Track _track = null;

        public Home(MainWindow parent)
        {
            _parentWindow = parent;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {            
            _trackList = TrackList.Read(Track.TRACK_FILE);
            // With no entries _track stays null, so no address is preselected from it and the port
            // comes from PortManager.
            if (_trackList != null && _trackList.Count > 0)
            {
                _track = _trackList[0];
            }
            _audioHdl = new AudioHandler();
            List<AudioInfo> audioInfos = _audioHdl.GetAudioInfos();
            audioCountLbl.Content = audioInfos == null ? 0 : audioInfos.Count;            
            timeLbl.Content = Database.SQLiteConfig.CREATE_TIME;

            // This is the index of the address to preselect. It stays 0, the first address, when
            // no saved or running host matches.
            int currentIPIdx = 0;
            List<string> ips = NetworkUtil.GetAllIP();
            // While the server runs, the page shows the live host and port and locks both inputs
            // so they cannot differ from the running server.
            if (_parentWindow.IsRunning)
            {
                portTBox.Text = _parentWindow.Port.ToString();
                portTBox.IsEnabled = false;
                ipCBox.IsEnabled = false;
                for (int i = 0; i < ips.Count; i++)
                {
                    ipCBox.Items.Add(ips[i]);
                    if (_parentWindow.Host == ips[i]) currentIPIdx = i;
                }

                onOffBtn.Content = LangUtils.GetDynamicString("HM_STOP");
                onOffBtn.Background = Brushes.Red;
            }
            else
            {                
                // The saved port is used when it is non-zero. Otherwise PortManager supplies the
                // next free one; for example, a saved 0 falls through to PortManager.
                int port = 0;
                if (_track != null && _track.Port != 0) port = _track.Port;
                if (port == 0) port = PortManager.GetNextAvailablePort();
                portTBox.Text = port.ToString();
                portTBox.IsEnabled = true;
                ipCBox.IsEnabled = true;
                for (int i = 0; i < ips.Count; i++)
                {
                    ipCBox.Items.Add(ips[i]);
                    if(_track != null && _track.LastIP == ips[i]) currentIPIdx = i;
                }
            }
            ipCBox.SelectedIndex = currentIPIdx;
        }

        #region Start / Stop

        /// <summary>
        /// Runs after each edit. If the text does not parse as a number or is over 65535, the
        /// inserted characters are cut out at the change offset and all text is selected. For
        /// example, typing 9 after 6553 gives 65539, which is over the limit and reverts to 6553.
        /// If the number is valid, it is checked against ports in use, which toggles the tip and
        /// the start button.
        /// </summary>
        private void PortChange(object sender, TextChangedEventArgs e)
        {
            // While the server runs, the box is locked and holds the live port, so edits are not
            // checked.
            if (_parentWindow.IsRunning) return;

            TextBox tbox = sender as TextBox;
            var changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);

            // Only the first change in the event is looked at.
            int offsetChange = changes[0].Offset;
            if (changes[0].AddedLength > 0 || changes[0].RemovedLength > 0)
            {
                double num = 0;
                if (!double.TryParse(tbox.Text, out num) || num > 65535)
                {
                    // 输入数据非法
                    if (changes[0].AddedLength > 0)
                    {
                        tbox.Text = tbox.Text.Remove(offsetChange, changes[0].AddedLength);
                    }

                    tbox.Select(0, tbox.Text.Length);
                }
                else
                {
                    if (NetworkUtil.PortInUse(Convert.ToInt32(num)))
                    {
                        portTipLbl.Visibility = Visibility.Visible;
                        onOffBtn.IsEnabled = false;
                    }
                    else
                    {
                        portTipLbl.Visibility = Visibility.Hidden;
                        onOffBtn.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Lets only top-row and keypad digits through, and marks every other key reaching this
        /// handler as handled. Text that arrives another way, such as a paste, is still checked by
        /// PortChange.
        /// </summary>
        private void PortCheck(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Toggles the server. Stopping logs the stop and unlocks the inputs. Starting reads the
        /// host, port, name and password from the form, starts the server, logs the start, locks
        /// the inputs and saves the host and port to Track.xml.
        /// </summary>
        private void OnOffServer(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null && _parentWindow.IsRunning)
            {
                _parentWindow.StopServer();
                LogInfoHandler.AddLog(LangUtils.GetDynamicString("MSG_SRV_STOP"));

                onOffBtn.Content = LangUtils.GetDynamicString("HM_START");
                onOffBtn.Background = Brushes.Green;

                portTBox.IsEnabled = true;
                ipCBox.IsEnabled = true;
            }
            else
            {
                // The items were added as plain strings, so the combo box text is the selected
                // address itself.
                string host = ipCBox.Text.Trim();
                int port;
                if (!int.TryParse(portTBox.Text.Trim(), out port)) return;
                String authName = authNameLbl.Text.Trim();
                string authPwd = authPwdLbl.Password.Trim();

                _parentWindow.StartServer(host, port, authName, authPwd);
                LogInfoHandler.AddLog(LangUtils.GetDynamicString("MSG_SRV_START"));

                onOffBtn.Content = LangUtils.GetDynamicString("HM_STOP");
                onOffBtn.Background = Brushes.Red;

                portTBox.IsEnabled = false;
                ipCBox.IsEnabled = false;

                // On the first start with no saved entry, a new one is added, so later loads find
                // it as entry 0.
                if (_track == null)
                {
                    _track = new Track();
                    _trackList.Add(_track);
                }
                _track.LastIP = host;
                _track.Port = port;
                _trackList.Write(Track.TRACK_FILE);
            }
        }

        #endregion
    }
}
