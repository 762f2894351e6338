/*
 * Lists the stored audio recordings with a check box per row. The user can delete the checked
 * recordings or clear them all after a confirmation. The AudioHandler created on load is used by
 * every later call, so OnLoaded must run before the buttons. Deleting removes the database records
 * first, rebuilds the list, then deletes each recording's file by its stored path and writes a log
 * entry. Clearing empties the records and removes the Audios folder tree.
 */
using RecordServer.DataAPI;
using RecordServer.Lang;
using RecordServer.Views.Custom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace RecordServer.Pages
{
    /// <summary>
    /// FileList.xaml 的交互逻辑
    /// </summary>
    public partial class FileList : Page
    {
        /// <summary>
        /// These are the rows shown now, in the same order as _audioInfos, and each row carries its
        /// AudioInfo for the id and path.
        /// </summary>
        private List<AudioInfoItem> _audioInfoItems = null;
        private List<AudioInfo> _audioInfos = null;
        private AudioHandler _audioHandler = null;
        private Window _parentWindow = null;

        public FileList(Window parent)
        {
            _parentWindow = parent;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _audioHandler = new AudioHandler();
            RefreshPage();
        }

        private void UnCheckAll(object sender, RoutedEventArgs e)
        {
            CheckAudioInfoItems(false);            
        }

        private void CheckAll(object sender, RoutedEventArgs e)
        {
            CheckAudioInfoItems(true);
        }

        private void CheckAudioInfoItems(bool isCheck)
        {
            if(_audioInfoItems != null && _audioInfoItems.Count > 0)
            {
                foreach(AudioInfoItem item in _audioInfoItems)
                {
                    item.CheckState = isCheck;
                }
            }
        }

        /// <summary>
        /// Ids and paths come from the same checked rows, so the records and files removed match.
        /// For example, with rows 1 and 3 checked, two records and two files are deleted, and the
        /// log text is the delete word, 2, and the audio word.
        /// </summary>
        private void DeleteAudio(object sender, RoutedEventArgs e)
        {
            List<int> ids = new List<int>();
            List<string> files = new List<string>();

            if (_audioInfoItems != null && _audioInfoItems.Count > 0)
            {
                foreach (AudioInfoItem item in _audioInfoItems)
                {
                    if (item.CheckState)
                    {
                        ids.Add(item.AudioInfo.Id);
                        files.Add(item.AudioInfo.Path);
                    }                    
                }
                if (ids.Count > 0)
                {
                    if (UMessageBox.Show(LangUtils.GetDynamicString("STR_WARN"), LangUtils.GetDynamicString("MSG_TIP_DEL"), true, _parentWindow) == false) return;
                    _audioHandler.DeleteAudioInfos(ids);
                    RefreshPage();

                    // delete files
                    foreach (string file in files)
                    {
                        // The paths were collected before RefreshPage rebuilt the rows, so they
                        // still name the deleted records' files.
                        File.Delete(file);
                    }

                    LogInfoHandler.AddLog(LangUtils.GetDynamicString("STR_DEL") + " " + ids.Count + " " + LangUtils.GetDynamicString("FL_FILE_AUDIO"));

                }
            }
        }

        private void ClearAudios(object sender, RoutedEventArgs e)
        {
            if (_audioInfoItems != null && _audioInfoItems.Count > 0)
            {
                if (UMessageBox.Show(LangUtils.GetDynamicString("STR_WARN"), LangUtils.GetDynamicString("MSG_TIP_CLEAR"), true, _parentWindow) == false) return;
                _audioHandler.ClearAudioInfos();
                RefreshPage();

                // Audios is a relative path, so it resolves against the process working directory.
                DeleteFiles("Audios");

                LogInfoHandler.AddLog(LangUtils.GetDynamicString("STR_CLEAR") + LangUtils.GetDynamicString("FL_FILE_AUDIO"));
            }
        }

        /// <summary>
        /// Deletes every file in path, recurses into subfolders whose names contain neither $ nor
        /// Boot, then removes path itself. Directory.Delete throws if a skipped subfolder remains.
        /// Any exception ends the walk and is ignored, leaving whatever was not yet deleted.
        /// </summary>
        private void DeleteFiles(string path)
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo di = new DirectoryInfo(path);
                FileInfo[] fis = di.GetFiles();
                try
                {
                    foreach (FileInfo fi in fis)
                    {
                        File.Delete(fi.FullName);
                    }

                    if (di.GetDirectories().Length != 0)
                    {
                        foreach (DirectoryInfo dif in di.GetDirectories())
                        {
                            if (!dif.ToString().Contains("$") && !dif.ToString().Contains("Boot"))
                            {
                                // The subfolder path is built from the parent's path text, a
                                // backslash and the subfolder name.
                                DeleteFiles(di.ToString() + "\\" + dif.ToString());
                            }
                        }
                    }

                    Directory.Delete(path);
                }
                catch { }
            }            
        }

        private void RefreshPage()
        {
            _audioInfos = _audioHandler.GetAudioInfos();
            FillAudioList();
        }
        
        private void FillAudioList()
        {
            audioList.Content = null;
            // Unchecking select-all first fires UnCheckAll on the old rows, so the new rows never
            // start under a checked header.
            if (chkAll.IsChecked.Value) chkAll.IsChecked = false;
            _audioInfoItems = null;
            if (_audioInfos == null || _audioInfos.Count == 0) return;
            audioItems = CreateList(_audioInfos);
            audioList.Content = audioItems;                        
        }

        /// <summary>
        /// Numbers rows by position starting at 1; for example, index 0 shows 1. Returns null for
        /// an empty list.
        /// </summary>
        private StackPanel CreateList(List<AudioInfo> audioInfos)
        {
            StackPanel stack = null;
            if (audioInfos != null && audioInfos.Count > 0)
            {
                Thickness margin = new Thickness(0, 3, 0, 0);
                stack = new StackPanel();
                _audioInfoItems = new List<AudioInfoItem>();
                for (int i = 0; i < audioInfos.Count; i++)
                {
                    AudioInfoItem item = new AudioInfoItem(audioInfos[i]);

                    item.idxTBox.Text = (i + 1).ToString();
                    item.Margin = margin;

                    _audioInfoItems.Add(item);
                    stack.Children.Add(item);                    
                }                
            }
            return stack;
        }
    }
}
