/*
 * A list row for one recorded audio file. It shows the size, owner, ID, direction and time from
 * the AudioInfo given at construction, and tracks its checkbox state. A click copies the recording
 * to a location the user picks and logs the download. Hover handlers turn the download border
 * green and then gray again.
 */
using RecordServer.DataAPI;
using RecordServer.Lang;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;
using System.Windows.Shapes;

namespace RecordServer.Views.Custom
{
    /// <summary>
    /// AudioInfoItem.xaml 的交互逻辑
    /// </summary>
    public partial class AudioInfoItem : UserControl
    {
        public AudioInfo AudioInfo { get; private set; }
        /// <summary>
        /// Mirrors the checkbox: Check and UnCheck keep it in step with user clicks, and the
        /// CheckState setter also pushes its value to the box.
        /// </summary>
        private Boolean _check = false;

        public AudioInfoItem(AudioInfo audioInfo)
        {
            AudioInfo = audioInfo;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AudioInfo != null)
            {
                this.sizeTBox.Text = AudioInfo.Size;
                this.ownerTbox.Text = AudioInfo.Owner;
                this.audioIdTBox.Text = AudioInfo.AudioID;
                // Any Dir other than "out", including null, shows the inbound label.
                this.dirTBox.Text = AudioInfo.Dir == "out" ? LangUtils.GetDynamicString("FL_DIR_OUT") : LangUtils.GetDynamicString("FL_DIR_IN");
                this.timeTbox.Text = AudioInfo.CreateTime;
            }
        }

        private void Check(object sender, EventArgs e)
        {
            _check = true;
        }

        private void UnCheck(object sender, EventArgs e)
        {
            _check = false;
        }

        public Boolean CheckState
        {
            set
            {
                _check = value;
                // Setting IsChecked can raise the Check or UnCheck handlers, which write the same
                // value back to _check.
                this.chk.IsChecked = _check;
            }
            get
            {
                return _check;
            }
        }

        private void DownloadAudio(object sender, MouseButtonEventArgs e)
        {
            if (AudioInfo != null)
            {
                // When the recording is missing on disk, nothing happens and no message is shown.
                if (File.Exists(AudioInfo.Path))
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = LangUtils.GetDynamicString("FL_FILE_AUDIO")+"|*.wav";
                    if (dialog.ShowDialog() == true)
                    {
                        string fileName = dialog.FileName;
                        // The existing target is deleted first because File.Copy without the
                        // overwrite flag throws when the destination exists.
                        if (File.Exists(fileName))
                            File.Delete(fileName);
                        File.Copy(AudioInfo.Path, fileName);

                        String origin = AudioInfo.Path;
                        // Only the part after the last forward slash is logged, so "a/b.wav" logs
                        // "b.wav". With no slash, LastIndexOf returns -1 and the whole path is
                        // kept.
                        origin = origin.Substring(origin.LastIndexOf("/") + 1);
                        LogInfoHandler.AddLog(LangUtils.GetDynamicString("FL_DLOAD") + origin, null);
                    }
                }
            }
        }

        private void HideDowloadButton(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            border.BorderBrush = Brushes.Gray;
        }

        private void ShowDownloadButton(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            border.BorderBrush = Brushes.Green;
            this.Cursor = Cursors.Hand;
        }
    }
}
