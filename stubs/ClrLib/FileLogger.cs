// Stand-in for the maker's ClrLib library (not served anywhere): only what the Mail plug-in calls.
using ClrLib.Logging.Intf;
using System;
using System.IO;

namespace ClrLib.Logging.Impl
{
    /// <summary>
    /// Appends time, level and text to one file; once the file has grown past maxBytes it starts
    /// anew. Every level is written.
    /// </summary>
    public class FileLogger : LoggerInterface
    {
        private static readonly object s_lock = new object();
        private readonly string m_path;
        private readonly long m_maxBytes;

        public FileLogger(string path, int maxBytes)
        {
            m_path = path;
            m_maxBytes = maxBytes;
        }

        public bool IsDebugEnabled()
        {
            return true;
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            lock (s_lock)
            {
                if (File.Exists(m_path) && new FileInfo(m_path).Length > m_maxBytes)
                {
                    File.Delete(m_path);
                }
                File.AppendAllText(m_path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}",
                    DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
