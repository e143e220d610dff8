/*
 * Fills the Picasso dialog from table templates and turns the dialog back into a template that
 * drives a table build on the active drawing. The constructor loads the global and local template
 * lists and the fonts, wires every handler, then selects a first template or applies a default
 * one. Choosing a template clones it into _current and fills the controls while _loading is set;
 * BuildTemplateFromControls starts from a clone of _current, so ApplyTemplate must have run first.
 * Save and delete write the whole list back to its file, and CreateTable reads the Excel range and
 * passes data and template to the table builder.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn.Models;
using Jalvavia.AddIn.Services;

namespace Jalvavia.AddIn.Forms
{
    /// <summary>
    /// Joins the studio's controls to the table services: templates (global in the user's folder,
    /// local beside the drawing), the Excel source, fonts, and the table build on the active sheet.
    /// </summary>
    public partial class PicassoStudioForm
    {
        private readonly Inventor.Application _application;
        private readonly JalvaviaRuntimeServices _services;
        private readonly DrawingDocument _drawing;
        /// <summary>
        /// Null when the drawing has no folder; SaveAsNewTemplate refuses local saves in that case.
        /// </summary>
        private readonly string _localTemplatesPath;
        /// <summary>
        /// Both lists are kept index for index with the items of their combo box, and
        /// FillTemplateList restores that match after each change.
        /// </summary>
        private readonly List<TableTemplate> _globalTemplates;
        private readonly List<TableTemplate> _localTemplates;

        /// <summary>
        /// The template the controls were filled from. RangeAddress, the default sizes and the
        /// column alignments, which have no control, come from it.
        /// </summary>
        private TableTemplate _current;

        /// <summary>
        /// Set while the code itself changes selections, so OnTemplateChosen ignores the
        /// SelectedIndexChanged events this causes; ResizeValueLists is not guarded by it.
        /// </summary>
        private bool _loading;

        public PicassoStudioForm(Inventor.Application application, JalvaviaRuntimeServices services)
            : this()
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            _services = services ?? throw new ArgumentNullException(nameof(services));
            // The Picasso button lives on the drawing ribbon only, so the active document is a
            // drawing. A drawing never saved has no folder and so no local templates.
            _drawing = application.ActiveDocument as DrawingDocument;
            string drawingFolder = Path.GetDirectoryName(_drawing?.FullFileName ?? string.Empty);
            // A null or empty folder gives no local path, so the local list below stays empty.
            _localTemplatesPath = string.IsNullOrEmpty(drawingFolder)
                ? null
                : Path.Combine(drawingFolder, services.Config.LocalTemplateFileName);

            _globalTemplates = services.TemplateStore.Load(services.TemplatesPath);
            _localTemplates = _localTemplatesPath == null
                ? new List<TableTemplate>()
                : services.TemplateStore.Load(_localTemplatesPath);

            // Fonts are loaded before any template is applied; otherwise the Items.Clear in
            // LoadFonts would drop a font that SelectFont inserted.
            LoadFonts();
            FillTemplateList(comboBoxGlobal, _globalTemplates);
            FillTemplateList(comboBoxLocal, _localTemplates);

            // Handlers are wired before the first selection below, so that selection already runs
            // OnTemplateChosen and sets _current.
            buttonBrowse.Click += delegate { BrowseExcelFile(); };
            // The current sheet is passed as the preferred one, so a reload keeps it when the file
            // still has it.
            buttonRefreshSheets.Click += delegate { ReloadSheets(comboBoxSheet.SelectedItem as string); };
            textBoxExcel.Leave += delegate { ReloadSheets(comboBoxSheet.SelectedItem as string); };
            // Every sheet change, including the one that ReloadSheets makes, fits the width and
            // height lists to that sheet's range.
            comboBoxSheet.SelectedIndexChanged += delegate { ResizeValueLists(); };
            comboBoxGlobal.SelectedIndexChanged += delegate { OnTemplateChosen(comboBoxGlobal, comboBoxLocal, _globalTemplates); };
            comboBoxLocal.SelectedIndexChanged += delegate { OnTemplateChosen(comboBoxLocal, comboBoxGlobal, _localTemplates); };
            buttonSaveTemplate.Click += delegate { SaveChosenTemplate(); };
            buttonDeleteTemplate.Click += delegate { DeleteChosenTemplate(); };
            buttonSaveGlobal.Click += delegate { SaveAsNewTemplate(comboBoxGlobal, _globalTemplates, services.TemplatesPath); };
            // _localTemplatesPath may be null here; SaveAsNewTemplate checks it before anything is
            // built.
            buttonSaveLocal.Click += delegate { SaveAsNewTemplate(comboBoxLocal, _localTemplates, _localTemplatesPath); };
            buttonCreateTable.Click += delegate { CreateTable(); };

            // First global template, otherwise first local, otherwise a default one: each branch
            // ends in ApplyTemplate, so _current is set before any button can read it.
            if (_globalTemplates.Count > 0)
            {
                comboBoxGlobal.SelectedIndex = 0;
            }
            else if (_localTemplates.Count > 0)
            {
                comboBoxLocal.SelectedIndex = 0;
            }
            else
            {
                ApplyTemplate(services.TemplateStore.CreateDefault(services.Config.DefaultTemplateName));
            }

            // A template that brought its own Excel path keeps it; only an empty box takes the
            // configured default, and ReloadSheets(null) then selects its first sheet.
            if (string.IsNullOrWhiteSpace(textBoxExcel.Text) && !string.IsNullOrWhiteSpace(services.Config.DefaultExcelPath))
            {
                textBoxExcel.Text = services.Config.DefaultExcelPath;
                ReloadSheets(null);
            }
        }

        /// <summary>
        /// Items are the names in list order, so a combo index is also the list index; callers that
        /// must not react to the reset set _loading around this call.
        /// </summary>
        private static void FillTemplateList(ComboBox comboBox, List<TableTemplate> templates)
        {
            comboBox.Items.Clear();
            comboBox.Items.AddRange(templates.Select(t => (object)t.Name).ToArray());
        }

        /// <summary>
        /// Clearing the other box raises its own SelectedIndexChanged, which _loading turns away,
        /// so only one box holds a selection at a time, as TryGetChosenTemplate expects.
        /// </summary>
        private void OnTemplateChosen(ComboBox chosen, ComboBox other, List<TableTemplate> templates)
        {
            if (_loading || chosen.SelectedIndex < 0)
            {
                return;
            }

            _loading = true;
            other.SelectedIndex = -1;
            _loading = false;
            ApplyTemplate(templates[chosen.SelectedIndex]);
        }

        private void ApplyTemplate(TableTemplate template)
        {
            // A clone, so edits and later builds never change the list entry until a save puts a
            // new one there.
            _current = _services.TemplateStore.Clone(template);
            _loading = true;
            try
            {
                textBoxExcel.Text = template.ExcelFilePath ?? string.Empty;
                SelectFont(template.FontName);
                // SetValue clamps to the control's limits, so a stored value outside them shows as
                // the nearest limit.
                SetValue(numericTextHeight, template.TextHeight);
                SetValue(numericAnchorX, template.AnchorX);
                SetValue(numericAnchorY, template.AnchorY);
                textBoxColumnValues.Text = FormatValues(template.ColumnWidths);
                // RowHeights runs from the table's bottom row up, as the builder reads it; the form
                // lists the rows from the top, as the Excel sheet does.
                textBoxRowValues.Text = FormatValues(Enumerable.Reverse(template.RowHeights));
                checkBoxAutoWidth.Checked = template.AutoFitTableWidth;
                SetValue(numericTableWidth, template.TargetTableWidth);
                checkBoxAutoRowHeights.Checked = template.AutoRowHeights;
                SetValue(numericX1, template.OneLineRowHeight);
                SetValue(numericX2, template.TwoLineRowHeight);
                SetValue(numericX3, template.ThreeLineRowHeight);
                SetValue(numericX4, template.FourLineRowHeight);
                checkBoxVisibleBorders.Checked = !template.HideGridLines;
            }
            finally
            {
                _loading = false;
            }

            // Called after _loading is cleared: selecting the template's sheet raises
            // ResizeValueLists, which fits the lists just filled to that sheet's range.
            ReloadSheets(template.SheetName);
        }

        /// <summary>
        /// The template the controls describe, named as given; what has no control is kept from
        /// the template they were filled from.
        /// </summary>
        private TableTemplate BuildTemplateFromControls(string name)
        {
            // Cloning _current under the new name keeps RangeAddress, the default sizes and the
            // alignments, which no control edits.
            TableTemplate template = _services.TemplateStore.Clone(_current, name);
            template.ExcelFilePath = textBoxExcel.Text.Trim();
            template.SheetName = comboBoxSheet.SelectedItem as string ?? string.Empty;
            // With no font selected the font of _current is kept.
            template.FontName = comboBoxFont.SelectedItem as string ?? template.FontName;
            template.TextHeight = (double)numericTextHeight.Value;
            template.AnchorX = (double)numericAnchorX.Value;
            template.AnchorY = (double)numericAnchorY.Value;
            // A bad line throws InvalidOperationException; every caller catches it and shows the
            // message.
            template.ColumnWidths = ParseValues(textBoxColumnValues.Text, "ширины столбцов");
            // Turned back to bottom-up order: form lines "1: 8 мм" and "2: 6 мм" give RowHeights
            // [6, 8].
            template.RowHeights = Enumerable.Reverse(ParseValues(textBoxRowValues.Text, "высоты строк")).ToList();
            template.AutoFitTableWidth = checkBoxAutoWidth.Checked;
            template.TargetTableWidth = (double)numericTableWidth.Value;
            template.AutoRowHeights = checkBoxAutoRowHeights.Checked;
            template.OneLineRowHeight = (double)numericX1.Value;
            template.TwoLineRowHeight = (double)numericX2.Value;
            template.ThreeLineRowHeight = (double)numericX3.Value;
            template.FourLineRowHeight = (double)numericX4.Value;
            template.HideGridLines = !checkBoxVisibleBorders.Checked;
            return template;
        }

        private static void SetValue(NumericUpDown box, double value)
        {
            // Example: 250 into a box with Maximum 100 gives 100; a value below Minimum gives
            // Minimum.
            box.Value = Math.Min(box.Maximum, Math.Max(box.Minimum, (decimal)value));
        }

        /// <summary>
        /// One line per column or row, numbered from 1: "1: 6 мм".
        /// </summary>
        private static string FormatValues(IEnumerable<double> values)
        {
            // Invariant culture keeps a dot as decimal point: [6, 12.5] gives "1: 6 мм" and "2:
            // 12.5 мм" on two lines.
            return string.Join(
                "\r\n",
                values.Select((value, index) => (index + 1) + ": " + value.ToString(CultureInfo.InvariantCulture) + " мм"));
        }

        /// <summary>
        /// Reads the lines written by FormatValues; the number before the colon and the unit are
        /// optional, and a comma may stand for the decimal point.
        /// </summary>
        private static List<double> ParseValues(string text, string listName)
        {
            var values = new List<double>();
            // Blank lines are dropped by the split; the number before the colon is ignored, so
            // values keep line order, not their numbering.
            foreach (string rawLine in (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Example: "2: 12,5 мм" keeps " 12,5 мм" after the colon, loses the unit, turns
                // the comma into a dot and parses as 12.5. A line with no colon has IndexOf -1, so
                // the whole line is kept.
                string line = rawLine.Substring(rawLine.IndexOf(':') + 1).Replace("мм", string.Empty).Replace(',', '.').Trim();
                // A line such as "3:" with nothing after the colon is skipped, not read as zero.
                if (line.Length == 0)
                {
                    continue;
                }

                // NumberStyles.Float has no thousands separator, so after the comma swap "1,234"
                // reads as 1.234.
                if (!double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    // The first bad line stops the whole parse; no partial list is returned.
                    throw new InvalidOperationException("Некорректное значение " + listName + ": " + rawLine.Trim());
                }

                values.Add(value);
            }

            return values;
        }

        private void BrowseExcelFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Excel (*.xlsx;*.xlsm;*.xls)|*.xlsx;*.xlsm;*.xls";
                dialog.Title = "Выбор Excel-файла";
                // On cancel the path box and sheet list stay as they were.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                textBoxExcel.Text = dialog.FileName;
                // A new file has no remembered sheet, so its first sheet is selected.
                ReloadSheets(null);
            }
        }

        private void ReloadSheets(string preferredSheet)
        {
            string path = textBoxExcel.Text.Trim();
            // Cleared first, so a missing file or a failed read leaves no sheet, and CreateTable
            // then asks for one.
            comboBoxSheet.Items.Clear();
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                comboBoxSheet.Items.AddRange(_services.ExcelService.GetSheetNames(path).Cast<object>().ToArray());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Не удалось загрузить листы Excel: " + ex.Message, "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Preferred sheet if present, else the first, else none; setting the index raises
            // SelectedIndexChanged and so ResizeValueLists.
            int index = preferredSheet == null ? -1 : comboBoxSheet.Items.IndexOf(preferredSheet);
            comboBoxSheet.SelectedIndex = index >= 0 ? index : (comboBoxSheet.Items.Count > 0 ? 0 : -1);
        }

        /// <summary>
        /// A chosen sheet gets one width per column and one height per row of its effective range:
        /// the values already there stay, new ones take the template's defaults.
        /// </summary>
        private void ResizeValueLists()
        {
            string sheetName = comboBoxSheet.SelectedItem as string;
            if (string.IsNullOrEmpty(sheetName))
            {
                return;
            }

            try
            {
                // The range comes from the file, the chosen sheet and the template's RangeAddress;
                // errors from here or from a bad line in either list end in the message below, and
                // the lists stay unchanged.
                RangeInfo range = _services.ExcelService.GetEffectiveRangeInfo(textBoxExcel.Text.Trim(), sheetName, _current.RangeAddress);
                // Example: widths [30, 40, 25] for a range of 5 columns with default width 20 give
                // [30, 40, 25, 20, 20]; for 2 columns, [30, 40].
                textBoxColumnValues.Text = FormatValues(ResizeList(ParseValues(textBoxColumnValues.Text, "ширины столбцов"), range.ColCount, _current.DefaultColumnWidth));
                // Rows are cut or added at the end of the form's list, which is the bottom of the
                // table, since the form lists rows top-down.
                textBoxRowValues.Text = FormatValues(ResizeList(ParseValues(textBoxRowValues.Text, "высоты строк"), range.RowCount, _current.DefaultRowHeight));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static List<double> ResizeList(List<double> values, int count, double fillValue)
        {
            // A count of zero or less gives an empty list, as Take returns nothing and the loop
            // never runs.
            List<double> result = values.Take(count).ToList();
            while (result.Count < count)
            {
                result.Add(fillValue);
            }

            return result;
        }

        /// <summary>
        /// Recent fonts first, newest first, then the installed ones.
        /// </summary>
        private void LoadFonts()
        {
            List<string> fonts = ReadRecentFonts();
            using (var installed = new InstalledFontCollection())
            {
                // Installed families already in the recent list are left out, so no name appears
                // twice.
                fonts.AddRange(installed.Families.Select(f => f.Name).Where(name => !fonts.Contains(name)));
            }

            comboBoxFont.Items.Clear();
            comboBoxFont.Items.AddRange(fonts.Cast<object>().ToArray());
        }

        private List<string> ReadRecentFonts()
        {
            string path = _services.RecentFontsPath;
            if (!File.Exists(path))
            {
                return new List<string>();
            }

            // A missing file gives an empty list; blank lines are dropped and duplicates that
            // differ only in case collapse onto the first, newest entry, up to MaxRecentFonts
            // names.
            return File.ReadAllLines(path, Encoding.UTF8)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(_services.Config.MaxRecentFonts)
                .ToList();
        }

        private void RememberFont(string fontName)
        {
            List<string> recent = ReadRecentFonts();
            // Move to front: with a file listing "Arial" then "GOST", remembering "gost" writes
            // "gost" then "Arial".
            recent.RemoveAll(name => string.Equals(name, fontName, StringComparison.OrdinalIgnoreCase));
            recent.Insert(0, fontName);
            File.WriteAllLines(_services.RecentFontsPath, recent.Take(_services.Config.MaxRecentFonts), Encoding.UTF8);
        }

        private void SelectFont(string fontName)
        {
            if (string.IsNullOrWhiteSpace(fontName))
            {
                return;
            }

            if (!comboBoxFont.Items.Contains(fontName))
            {
                // A font not in the list, such as one not installed here, is put at the top so the
                // template's font can still be shown and kept.
                comboBoxFont.Items.Insert(0, fontName);
            }

            comboBoxFont.SelectedItem = fontName;
        }

        private bool TryGetChosenTemplate(out ComboBox comboBox, out List<TableTemplate> templates, out string path)
        {
            // The global box wins when it has a selection; OnTemplateChosen keeps only one box
            // selected, so this picks the box the user chose.
            bool global = comboBoxGlobal.SelectedIndex >= 0;
            comboBox = global ? comboBoxGlobal : comboBoxLocal;
            templates = global ? _globalTemplates : _localTemplates;
            // A local selection implies a local path, since the local list stays empty without
            // one.
            path = global ? _services.TemplatesPath : _localTemplatesPath;
            // With neither box selected the local box is checked and the user is warned.
            if (comboBox.SelectedIndex < 0)
            {
                MessageBox.Show(this, "Выберите шаблон.", "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        private void SaveChosenTemplate()
        {
            try
            {
                if (!TryGetChosenTemplate(out ComboBox comboBox, out List<TableTemplate> templates, out string path))
                {
                    return;
                }

                int index = comboBox.SelectedIndex;
                // The entry keeps its old name; the name box is not read, so the combo items need
                // no refill.
                templates[index] = BuildTemplateFromControls(templates[index].Name);
                _services.TemplateStore.Save(path, templates);
                // _current follows the saved entry, so later builds keep its fields that have no
                // control.
                _current = _services.TemplateStore.Clone(templates[index]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DeleteChosenTemplate()
        {
            try
            {
                if (!TryGetChosenTemplate(out ComboBox comboBox, out List<TableTemplate> templates, out string path))
                {
                    return;
                }

                templates.RemoveAt(comboBox.SelectedIndex);
                _services.TemplateStore.Save(path, templates);
                _loading = true;
                // The refill leaves no selection; the controls and _current still hold the deleted
                // template until another is chosen.
                FillTemplateList(comboBox, templates);
                _loading = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the controls as a template named by "Имя"; a template of that name is replaced.
        /// </summary>
        private void SaveAsNewTemplate(ComboBox comboBox, List<TableTemplate> templates, string path)
        {
            string name = textBoxTemplateName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "Введите имя шаблона.", "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Only the local save can get a null path, when the drawing has no folder.
            if (path == null)
            {
                MessageBox.Show(this, "Локальный шаблон хранится рядом с чертежом: сначала сохраните чертёж.", "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                TableTemplate template = BuildTemplateFromControls(name);
                // Names match ignoring case, so "Табл" replaces "ТАБЛ" in its place instead of
                // adding a second entry.
                int index = templates.FindIndex(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    templates[index] = template;
                }
                else
                {
                    templates.Add(template);
                    index = templates.Count - 1;
                }

                _services.TemplateStore.Save(path, templates);
                _loading = true;
                FillTemplateList(comboBox, templates);
                _loading = false;
                // Set with _loading cleared, so OnTemplateChosen runs: the other box loses its
                // selection and the controls reload from the saved template.
                comboBox.SelectedIndex = index;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CreateTable()
        {
            string excelPath = textBoxExcel.Text.Trim();
            if (!File.Exists(excelPath))
            {
                MessageBox.Show(this, "Выберите существующий Excel-файл.", "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string sheetName = comboBoxSheet.SelectedItem as string;
            if (string.IsNullOrEmpty(sheetName))
            {
                MessageBox.Show(this, "Выберите лист Excel.", "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // The controls are used as they stand without being saved; the name is that of
                // _current.
                TableTemplate template = BuildTemplateFromControls(_current.Name);
                ExcelTableData tableData = _services.ExcelService.ReadTable(excelPath, sheetName, template.RangeAddress);
                TableBuildResult result = _services.TableBuilder.BuildTable(_application, _drawing, tableData, template);
                // TopMm minus BottomMm: 120 and 87.5 show as "32.5"; "0.##" rounds to two decimals
                // and drops trailing zeros.
                textBoxPreviewHeight.Text = (result.TopMm - result.BottomMm).ToString("0.##", CultureInfo.InvariantCulture);
                textBoxPreviewWidth.Text = (result.RightMm - result.LeftMm).ToString("0.##", CultureInfo.InvariantCulture);
                // Reached only when the build did not throw, so only fonts of built tables enter
                // the recent list.
                RememberFont(template.FontName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Picasso", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
