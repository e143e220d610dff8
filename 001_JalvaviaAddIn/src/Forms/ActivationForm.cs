/*
 * Shows a dialog that gets a license in one of two ways: activating a typed key or starting a
 * trial. Both requests carry this machine's device ID and name, read once in the constructor. Each
 * button handler locks the inputs and calls the license API client synchronously. A successful
 * result that carries a token is written as a StoredLicense to the path held by the runtime
 * services, and the dialog closes with DialogResult.OK. Failures and thrown exceptions only update
 * the status label, so the dialog stays open for another try, while Cancel closes with
 * DialogResult.Cancel and saves nothing.
 */
using Jalvavia.AddIn.Models;
using Jalvavia.AddIn.Services;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvavia.AddIn.Forms
{
    public sealed class ActivationForm : Form
    {
        /// <summary>
        /// Shared runtime services that supply configuration, device identity, the license API
        /// client, the local license store and the license path.
        /// </summary>
        private readonly JalvaviaRuntimeServices _services;
        /// <summary>
        /// The device ID and name are read once and reused for the label, the copy button, both
        /// requests and the saved license, so they all agree on one device.
        /// </summary>
        private readonly string _deviceId;
        private readonly string _deviceName;
        private TextBox _licenseKeyTextBox;
        private Button _activateButton;
        private Button _startTrialButton;
        private Label _statusLabel;

        public ActivationForm(JalvaviaRuntimeServices services)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
            // These values must be read before BuildUi, because the device label text and the copy
            // button's handler both use them.
            _deviceId = _services.DeviceIdentityService.GetDeviceId();
            _deviceName = _services.DeviceIdentityService.GetDeviceName();
            BuildUi();
        }

        /// <summary>
        /// Stacks six rows: title, key box, device label, link buttons, status text and action
        /// buttons. Only the status row is sized by percent, so it absorbs any leftover height
        /// while the other rows keep fixed pixel heights.
        /// </summary>
        private void BuildUi()
        {
            // Layout is suspended while the controls are added and is resumed once at the end,
            // which avoids a relayout after every Add.
            SuspendLayout();
            Text = "Активация Jalvavia";
            Width = 620;
            Height = 340;
            MinimumSize = new Size(620, 340);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16),
                ColumnCount = 1,
                RowCount = 6
            };
            // Row heights follow the order in which controls are placed below. Rows 0 to 3 and row
            // 5 are fixed pixels, and row 4 takes the rest.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

            // The title uses a bold copy of the form's current font.
            var titleLabel = new Label
            {
                Text = "Для работы с инструментами Jalvavia введите лицензионный ключ или запустите 7-дневный пробный период.",
                Dock = DockStyle.Fill,
                Font = new Font(Font, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            };
            root.Controls.Add(titleLabel, 0, 0);

            _licenseKeyTextBox = new TextBox
            {
                Dock = DockStyle.Fill
            };
            root.Controls.Add(_licenseKeyTextBox, 0, 1);

            var deviceLabel = new Label
            {
                Text = "Устройство: " + _deviceName,
                Dock = DockStyle.Fill,
                ForeColor = Color.DimGray,
                TextAlign = ContentAlignment.MiddleLeft
            };
            root.Controls.Add(deviceLabel, 0, 2);

            var linksPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false
            };
            var openSiteButton = new Button
            {
                Text = "Открыть сайт Jalvavia",
                AutoSize = true
            };
            openSiteButton.Click += OpenSiteButton_Click;
            linksPanel.Controls.Add(openSiteButton);

            var copyIdButton = new Button
            {
                Text = "Копировать ID устройства",
                AutoSize = true
            };
            // Copies the raw device ID, which the form never displays; the label shows only the
            // device name.
            copyIdButton.Click += (_, __) => Clipboard.SetText(_deviceId);
            linksPanel.Controls.Add(copyIdButton);
            root.Controls.Add(linksPanel, 0, 3);

            _statusLabel = new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.DimGray,
                Text = "Лицензия Jalvavia Personal открывает все текущие и будущие add-in экосистемы Jalvavia."
            };
            root.Controls.Add(_statusLabel, 0, 4);

            // Column 0 is a 100 percent filler, so the three fixed-width buttons in columns 1 to 3
            // sit against the right edge.
            var actionsPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 4
            };
            actionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            actionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            actionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            actionsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));

            _startTrialButton = new Button
            {
                Text = "Пробный период",
                Dock = DockStyle.Fill
            };
            _startTrialButton.Click += StartTrialButton_Click;
            actionsPanel.Controls.Add(_startTrialButton, 1, 0);

            _activateButton = new Button
            {
                Text = "Активировать",
                Dock = DockStyle.Fill
            };
            _activateButton.Click += ActivateButton_Click;
            actionsPanel.Controls.Add(_activateButton, 2, 0);

            var cancelButton = new Button
            {
                Text = "Отмена",
                Dock = DockStyle.Fill
            };
            // Setting DialogResult closes a form that was shown with ShowDialog; this path writes
            // no license.
            cancelButton.Click += (_, __) => DialogResult = DialogResult.Cancel;
            actionsPanel.Controls.Add(cancelButton, 3, 0);

            root.Controls.Add(actionsPanel, 0, 5);
            Controls.Add(root);
            // Pressing Enter triggers activation, not the trial.
            AcceptButton = _activateButton;
            ResumeLayout(false);
        }

        /// <summary>
        /// Opens the configured portal address through the shell, which is why UseShellExecute is
        /// true. Any failure to launch is shown in a message box instead of propagating.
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

        private void ActivateButton_Click(object sender, EventArgs e)
        {
            // Null text counts as empty, and surrounding spaces are trimmed before sending, so "
            // ABC " goes out as "ABC".
            var key = (_licenseKeyTextBox.Text ?? string.Empty).Trim();
            // A blank key never reaches the server; the status turns red and the dialog stays
            // open.
            if (string.IsNullOrWhiteSpace(key))
            {
                SetStatus("Введите лицензионный ключ.", true);
                return;
            }

            try
            {
                // Inputs are disabled while the request runs on the UI thread, and the finally
                // block re-enables them on every exit path.
                ToggleBusy(true);
                var request = new ActivateLicenseRequest
                {
                    LicenseKey = key,
                    DeviceId = _deviceId,
                    DeviceName = _deviceName,
                    ProductCode = _services.Config.ProductCode
                };

                var result = _services.LicenseApiClient.Activate(request);
                // A result counts only when it exists, reports Success and carries a non-blank
                // token. A Success flag without a token is still handled as a failure.
                if (result == null || !result.Success || string.IsNullOrWhiteSpace(result.Token))
                {
                    // The server's message is shown as the status; the fixed fallback text appears
                    // only when the result or its Message is null.
                    SetStatus(result?.Message ?? "Активация не выполнена.", true);
                    return;
                }

                // The license is written before the dialog closes, so a caller that sees
                // DialogResult.OK can read it from the license path.
                SaveLicense(result);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Exceptions from the API call or from SaveLicense appear as red status text and
                // leave the dialog open.
                SetStatus(ex.Message, true);
            }
            finally
            {
                ToggleBusy(false);
            }
        }

        /// <summary>
        /// Follows the same flow as activation, but with no key: the request carries only the
        /// product code and the device identity.
        /// </summary>
        private void StartTrialButton_Click(object sender, EventArgs e)
        {
            try
            {
                ToggleBusy(true);
                var result = _services.LicenseApiClient.StartTrial(new StartTrialRequest
                {
                    ProductCode = _services.Config.ProductCode,
                    DeviceId = _deviceId,
                    DeviceName = _deviceName
                });

                if (result == null || !result.Success || string.IsNullOrWhiteSpace(result.Token))
                {
                    SetStatus(result?.Message ?? "Пробный период не удалось активировать.", true);
                    return;
                }

                SaveLicense(result);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                SetStatus(ex.Message, true);
            }
            finally
            {
                ToggleBusy(false);
            }
        }

        /// <summary>
        /// Builds the stored record from the server result, except for the device name, which comes
        /// from this machine. Both timestamps are the current UTC time in round-trip "O" format.
        /// The status is written as "active" because only successful results reach this method.
        /// </summary>
        private void SaveLicense(LicenseActionResult result)
        {
            _services.LocalLicenseStore.Save(_services.LicensePath, new StoredLicense
            {
                LicenseKey = result.LicenseKey,
                DeviceId = result.DeviceId,
                DeviceName = _deviceName,
                Edition = result.Edition,
                ProductCode = result.ProductCode,
                LicenseType = result.LicenseType,
                BillingPlan = result.BillingPlan,
                Token = result.Token,
                ActivatedAtUtc = DateTime.UtcNow.ToString("O"),
                ValidUntilUtc = result.ValidUntilUtc,
                LastValidatedAtUtc = DateTime.UtcNow.ToString("O"),
                LastKnownLicenseStatus = "active",
                LastValidationMessage = result.Message ?? string.Empty
            });
        }

        private void ToggleBusy(bool isBusy)
        {
            _activateButton.Enabled = !isBusy;
            _startTrialButton.Enabled = !isBusy;
            _licenseKeyTextBox.Enabled = !isBusy;
        }

        /// <summary>
        /// Error text is shown in Firebrick and other text in DimGray, which matches the label's
        /// starting color.
        /// </summary>
        private void SetStatus(string text, bool isError)
        {
            _statusLabel.Text = text;
            _statusLabel.ForeColor = isError ? Color.Firebrick : Color.DimGray;
        }
    }
}
