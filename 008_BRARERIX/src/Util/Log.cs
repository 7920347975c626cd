using System;
using System.Diagnostics;

namespace Util
{
    /// <summary>
    /// The program's log: lines go to standard output with a time stamp.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Writes one line.
        /// </summary>
        public static void WriteLine(string text)
        {
            lock (_lock)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, text);
            }
        }

        /// <summary>
        /// Writes one line formatted with string.Format.
        /// </summary>
        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }

        /// <summary>
        /// Writes an exception with its stack trace.
        /// </summary>
        public static void WriteException(Exception ex)
        {
            WriteLine(ex.ToString());
        }

        /// <summary>
        /// Writes one line in debug builds only.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugLog(string text)
        {
            WriteLine(text);
        }
    }
}
