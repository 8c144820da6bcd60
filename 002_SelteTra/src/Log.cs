using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelteTra
{
    /// <summary>
    /// The add-in's log: messages are kept in memory and written by Flush to a text file named by
    /// the date in the folder given to Init (no folder: nothing is written).
    /// </summary>
    static class Log
    {
        private static readonly object sync = new object();
        private static readonly List<string> lines = new List<string>();
        private static string folder;

        public static void Init(string dir)
        {
            lock (sync)
            {
                folder = dir;
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// flush: write the file at once.
        /// </summary>
        public static void AddMessage(string message, bool flush)
        {
            lock (sync)
                lines.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
            if (flush)
                Flush();
        }

        public static void Flush()
        {
            lock (sync)
            {
                if (string.IsNullOrEmpty(folder) || lines.Count == 0)
                    return;
                try
                {
                    File.AppendAllLines(Path.Combine(folder, $"log-{DateTime.Today:yyyy-MM-dd}.txt"), lines, Encoding.UTF8);
                    lines.Clear();
                }
                catch (IOException)
                {
                    // The lines stay for the next Flush.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
