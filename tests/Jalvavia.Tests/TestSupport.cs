using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Jalvavia.Tests
{
    /// <summary>
    /// Points HOME and the XDG folders at a new temporary folder, so the per-user Jalvavia folder
    /// and the updates folder of a test start empty.
    /// </summary>
    internal sealed class TempHome : IDisposable
    {
        private static readonly string[] Variables = { "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME" };
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

        public TempHome()
        {
            Folder = Path.Combine(Path.GetTempPath(), "jalvavia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (string name in Variables)
            {
                _saved[name] = Environment.GetEnvironmentVariable(name);
            }

            Environment.SetEnvironmentVariable("HOME", Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, ".local", "share"));
        }

        public string Folder { get; }

        public string StorageFolder => Path.Combine(Folder, ".config", "Jalvavia");

        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, Encoding.UTF8);
            return path;
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> pair in _saved)
            {
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }

            try
            {
                Directory.Delete(Folder, true);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Answers the dialogs that a job opens, in order: each step gets the next newly opened form.
    /// A timer on the test's thread runs inside the dialog's own message loop.
    /// </summary>
    internal sealed class DialogDriver : IDisposable
    {
        private readonly List<Action<Form>> _steps;
        private readonly HashSet<Form> _seen;
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
        private DateTime? _retryUntil;

        public DialogDriver(params Action<Form>[] steps)
        {
            _steps = new List<Action<Form>>(steps);
            _seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            _timer.Tick += delegate { Step(); };
            _timer.Start();
        }

        public List<string> Titles { get; } = new List<string>();

        /// <summary>The messages of the message boxes answered (Mono draws them from this field).</summary>
        public List<string> Messages { get; } = new List<string>();

        public int Remaining => _steps.Count;

        public static Action<Form> Press(params string[] texts) => form => FindButton(form, texts).PerformClick();

        public static Button FindButton(Control parent, params string[] texts) =>
            All(parent).OfType<Button>().FirstOrDefault(b => texts.Contains(b.Text.Replace("&", string.Empty)))
            ?? throw new InvalidOperationException("No button " + string.Join("/", texts) + " yet.");

        public static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private void Step()
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => !_seen.Contains(f) && f.Visible && f.IsHandleCreated);
            if (form == null)
            {
                return;
            }

            if (_steps.Count == 0)
            {
                // A dialog no step expects is recorded and closed, so that the test's assertions on
                // Titles and Messages fail instead of waiting.
                _seen.Add(form);
                form.BeginInvoke((Action)(() =>
                {
                    Record(form);
                    form.Close();
                }));
                return;
            }

            Action<Form> step = _steps[0];
            _steps.RemoveAt(0);
            _seen.Add(form);

            // Run from the message queue, not inside the tick, so that a dialog the step opens
            // leaves the timer free to answer it. A form not ready yet is tried again.
            form.BeginInvoke((Action)(() =>
            {
                int titles = Titles.Count;
                int messages = Messages.Count;
                Record(form);

                try
                {
                    step(form);
                    _retryUntil = null;
                }
                catch (InvalidOperationException) when (DateTime.UtcNow > (_retryUntil ?? DateTime.MaxValue))
                {
                    // A step that cannot be done in 30 seconds closes its form, failing the test.
                    form.Close();
                }
                catch (InvalidOperationException)
                {
                    _retryUntil = _retryUntil ?? DateTime.UtcNow.AddSeconds(30);
                    Titles.RemoveRange(titles, Titles.Count - titles);
                    Messages.RemoveRange(messages, Messages.Count - messages);
                    _steps.Insert(0, step);
                    _seen.Remove(form);
                }
            }));
        }

        private void Record(Form form)
        {
            object message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
            Titles.Add(form.Text);
            if (message != null)
            {
                Messages.Add((string)message);
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}

namespace Jalvavia.Tests
{
    /// <summary>
    /// The licence and update servers' stand-in (build/JalvaviaServer.exe) on a free local port,
    /// serving the files of its updates folder. Its log of requests is kept.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        private readonly System.Diagnostics.Process _process;
        private readonly List<string> _log = new List<string>();

        public StandInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            UpdatesFolder = Path.Combine(Path.GetTempPath(), "jalvavia-updates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(UpdatesFolder);

            _process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName,
                Arguments = "\"" + Path.Combine(BuildFolder, "JalvaviaServer.exe") + "\" --port " + Port + " --updates \"" + UpdatesFolder + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _process.OutputDataReceived += (sender, e) => { lock (_log) { if (e.Data != null) { _log.Add(e.Data); } } };
            _process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !Log.Any(line => line.StartsWith("Listening")); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>build/ at the repository's root, where the solution puts every program.</summary>
        public static string BuildFolder
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "Jalvavia.sln")))
                {
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                }

                return Path.Combine(folder, "build");
            }
        }

        public int Port { get; }

        public string UpdatesFolder { get; }

        public string Url => "http://127.0.0.1:" + Port;

        public string[] Log
        {
            get { lock (_log) { return _log.ToArray(); } }
        }

        /// <summary>settings.json in the storage folder, pointing both clients at this server.</summary>
        public void WriteSettings(TempHome home)
        {
            Directory.CreateDirectory(home.StorageFolder);
            File.WriteAllText(
                Path.Combine(home.StorageFolder, "settings.json"),
                "{\"LicensingApiBaseUrl\":\"" + Url + "\",\"UpdatesManifestUrl\":\"" + Url + "/updates/jalvavia.json\"}");
        }

        public void Dispose()
        {
            try
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
            catch
            {
            }
        }
    }
}
