// Stand-in for the outside library BFLogFactory (not served by any registry): a logger that
// appends one timestamped line a call to <program folder>/Logs/<name>.log.
using System;
using System.IO;

namespace BFLogFactory
{
    public class LogWriter
    {
        private static readonly object Lock = new object();
        private readonly string _path;

        public LogWriter(string name)
        {
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", name + ".log");
        }

        public void Info(string text, object[] args)
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.AppendAllText(_path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " INFO " + string.Format(text, args) + Environment.NewLine);
            }
        }
    }
}
