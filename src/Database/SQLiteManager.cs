using Microsoft.Data.Sqlite;
using RecordServer.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace RecordServer.Database
{
    /// <summary>
    /// Creates and upgrades the database file named by SQLiteConfig, and runs the handlers' SQL on
    /// it. The schema version is kept in PRAGMA user_version.
    /// </summary>
    public class SQLiteManager
    {
        private const String CREATE_TABLES =
            "CREATE TABLE IF NOT EXISTS audio_info(id INTEGER PRIMARY KEY AUTOINCREMENT, audio_id TEXT, owner TEXT, dir TEXT, size TEXT, path TEXT, create_time TEXT);" +
            "CREATE TABLE IF NOT EXISTS log_info(id INTEGER PRIMARY KEY AUTOINCREMENT, action TEXT, remark TEXT, create_time TEXT);";

        public void OnCreate()
        {
            Directory.CreateDirectory(ConfigUtils.GetAppConfig(ConfigUtils.DB_PATH));
            OnUpgrade();
            ConfigUtils.SetAppConfig(ConfigUtils.DB_INITED, "true");
            ConfigUtils.SetAppConfig(ConfigUtils.CREATE_TIME, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public int GetDbVersion()
        {
            return Query("PRAGMA user_version", r => r.GetInt32(0))[0];
        }

        /// <summary>
        /// Creates the tables that are missing and records DB_VER as the schema version.
        /// </summary>
        public void OnUpgrade()
        {
            // PRAGMA takes no parameter; DB_VER is an int, so the text is a number.
            ExecuteNonQuery(CREATE_TABLES + "PRAGMA user_version = " + SQLiteConfig.DB_VER + ";");
        }

        /// <summary>
        /// Runs sql with args bound to @p0, @p1 and so on; a null arg is stored as NULL.
        /// </summary>
        public static int ExecuteNonQuery(String sql, params object[] args)
        {
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = CreateCommand(conn, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static List<T> Query<T>(String sql, Func<IDataRecord, T> read, params object[] args)
        {
            List<T> rows = new List<T>();
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = CreateCommand(conn, sql, args))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(read(reader));
                }
            }
            return rows;
        }

        private static SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + SQLiteConfig.DB_FILE);
            conn.Open();
            return conn;
        }

        private static SqliteCommand CreateCommand(SqliteConnection conn, String sql, object[] args)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
