/*
 * At startup, prepares the SQLite database: it upgrades it when the stored version differs from
 * the configured one, or deletes any leftover file and creates a new one when the database is not
 * marked initialized. It then hooks three unhandled-exception sources and applies the saved
 * language to the thread culture and the loaded strings. All three exception handlers pass to
 * HandleException, which writes the error kind and the exception details to the log at error
 * level.
 */
using RecordServer.Database;
using RecordServer.Lang;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RecordServer
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void AppStartup(object sender, StartupEventArgs e)
        {
            SQLiteManager sqlMgr = new SQLiteManager();
            // When the database is flagged as initialized, only a version mismatch triggers an
            // upgrade, and equal versions leave it untouched.
            if (SQLiteConfig.DB_INITED)
            {
                if (SQLiteConfig.DB_VER != sqlMgr.GetDbVersion())
                {
                    sqlMgr.OnUpgrade();
                }
            }
            else
            {
                // An uninitialized database starts from nothing, so a leftover file is removed
                // before OnCreate builds it.
                if (File.Exists(SQLiteConfig.DB_FILE))
                {
                    File.Delete(SQLiteConfig.DB_FILE);
                }
                sqlMgr.OnCreate();
            }

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            string language = LangUtils.Language;
            // The formatting culture and the UI culture both take the same language name, and
            // LoadLanguage then loads the matching strings.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            LangUtils.LoadLanguage(language);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                if (args.ExceptionObject is Exception)
                {
                    // Domain-level exceptions can arrive on any thread, so logging is marshalled
                    // onto the UI dispatcher with a blocking Invoke.
                    if (this.Dispatcher != null)
                    {
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            Exception ex = (Exception)args.ExceptionObject;
                            HandleException("MainThreadError", ex);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // If marshalling or logging throws, that exception is logged directly instead.
                HandleException("MainThreadError", ex);
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            try
            {
                HandleException("ThreadError", args.Exception);
                // Marking the exception handled keeps the application running instead of letting
                // WPF shut it down.
                args.Handled = true;
            }
            catch (Exception ex)
            {
                HandleException("ThreadError", ex);
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            try
            {
                HandleException("Error", args.Exception);
                // SetObserved marks the task exception as observed, so the runtime's
                // unobserved-exception policy does not escalate it.
                args.SetObserved();
            }
            catch (Exception ex)
            {
                HandleException("Error", ex);
            }
        }

        private void HandleException(String msg, Exception ex)
        {
            // Each exception produces two error entries: the first names the category, and the
            // second puts the message, inner exception, source, target site and stack trace on
            // separate lines.
            Log.Logger.Trace("HandleException", "HandleException errorType=" + msg, Log.LogType.ERROR);
            Log.Logger.Trace("HandleException", "HandleException error=" + ex.Message + Environment.NewLine
                + "[InnerException]" + ex.InnerException + Environment.NewLine
                + "[Source]" + ex.Source + Environment.NewLine
                + "[TargetSite]" + ex.TargetSite + Environment.NewLine
                + "[StackTrace]" + ex.StackTrace, Log.LogType.ERROR);
        }
    }
}
