/*
 * Decides whether a newer release exists and whether to ask the user about it, builds the prompt
 * text and starts the external updater. CheckForUpdates compares the manifest version with this
 * assembly's version, then checks the stored prompt state so that each newer version is offered
 * once unless history is ignored. MarkVersionPrompted records an offered version, and that record
 * is what suppresses later prompts. Version strings are padded or cut to four dot-separated parts
 * before any comparison.
 */
using Jalvavia.AddIn.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Jalvavia.AddIn.Services
{
    public sealed class UpdateService
    {
        private readonly JalvaviaRuntimeServices _services;

        public UpdateService(JalvaviaRuntimeServices services)
        {
            _services = services;
        }

        /// <summary>
        /// Exceptions from the fetch or from reading the prompt state are caught into ErrorMessage
        /// instead of being thrown. A failure while reading the state leaves IsUpdateAvailable true
        /// and ShouldPrompt false.
        /// </summary>
        public UpdateCheckResult CheckForUpdates(bool ignorePromptHistory = false)
        {
            var result = new UpdateCheckResult
            {
                CurrentVersion = GetCurrentVersion()
            };

            try
            {
                var manifest = _services.UpdateApiClient.GetManifest();
                result.Manifest = manifest;
                if (manifest == null || string.IsNullOrWhiteSpace(manifest.Version))
                {
                    result.ErrorMessage = "Updates manifest is empty.";
                    return result;
                }

                if (CompareVersions(manifest.Version, result.CurrentVersion) <= 0)
                {
                    return result;
                }

                result.IsUpdateAvailable = true;
                // With ignorePromptHistory set, the state file is not read and the prompt is
                // always requested.
                if (ignorePromptHistory)
                {
                    result.ShouldPrompt = true;
                    return result;
                }

                var state = _services.UpdateStateStore.Load(_services.UpdateStatePath);
                result.ShouldPrompt = !string.Equals(NormalizeVersion(manifest.Version), NormalizeVersion(state.LastPromptedVersion), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Loads, changes and rewrites the whole state file. The version is stored exactly as
        /// given, because CheckForUpdates normalizes it when comparing.
        /// </summary>
        public void MarkVersionPrompted(string version)
        {
            var state = _services.UpdateStateStore.Load(_services.UpdateStatePath);
            state.LastPromptedVersion = version ?? string.Empty;
            _services.UpdateStateStore.Save(_services.UpdateStatePath, state);
        }

        /// <summary>
        /// Expects a non-null manifest. Builds the version line, then a release-date line if there
        /// is one, then a heading with a bullet for each non-blank trimmed note when the list has
        /// entries, and ends with the closing question after a blank line.
        /// </summary>
        public string BuildPromptText(UpdateManifest manifest)
        {
            var builder = new StringBuilder();
            builder.Append("Доступна новая версия Jalvavia ");
            builder.Append(manifest.Version);
            builder.Append('.');

            if (!string.IsNullOrWhiteSpace(manifest.ReleaseDate))
            {
                builder.AppendLine();
                builder.Append("Дата выпуска: ");
                builder.Append(manifest.ReleaseDate);
            }

            if (manifest.Notes != null && manifest.Notes.Count > 0)
            {
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine("Что нового:");
                foreach (var note in manifest.Notes.Where(x => !string.IsNullOrWhiteSpace(x)))
                {
                    builder.Append("• ");
                    builder.AppendLine(note.Trim());
                }
            }

            builder.AppendLine();
            builder.AppendLine();
            builder.Append("Обновить сейчас?");
            return builder.ToString();
        }

        public string GetCurrentVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version == null ? "0.0.0" : version.ToString(3);
        }

        /// <summary>
        /// Requires a manifest with a download address and an updater file next to this assembly;
        /// both checks throw before anything is started. The updater gets the version, the download
        /// address and, when non-blank, the inventorExecutablePath value, each quoted for the
        /// command line.
        /// </summary>
        public void LaunchUpdater(UpdateManifest manifest, string inventorExecutablePath)
        {
            if (manifest == null || string.IsNullOrWhiteSpace(manifest.DownloadUrl))
            {
                throw new InvalidOperationException("Update download URL is not configured.");
            }

            // Directory of the loaded assembly. When none can be derived it is empty, and the
            // updater name is then resolved as a relative path.
            var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            var updaterPath = Path.Combine(currentDirectory, _services.Config.UpdaterExecutableName);
            if (!File.Exists(updaterPath))
            {
                throw new FileNotFoundException("Updater executable was not found.", updaterPath);
            }

            var arguments = new StringBuilder();
            arguments.Append("--version ");
            arguments.Append(Quote(manifest.Version));
            arguments.Append(" --download-url ");
            arguments.Append(Quote(manifest.DownloadUrl));
            if (!string.IsNullOrWhiteSpace(inventorExecutablePath))
            {
                arguments.Append(" --inventor-path ");
                arguments.Append(Quote(inventorExecutablePath));
            }

            // The updater is started and left running on its own; exceptions from starting it
            // reach the caller.
            Process.Start(new ProcessStartInfo
            {
                FileName = updaterPath,
                Arguments = arguments.ToString(),
                UseShellExecute = true,
                WorkingDirectory = currentDirectory
            });
        }

        /// <summary>
        /// Returns a negative, zero or positive value as Version.CompareTo does; a string that
        /// fails to parse counts as 0.0.0.0.
        /// </summary>
        private static int CompareVersions(string left, string right)
        {
            var leftVersion = ParseVersion(left);
            var rightVersion = ParseVersion(right);
            return leftVersion.CompareTo(rightVersion);
        }

        private static Version ParseVersion(string value)
        {
            Version version;
            return Version.TryParse(NormalizeVersion(value), out version) ? version : new Version(0, 0, 0, 0);
        }

        private static string NormalizeVersion(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "0.0.0.0";
            }

            var parts = value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .ToList();

            while (parts.Count < 4)
            {
                parts.Add("0");
            }

            return string.Join(".", parts.Take(4));
        }

        /// <summary>
        /// Wraps a value in double quotes using the usual Windows command-line escaping.
        /// Backslashes stay as they are unless they come just before a quote; there they are
        /// doubled and the quote gets one more backslash. A trailing run is doubled because the
        /// closing quote follows it. Example: the input a, backslash, quote, b becomes a, three
        /// backslashes, quote, b inside the quotes, and an input ending in one backslash ends with
        /// two before the closing quote.
        /// </summary>
        private static string Quote(string value)
        {
            var builder = new StringBuilder("\"");
            // Counts the run of backslashes not yet written, because how many to emit depends on
            // the character that ends the run.
            var backslashes = 0;
            foreach (var ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(ch);
                backslashes = 0;
            }

            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}
