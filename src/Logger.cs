/*
 * Writes timestamped entries to a daily text file beside the executing assembly, filtered by a
 * severity threshold. One shared instance, created on the first GetInstance call, holds that
 * threshold. The threshold starts at Off, so nothing is written until a caller raises it. Message
 * and exception overloads check their own level and then share the same file-writing path.
 */
using System;
using System.IO;
using System.Reflection;

namespace VLCRemote
{
    class Logger
    {
        /// <summary>
        /// A call passes when Level is at or above its severity; for example, Level Warning lets
        /// Error and Warning through but drops Debug.
        /// </summary>
        public enum LogLevel
        {
            Off = 0,
            Error = 1,
            Warning = 2,
            Debug = 3
        }

        private static Logger _instance;
        public LogLevel Level { get; set; }

        private Logger()
        {
            Level = LogLevel.Off;
        }

        public static Logger GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Logger();
            }
            return _instance;
        }

        public void Error(string message)
        {
            if (Level < LogLevel.Error) return;

            LogMessage(message);
        }

        public void Warning(string message)
        {
            if (Level < LogLevel.Warning) return;

            LogMessage(message);
        }

        public void Debug(string message)
        {
            if (Level < LogLevel.Debug) return;

            LogMessage(message);
        }

        public void Error(Exception e)
        {
            if (Level < LogLevel.Error) return;

            LogException(e);
        }

        public void Warning(Exception e)
        {
            if (Level < LogLevel.Warning) return;

            LogException(e);
        }

        public void Debug(Exception e)
        {
            if (Level < LogLevel.Debug) return;

            LogException(e);
        }

        private string GetApplicationDirectory()
        {
            // CodeBase is a URI, so it is turned into a local path before taking the directory.
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        }

        private void LogException(Exception e)
        {
            LogMessage("Exception: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace);
        }

        private void LogMessage(string message)
        {
            string filePath = GetApplicationDirectory();
            // Gives one file per calendar day, named by month, day and year.
            filePath = Path.Combine(filePath, "log_" + DateTime.Now.ToString("MM_dd_yyyy") + ".txt");
            StreamWriter writer;
            // Any I/O failure is swallowed, so logging never throws to the caller.
            try
            {
                if (File.Exists(filePath))
                {
                    writer = File.AppendText(filePath);
                }
                else
                {
                    writer = File.CreateText(filePath);
                }

                // Each entry starts with a blank line and a time of day, and is followed by a
                // 20-dash separator.
                message = Environment.NewLine + DateTime.Now.ToString("HH:mm:ss") + ": " + message;
                writer.WriteLine(message);
                writer.WriteLine(new string('-', 20));
                writer.Close();
            } 
            catch
            { }
        }
    }
}
