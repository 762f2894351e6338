/*
 * Shows the stored log entries as numbered LogItem rows, each with a check box. The user can check
 * all, delete the checked entries, or clear every entry after a confirmation. Every change goes
 * through LogInfoHandler and is followed by RefreshPage, which reloads the entries and rebuilds
 * the rows. Edits made inside a row come back through its UpdateLogEvent and are saved at once.
 */
using RecordServer.DataAPI;
using RecordServer.Views.Custom;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RecordServer.Pages
{
    /// <summary>
    /// Log.xaml 的交互逻辑
    /// </summary>
    public partial class Log : Page
    {
        /// <summary>
        /// These are the rows currently shown, in the same order as _logInfos. They are replaced
        /// each time the list is rebuilt.
        /// </summary>
        private List<LogItem> _logItems = null;
        private List<LogInfo> _logInfos = null;
        private Window _parentWindow = null;

        public Log(Window parent)
        {
            _parentWindow = parent;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshPage();
        }

        private void UnCheckAll(object sender, RoutedEventArgs e)
        {
            CheckLogItems(false);
        }

        private void CheckAll(object sender, RoutedEventArgs e)
        {
            CheckLogItems(true);
        }

        /// <summary>
        /// Collects the ids of the checked rows. Nothing happens when no row is checked or the user
        /// declines the prompt.
        /// </summary>
        private void DeleteLog(object sender, RoutedEventArgs e)
        {
            List<int> ids = new List<int>();
            if (_logItems != null && _logItems.Count > 0)
            {
                foreach (LogItem item in _logItems)
                {
                    if (item.CheckState) ids.Add(item.Log.Id);                    
                }
                if (ids == null || ids.Count == 0) return;
                if(UMessageBox.Show(Lang.LangUtils.GetDynamicString("STR_WARN"), Lang.LangUtils.GetDynamicString("MSG_TIP_DEL"), true, _parentWindow) == false) return;
                LogInfoHandler.DeleteLogs(ids);
                RefreshPage();
            }
        }

        /// <summary>
        /// Reloads all entries from LogInfoHandler and rebuilds the rows from them.
        /// </summary>
        public void RefreshPage()
        {
            _logInfos = LogInfoHandler.GetLogInfos();
            FillLog();
        }

        /// <summary>
        /// Clearing is offered only when rows exist, and it removes every entry, not just the
        /// checked ones.
        /// </summary>
        private void ClearLogs(object sender, RoutedEventArgs e)
        {
            if (_logItems != null && _logItems.Count > 0)
            {
                if (UMessageBox.Show(Lang.LangUtils.GetDynamicString("STR_WARN"), Lang.LangUtils.GetDynamicString("MSG_TIP_CLEAR"), true, _parentWindow) == false) return;
                LogInfoHandler.ClearLogs();
                RefreshPage();
            }
        }

        private void CheckLogItems(bool isCheck)
        {
            if (_logItems != null && _logItems.Count > 0)
            {
                foreach (LogItem item in _logItems)
                {
                    item.CheckState = isCheck;                    
                }
            }
        }
        
        /// <summary>
        /// Builds one LogItem per entry, numbered from 1 in list order; for example, three entries
        /// show 1, 2 and 3. Each row's update event is hooked to UpdateLog. Returns null for an
        /// empty or null list.
        /// </summary>
        private StackPanel CreateList(List<LogInfo> logs)
        {
            StackPanel stack = null;
            if (logs != null && logs.Count > 0)
            {
                Thickness margin = new Thickness(0, 3, 0, 0);
                stack = new StackPanel();
                _logItems = new List<LogItem>();
                for (int i = 0; i < logs.Count; i++)
                {
                    LogItem item = new LogItem(logs[i]);
                    item.UpdateLogEvent += UpdateLog;

                    item.idxTBox.Text = (i + 1).ToString();
                    item.Margin = margin;

                    _logItems.Add(item);
                    stack.Children.Add(item);
                   
                }                
            }
            return stack;
        }

        /// <summary>
        /// Saves the entry a row reports as changed. The list is not reloaded, because the row
        /// already shows the new value.
        /// </summary>
        private void UpdateLog(LogInfo log)
        {
            LogInfoHandler.ModifyLog(log);
        }

        private void FillLog()
        {
            logList.Content = null;
            // Unchecking the select-all box fires UnCheckAll on the old rows. This runs before the
            // empty check, so a rebuild never starts with the header checked.
            if (chkAll.IsChecked.Value) chkAll.IsChecked = false;
            _logItems = null;
            if (_logInfos == null || _logInfos.Count == 0) return;
            logItems = CreateList(_logInfos);
            logList.Content = logItems;
        }        
        
    }
}
