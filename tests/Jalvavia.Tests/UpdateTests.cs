/*
 * Exercises the update path end to end against a local JalvaviaServer process that serves a
 * manifest from its updates folder. It covers the add-in's licence form prompting for a newer
 * version, UpdateService's rules on when to prompt, and the updater form downloading and running
 * the installer. Settings in the temporary storage folder point the clients at the server, and
 * DialogDriver answers each window that opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn;
using Jalvavia.AddIn.Models;
using Jalvavia.AddIn.Services;
using Jalvavia.Updater;
using Xunit;

namespace Jalvavia.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// 9.1.0 must be newer than the add-in's own version for the prompt to appear, and its note
        /// is expected back in the prompt with a bullet.
        /// </summary>
        private const string Manifest = "{\"version\":\"9.1.0\",\"releaseDate\":\"2026-12-01\",\"mandatory\":false,\"downloadUrl\":\"http://127.0.0.1/updates/Jalvavia-Setup.exe\",\"notes\":[\"Быстрее Picasso\"]}";

        [Fact]
        public void TheLicenceFormPromptsForANewerVersion()
        {
            using (var home = new TempHome())
            using (var server = new StandInServer())
            {
                server.WriteSettings(home);
                File.WriteAllText(Path.Combine(server.UpdatesFolder, "jalvavia.json"), Manifest);
                var application = new Inventor.Application();
                application.ActiveDocument = application.Documents.Add();
                var addIn = new InventorAddInServer();
                addIn.Activate(new ApplicationAddInSite(application), true);

                var prompts = new List<string>();
                // The first step works the licence form, whose check opens the update prompt. The
                // second step declines that prompt, matching the button by either caption.
                using (var driver = new DialogDriver(
                    form =>
                    {
                        DialogDriver.FindButton(form, "Проверить обновления").PerformClick();
                        DialogDriver.FindButton(form, "Закрыть").PerformClick();
                    },
                    DialogDriver.Press("No", "Нет")))
                {
                    application.CommandManager.ControlDefinitions["Jalvavia.License"].Execute();
                    prompts.AddRange(driver.Messages);
                }

                string prompt = Assert.Single(prompts);
                Assert.StartsWith("Доступна новая версия Jalvavia 9.1.0.", prompt);
                Assert.Contains("Дата выпуска: 2026-12-01", prompt);
                Assert.Contains("• Быстрее Picasso", prompt);
                var services = new JalvaviaRuntimeServices();
                // Declining still records 9.1.0 as prompted, so a later automatic check stays
                // quiet.
                Assert.Equal("9.1.0", services.UpdateStateStore.Load(services.UpdateStatePath).LastPromptedVersion);
                addIn.Deactivate();
            }
        }

        [Fact]
        public void CheckRules()
        {
            using (var home = new TempHome())
            using (var server = new StandInServer())
            {
                server.WriteSettings(home);
                string manifestPath = Path.Combine(server.UpdatesFolder, "jalvavia.json");
                File.WriteAllText(manifestPath, Manifest);
                // Each CheckForUpdates reads the manifest again, so rewriting the file between
                // calls changes the result.
                UpdateService updates = new JalvaviaRuntimeServices().UpdateService;

                UpdateCheckResult first = updates.CheckForUpdates();
                Assert.True(first.IsUpdateAvailable && first.ShouldPrompt);
                updates.MarkVersionPrompted("9.1.0");
                // Once a version is marked prompted, only a check that ignores the prompt history
                // prompts for it again.
                Assert.False(updates.CheckForUpdates().ShouldPrompt);
                Assert.True(updates.CheckForUpdates(ignorePromptHistory: true).ShouldPrompt);

                // A manifest version equal to the running one is not an update.
                File.WriteAllText(manifestPath, "{\"version\":\"" + updates.GetCurrentVersion() + "\"}");
                Assert.False(updates.CheckForUpdates().IsUpdateAvailable);

                // An object with no fields counts as an empty manifest and comes back as an error
                // message rather than an exception.
                File.WriteAllText(manifestPath, "{}");
                Assert.Equal("Updates manifest is empty.", updates.CheckForUpdates().ErrorMessage);
            }
        }

        /// <summary>
        /// Runs the updater window modally on the test thread and returns the texts of the message
        /// boxes answered while it ran.
        /// </summary>
        private static List<string> RunUpdater(StandInServer server, string version)
        {
            UpdaterArguments arguments = UpdaterArguments.Parse(new[] { "--version", version, "--download-url", server.Url + "/updates/Jalvavia-Setup.exe" });
            // The updater's awaits come back to its window's thread, as under Application.Run in
            // its Main. The driver starts once that window is shown, so only its message box is answered.
            SynchronizationContext testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            DialogDriver driver = null;
            try
            {
                using (var form = new UpdateRunnerForm(arguments))
                {
                    form.Shown += delegate { driver = new DialogDriver(DialogDriver.Press("OK")); };
                    form.ShowDialog();
                    return driver.Messages;
                }
            }
            finally
            {
                driver?.Dispose();
                // Restoring the saved context keeps the Windows Forms one from leaking into later
                // code on this thread.
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
        }

        [Fact]
        public void TheUpdaterDownloadsAndRunsTheInstaller()
        {
            using (var home = new TempHome())
            using (var server = new StandInServer())
            {
                // The installer from build/ is served under the name the download URL asks for.
                File.Copy(Path.Combine(StandInServer.BuildFolder, "Jalvavia-Setup.exe"), Path.Combine(server.UpdatesFolder, "Jalvavia-Setup.exe"));
                // TempHome sets XDG_DATA_HOME to .local/share under its folder, so the download
                // lands here.
                string updates = Path.Combine(home.Folder, ".local", "share", "Jalvavia", "Updates");

                Assert.Equal(new[] { "Обновление Jalvavia 1.0.1 установлено." }, RunUpdater(server, "1.0.1"));
                // The installer is kept with the version in its file name.
                Assert.True(File.Exists(Path.Combine(updates, "Jalvavia-Setup-1.0.1.exe")));
            }
        }

        [Fact]
        public void TheUpdaterReportsTheInstallersExitCode()
        {
            using (var home = new TempHome())
            using (var server = new StandInServer())
            {
                File.Copy(Path.Combine(StandInServer.BuildFolder, "Jalvavia-Setup.exe"), Path.Combine(server.UpdatesFolder, "Jalvavia-Setup.exe"));

                // Processes started from here inherit this variable, and the expected message
                // reports exit code 3 instead of success.
                Environment.SetEnvironmentVariable("JALVAVIA_SETUP_EXIT_CODE", "3");
                try
                {
                    List<string> messages = RunUpdater(server, "1.0.2");
                    Assert.StartsWith("Установщик завершился с кодом 3.", Assert.Single(messages));
                }
                finally
                {
                    // The variable is cleared in finally so later tests start installers without
                    // it.
                    Environment.SetEnvironmentVariable("JALVAVIA_SETUP_EXIT_CODE", null);
                }
            }
        }
    }
}
