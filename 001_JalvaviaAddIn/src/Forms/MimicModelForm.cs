/*
 * Shows a fixed-layout modal dialog where the user enters one name per line for new model states,
 * which are created as copies of the active state. The constructor receives the active state name
 * only to display it. After the dialog returns OK, the caller reads the cleaned, de-duplicated
 * names through `GetStateNames`.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvavia.AddIn.Forms
{
    public sealed class MimicModelForm : Form
    {
        private readonly TextBox _stateNamesTextBox;
        private readonly Label _activeStateLabel;

        /// <summary>
        /// All controls are placed at absolute pixel positions. The active state name is shown with
        /// a fallback text when it is null or blank.
        /// </summary>
        public MimicModelForm(string activeStateName)
        {
            Text = "Mimic-M";
            Width = 640;
            Height = 480;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);

            var info = new Label
            {
                Left = 20,
                Top = 18,
                Width = 580,
                Height = 34,
                Text = "Создаёт новые состояния модели как копии активного состояния. Каждое имя укажи с новой строки."
            };
            Controls.Add(info);

            _activeStateLabel = new Label
            {
                Left = 20,
                Top = 58,
                Width = 580,
                Height = 20,
                Text = "Активное состояние: " + (string.IsNullOrWhiteSpace(activeStateName) ? "не определено" : activeStateName)
            };
            Controls.Add(_activeStateLabel);

            var title = new Label
            {
                Left = 20,
                Top = 92,
                Width = 200,
                Height = 20,
                Text = "Новые состояния"
            };
            Controls.Add(title);

            // Multiline entry with `AcceptsReturn`, so Enter inserts a new line here and does not
            // press the accept button; `AcceptsTab` false keeps Tab moving focus.
            _stateNamesTextBox = new TextBox
            {
                Left = 20,
                Top = 118,
                Width = 580,
                Height = 250,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                AcceptsReturn = true,
                AcceptsTab = false
            };
            Controls.Add(_stateNamesTextBox);

            var hint = new Label
            {
                Left = 20,
                Top = 378,
                Width = 580,
                Height = 34,
                Text = "Пример:\r\nКв-1.2\r\nКв-1.3"
            };
            Controls.Add(hint);

            var createButton = new Button
            {
                Left = 360,
                Top = 412,
                Width = 110,
                Height = 30,
                Text = "Создать",
                DialogResult = DialogResult.OK
            };
            Controls.Add(createButton);

            var cancelButton = new Button
            {
                Left = 490,
                Top = 412,
                Width = 110,
                Height = 30,
                Text = "Отмена",
                DialogResult = DialogResult.Cancel
            };
            Controls.Add(cancelButton);

            // Enter triggers Create and Esc triggers Cancel from the other controls. Both buttons
            // close the dialog through their `DialogResult` values.
            AcceptButton = createButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Splits on CRLF or LF, trims each line, drops blank lines, and removes duplicates
        /// ignoring case. For example, "A1\r\n a1 \n\nB2" yields A1 and B2. An empty box gives an
        /// empty list, so the caller must handle zero names.
        /// </summary>
        public IReadOnlyList<string> GetStateNames()
        {
            return (_stateNamesTextBox.Text ?? string.Empty)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => (line ?? string.Empty).Trim())
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
