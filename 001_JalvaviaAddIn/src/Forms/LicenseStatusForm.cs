/*
 * Shows a dialog with the current Jalvavia licence state and buttons for licence and update
 * actions. The constructor reads the device identity and calls `LicenseAccessService.Evaluate()`
 * once, and every label built by `BuildUi` is derived from that single result, so the dialog is a
 * snapshot and does not refresh while open. The buttons copy the device ID, open the licensing
 * portal, run a forced update check, or open a nested `ActivationForm`. The caller gets
 * `DialogResult.OK` only after a successful activation and `Cancel` when the dialog is closed with
 * the close button.
 */
using Jalvavia.AddIn.Services;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvavia.AddIn.Forms
{
    public sealed class LicenseStatusForm : Form
    {
        private readonly JalvaviaRuntimeServices _services;
        private readonly Models.StoredLicense _license;
        private readonly string _deviceId;
        private readonly string _deviceName;
        private readonly bool _isActive;
        /// <summary>
        /// Evaluated once in the constructor; the title, summary, info text and the activate button
        /// caption all read this same result.
        /// </summary>
        private readonly LicenseAccessResult _accessResult;

        /// <summary>
        /// `services` must not be null or an `ArgumentNullException` is thrown. Device data and the
        /// access result are fetched before `BuildUi` runs, because the UI text is computed from
        /// them while the controls are created.
        /// </summary>
        public LicenseStatusForm(JalvaviaRuntimeServices services, Models.StoredLicense license)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
            _license = license;
            _deviceId = _services.DeviceIdentityService.GetDeviceId();
            _deviceName = _services.DeviceIdentityService.GetDeviceName();
            _accessResult = _services.LicenseAccessService.Evaluate();
            _isActive = _accessResult.IsActive;
            BuildUi();
        }

        private void BuildUi()
        {
            // Layout is suspended while the controls are added so the tables lay out in one pass
            // at the end.
            SuspendLayout();

            Text = "Лицензия Jalvavia";
            Width = 860;
            Height = 420;
            MinimumSize = new Size(860, 420);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16),
                ColumnCount = 1,
                RowCount = 4
            };
            // The title gets 56 px, the summary gets 150 px (enough for its four 34 px rows, 136
            // px), the info text takes all remaining height, and the buttons get 48 px.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 56F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));

            var titleLabel = new Label
            {
                Dock = DockStyle.Fill,
                Font = new Font(Font.FontFamily, 13, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = GetTitleText()
            };
            root.Controls.Add(titleLabel, 0, 0);

            var summaryPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 4
            };
            summaryPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220F));
            summaryPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            for (var i = 0; i < 4; i++)
            {
                summaryPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            }

            AddSummaryRow(summaryPanel, 0, "Текущий продукт:", "Jalvavia");
            AddSummaryRow(summaryPanel, 1, "Тип лицензии:", GetLicenseTypeText());
            AddSummaryRow(summaryPanel, 2, "Срок действия:", GetValidityText());
            AddSummaryRow(summaryPanel, 3, "Устройство:", _deviceName);

            root.Controls.Add(summaryPanel, 0, 1);

            var infoLabel = new Label
            {
                Dock = DockStyle.Fill,
                Font = new Font(Font.FontFamily, 9.5F, FontStyle.Regular),
                ForeColor = Color.DimGray,
                Text = BuildInfoText()
            };
            root.Controls.Add(infoLabel, 0, 2);

            var actionPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 6
            };
            // Column 0 gets nothing and takes all spare width, which pushes the five fixed-width
            // buttons to the right edge.
            actionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            actionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 146F));
            actionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 176F));
            actionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 176F));
            actionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 166F));
            actionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));

            var copyButton = new Button
            {
                Text = "Копировать ID",
                Dock = DockStyle.Fill
            };
            copyButton.Click += (_, __) => Clipboard.SetText(_deviceId);
            actionPanel.Controls.Add(copyButton, 1, 0);

            var openSiteButton = new Button
            {
                Text = "Открыть сайт",
                Dock = DockStyle.Fill
            };
            openSiteButton.Click += OpenSiteButton_Click;
            actionPanel.Controls.Add(openSiteButton, 2, 0);

            var updateButton = new Button
            {
                Text = "Проверить обновления",
                Dock = DockStyle.Fill
            };
            updateButton.Click += UpdateButton_Click;
            actionPanel.Controls.Add(updateButton, 3, 0);

            // The same handler serves both captions; only the text changes depending on whether
            // the evaluated licence is active.
            var activateButton = new Button
            {
                Text = _isActive ? "Сменить ключ" : "Активировать",
                Dock = DockStyle.Fill
            };
            activateButton.Click += ActivateButton_Click;
            actionPanel.Controls.Add(activateButton, 4, 0);

            var closeButton = new Button
            {
                Text = "Закрыть",
                Dock = DockStyle.Fill
            };
            // Setting `DialogResult` on a modal form closes it, so no explicit `Close()` call is
            // needed here.
            closeButton.Click += (_, __) => DialogResult = DialogResult.Cancel;
            actionPanel.Controls.Add(closeButton, 5, 0);

            root.Controls.Add(actionPanel, 0, 3);
            Controls.Add(root);
            ResumeLayout(false);
        }

        private static void AddSummaryRow(TableLayoutPanel panel, int rowIndex, string labelText, string valueText)
        {
            var label = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold),
                Text = labelText
            };

            var value = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Text = valueText
            };

            panel.Controls.Add(label, 0, rowIndex);
            panel.Controls.Add(value, 1, rowIndex);
        }

        /// <summary>
        /// Returns a readable plan name from `BillingPlan`. When the plan is not one of the four
        /// known values, it falls back to the stored `LicenseType` text, and then to a generic
        /// product label.
        /// </summary>
        private string GetLicenseTypeText()
        {
            if (_accessResult.StoredLicense == null)
            {
                return "Нет активной лицензии";
            }

            // The plan is trimmed and lower-cased before matching, so " Annual " matches "annual";
            // a null plan becomes empty and reaches the default branch.
            switch ((_accessResult.StoredLicense.BillingPlan ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "trial":
                    return "Пробный период";
                case "monthly":
                    return "Подписка на 1 месяц";
                case "annual":
                    return "Подписка на 1 год";
                case "lifetime":
                    return "Бессрочная лицензия";
                default:
                    if (!string.IsNullOrWhiteSpace(_accessResult.StoredLicense.LicenseType))
                    {
                        return _accessResult.StoredLicense.LicenseType;
                    }
                    break;
            }

            return "Лицензия Jalvavia";
        }

        /// <summary>
        /// Builds the remaining-term text. It checks lifetime first, then expiry, then the
        /// remaining time, so a lifetime licence never shows as expired.
        /// </summary>
        private string GetValidityText()
        {
            if (_accessResult.StoredLicense == null)
            {
                return "Неактивна";
            }

            if (_services.LocalLicenseStore.IsLifetime(_accessResult.StoredLicense))
            {
                return "∞";
            }

            if (_services.LocalLicenseStore.IsExpired(_accessResult.StoredLicense))
            {
                return "Истекла";
            }

            var remaining = _services.LocalLicenseStore.GetRemainingTime(_accessResult.StoredLicense);
            // A licence with no computable remaining time is shown as unlimited, just like a
            // lifetime one.
            if (!remaining.HasValue)
            {
                return "∞";
            }

            // Days are rounded up and clamped at zero, and a month is counted as a fixed 30 days.
            // For example, 45.2 days becomes 46, which is 1 month and 16 days; exactly 30 days
            // shows only "1 мес."; a negative remaining time shows "0 дн.".
            var totalDays = Math.Max((int)Math.Ceiling(remaining.Value.TotalDays), 0);
            var months = totalDays / 30;
            var days = totalDays % 30;
            if (months > 0 && days > 0)
            {
                return $"{months} мес. {days} дн.";
            }
            if (months > 0)
            {
                return $"{months} мес.";
            }

            return $"{days} дн.";
        }

        /// <summary>
        /// Chooses the explanatory paragraph. `ActiveOffline` is tested before `_isActive`, so the
        /// offline case gets its own text whatever `IsActive` reports for it.
        /// </summary>
        private string BuildInfoText()
        {
            if (_accessResult.State == LicenseAccessState.ActiveOffline)
            {
                // When the store returns no offline end time, the generic sentence is used instead
                // of a date; a returned time is shown in local time.
                var offlineValidUntil = _services.LocalLicenseStore.GetOfflineValidUntilUtc(_accessResult.StoredLicense);
                var offlineText = offlineValidUntil.HasValue
                    ? $"Офлайн-доступ действует до {offlineValidUntil.Value.LocalDateTime:dd.MM.yyyy HH:mm}."
                    : "Офлайн-доступ активен.";
                return "Сервер лицензий сейчас недоступен, но лицензия Jalvavia временно продолжает работать. " + offlineText;
            }

            if (_isActive)
            {
                return "Лицензия Jalvavia Personal открывает доступ ко всем текущим и будущим инструментам экосистемы Jalvavia. Если нужно активировать другой ключ, сделай это из этого окна.";
            }

            switch (_accessResult.State)
            {
                case LicenseAccessState.Expired:
                    return "Срок действия лицензии истёк. Инструменты Jalvavia временно недоступны до продления лицензии или активации другого ключа.";
                case LicenseAccessState.Blocked:
                case LicenseAccessState.OfflineExpired:
                    // For the blocked and offline-expired states, the service message is
                    // preferred, with a generic sentence when it is blank.
                    return string.IsNullOrWhiteSpace(_accessResult.Message)
                        ? "Инструменты Jalvavia временно недоступны."
                        : _accessResult.Message;
                // Covers every remaining state, including a licence that was never activated.
                default:
                    return "Инструменты Jalvavia пока недоступны. Открой форму активации и введи ключ или запусти пробный период на 7 дней.";
            }
        }

        /// <summary>
        /// Maps each access state to the heading; any state not listed falls back to the "not
        /// activated" heading.
        /// </summary>
        private string GetTitleText()
        {
            switch (_accessResult.State)
            {
                case LicenseAccessState.Active:
                    return "Лицензия активна";
                case LicenseAccessState.ActiveOffline:
                    return "Лицензия активна офлайн";
                case LicenseAccessState.Blocked:
                    return "Лицензия заблокирована";
                case LicenseAccessState.Expired:
                    return "Срок лицензии истёк";
                case LicenseAccessState.OfflineExpired:
                    return "Офлайн-период истёк";
                default:
                    return "Лицензия не активирована";
            }
        }

        /// <summary>
        /// Shell execution lets the system open the configured portal URL with its default handler.
        /// Any failure is shown to the user instead of being thrown.
        /// </summary>
        private void OpenSiteButton_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = _services.Config.LicensingPortalUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Jalvavia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens activation as a nested modal dialog. This form closes with OK only if activation
        /// returned OK; cancelling leaves the status dialog open with its old data.
        /// </summary>
        private void ActivateButton_Click(object sender, EventArgs e)
        {
            using (var form = new ActivationForm(_services))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// Runs the manual update flow. An error message stops the flow with a warning, no update
        /// or no manifest reports that the version is current, and otherwise the user is asked
        /// before the updater is launched. Any exception is shown as an error box.
        /// </summary>
        private void UpdateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // `ignorePromptHistory: true` makes this manual check report an update even when
                // that version was already offered before.
                var updateResult = _services.UpdateService.CheckForUpdates(ignorePromptHistory: true);
                if (!string.IsNullOrWhiteSpace(updateResult.ErrorMessage))
                {
                    MessageBox.Show(this, updateResult.ErrorMessage, "Обновление Jalvavia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (!updateResult.IsUpdateAvailable || updateResult.Manifest == null)
                {
                    MessageBox.Show(this, "Установлена актуальная версия Jalvavia.", "Обновление Jalvavia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The version is recorded as prompted before the question is shown, so it stays
                // recorded even when the user answers No.
                _services.UpdateService.MarkVersionPrompted(updateResult.Manifest.Version);
                var answer = MessageBox.Show(
                    this,
                    _services.UpdateService.BuildPromptText(updateResult.Manifest),
                    "Обновление Jalvavia",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);
                if (answer != DialogResult.Yes)
                {
                    return;
                }

                // The host executable path is passed to the updater and is empty when the main
                // module cannot be read.
                var hostProcessPath = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
                _services.UpdateService.LaunchUpdater(updateResult.Manifest, hostProcessPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Обновление Jalvavia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
