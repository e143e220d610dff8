/*
 * Defines a find/replace pair and a fixed-layout dialog that gathers the pairs, the kinds of text
 * to change and which sheets to scan. Its public properties read the controls at the moment they
 * are called, so callers see what is on screen then. Three events tell the owner which action the
 * user asked for, and the owner then reads the properties; closing is handled by the form itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvavia.AddIn.Forms
{
    /// <summary>
    /// One find/replace pair of the Scribe grid.
    /// </summary>
    public sealed class ScribeTextPair
    {
        /// <summary>
        /// Both texts start empty, so a pair never holds null.
        /// </summary>
        public string FindText { get; set; } = string.Empty;
        public string ReplaceText { get; set; } = string.Empty;
    }

    /// <summary>
    /// Modeless Scribe window: the pairs, the kinds of text to change and the sheets to scan. The
    /// buttons only raise events; ScribeTextReplaceService does the work.
    /// </summary>
    public sealed class ScribeTextReplaceForm : Form
    {
        private readonly DataGridView _pairsGrid;
        private readonly CheckBox _viewLabelsCheckBox;
        private readonly CheckBox _generalNotesCheckBox;
        private readonly CheckBox _leaderNotesCheckBox;
        private readonly CheckBox _sketchTextCheckBox;
        private readonly CheckBox _sheetNamesCheckBox;
        private readonly CheckBox _weldingSymbolsCheckBox;
        private readonly CheckBox _roughnessSymbolsCheckBox;
        private readonly RadioButton _allSheetsRadioButton;
        private readonly RadioButton _sheetListRadioButton;
        private readonly TextBox _sheetListTextBox;

        public ScribeTextReplaceForm()
        {
            Text = "Scribe";
            Width = 640;
            Height = 520;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);

            // AllowUserToAddRows keeps an empty new row at the bottom, which ReplacementPairs
            // skips.
            _pairsGrid = new DataGridView
            {
                Left = 20,
                Top = 18,
                Width = 585,
                Height = 200,
                AllowUserToAddRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false
            };
            // Column order matters: ReplacementPairs reads cell 0 as the find text and cell 1 as
            // the replace text.
            _pairsGrid.Columns.Add("FindText", "Найти");
            _pairsGrid.Columns.Add("ReplaceText", "Заменить на");
            Controls.Add(_pairsGrid);

            var kindsGroup = new GroupBox { Left = 20, Top = 230, Width = 285, Height = 200, Text = "Что заменять" };
            // View labels, general notes and sketch text start checked; the other four start
            // clear.
            _viewLabelsCheckBox = AddCheckBox(kindsGroup, 0, "Имена и подписи видов", true);
            _generalNotesCheckBox = AddCheckBox(kindsGroup, 1, "Примечания", true);
            _leaderNotesCheckBox = AddCheckBox(kindsGroup, 2, "Выноски", false);
            _sketchTextCheckBox = AddCheckBox(kindsGroup, 3, "Текст в эскизах", true);
            _sheetNamesCheckBox = AddCheckBox(kindsGroup, 4, "Имена листов", false);
            _weldingSymbolsCheckBox = AddCheckBox(kindsGroup, 5, "Обозначения сварки", false);
            _roughnessSymbolsCheckBox = AddCheckBox(kindsGroup, 6, "Шероховатость", false);
            Controls.Add(kindsGroup);

            var sheetsGroup = new GroupBox { Left = 320, Top = 230, Width = 285, Height = 200, Text = "Листы" };
            // The active-sheet choice has no field: it is the case where UseAllSheets and
            // UseSheetList are both false, as the three buttons share one group and exclude each
            // other.
            var activeSheetRadioButton = new RadioButton { Left = 12, Top = 22, Width = 260, Text = "Активный лист", Checked = true };
            _allSheetsRadioButton = new RadioButton { Left = 12, Top = 48, Width = 260, Text = "Все листы" };
            _sheetListRadioButton = new RadioButton { Left = 12, Top = 74, Width = 260, Text = "Листы по номерам" };
            _sheetListTextBox = new TextBox { Left = 30, Top = 100, Width = 240 };
            // The hint shows the number format only; SheetListText passes the raw text and does
            // not check it.
            var sheetListHint = new Label { Left = 30, Top = 126, Width = 240, Height = 20, Text = "Например: 1,3,5-7" };
            sheetsGroup.Controls.AddRange(new Control[] { activeSheetRadioButton, _allSheetsRadioButton, _sheetListRadioButton, _sheetListTextBox, sheetListHint });
            Controls.Add(sheetsGroup);

            // A button whose event has no handler does nothing, as ?.Invoke skips a null event.
            AddButton(20, "Предпросмотр", delegate { PreviewRequested?.Invoke(this, EventArgs.Empty); });
            AddButton(170, "Заменить", delegate { ReplaceRequested?.Invoke(this, EventArgs.Empty); });
            AddButton(320, "Отменить", delegate { UndoRequested?.Invoke(this, EventArgs.Empty); });
            AddButton(495, "Закрыть", delegate { Close(); });
        }

        /// <summary>
        /// Each is raised with the form as sender and EventArgs.Empty, so handlers get the choices
        /// from the properties.
        /// </summary>
        public event EventHandler PreviewRequested;
        public event EventHandler ReplaceRequested;
        public event EventHandler UndoRequested;

        /// <summary>
        /// The grid's pairs in row order; the empty new-row line at the end is left out.
        /// </summary>
        public IReadOnlyList<ScribeTextPair> ReplacementPairs
        {
            get
            {
                // A new list is built on each read, so a caller's copy does not follow later edits
                // in the grid.
                var pairs = new List<ScribeTextPair>();
                foreach (DataGridViewRow row in _pairsGrid.Rows)
                {
                    if (row.IsNewRow)
                    {
                        continue;
                    }

                    // Rows the user started and then left blank are still added, with both texts
                    // empty; Convert.ToString gives an empty string for an empty cell.
                    pairs.Add(new ScribeTextPair
                    {
                        FindText = Convert.ToString(row.Cells[0].Value) ?? string.Empty,
                        ReplaceText = Convert.ToString(row.Cells[1].Value) ?? string.Empty
                    });
                }

                return pairs;
            }
        }

        public bool ReplaceViewLabels => _viewLabelsCheckBox.Checked;
        public bool ReplaceGeneralNotes => _generalNotesCheckBox.Checked;
        public bool ReplaceLeaderNotes => _leaderNotesCheckBox.Checked;
        public bool ReplaceSketchText => _sketchTextCheckBox.Checked;
        public bool ReplaceSheetNames => _sheetNamesCheckBox.Checked;
        public bool ReplaceWeldingSymbols => _weldingSymbolsCheckBox.Checked;
        public bool ReplaceRoughnessSymbols => _roughnessSymbolsCheckBox.Checked;
        public bool UseAllSheets => _allSheetsRadioButton.Checked;
        public bool UseSheetList => _sheetListRadioButton.Checked;
        public string SheetListText => _sheetListTextBox.Text;

        private static CheckBox AddCheckBox(GroupBox group, int index, string text, bool isChecked)
        {
            // Rows are 24 pixels apart from 22: index 6 lands at 166, inside the group's height of
            // 200.
            var checkBox = new CheckBox { Left = 12, Top = 22 + index * 24, Width = 260, Text = text, Checked = isChecked };
            group.Controls.Add(checkBox);
            return checkBox;
        }

        private void AddButton(int left, string text, EventHandler click)
        {
            // Every button sits in the same row at Top 445; only the left edge differs.
            var button = new Button { Left = left, Top = 445, Width = 110, Height = 30, Text = text };
            button.Click += click;
            Controls.Add(button);
        }
    }
}
