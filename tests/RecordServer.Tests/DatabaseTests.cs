/*
 * Exercises SQLiteManager and both data handlers against the database file that the app config
 * names. xUnit builds a new class instance per test, so OnCreate runs before each test. Parallel
 * runs are disabled because every test shares that file and the clear calls empty whole tables.
 */
using RecordServer.Database;
using RecordServer.DataAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecordServer.Tests
{
    public class DatabaseTests
    {
        private readonly SQLiteManager _sqlMgr = new SQLiteManager();

        public DatabaseTests()
        {
            // Can be repeated: CREATE TABLE IF NOT EXISTS leaves existing tables and rows in
            // place, and the version is rewritten.
            _sqlMgr.OnCreate();
        }

        private static List<string> Tables()
        {
            return SQLiteManager.Query("SELECT name FROM sqlite_master WHERE type = 'table'", r => r.GetString(0));
        }

        [Fact]
        public void OnCreateMakesBothTablesAtTheConfiguredVersion()
        {
            Assert.Equal(SQLiteConfig.DB_VER, _sqlMgr.GetDbVersion());
            Assert.Contains("audio_info", Tables());
            Assert.Contains("log_info", Tables());
        }

        [Fact]
        public void OnUpgradeBringsAnOlderDatabaseToTheConfiguredVersion()
        {
            // Mimics an older database, with one table gone and the version reset to 0.
            SQLiteManager.ExecuteNonQuery("DROP TABLE log_info; PRAGMA user_version = 0;");

            _sqlMgr.OnUpgrade();

            Assert.Equal(SQLiteConfig.DB_VER, _sqlMgr.GetDbVersion());
            Assert.Contains("log_info", Tables());
        }

        [Fact]
        public void AudioHandlerAddsListsDeletesAndClears()
        {
            AudioHandler handler = new AudioHandler();
            // A fresh id keeps rows from earlier runs out of the filtered results.
            string audioId = Guid.NewGuid().ToString();
            foreach (string dir in new[] { "out", "in" })
            {
                handler.AddAudioInfo(new AudioInfo { AudioID = audioId, Owner = "alice", Dir = dir, Size = "1KB", Path = "Audios/x.wav", CreateTime = "now" });
            }

            List<AudioInfo> added = handler.GetAudioInfos().Where(a => a.AudioID == audioId).ToList();
            // Rows come back in id order, so the first insert, out, comes first.
            Assert.Equal(new[] { "out", "in" }, added.Select(a => a.Dir));
            Assert.Equal("alice", added[0].Owner);

            handler.DeleteAudioInfos(new List<int> { added[0].Id });
            Assert.Equal(new[] { "in" }, handler.GetAudioInfos().Where(a => a.AudioID == audioId).Select(a => a.Dir));

            handler.ClearAudioInfos();
            // ClearAudioInfos removes every row, not only this test's rows, so the table must end
            // up empty.
            Assert.Empty(handler.GetAudioInfos());
        }

        [Fact]
        public void LogInfoHandlerAddsModifiesDeletesAndClears()
        {
            string action = Guid.NewGuid().ToString();
            LogInfoHandler.AddLog(action);
            LogInfoHandler.AddLog(action, "second");

            List<LogInfo> added = LogInfoHandler.GetLogInfos().Where(l => l.Action == action).ToList();
            // AddLog without a remark stores NULL, which reads back as null.
            Assert.Null(added[0].Remark);
            Assert.Equal("second", added[1].Remark);

            added[0].Remark = "edited";
            LogInfoHandler.ModifyLog(added[0]);
            Assert.Equal("edited", LogInfoHandler.GetLogInfos().Single(l => l.Id == added[0].Id).Remark);

            LogInfoHandler.DeleteLogs(new List<int> { added[0].Id });
            // Only this test's second entry remains after the delete.
            Assert.Equal(new[] { added[1].Id }, LogInfoHandler.GetLogInfos().Where(l => l.Action == action).Select(l => l.Id));

            LogInfoHandler.ClearLogs();
            Assert.Empty(LogInfoHandler.GetLogInfos());
        }
    }
}
