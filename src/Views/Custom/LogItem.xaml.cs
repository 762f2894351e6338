/*
 * A list row for one log entry that shows its action, time and remark and tracks its checkbox.
 * When the remark box loses focus with non-empty, changed text, the row stores the text on the
 * LogInfo and raises UpdateLogEvent with the updated entry.
 */
using RecordServer.DataAPI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RecordServer.Views.Custom
{
    /// <summary>
    /// LogItem.xaml 的交互逻辑
    /// </summary>
    public partial class LogItem : UserControl
    {
        public LogInfo Log { get; private set; }
        private Boolean _check = false;
        public delegate void UpdateLogHandler(LogInfo log);
        /// <summary>
        /// Raised only from LostFocus, after Log.Remark already holds the new text.
        /// </summary>
        public event UpdateLogHandler UpdateLogEvent;

        public LogItem(LogInfo loginfo)
        {
            this.Log = loginfo;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.Log != null)
            {
                this.actTBox.Text = this.Log.Action;
                this.timeTbox.Text = this.Log.CreateTime;
                this.remarkTBox.Text = this.Log.Remark;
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
                this.chk.IsChecked = _check;
            }
            get
            {
                return _check;
            }
        }

        private void LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the remark is never saved: an empty box leaves Log.Remark unchanged and
            // raises nothing.
            if (remarkTBox.Text.Length > 0 && remarkTBox.Text != this.Log.Remark)
            {
                this.Log.Remark = remarkTBox.Text;
                UpdateLogEvent(this.Log);
            }
        }
    }
}
