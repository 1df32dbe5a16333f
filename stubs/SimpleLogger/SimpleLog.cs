// Stand-in for the SimpleLogger logging library the add-in names: only the members the add-in
// calls (SimpleLog.Log overloads, Info, Warning, Error, Severity; LogWatch.Log). Each call writes
// one line - time, severity, message and, for LogWatch, the elapsed time - to a log file.
using System;
using System.Diagnostics;
using System.IO;

namespace SimpleLogger
{
    public static class SimpleLog
    {
        public enum Severity { Info, Warning, Error, Exception }

        private static readonly object sync = new object();

        /// <summary>The log file: SIMPLELOG_FILE if set, else &lt;temp&gt;/&lt;program&gt;.log.</summary>
        public static string FileName { get; set; } = Environment.GetEnvironmentVariable("SIMPLELOG_FILE")
            ?? Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");

        public static void Log(string message, Severity severity = Severity.Info, bool useBackgroundTask = true,
            int framesToSkip = 0, double? elapsed = null)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {severity,-9} {message}"
                + (elapsed.HasValue ? $" ({elapsed.Value:0.000} s)" : "");
            lock (sync)
            {
                try { File.AppendAllText(FileName, line + Environment.NewLine); }
                catch (IOException) { }
            }
        }

        public static void Log(Exception ex, bool useBackgroundTask = true, int framesToSkip = 0)
        {
            Log(ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace, Severity.Exception, useBackgroundTask, framesToSkip + 1);
        }

        public static void Info(string message, bool useBackgroundTask = true) => Log(message, Severity.Info, useBackgroundTask);

        public static void Warning(string message, bool useBackgroundTask = true) => Log(message, Severity.Warning, useBackgroundTask);

        public static void Error(string message, bool useBackgroundTask = true) => Log(message, Severity.Error, useBackgroundTask);
    }

    /// <summary>Measures the time from its creation and logs it with each message.</summary>
    public class LogWatch
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public void Log(string message)
        {
            SimpleLog.Log(message, SimpleLog.Severity.Info, true, 1, watch.Elapsed.TotalSeconds);
        }
    }
}
