/*
 * Writes timed and free-text lines to a log file under the per-user folder, but only while a flag
 * file exists there. Measure starts a stopwatch inside a disposable scope, and disposing that
 * scope passes the elapsed time to Log once it reaches the threshold. The flag is checked on every
 * call, so creating or deleting the flag file switches tracing on or off without a restart. Errors
 * while checking the flag or writing the log are swallowed, not thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Opt-in timing log. It is active only while the flag file exists in the per-user Jalvavia
    /// folder.
    /// </summary>
    internal static class PerformanceTrace
    {
        private const string FlagFileName = "PicassoPerf.enabled";
        private const string LogFileName = "Picasso.perf.log";

        public static bool IsEnabled()
        {
            try
            {
                return File.Exists(GetFlagPath());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Callers wrap the timed work in a using block. When tracing is off they get the shared
        /// empty scope, so nothing is timed and no new object is created.
        /// </summary>
        public static IDisposable Measure(string scope, string operation, int thresholdMs = 0)
        {
            if (!IsEnabled())
            {
                return NoopDisposable.Instance;
            }

            return new PerfScope(scope, operation, thresholdMs);
        }

        public static void Log(string scope, string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            try
            {
                // Creating the Logs folder on every write is harmless, because CreateDirectory
                // does nothing when the folder already exists.
                var logDirectory = GetLogDirectory();
                Directory.CreateDirectory(logDirectory);
                var path = Path.Combine(logDirectory, LogFileName);
                // Each line holds the local time to the millisecond, the scope in brackets, then
                // the message. For example, scope "Table" and message "Build -> 120 ms" give
                // "[<time>] [Table] Build -> 120 ms".
                var line = string.Format(
                    CultureInfo.InvariantCulture,
                    "[{0}] [{1}] {2}{3}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    scope,
                    message,
                    Environment.NewLine);
                File.AppendAllText(path, line, Encoding.UTF8);
            }
            catch
            {
            }
        }

        private static string GetFlagPath()
        {
            return Path.Combine(GetStorageDirectory(), FlagFileName);
        }

        private static string GetLogDirectory()
        {
            return Path.Combine(GetStorageDirectory(), "Logs");
        }

        /// <summary>
        /// This builds the same path as JalvaviaRuntimeServices.StorageFolderPath but never creates
        /// the folder or migrates files.
        /// </summary>
        private static string GetStorageDirectory()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Jalvavia");
        }

        private sealed class PerfScope : IDisposable
        {
            private readonly string _scope;
            private readonly string _operation;
            private readonly int _thresholdMs;
            private readonly Stopwatch _stopwatch;

            public PerfScope(string scope, string operation, int thresholdMs)
            {
                _scope = scope;
                _operation = operation;
                // A negative threshold becomes 0, which logs every scope.
                _thresholdMs = Math.Max(0, thresholdMs);
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                _stopwatch.Stop();
                // With a threshold of 50, a 49 ms run writes nothing and a 50 ms run writes
                // "<operation> -> 50 ms". Log checks the flag again, so if the flag file is
                // deleted during the timed work, nothing is written.
                if (_stopwatch.ElapsedMilliseconds < _thresholdMs)
                {
                    return;
                }

                Log(_scope, _operation + " -> " + _stopwatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) + " ms");
            }
        }

        private sealed class NoopDisposable : IDisposable
        {
            public static readonly NoopDisposable Instance = new NoopDisposable();

            public void Dispose()
            {
            }
        }
    }
}
