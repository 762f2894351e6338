/*
 * Holds key names for appSettings entries, plus two helpers. SetAppConfig opens
 * RecordServer.exe.config, adds the key or overwrites its value, and saves the file. GetAppConfig
 * reads the key through ConfigurationManager.AppSettings.
 */
using System;
using System.Configuration;

namespace RecordServer.Utils
{
    public class ConfigUtils
    {
        public const String DB_NAME = "DB_NAME";
        public const String DB_VER = "DB_VER";
        public const String DB_INITED = "DB_INITED";
        public const String DB_PATH = "DB_PATH";

        public const String SYS_VER = "SYS_VER";
        public const String CREATE_TIME = "CREATE_TIME";

        public const String LANGUAGE = "LANGUAGE";
        /// <summary>
        /// 新增、修改机器appconfig，针对ClickOnce中app.config不生效，所以测试时建议采用此方式进行修改
        /// </summary>
        public static void SetAppConfig(String key, String value)
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            // The filename is relative, so it resolves against the process's current directory.
            fileMap.ExeConfigFilename = "RecordServer.exe.config";
            var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[key].Value = value;
            config.Save();
            // Refreshing the section makes the next GetAppConfig call reload the saved file
            // instead of using cached values.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// 查询机器appconfig
        /// </summary>
        public static String GetAppConfig(String key)
        {
            // Returns null when the key is absent.
            return ConfigurationManager.AppSettings[key];
        }
    }
}
