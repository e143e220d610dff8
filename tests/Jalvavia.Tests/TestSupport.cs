using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
        private readonly Queue<Action<Form>> _steps;
        private readonly HashSet<Form> _seen;
        private readonly Timer _timer = new Timer { Interval = 50 };

        public DialogDriver(params Action<Form>[] steps)
        {
            _steps = new Queue<Action<Form>>(steps);
            _seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            _timer.Tick += delegate { Step(); };
            _timer.Start();
        }

        public List<string> Titles { get; } = new List<string>();

        public int Remaining => _steps.Count;

        public static Action<Form> Press(params string[] texts) => form => FindButton(form, texts).PerformClick();

        public static Action<Form> Do(Action<Form> action) => action;

        public static Button FindButton(Control parent, params string[] texts) =>
            All(parent).OfType<Button>().First(b => texts.Contains(b.Text.Replace("&", string.Empty)));

        public static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private void Step()
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => !_seen.Contains(f) && f.Visible);
            if (form == null || _steps.Count == 0)
            {
                return;
            }

            _seen.Add(form);
            Titles.Add(form.Text);
            _steps.Dequeue()(form);
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
