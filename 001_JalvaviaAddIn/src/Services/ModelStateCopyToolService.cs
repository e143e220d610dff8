/*
 * Drives a dialog that fills Inventor model states of the active part or assembly from an Excel
 * sheet. In the sheet, row one holds user-parameter names, row two their value types, and each
 * later row has a state name in the first column followed by parameter values. Execute checks the
 * document, remembers the active state and wires the form's buttons either to write row three into
 * the one existing state or to copy a chosen template state once for each row below the template's
 * own row. Each value becomes an Inventor expression written to a user parameter of the active
 * state, through late-bound reflection helpers. Both operations restore the originally active
 * state in a finally block, and progress and errors go to a log file under the roaming application
 * data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalvavia.AddIn.Forms;

namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Holds no state of its own except the Excel helper, so each Execute call builds a fresh form
    /// and passes document, definition and states collection to the handlers through closures.
    /// </summary>
    public sealed class ModelStateCopyToolService
    {
        /// <summary>
        /// One instance serves both the sheet listing and the row reads for every form this service
        /// opens.
        /// </summary>
        private readonly ExcelInteropService _excelService = new ExcelInteropService();

        public void Execute(Inventor.Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            Inventor.Document document = application.ActiveDocument;
            // Any other document kind, or no open document at all (null fails both type checks),
            // stops here before any model state is touched.
            if (!(document is Inventor.PartDocument) && !(document is Inventor.AssemblyDocument))
            {
                MessageBox.Show("Mimic-M работает только в детали или сборке.", "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            object componentDefinition = GetComponentDefinition(document);
            // TryGetProperty returns null when the property is absent or throws, so a document
            // without model-state support reaches the warning below instead of an exception.
            object modelStates = TryGetProperty(componentDefinition, "ModelStates");
            if (modelStates == null)
            {
                MessageBox.Show("В этом документе недоступны Model State.", "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Captured once, before the dialog opens; every later restore goes back to this name,
            // not to whatever state was active when a button was pressed.
            string originalStateName = GetActiveModelStateName(componentDefinition, modelStates);
            string documentDirectory = GetDocumentDirectory(document);

            // The handlers close over document, definition and states; on success they set
            // DialogResult and close the form, which ends ShowDialog and disposes it here, while
            // on error the form stays open so the user can correct the inputs and retry.
            using (MimicModelDraftForm form = new MimicModelDraftForm())
            {
                InitializeForm(form, modelStates, originalStateName, documentDirectory);

                form.BrowseExcelButton.Click += delegate { BrowseExcelFile(form, documentDirectory); };
                // Leaving the path box after typing a path reloads the sheet list, the same as
                // choosing a file through Browse.
                form.ExcelPathTextBox.Leave += delegate { LoadSheetsIntoForm(form); };
                form.ImportVariablesButton.Click += delegate { ImportVariables(document, componentDefinition, modelStates, originalStateName, form); };
                form.CreateStatesButton.Click += delegate { CreateStates(document, componentDefinition, modelStates, originalStateName, form); };

                form.ShowDialog();
            }
        }

        /// <summary>
        /// Fills the template list with the current state names, preselects the active state if it
        /// is among them (compared case-insensitively) or else the first one, and tries to prefill
        /// an Excel path from the document's folder.
        /// </summary>
        private void InitializeForm(MimicModelDraftForm form, object modelStates, string originalStateName, string documentDirectory)
        {
            List<string> stateNames = GetModelStateNames(modelStates);
            form.TemplateStateComboBox.Items.Clear();
            form.TemplateStateComboBox.Items.AddRange(stateNames.Cast<object>().ToArray());

            if (!string.IsNullOrWhiteSpace(originalStateName) && stateNames.Contains(originalStateName, StringComparer.OrdinalIgnoreCase))
            {
                // The stored item is taken from the list itself, so its exact casing is preserved
                // even when the active name differs only in case.
                form.TemplateStateComboBox.SelectedItem = stateNames.First(name => string.Equals(name, originalStateName, StringComparison.OrdinalIgnoreCase));
            }
            else if (stateNames.Count > 0)
            {
                form.TemplateStateComboBox.SelectedIndex = 0;
            }

            // Importing variables is offered only when exactly one named state exists;
            // ImportVariables checks the live Count again before writing.
            form.SetImportEnabled(stateNames.Count == 1);

            string candidate = FindInitialExcelPath(documentDirectory);
            if (!string.IsNullOrWhiteSpace(candidate))
            {
                form.ExcelPathTextBox.Text = candidate;
                // Loading sheets right away means a prefilled path arrives with its sheet already
                // selected.
                LoadSheetsIntoForm(form);
            }
        }

        private void BrowseExcelFile(MimicModelDraftForm form, string documentDirectory)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Excel (*.xlsx;*.xlsm;*.xls)|*.xlsx;*.xlsm;*.xls|Все файлы (*.*)|*.*";
                dialog.Title = "Выбор Excel-файла";
                // An unsaved document gives an empty directory, which fails Directory.Exists, so
                // the dialog starts in the user's documents folder instead.
                dialog.InitialDirectory = Directory.Exists(documentDirectory)
                    ? documentDirectory
                    : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // A path that already points at an existing file overrides the start folder and
                // preselects that file.
                if (!string.IsNullOrWhiteSpace(form.ExcelPathTextBox.Text) && File.Exists(form.ExcelPathTextBox.Text))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(form.ExcelPathTextBox.Text);
                    dialog.FileName = Path.GetFileName(form.ExcelPathTextBox.Text);
                }

                if (dialog.ShowDialog(form) != DialogResult.OK)
                {
                    return;
                }

                form.ExcelPathTextBox.Text = dialog.FileName;
                LoadSheetsIntoForm(form);
            }
        }

        /// <summary>
        /// Clears the sheet list first, so a missing or wrong path leaves it empty instead of
        /// showing sheets of an earlier file; the first sheet is selected when any are found.
        /// </summary>
        private void LoadSheetsIntoForm(MimicModelDraftForm form)
        {
            string path = form.ExcelPathTextBox.Text?.Trim() ?? string.Empty;
            form.SheetComboBox.Items.Clear();
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                List<string> sheets = _excelService.GetSheetNames(path);
                form.SheetComboBox.Items.AddRange(sheets.Cast<object>().ToArray());
                if (sheets.Count > 0)
                {
                    form.SheetComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                AppendLog("Не удалось загрузить список листов Excel.", ex);
                MessageBox.Show("Не удалось загрузить листы Excel.", "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the values of the first data row (index 2, the third row read) into the
        /// document's only model state, then closes the form on success.
        /// </summary>
        private void ImportVariables(Inventor.Document document, object componentDefinition, object modelStates, string originalStateName, MimicModelDraftForm form)
        {
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                ValidateCommonInputs(form);

                // Count is read again from the live collection, because the form's button state
                // was set when the dialog opened.
                if (ConvertToInt(TryGetProperty(modelStates, "Count")) != 1)
                {
                    MessageBox.Show("Импорт переменных доступен только если в файле одно состояние.", "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                IReadOnlyList<string[]> rows = _excelService.ReadUsedRangeRows(form.ExcelPathTextBox.Text.Trim(), form.SelectedSheetName);
                MimicExcelDefinition definition = ParseDefinition(rows);

                // The original state is activated before writing, because
                // ApplyRowValuesToActiveState changes parameters of whichever state is active.
                ActivateModelState(componentDefinition, modelStates, originalStateName);
                // The 3 passed here is only the row number used in log messages; it matches
                // rows[2] counted from one.
                ApplyRowValuesToActiveState(componentDefinition, definition, rows[2], 3);
                UpdateDocument(document);

                stopwatch.Stop();
                AppendLog("Импорт переменных завершён успешно.");
                ShowResultDialog(
                    "Переменные импортированы в текущее состояние." + Environment.NewLine +
                    "На выполнение затрачено " + FormatElapsed(stopwatch.Elapsed),
                    "Импорт завершён");

                form.DialogResult = DialogResult.OK;
                form.Close();
            }
            catch (Exception ex)
            {
                AppendLog("Ошибка импорта переменных.", ex);
                ShowFriendlyError(ex);
            }
            finally
            {
                ActivateModelState(componentDefinition, modelStates, originalStateName);
                UpdateDocument(document);
            }
        }

        /// <summary>
        /// Finds the template's own row in the sheet, then walks the rows below it, copying the
        /// template into each named state that does not exist yet, activating it and writing that
        /// row's values. Existing states with those names are overwritten with the row's values,
        /// not copied again.
        /// </summary>
        private void CreateStates(Inventor.Document document, object componentDefinition, object modelStates, string originalStateName, MimicModelDraftForm form)
        {
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                ValidateCommonInputs(form);

                string templateStateName = form.SelectedTemplateStateName;
                if (string.IsNullOrWhiteSpace(templateStateName))
                {
                    MessageBox.Show("Выберите шаблонное состояние.", "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                IReadOnlyList<string[]> rows = _excelService.ReadUsedRangeRows(form.ExcelPathTextBox.Text.Trim(), form.SelectedSheetName);
                MimicExcelDefinition definition = ParseDefinition(rows);
                // The template row marks where the data for new states begins: with the template
                // in row index 3, the loop starts at index 4.
                int anchorRowNumber = FindAnchorRow(rows, templateStateName);
                if (anchorRowNumber < 0)
                {
                    MessageBox.Show("состояние не найдено", "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Rows processed count both created and updated states, so a requested count of 2
                // stops after two rows whatever their mix; a count of zero or less processes none.
                int requestedCount = form.RequestedStateCount;
                int createdCount = 0;
                int updatedCount = 0;

                // Besides the count, the loop ends at the last row read or, below, at the first
                // row whose name cell is blank, so a gap in the list ends the run.
                for (int rowIndex = anchorRowNumber + 1; rowIndex < rows.Count && createdCount + updatedCount < requestedCount; rowIndex++)
                {
                    string[] row = rows[rowIndex];
                    string newStateName = GetCell(row, 0);
                    if (string.IsNullOrWhiteSpace(newStateName))
                    {
                        break;
                    }

                    if (!ModelStateExists(modelStates, newStateName))
                    {
                        // A failure to create throws and aborts the whole run; states handled in
                        // earlier iterations keep their changes, since only the original state is
                        // reactivated afterwards.
                        if (!TryCreateModelStateCopy(modelStates, templateStateName, newStateName))
                        {
                            throw new InvalidOperationException("Не удалось создать состояние модели: " + newStateName);
                        }

                        createdCount++;
                        AppendLog("Создано состояние: " + newStateName);
                    }
                    else
                    {
                        updatedCount++;
                        AppendLog("Обновляется существующее состояние: " + newStateName);
                    }

                    // The target state must be active first, since the values are written to the
                    // active state; the document is updated after each row before the next state
                    // is activated.
                    ActivateModelState(componentDefinition, modelStates, newStateName);
                    // rowIndex + 1 is the row counted from one, used only in the log message of a
                    // rejected value.
                    ApplyRowValuesToActiveState(componentDefinition, definition, row, rowIndex + 1);
                    UpdateDocument(document);
                }

                // Restoring the original state before the summary makes the reported total reflect
                // the document as the user will see it; the finally block repeats this on every
                // path.
                ActivateModelState(componentDefinition, modelStates, originalStateName);
                UpdateDocument(document);

                stopwatch.Stop();
                // Read from the live collection, so the total includes states that existed before
                // this run.
                int totalStates = ConvertToInt(TryGetProperty(modelStates, "Count"));
                AppendLog("Создание состояний завершено успешно.");
                ShowResultDialog(
                    updatedCount + " - состояний обновлено" + Environment.NewLine +
                    createdCount + " - состояний создано" + Environment.NewLine +
                    totalStates + " - состояний имеет файл на данный момент" + Environment.NewLine +
                    "На выполнение затрачено " + FormatElapsed(stopwatch.Elapsed),
                    "Mimic-M");

                form.DialogResult = DialogResult.OK;
                form.Close();
            }
            catch (Exception ex)
            {
                AppendLog("Ошибка создания состояний.", ex);
                ShowFriendlyError(ex);
            }
            finally
            {
                ActivateModelState(componentDefinition, modelStates, originalStateName);
                UpdateDocument(document);
            }
        }

        /// <summary>
        /// Throws with a user-facing message instead of returning a result; the callers' catch
        /// blocks show that message, so the check also aborts the operation.
        /// </summary>
        private static void ValidateCommonInputs(MimicModelDraftForm form)
        {
            string excelPath = form.ExcelPathTextBox.Text?.Trim() ?? string.Empty;
            if (!File.Exists(excelPath))
            {
                throw new InvalidOperationException("Выберите корректный Excel-файл.");
            }

            if (string.IsNullOrWhiteSpace(form.SelectedSheetName))
            {
                throw new InvalidOperationException("Выберите лист Excel.");
            }
        }

        /// <summary>
        /// Builds the column list from the header row and the type row. Column 0 is always taken as
        /// the state name whatever its type cell says; any other column with a blank header is
        /// skipped, so its type cell is never checked. For example, headers "State, Width, Note"
        /// with types ", длина - мм, текст" yield Width as a length and Note as text.
        /// </summary>
        private static MimicExcelDefinition ParseDefinition(IReadOnlyList<string[]> rows)
        {
            if (rows == null || rows.Count < 3)
            {
                throw new InvalidOperationException("В Excel недостаточно данных. Нужны строки заголовков, типов и значений.");
            }

            string[] headers = rows[0];
            string[] types = rows[1];
            // The wider of the two rows decides how many columns are examined, so a type written
            // beyond the last header is still reached, and GetCell returns empty for the shorter
            // row.
            int columnCount = Math.Max(headers.Length, types.Length);
            if (columnCount == 0)
            {
                throw new InvalidOperationException("В Excel не найдены столбцы.");
            }

            MimicExcelDefinition definition = new MimicExcelDefinition();
            definition.Columns.Add(new MimicExcelColumn
            {
                Index = 0,
                Name = GetCell(headers, 0),
                Type = MimicValueType.StateName
            });

            for (int index = 1; index < columnCount; index++)
            {
                string name = GetCell(headers, index);
                string typeText = GetCell(types, index);
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                definition.Columns.Add(new MimicExcelColumn
                {
                    Index = index,
                    Name = name.Trim(),
                    Type = ParseValueType(typeText)
                });
            }

            return definition;
        }

        /// <summary>
        /// Searches only from index 2 on, so the header and type rows can never match a state name;
        /// returns the zero-based index of the first case-insensitive match, or -1 when there is
        /// none.
        /// </summary>
        private static int FindAnchorRow(IReadOnlyList<string[]> rows, string stateName)
        {
            for (int rowIndex = 2; rowIndex < rows.Count; rowIndex++)
            {
                if (string.Equals(GetCell(rows[rowIndex], 0), stateName, StringComparison.OrdinalIgnoreCase))
                {
                    return rowIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches the trimmed type text exactly, including case and spacing; a blank type or the
        /// ignore keyword yields Ignore, and any other text throws, which aborts parsing of the
        /// whole sheet.
        /// </summary>
        private static MimicValueType ParseValueType(string typeText)
        {
            switch ((typeText ?? string.Empty).Trim())
            {
                case "длина - мм":
                    return MimicValueType.LengthMm;
                case "масса - г":
                    return MimicValueType.MassGram;
                case "наклон - град":
                    return MimicValueType.AngleDeg;
                case "число":
                    return MimicValueType.Number;
                case "текст":
                    return MimicValueType.Text;
                case "логика":
                    return MimicValueType.Logic;
                case "":
                case "игнор":
                    return MimicValueType.Ignore;
                default:
                    throw new InvalidOperationException("Неизвестный тип переменной: " + typeText);
            }
        }

        /// <summary>
        /// Writes one row's values into the active state's user parameters, column by column in
        /// sheet order. The state-name and ignored columns are skipped, and so is any blank cell,
        /// which leaves that parameter as it was.
        /// </summary>
        private void ApplyRowValuesToActiveState(object componentDefinition, MimicExcelDefinition definition, string[] row, int excelRowNumber)
        {
            object parameters = TryGetProperty(componentDefinition, "Parameters");
            object userParameters = TryGetProperty(parameters, "UserParameters");
            if (userParameters == null)
            {
                throw new InvalidOperationException("Не удалось получить User Parameters.");
            }

            foreach (MimicExcelColumn column in definition.Columns)
            {
                if (column.Type == MimicValueType.StateName || column.Type == MimicValueType.Ignore)
                {
                    continue;
                }

                string rawValue = GetCell(row, column.Index);
                if (string.IsNullOrWhiteSpace(rawValue))
                {
                    continue;
                }

                try
                {
                    EnsureParameterValue(userParameters, column.Name, column.Type, rawValue);
                    AppendLog("Параметр обновлён: " + column.Name + " = " + rawValue);
                }
                catch (Exception ex)
                {
                    AppendLog("Некорректный тип данных. Excel row=" + excelRowNumber + ", column=" + (column.Index + 1) + ", parameter=" + column.Name + ", value=" + rawValue, ex);
                    throw new InvalidOperationException("некорректный тип данных", ex);
                }
            }
        }

        /// <summary>
        /// Makes sure a user parameter with the given name holds the value, creating it when the
        /// lookup by name finds nothing.
        /// </summary>
        private static void EnsureParameterValue(object userParameters, string parameterName, MimicValueType type, string rawValue)
        {
            // InvokeProperty returns null instead of throwing when no parameter has this name, and
            // that null is what leads to creating the parameter below.
            object parameter = InvokeProperty(userParameters, "Item", new object[] { parameterName });
            // A parameter whose units do not match the column type is deleted and then recreated
            // with the right units, because only its Expression would be replaced otherwise.
            // A parameter that Delete leaves in place, such as one in use, is read again and only
            // its Expression is replaced.
            if (parameter != null && !IsCompatibleParameterType(parameter, type))
            {
                TryInvoke(parameter, "Delete", null);
                parameter = InvokeProperty(userParameters, "Item", new object[] { parameterName });
            }

            // Null here covers both a name that never existed and one whose Delete succeeded, so
            // both get a new parameter with the column's units.
            if (parameter == null)
            {
                CreateParameter(userParameters, parameterName, type, rawValue);
                return;
            }

            string expression = BuildExpression(type, rawValue);
            // SetProperty lets errors through, so a rejected expression reaches the caller,
            // where it is logged with its row and column.
            SetProperty(parameter, "Expression", expression);
        }

        /// <summary>
        /// Text and logic values are added by value with text or boolean units; the numeric kinds
        /// are added as an expression that already carries its unit, together with the matching
        /// unit string. StateName and Ignore columns never get here, and would throw.
        /// </summary>
        private static object CreateParameter(object userParameters, string parameterName, MimicValueType type, string rawValue)
        {
            switch (type)
            {
                case MimicValueType.Text:
                    return InvokeMethod(userParameters, "AddByValue", new object[] { parameterName, rawValue, Inventor.UnitsTypeEnum.kTextUnits });
                case MimicValueType.Logic:
                    return InvokeMethod(userParameters, "AddByValue", new object[] { parameterName, ParseBooleanValue(rawValue), Inventor.UnitsTypeEnum.kBooleanUnits });
                case MimicValueType.LengthMm:
                case MimicValueType.MassGram:
                case MimicValueType.AngleDeg:
                case MimicValueType.Number:
                    return InvokeMethod(userParameters, "AddByExpression", new object[] { parameterName, BuildExpression(type, rawValue), GetUnitsSpecifier(type) });
                default:
                    throw new InvalidOperationException("Неподдерживаемый тип параметра.");
            }
        }

        /// <summary>
        /// Compares the parameter's Units text, trimmed and lowercased, with what each column type
        /// expects; a Units value that cannot be read becomes an empty string and so never matches,
        /// which sends the parameter to deletion.
        /// </summary>
        private static bool IsCompatibleParameterType(object parameter, MimicValueType type)
        {
            string units = ConvertToString(TryGetProperty(parameter, "Units")).Trim().ToLowerInvariant();
            switch (type)
            {
                case MimicValueType.LengthMm:
                    return units == "mm";
                case MimicValueType.MassGram:
                    return units == "g";
                case MimicValueType.AngleDeg:
                    return units == "deg";
                case MimicValueType.Number:
                    // Unitless numbers are accepted under either of the two spellings checked
                    // here.
                    return units == "ul" || units == "unitless";
                case MimicValueType.Text:
                    return units == "text";
                case MimicValueType.Logic:
                    return units == "boolean";
                default:
                    return false;
            }
        }

        /// <summary>
        /// Turns a cell into expression text in invariant culture with a unit suffix for the
        /// numeric kinds; for example "12,5" in a length column becomes "12.5 mm".
        /// </summary>
        private static string BuildExpression(MimicValueType type, string rawValue)
        {
            switch (type)
            {
                case MimicValueType.LengthMm:
                    return ParseNumericValue(rawValue).ToString(CultureInfo.InvariantCulture) + " mm";
                case MimicValueType.MassGram:
                    return ParseNumericValue(rawValue).ToString(CultureInfo.InvariantCulture) + " g";
                case MimicValueType.AngleDeg:
                    return ParseNumericValue(rawValue).ToString(CultureInfo.InvariantCulture) + " deg";
                case MimicValueType.Number:
                    return ParseNumericValue(rawValue).ToString(CultureInfo.InvariantCulture) + " ul";
                case MimicValueType.Text:
                    // Text is wrapped in double quotes with inner quotes doubled, so a cell
                    // holding say "hi" becomes "say ""hi""" inside the outer quotes.
                    return "\"" + rawValue.Replace("\"", "\"\"") + "\"";
                case MimicValueType.Logic:
                    return ParseBooleanValue(rawValue) ? "True" : "False";
                default:
                    throw new InvalidOperationException("Неподдерживаемый тип параметра.");
            }
        }

        /// <summary>
        /// Supplies the unit argument for AddByExpression; it must agree with the suffix
        /// BuildExpression appends for the same type.
        /// </summary>
        private static string GetUnitsSpecifier(MimicValueType type)
        {
            switch (type)
            {
                case MimicValueType.LengthMm:
                    return "mm";
                case MimicValueType.MassGram:
                    return "g";
                case MimicValueType.AngleDeg:
                    return "deg";
                case MimicValueType.Number:
                    return "ul";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A comma is changed into a dot so that both decimal separators parse, with "3,75" and
        /// "3.75" both giving 3.75; a value that also groups thousands, such as "1,234.5", becomes
        /// "1.234.5" and is rejected.
        /// </summary>
        private static double ParseNumericValue(string rawValue)
        {
            double value;
            if (!double.TryParse((rawValue ?? string.Empty).Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidOperationException("Invalid numeric value.");
            }

            return value;
        }

        /// <summary>
        /// Accepts only the listed tokens, after trimming and lowercasing, so "TRUE" or " 1 " work
        /// but "yes" throws.
        /// </summary>
        private static bool ParseBooleanValue(string rawValue)
        {
            switch ((rawValue ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "true":
                case "1":
                case "да":
                    return true;
                case "false":
                case "0":
                case "нет":
                    return false;
                default:
                    throw new InvalidOperationException("Invalid boolean value.");
            }
        }

        /// <summary>
        /// Shows minutes and seconds, adding whole hours only from one hour on: 65 seconds gives
        /// "1:05" and 3725 seconds gives "1:02:05". Fractions of a second are dropped.
        /// </summary>
        private static string FormatElapsed(TimeSpan elapsed)
        {
            if (elapsed.TotalHours >= 1)
            {
                return ((int)elapsed.TotalHours).ToString(CultureInfo.InvariantCulture) + ":" +
                       elapsed.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":" +
                       elapsed.Seconds.ToString("00", CultureInfo.InvariantCulture);
            }

            return elapsed.Minutes.ToString(CultureInfo.InvariantCulture) + ":" +
                   elapsed.Seconds.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Shows the summary in a fixed-size modal form instead of a MessageBox; the borderless
        /// read-only text box still lets the user select and copy the counts.
        /// </summary>
        private static void ShowResultDialog(string message, string title)
        {
            using (Form form = new Form())
            using (TextBox textBox = new TextBox())
            using (Button button = new Button())
            {
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ClientSize = new Size(420, 180);
                // Scaling is off, so the hard-coded pixel positions below keep the button under
                // the text at any system DPI setting.
                form.AutoScaleMode = AutoScaleMode.None;

                textBox.Multiline = true;
                textBox.ReadOnly = true;
                textBox.BorderStyle = BorderStyle.None;
                textBox.BackColor = SystemColors.Control;
                textBox.Location = new Point(16, 16);
                textBox.Size = new Size(388, 110);
                textBox.Text = message;

                button.Text = "OK";
                button.Size = new Size(88, 28);
                button.Location = new Point(316, 136);
                // The button's DialogResult closes the modal form when clicked, and AcceptButton
                // lets Enter do the same.
                button.DialogResult = DialogResult.OK;

                form.Controls.Add(textBox);
                form.Controls.Add(button);
                form.AcceptButton = button;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The code throws InvalidOperationException with messages meant for users, so the
        /// exception text is shown as is; a generic text replaces an empty message.
        /// </summary>
        private static void ShowFriendlyError(Exception ex)
        {
            MessageBox.Show(string.IsNullOrWhiteSpace(ex.Message) ? "Произошла ошибка." : ex.Message, "Mimic-M", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Any failure reading the file name, and an unsaved document with no path, both give an
        /// empty string, which later checks read as no folder.
        /// </summary>
        private static string GetDocumentDirectory(Inventor.Document document)
        {
            try
            {
                string path = document?.FullFileName;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    return Path.GetDirectoryName(path) ?? string.Empty;
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Prefers .xlsx, then .xlsm, then .xls files in the document's folder, taking whichever
        /// file GetFiles lists first for the winning extension; returns empty when the folder is
        /// missing or holds none.
        /// </summary>
        private static string FindInitialExcelPath(string documentDirectory)
        {
            if (!Directory.Exists(documentDirectory))
            {
                return string.Empty;
            }

            string[] xlsxFiles = Directory.GetFiles(documentDirectory, "*.xlsx");
            if (xlsxFiles.Length > 0)
            {
                return xlsxFiles[0];
            }

            string[] xlsmFiles = Directory.GetFiles(documentDirectory, "*.xlsm");
            if (xlsmFiles.Length > 0)
            {
                return xlsmFiles[0];
            }

            string[] xlsFiles = Directory.GetFiles(documentDirectory, "*.xls");
            return xlsFiles.Length > 0 ? xlsFiles[0] : string.Empty;
        }

        /// <summary>
        /// Both update calls are tried on their own and their failures ignored, so one that the
        /// document lacks or rejects does not stop the other.
        /// </summary>
        private static void UpdateDocument(Inventor.Document document)
        {
            TryInvoke(document, "Update2", new object[] { true });
            TryInvoke(document, "Update", null);
        }

        /// <summary>
        /// Tries Activate on the named state first and, if that call throws, falls back to setting
        /// ActiveModelState on the definition; any failure of the fallback is swallowed, so callers
        /// are never told that a switch did not happen.
        /// </summary>
        private static void ActivateModelState(object componentDefinition, object modelStates, string stateName)
        {
            if (string.IsNullOrWhiteSpace(stateName))
            {
                return;
            }

            try
            {
                object state = InvokeProperty(modelStates, "Item", new object[] { stateName });
                InvokeMethod(state, "Activate", null);
                return;
            }
            catch
            {
            }

            try
            {
                object state = InvokeProperty(modelStates, "Item", new object[] { stateName });
                SetProperty(componentDefinition, "ActiveModelState", state);
            }
            catch
            {
            }
        }

        private static object GetComponentDefinition(Inventor.Document document)
        {
            return TryGetProperty(document, "ComponentDefinition");
        }

        /// <summary>
        /// Reads the active state from the definition, then from the collection; if neither gives a
        /// name it falls back to the first state (the collection is indexed from 1), and to empty
        /// when there are no states.
        /// </summary>
        private static string GetActiveModelStateName(object componentDefinition, object modelStates)
        {
            object activeModelState = TryGetProperty(componentDefinition, "ActiveModelState") ?? TryGetProperty(modelStates, "ActiveModelState");
            string activeName = ConvertToString(TryGetProperty(activeModelState, "Name"));
            if (!string.IsNullOrWhiteSpace(activeName))
            {
                return activeName;
            }

            int count = ConvertToInt(TryGetProperty(modelStates, "Count"));
            if (count > 0)
            {
                object state = InvokeProperty(modelStates, "Item", new object[] { 1 });
                return ConvertToString(TryGetProperty(state, "Name"));
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks the collection by one-based index; states whose name cannot be read or is blank
        /// are left out of the list.
        /// </summary>
        private static List<string> GetModelStateNames(object modelStates)
        {
            List<string> result = new List<string>();
            int count = ConvertToInt(TryGetProperty(modelStates, "Count"));
            for (int index = 1; index <= count; index++)
            {
                object state = InvokeProperty(modelStates, "Item", new object[] { index });
                string name = ConvertToString(TryGetProperty(state, "Name"));
                if (!string.IsNullOrWhiteSpace(name))
                {
                    result.Add(name);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares names case-insensitively over the whole collection, so a sheet name that
        /// differs only in case counts as an existing state and is updated, not created.
        /// </summary>
        private static bool ModelStateExists(object modelStates, string name)
        {
            int count = ConvertToInt(TryGetProperty(modelStates, "Count"));
            for (int index = 1; index <= count; index++)
            {
                object state = InvokeProperty(modelStates, "Item", new object[] { index });
                string current = ConvertToString(TryGetProperty(state, "Name"));
                if (string.Equals(current, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A blank source name leaves sourceState null, and it is then passed as null to the two
        /// overloads that take a source.
        /// </summary>
        private static bool TryCreateModelStateCopy(object modelStates, string sourceStateName, string newStateName)
        {
            object sourceState = null;
            if (!string.IsNullOrWhiteSpace(sourceStateName))
            {
                sourceState = InvokeProperty(modelStates, "Item", new object[] { sourceStateName });
            }

            // Each overload is tried in order, those that take the source state first, because
            // the name-only ones copy whatever state is active. The first one that returns an
            // object, or after which the name exists, wins. Exceptions from an overload that does
            // not match are swallowed so the next one can run.
            Func<object>[] attempts =
            {
                () => InvokeMethod(modelStates, "AddCopy", new object[] { newStateName, sourceState }),
                () => InvokeMethod(modelStates, "AddCopy", new object[] { sourceState, newStateName }),
                () => InvokeMethod(modelStates, "AddCopy", new object[] { newStateName }),
                () => InvokeMethod(modelStates, "Add", new object[] { newStateName })
            };

            foreach (Func<object> attempt in attempts)
            {
                try
                {
                    object created = attempt();
                    if (created != null || ModelStateExists(modelStates, newStateName))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }

            // Checked once more after every attempt has failed, because an overload may have
            // created the state and still thrown.
            return ModelStateExists(modelStates, newStateName);
        }

        /// <summary>
        /// Returns an empty string for a null row, an index outside the row or a null cell, and
        /// trims everything else, so callers can test blanks without null checks.
        /// </summary>
        private static string GetCell(string[] row, int index)
        {
            if (row == null || index < 0 || index >= row.Length)
            {
                return string.Empty;
            }

            return (row[index] ?? string.Empty).Trim();
        }

        /// <summary>
        /// Appends a timestamped entry, with the full exception text when given and an 80-dash
        /// separator, to a log in the roaming application data folder; any I/O error is swallowed
        /// so that logging never interrupts the operation.
        /// </summary>
        private static void AppendLog(string message, Exception ex = null)
        {
            try
            {
                string directory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Jalvavia",
                    "Logs");

                Directory.CreateDirectory(directory);
                string logPath = Path.Combine(directory, "MimicM.log");
                StringBuilder builder = new StringBuilder();
                builder.Append('[').Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append("] ").AppendLine(message);
                if (ex != null)
                {
                    builder.AppendLine(ex.ToString());
                }
                builder.AppendLine(new string('-', 80));
                File.AppendAllText(logPath, builder.ToString(), Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null for a null target or for any failure, which lets calls be chained without
        /// checks, as with Parameters then UserParameters.
        /// </summary>
        private static object TryGetProperty(object target, string propertyName)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.GetProperty, null, target, null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the getters, this lets exceptions through, so a value that the target rejects
        /// reaches the caller.
        /// </summary>
        private static void SetProperty(object target, string propertyName, object value)
        {
            if (target == null)
            {
                return;
            }

            target.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, target, new object[] { value });
        }

        /// <summary>
        /// Also lets exceptions through, which TryCreateModelStateCopy relies on to move to its
        /// next overload and ActivateModelState relies on to choose its fallback.
        /// </summary>
        private static object InvokeMethod(object target, string methodName, object[] args)
        {
            if (target == null)
            {
                return null;
            }

            return target.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, target, args);
        }

        /// <summary>
        /// Passes arguments to an indexed property such as Item, by name or by one-based index, and
        /// returns null instead of throwing when the lookup fails.
        /// </summary>
        private static object InvokeProperty(object target, string propertyName, object[] args)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.GetProperty, null, target, args);
            }
            catch
            {
                return null;
            }
        }

        private static void TryInvoke(object target, string methodName, object[] args)
        {
            if (target == null)
            {
                return;
            }

            try
            {
                target.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, target, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null or an unconvertible value becomes 0, so loops over a missing Count run zero times.
        /// </summary>
        private static int ConvertToInt(object value)
        {
            try
            {
                return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        private static string ConvertToString(object value)
        {
            // Uses the current culture, unlike the invariant culture used for numbers elsewhere;
            // null becomes an empty string.
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// The parsed column layout, in sheet order, with the state-name column first.
        /// </summary>
        private sealed class MimicExcelDefinition
        {
            public List<MimicExcelColumn> Columns { get; } = new List<MimicExcelColumn>();
        }

        private sealed class MimicExcelColumn
        {
            /// <summary>
            /// Zero-based position of the column in each row array.
            /// </summary>
            public int Index { get; set; }
            /// <summary>
            /// Trimmed header text, used as the user parameter's name.
            /// </summary>
            public string Name { get; set; }
            public MimicValueType Type { get; set; }
        }

        /// <summary>
        /// StateName is given only to column 0 and Ignore to blank or ignored types, and both are
        /// skipped when values are written; the other six kinds each map to one unit and one way of
        /// building the expression.
        /// </summary>
        private enum MimicValueType
        {
            StateName,
            LengthMm,
            MassGram,
            AngleDeg,
            Number,
            Text,
            Logic,
            Ignore
        }
    }
}
