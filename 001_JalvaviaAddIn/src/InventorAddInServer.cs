/*
 * Puts the add-in's tools on the Inventor drawing, part and assembly ribbons and handles their
 * button clicks. AddJalvaviaUi runs when the ribbon is reset and finds or creates one tab and
 * panel per ribbon, so running it again adds no duplicates. Each tool button builds a fresh
 * JalvaviaRuntimeServices, checks the licence through EnsureActivated, runs its tool and then
 * calls RefreshRibbonState. That refresh enables or disables the tool buttons from the current
 * licence evaluation. Only the licence button's refresh shows expiry warnings and the update
 * prompt. Handler exceptions go to a log file under AppData, and the click handlers also show
 * them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn.Forms;
using Jalvavia.AddIn.Models;
using Jalvavia.AddIn.Services;

namespace Jalvavia.AddIn
{
    [Guid("2F6E0D86-99F5-4EC9-88CC-93D7FD9D0A55")]
    public partial class InventorAddInServer : ApplicationAddInServer
    {
        /// <summary>
        /// The same GUID as the class's Guid attribute, in braced form; it is passed as the client
        /// id when tabs and panels are created.
        /// </summary>
        private const string AddInGuid = "{2F6E0D86-99F5-4EC9-88CC-93D7FD9D0A55}";

        private const string PicassoInternalName = "Jalvavia.Picasso";
        private const string ScribeInternalName = "Jalvavia.Scribe";
        private const string MimicDrawingInternalName = "Jalvavia.MimicDrawing";
        private const string MimicModelInternalName = "Jalvavia.MimicModel";
        private const string LicenseInternalName = "Jalvavia.License";

        private const string DrawingTabInternalName = "Jalvavia.Drawing.Tab";
        private const string ModelTabInternalName = "Jalvavia.Model.Tab";
        private const string PanelInternalName = "Jalvavia.Tools.Panel";

        private const string TabDisplayName = "Jalvavia";
        private const string PanelDisplayName = "Инструменты";

        private const string PicassoDisplayName = "Picasso";
        private const string PicassoDescription = "Построение таблиц на чертеже по данным Excel";

        private const string ScribeDisplayName = "Scribe";
        private const string ScribeDescription = "Быстрая замена текста на листах чертежа";

        private const string MimicDrawingDisplayName = "Mimic-D";
        private const string MimicDrawingDescription = "Копирование листов чертежа по Model State";

        private const string MimicModelDisplayName = "Mimic-M";
        private const string MimicModelDescription = "Создание новых состояний модели как копий активного состояния";

        private const string LicenseDisplayName = "Лицензия";
        private const string LicenseDescription = "Активация и состояние лицензии Jalvavia";

        /// <summary>
        /// Stays null until it is assigned; AddJalvaviaUi does nothing while it is null.
        /// </summary>
        private Inventor.Application _application;
        private UserInterfaceEvents _uiEvents;

        private ButtonDefinition _picassoButton;
        private ButtonDefinition _scribeButton;
        private ButtonDefinition _mimicDrawingButton;
        private ButtonDefinition _mimicModelButton;
        private ButtonDefinition _licenseButton;

        /// <summary>
        /// Set before the first update check, so each instance checks for updates at most once,
        /// even if that check throws.
        /// </summary>
        private bool _updateCheckPerformed;

        public void ExecuteCommand(int commandID)
        {
        }

        public object Automation => null;

        /// <summary>
        /// Inventor discards add-in ribbon items on a reset, so the tabs are rebuilt here and
        /// button states are refreshed without pop-ups; errors are only logged because no user
        /// action started this.
        /// </summary>
        private void UiEvents_OnResetRibbonInterface(NameValueMap context)
        {
            try
            {
                AddJalvaviaUi();
                RefreshRibbonState(false);
            }
            catch (Exception ex)
            {
                LogException("UiEvents_OnResetRibbonInterface", ex);
            }
        }

        private void AddJalvaviaUi()
        {
            if (_application == null)
            {
                return;
            }

            // The drawing ribbon gets the drawing tools; part and assembly ribbons get Mimic-M, which
            // works on model states, and the licence button.
            AddRibbonUi("Drawing", DrawingTabInternalName, _picassoButton, _scribeButton, _mimicDrawingButton, _licenseButton);
            AddRibbonUi("Part", "Jalvavia.Model.Tab.Part", _mimicModelButton, _licenseButton);
            AddRibbonUi("Assembly", "Jalvavia.Model.Tab.Assembly", _mimicModelButton, _licenseButton);
        }

        /// <summary>
        /// Idempotent: it reuses a tab or panel whose internal name matches, case-insensitively,
        /// and adds only buttons the panel does not already hold, so repeated resets never
        /// duplicate controls.
        /// </summary>
        private void AddRibbonUi(string ribbonName, string tabInternalName, params ButtonDefinition[] buttons)
        {
            Ribbon ribbon;
            try
            {
                // The ribbon collection indexer throws for a name it doesn't have; that ribbon is
                // then skipped silently.
                ribbon = _application.UserInterfaceManager.Ribbons[ribbonName];
            }
            catch
            {
                return;
            }

            RibbonTab ribbonTab = null;

            foreach (RibbonTab existingTab in ribbon.RibbonTabs)
            {
                if (string.Equals(existingTab.InternalName, tabInternalName, StringComparison.OrdinalIgnoreCase))
                {
                    ribbonTab = existingTab;
                    break;
                }
            }

            if (ribbonTab == null)
            {
                // An empty target tab name with the two false flags appends a normal,
                // non-contextual tab to the end of the ribbon.
                ribbonTab = ribbon.RibbonTabs.Add(
                    TabDisplayName,
                    tabInternalName,
                    AddInGuid,
                    string.Empty,
                    false,
                    false);
            }

            RibbonPanel panel = null;

            foreach (RibbonPanel existingPanel in ribbonTab.RibbonPanels)
            {
                if (string.Equals(existingPanel.InternalName, PanelInternalName, StringComparison.OrdinalIgnoreCase))
                {
                    panel = existingPanel;
                    break;
                }
            }

            if (panel == null)
            {
                // With an empty target panel name the panel is appended after any existing panels
                // on the tab.
                panel = ribbonTab.RibbonPanels.Add(
                    PanelDisplayName,
                    PanelInternalName,
                    AddInGuid,
                    string.Empty,
                    false);
            }

            foreach (ButtonDefinition button in buttons)
            {
                // Button fields can still be null if their definitions were not created, so null
                // entries are skipped instead of failing the whole ribbon.
                if (button == null)
                {
                    continue;
                }

                if (HasCommandControl(panel, button.InternalName))
                {
                    continue;
                }

                // Adds the button with a large icon and visible text, appended after the existing
                // controls.
                panel.CommandControls.AddButton(
                    button,
                    true,
                    true,
                    string.Empty,
                    false);
            }
        }

        /// <summary>
        /// Linear scan over the panel's controls, comparing internal names case-insensitively.
        /// </summary>
        private static bool HasCommandControl(RibbonPanel panel, string internalName)
        {
            foreach (CommandControl control in panel.CommandControls)
            {
                if (string.Equals(control.InternalName, internalName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each click gets new services, so licence state is read fresh every time. If the licence
        /// is not active and the activation dialog is not confirmed, the ribbon is refreshed and
        /// the tool does not open. The refresh after the modal form picks up any licence change
        /// made while it was open.
        /// </summary>
        private void PicassoButton_OnExecute(NameValueMap context)
        {
            try
            {
                JalvaviaRuntimeServices services = new JalvaviaRuntimeServices();

                if (!EnsureActivated(services))
                {
                    RefreshRibbonState(false);
                    return;
                }

                using (PicassoStudioForm studioForm = new PicassoStudioForm(_application, services))
                {
                    studioForm.ShowDialog();
                }

                RefreshRibbonState(false);
            }
            catch (Exception ex)
            {
                LogException("PicassoButton_OnExecute", ex);
                ShowException(ex);
            }
        }

        /// <summary>
        /// Same activation gate and refresh as the Picasso handler, but it runs the sheet copy
        /// service on the application directly instead of opening a form.
        /// </summary>
        private void MimicDrawingButton_OnExecute(NameValueMap context)
        {
            try
            {
                JalvaviaRuntimeServices services = new JalvaviaRuntimeServices();

                if (!EnsureActivated(services))
                {
                    RefreshRibbonState(false);
                    return;
                }

                services.SheetCopyToolService.Execute(_application);

                RefreshRibbonState(false);
            }
            catch (Exception ex)
            {
                LogException("MimicDrawingButton_OnExecute", ex);
                ShowException(ex);
            }
        }

        /// <summary>
        /// Same gate and refresh pattern; the text replace service receives the Inventor
        /// application.
        /// </summary>
        private void ScribeButton_OnExecute(NameValueMap context)
        {
            try
            {
                JalvaviaRuntimeServices services = new JalvaviaRuntimeServices();

                if (!EnsureActivated(services))
                {
                    RefreshRibbonState(false);
                    return;
                }

                services.ScribeTextReplaceService.Execute(_application);

                RefreshRibbonState(false);
            }
            catch (Exception ex)
            {
                LogException("ScribeButton_OnExecute", ex);
                ShowException(ex);
            }
        }

        /// <summary>
        /// Same gate and refresh pattern; the model-state copy service receives the Inventor
        /// application.
        /// </summary>
        private void MimicModelButton_OnExecute(NameValueMap context)
        {
            try
            {
                JalvaviaRuntimeServices services = new JalvaviaRuntimeServices();

                if (!EnsureActivated(services))
                {
                    RefreshRibbonState(false);
                    return;
                }

                services.ModelStateCopyToolService.Execute(_application);

                RefreshRibbonState(false);
            }
            catch (Exception ex)
            {
                LogException("MimicModelButton_OnExecute", ex);
                ShowException(ex);
            }
        }

        /// <summary>
        /// Not gated by activation, so the licence form can always be opened. It is the only
        /// handler here that refreshes with showWarning true, which lets expiry warnings, the
        /// update prompt and inactive-licence messages appear.
        /// </summary>
        private void LicenseButton_OnExecute(NameValueMap context)
        {
            try
            {
                JalvaviaRuntimeServices services = new JalvaviaRuntimeServices();
                StoredLicense storedLicense = services.LocalLicenseStore.Load(services.LicensePath);

                using (LicenseStatusForm statusForm = new LicenseStatusForm(services, storedLicense))
                {
                    statusForm.ShowDialog();
                }

                RefreshRibbonState(true);
            }
            catch (Exception ex)
            {
                LogException("LicenseButton_OnExecute", ex);
                ShowException(ex);
            }
        }

        private void RefreshRibbonState(bool showWarning)
        {
            // The licence button is left out of this check and is never disabled, so activation
            // stays reachable.
            if (_picassoButton == null && _scribeButton == null && _mimicDrawingButton == null && _mimicModelButton == null)
            {
                return;
            }

            JalvaviaRuntimeServices services = new JalvaviaRuntimeServices();
            // The licence is evaluated once, and every tool button's Enabled state follows that
            // single IsActive result.
            LicenseAccessResult access = services.LicenseAccessService.Evaluate();

            if (_picassoButton != null)
            {
                _picassoButton.Enabled = access.IsActive;
            }

            if (_scribeButton != null)
            {
                _scribeButton.Enabled = access.IsActive;
            }

            if (_mimicDrawingButton != null)
            {
                _mimicDrawingButton.Enabled = access.IsActive;
            }

            if (_mimicModelButton != null)
            {
                _mimicModelButton.Enabled = access.IsActive;
            }

            if (showWarning && access.IsActive)
            {
                ShowExpiryWarningIfNeeded(services, access.StoredLicense);
                TryNotifyAboutUpdate(services);
            }

            // A NotActivated state gets no pop-up; other inactive states show the service's
            // message, or a generic "tools unavailable" text when that message is blank.
            if (showWarning && !access.IsActive && access.State != LicenseAccessState.NotActivated)
            {
                MessageBox.Show(
                    string.IsNullOrWhiteSpace(access.Message)
                        ? "Инструменты Jalvavia недоступны."
                        : access.Message,
                    "Лицензия Jalvavia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Shows each expiry warning once per licence key and day count. For example, key ABC with
        /// 5 days left gives "ABC:5", which is shown once; a later "ABC:4" differs and is shown
        /// again. A null stored licence gives a key such as ":5".
        /// </summary>
        private void ShowExpiryWarningIfNeeded(JalvaviaRuntimeServices services, StoredLicense storedLicense)
        {
            LicenseWarningInfo warningInfo = services.LocalLicenseStore.GetExpiryWarning(storedLicense);

            if (warningInfo == null)
            {
                return;
            }

            string warningKey = $"{storedLicense?.LicenseKey}:{warningInfo.DaysRemaining}";

            if (string.Equals(_lastWarningKey, warningKey, StringComparison.Ordinal))
            {
                return;
            }

            _lastWarningKey = warningKey;

            MessageBox.Show(
                warningInfo.Message,
                "Лицензия Jalvavia",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The check runs with a false argument and stops unless an update exists, should be
        /// prompted and has a manifest.
        /// </summary>
        private void TryNotifyAboutUpdate(JalvaviaRuntimeServices services)
        {
            if (_updateCheckPerformed)
            {
                return;
            }

            _updateCheckPerformed = true;

            try
            {
                UpdateCheckResult updateCheck = services.UpdateService.CheckForUpdates(false);

                if (!updateCheck.IsUpdateAvailable || !updateCheck.ShouldPrompt || updateCheck.Manifest == null)
                {
                    return;
                }

                // The version is marked as prompted before the user answers, so answering No still
                // records the prompt.
                services.UpdateService.MarkVersionPrompted(updateCheck.Manifest.Version);

                DialogResult dialogResult = MessageBox.Show(
                    services.UpdateService.BuildPromptText(updateCheck.Manifest),
                    "Обновление Jalvavia",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);

                if (dialogResult != DialogResult.Yes)
                {
                    return;
                }

                // The running process's executable path, Inventor's when loaded as an add-in, is
                // passed to the updater; it is empty when the main module cannot be read.
                string inventorExePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
                services.UpdateService.LaunchUpdater(updateCheck.Manifest, inventorExePath);
            }
            catch (Exception ex)
            {
                // Update failures are logged only, so a network or manifest problem never
                // interrupts the licence dialog flow.
                LogException("TryNotifyAboutUpdate", ex);
            }
        }

        /// <summary>
        /// Returns true at once for an active licence. Otherwise it shows the activation dialog and
        /// trusts its OK result without evaluating the licence again.
        /// </summary>
        private static bool EnsureActivated(JalvaviaRuntimeServices services)
        {
            LicenseAccessResult access = services.LicenseAccessService.Evaluate();

            if (access.IsActive)
            {
                return true;
            }

            using (ActivationForm activationForm = new ActivationForm(services))
            {
                return activationForm.ShowDialog() == DialogResult.OK;
            }
        }

        private static void ShowException(Exception ex)
        {
            // Shows the full exception text, including the stack trace, titled with the tab
            // display name.
            MessageBox.Show(
                ex.ToString(),
                TabDisplayName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Appends a timestamped entry with the stage name, the exception and an 80-dash separator
        /// to Jalvavia\Logs\Jalvavia.AddIn.log under the user's roaming AppData, creating the
        /// folder if needed.
        /// </summary>
        private static void LogException(string stage, Exception ex)
        {
            try
            {
                string logFolder = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                    TabDisplayName,
                    "Logs");

                Directory.CreateDirectory(logFolder);

                string logPath = System.IO.Path.Combine(logFolder, "Jalvavia.AddIn.log");

                string entry =
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {stage}{System.Environment.NewLine}" +
                    ex?.ToString() +
                    System.Environment.NewLine +
                    new string('-', 80) +
                    System.Environment.NewLine;

                System.IO.File.AppendAllText(logPath, entry);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Key of the last expiry warning shown, kept for the lifetime of this instance; it starts
        /// empty, so the first warning always differs.
        /// </summary>
        private string _lastWarningKey = string.Empty;
    }
}
