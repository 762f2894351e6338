using RecordServer.Utils;
using System;
using System.Windows;

namespace RecordServer.Lang
{
    /// <summary>
    /// The language is kept under LANGUAGE in the app config. LoadLanguage puts Lang/&lt;lang&gt;.xaml
    /// in place of the last one loaded, so every DynamicResource key follows it.
    /// </summary>
    public static class LangUtils
    {
        private static ResourceDictionary _langDict = null;

        public static string Language
        {
            get { return ConfigUtils.GetAppConfig(ConfigUtils.LANGUAGE); }
            set { ConfigUtils.SetAppConfig(ConfigUtils.LANGUAGE, value); }
        }

        public static void LoadLanguage(string lang)
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://application:,,,/Lang/" + lang + ".xaml", UriKind.Absolute);
            if (_langDict != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_langDict);
            }
            Application.Current.Resources.MergedDictionaries.Add(dict);
            _langDict = dict;
        }

        public static string GetDynamicString(string key)
        {
            return _langDict[key] as string;
        }
    }
}
