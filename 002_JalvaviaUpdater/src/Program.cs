/*
 * Runs a small Windows Forms updater: the command-line arguments are parsed and checked, then a
 * dialog downloads the installer, waits until no process named "Inventor" is running, runs the
 * installer and waits for it to finish. It can also reopen the program given by the inventor path.
 * Main builds the UpdaterArguments and hands it to the form, which reads it but never changes it.
 * All work starts once, from the form's first OnShown. The form closes itself when the sequence
 * ends or fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace Jalvavia.Updater;

internal static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // Adds TLS 1.2 to the protocols already enabled rather than replacing them, so the
        // download can use it.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        var arguments = UpdaterArguments.Parse(args);
        // With invalid arguments only a warning box appears, and the process exits before any
        // message loop or form exists.
        if (!arguments.IsValid)
        {
            MessageBox.Show(arguments.ValidationMessage, "Обновление Jalvavia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new UpdateRunnerForm(arguments));
    }
}

internal sealed class UpdaterArguments
{
    public string Version { get; private set; } = string.Empty;
    public string DownloadUrl { get; private set; } = string.Empty;
    public string InventorPath { get; private set; } = string.Empty;
    public bool IsValid { get; private set; }
    public string ValidationMessage { get; private set; } = "Недостаточно параметров для запуска обновления.";

    /// <summary>
    /// Reads flag/value pairs in any order, and a repeated flag keeps its last value; unknown
    /// tokens are skipped. For the args "--version 1.2 --inventor-path", the final flag has no
    /// value, so it is ignored and InventorPath stays empty.
    /// </summary>
    public static UpdaterArguments Parse(string[] args)
    {
        var result = new UpdaterArguments();
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i] ?? string.Empty;
            var hasNext = i + 1 < args.Length;
            switch (arg)
            {
                // The guard together with ++i makes the flag consume the following argument as its
                // value, so that value is never read as a flag itself.
                case "--version" when hasNext:
                    result.Version = args[++i] ?? string.Empty;
                    break;
                case "--download-url" when hasNext:
                    result.DownloadUrl = args[++i] ?? string.Empty;
                    break;
                case "--inventor-path" when hasNext:
                    result.InventorPath = args[++i] ?? string.Empty;
                    break;
            }
        }

        // Checks run in a fixed order and the first failure sets its message and returns with
        // IsValid false. InventorPath is not checked here; RunAsync tests it with File.Exists
        // before using it.
        if (string.IsNullOrWhiteSpace(result.Version))
        {
            result.ValidationMessage = "Не указана версия обновления.";
            return result;
        }
        // Version becomes part of the installer's file name, so it must be a legal file-name
        // fragment.
        if (result.Version.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            result.ValidationMessage = "Указана некорректная версия обновления.";
            return result;
        }
        if (!Uri.TryCreate(result.DownloadUrl, UriKind.Absolute, out _))
        {
            result.ValidationMessage = "Не указан корректный адрес загрузки обновления.";
            return result;
        }

        result.IsValid = true;
        result.ValidationMessage = string.Empty;
        return result;
    }
}

internal sealed class UpdateRunnerForm : Form
{
    private readonly UpdaterArguments _arguments;
    private readonly Label _statusLabel;
    private readonly ProgressBar _progressBar;
    /// <summary>
    /// Set on the first OnShown so that RunAsync is started at most once per form.
    /// </summary>
    private bool _started;

    public UpdateRunnerForm(UpdaterArguments arguments)
    {
        _arguments = arguments;
        Text = "Обновление Jalvavia";
        Width = 540;
        Height = 170;
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;

        _statusLabel = new Label
        {
            Dock = DockStyle.Top,
            Height = 54,
            Padding = new Padding(18, 18, 18, 0),
            Text = "Подготовка обновления...",
            AutoEllipsis = true
        };
        _progressBar = new ProgressBar
        {
            Dock = DockStyle.Top,
            Height = 18,
            Margin = new Padding(18),
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 25
        };

        // The label is added after the fill panel, so it takes the top strip and the panel fills
        // the remaining area under it.
        Controls.Add(new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(18, 10, 18, 18),
            Controls = { _progressBar }
        });
        Controls.Add(_statusLabel);
    }

    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (_started)
        {
            return;
        }
        _started = true;
        await RunAsync();
    }

    /// <summary>
    /// Each step updates the label before it starts. Any exception, including a failed download or
    /// a missing installer process, ends up as one error box, and the finally block closes the form
    /// on every path.
    /// </summary>
    private async Task RunAsync()
    {
        try
        {
            UpdateStatus($"Скачивание Jalvavia {_arguments.Version}...");
            var installerPath = await DownloadInstallerAsync();

            UpdateStatus("Проверка Autodesk Inventor...");
            if (IsInventorRunning())
            {
                var closeResult = MessageBox.Show(
                    this,
                    "Для установки обновления нужно закрыть Autodesk Inventor.\n\nЗакрой Inventor и нажми OK. Если хочешь прервать обновление, нажми Отмена.",
                    "Обновление Jalvavia",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Information);
                // Cancel ends the update. The downloaded installer stays on disk and is not run.
                if (closeResult != DialogResult.OK)
                {
                    Close();
                    return;
                }
                UpdateStatus("Ожидание завершения Inventor...");
                await WaitForInventorExitAsync();
            }

            UpdateStatus("Запуск установщика...");
            var installerProcess = Process.Start(new ProcessStartInfo
            {
                FileName = installerPath,
                UseShellExecute = true
            });
            if (installerProcess is null)
            {
                throw new InvalidOperationException("Не удалось запустить установщик обновления.");
            }

            UpdateStatus("Ожидание завершения установки...");
            // The blocking wait runs on a pool thread so that the UI thread keeps painting; the
            // await resumes on the UI thread before ExitCode is read.
            await Task.Run(() => installerProcess.WaitForExit());
            // A non-zero exit code shows a warning and skips both the reopen prompt and the
            // success message.
            if (installerProcess.ExitCode != 0)
            {
                MessageBox.Show(
                    this,
                    $"Установщик завершился с кодом {installerProcess.ExitCode}. Проверь результат установки вручную.",
                    "Обновление Jalvavia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                Close();
                return;
            }

            // The reopen prompt appears only when a path was given and the file exists, so an
            // empty or stale path silently skips it.
            if (!string.IsNullOrWhiteSpace(_arguments.InventorPath)
                && File.Exists(_arguments.InventorPath)
                && MessageBox.Show(
                    this,
                    "Обновление установлено. Снова открыть Autodesk Inventor?",
                    "Обновление Jalvavia",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = _arguments.InventorPath,
                    UseShellExecute = true
                });
            }

            MessageBox.Show(
                this,
                $"Обновление Jalvavia {_arguments.Version} установлено.",
                "Обновление Jalvavia",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (Exception exception)
        {
            MessageBox.Show(this, exception.Message, "Обновление Jalvavia", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            Close();
        }
    }

    /// <summary>
    /// Creates the updates folder under local application data if needed and downloads the
    /// installer to a name built from Version. For version 1.2 the file is Jalvavia-Setup-1.2.exe
    /// inside that folder.
    /// </summary>
    private async Task<string> DownloadInstallerAsync()
    {
        var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var updatesDirectory = Path.Combine(localApplicationData, "Jalvavia", "Updates");
        Directory.CreateDirectory(updatesDirectory);
        var installerPath = Path.GetFullPath(Path.Combine(updatesDirectory, $"Jalvavia-Setup-{_arguments.Version}.exe"));
        // After full-path resolution, the installer's parent directory must equal the updates
        // directory, with trailing separators trimmed and compared case-insensitively. Otherwise
        // the download is refused before any request is made.
        if (!string.Equals(
                Path.GetDirectoryName(installerPath),
                Path.GetFullPath(updatesDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Указана некорректная версия обновления.");
        }

        using var client = new WebClient();
        client.Headers.Add(HttpRequestHeader.UserAgent, "Jalvavia-Updater/0.9");
        await client.DownloadFileTaskAsync(new Uri(_arguments.DownloadUrl), installerPath);
        return installerPath;
    }

    private static bool IsInventorRunning()
    {
        return Process.GetProcessesByName("Inventor").Any();
    }

    /// <summary>
    /// Polls once per second without blocking the UI, and returns as soon as no process with that
    /// name remains.
    /// </summary>
    private static async Task WaitForInventorExitAsync()
    {
        while (IsInventorRunning())
        {
            await Task.Delay(1000);
        }
    }

    private void UpdateStatus(string text)
    {
        _statusLabel.Text = text;
        // Refresh repaints the label at once, so the new text is visible even if the UI thread
        // stays busy before the next await.
        _statusLabel.Refresh();
    }
}
