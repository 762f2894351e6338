using RecordServer.Utils;
using System;
using System.IO;

namespace RecordServer.Database
{
    /// <summary>
    /// The database settings, read from the app config on every call, so a value that
    /// SQLiteManager saves is seen at once.
    /// </summary>
    public static class SQLiteConfig
    {
        public static bool DB_INITED
        {
            get { return Boolean.Parse(ConfigUtils.GetAppConfig(ConfigUtils.DB_INITED)); }
        }

        public static int DB_VER
        {
            get { return Int32.Parse(ConfigUtils.GetAppConfig(ConfigUtils.DB_VER)); }
        }

        public static String DB_FILE
        {
            get { return Path.Combine(ConfigUtils.GetAppConfig(ConfigUtils.DB_PATH), ConfigUtils.GetAppConfig(ConfigUtils.DB_NAME)); }
        }

        public static String CREATE_TIME
        {
            get { return ConfigUtils.GetAppConfig(ConfigUtils.CREATE_TIME); }
        }
    }
}
