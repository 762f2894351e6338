/*
 * Keeps the operation log in the log_info table: entries are added with a timestamp, listed in id
 * order, have their remark edited, and are deleted one by one or all at once.
 */
using RecordServer.Database;
using System;
using System.Collections.Generic;

namespace RecordServer.DataAPI
{
    public static class LogInfoHandler
    {
        public static void AddLog(String action, String remark = null)
        {
            // The time is the local clock written as text in yyyy-MM-dd HH:mm:ss, and a null
            // remark is bound as NULL.
            SQLiteManager.ExecuteNonQuery("INSERT INTO log_info(action, remark, create_time) VALUES(@p0, @p1, @p2)",
                action, remark, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public static List<LogInfo> GetLogInfos()
        {
            return SQLiteManager.Query("SELECT id, action, remark, create_time FROM log_info ORDER BY id",
                r => new LogInfo
                {
                    Id = r.GetInt32(0),
                    Action = r[1] as String,
                    Remark = r[2] as String,
                    CreateTime = r[3] as String
                });
        }

        /// <summary>
        /// Saves the entry's Remark, the one field the Log page edits.
        /// </summary>
        public static void ModifyLog(LogInfo log)
        {
            // An id with no matching row updates nothing and raises no error.
            SQLiteManager.ExecuteNonQuery("UPDATE log_info SET remark = @p0 WHERE id = @p1", log.Remark, log.Id);
        }

        public static void DeleteLogs(List<int> ids)
        {
            // One statement per id, each on its own connection.
            foreach (int id in ids)
            {
                SQLiteManager.ExecuteNonQuery("DELETE FROM log_info WHERE id = @p0", id);
            }
        }

        public static void ClearLogs()
        {
            SQLiteManager.ExecuteNonQuery("DELETE FROM log_info");
        }
    }
}
