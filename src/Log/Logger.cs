using System;
using System.IO;

namespace Lib.Log
{
    /// <summary>
    /// Appends error entries to files in a Log folder beside the application. It never throws,
    /// since it is called from catch blocks.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new();

        public static void Error(string fileName, string message, Exception ex)
        {
            try
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "Log");
                var entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [ERROR] {message}{Environment.NewLine}{ex}{Environment.NewLine}";
                lock (_lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, fileName), entry);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
