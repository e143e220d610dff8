/*
 * Lets the user find and replace whole-token text across the sheets of an Inventor drawing from a
 * modeless form, either as a read-only preview or as a change made inside one Inventor
 * transaction. Form events lead to Replace or Preview, which rebuild a request from the form,
 * validate it and pass it to Process. Process walks the target sheets and, for each enabled
 * element type, runs every text through ApplyPairs and writes changed text back only when
 * applyChanges is true, so both modes share one set of counts. Most Inventor access goes through
 * reflection helpers that swallow errors and return null, false or zero, so missing properties are
 * skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn.Forms;

namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Keeps at most one form open at a time through a static field, so separate instances of the
    /// service still share that one form.
    /// </summary>
    public sealed class ScribeTextReplaceService
    {
        /// <summary>
        /// The currently open form, or null; it is set when a form is created and cleared only by
        /// that same form's FormClosed handler.
        /// </summary>
        private static ScribeTextReplaceForm _activeForm;

        /// <summary>
        /// Opens the form only for a drawing document; a second call while the form is still open
        /// brings the existing form to the front and attaches no new handlers.
        /// </summary>
        public void Execute(Inventor.Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            var activeDocument = application.ActiveDocument as DrawingDocument;
            if (activeDocument == null)
            {
                MessageBox.Show("Scribe работает только в чертеже (.idw/.dwg).", "Scribe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (_activeForm != null && !_activeForm.IsDisposed)
            {
                _activeForm.Activate();
                return;
            }

            // The handlers capture this application and form, and each request reads
            // ActiveDocument again, so the user may switch drawings while the form stays open.
            var form = new ScribeTextReplaceForm();
            _activeForm = form;
            form.ReplaceRequested += delegate { Replace(application, form); };
            form.PreviewRequested += delegate { Preview(application, form); };
            form.UndoRequested += delegate { UndoLastChange(application); };
            // The reference check keeps a closing form from clearing the field after a newer form
            // has replaced it.
            form.FormClosed += delegate
            {
                if (ReferenceEquals(_activeForm, form))
                {
                    _activeForm = null;
                }
            };

            // Wrapping Inventor's main window handle makes it the owner of this modeless form, so
            // WinForms keeps the form above that window.
            form.Show(new InventorWindow(application.MainFrameHWND));
        }

        /// <summary>
        /// Applies the pairs inside one Inventor transaction so the whole pass can be undone as one
        /// step; any error is shown in a message box instead of being thrown to Inventor.
        /// </summary>
        private static void Replace(Inventor.Application application, ScribeTextReplaceForm form)
        {
            try
            {
                var drawDoc = application.ActiveDocument as DrawingDocument;
                if (drawDoc == null)
                {
                    throw new InvalidOperationException("Активный документ должен быть чертежом (.idw/.dwg).");
                }

                // The request is read from the form on each click, so the values shown at that
                // moment are used.
                ScribeReplaceRequest request = ScribeReplaceRequest.FromForm(form);
                ValidateRequest(request);

                object transaction = null;
                try
                {
                    transaction = StartTransaction(application, drawDoc, "Scribe");
                    ScribeReplaceResult result = Process(drawDoc, request, true);
                    // Setting the variable to null after End means a later failure in Update or
                    // MessageBox reaches AbortTransaction with null, which does nothing, so a
                    // finished transaction is never aborted.
                    EndTransaction(transaction);
                    transaction = null;

                    // Update2(true) and then Update are each attempted; a call the document lacks
                    // fails silently inside TryInvoke.
                    TryInvoke(drawDoc, "Update2", true);
                    TryInvoke(drawDoc, "Update");
                    MessageBox.Show(BuildResultMessage(result, false), "Scribe", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch
                {
                    // Any failure in Process rolls back the edits already made on earlier sheets
                    // before the outer catch shows the message.
                    AbortTransaction(transaction);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // A blank exception message is replaced with a generic error text so the box is
                // never empty.
                MessageBox.Show(string.IsNullOrWhiteSpace(ex.Message) ? "Произошла ошибка." : ex.Message, "Scribe", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the same Process pass with applyChanges false, so nothing is written and no
        /// transaction is opened, and the counts report what Replace would change.
        /// </summary>
        private static void Preview(Inventor.Application application, ScribeTextReplaceForm form)
        {
            try
            {
                var drawDoc = application.ActiveDocument as DrawingDocument;
                if (drawDoc == null)
                {
                    throw new InvalidOperationException("Активный документ должен быть чертежом (.idw/.dwg).");
                }

                ScribeReplaceRequest request = ScribeReplaceRequest.FromForm(form);
                ValidateRequest(request);

                ScribeReplaceResult result = Process(drawDoc, request, false);
                MessageBox.Show(BuildResultMessage(result, true), "Scribe", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.IsNullOrWhiteSpace(ex.Message) ? "Произошла ошибка." : ex.Message, "Scribe", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Executes Inventor's own undo command rather than keeping any state here, so it undoes
        /// whatever Inventor last recorded, which is the Scribe transaction only if nothing else
        /// happened after it.
        /// </summary>
        private static void UndoLastChange(Inventor.Application application)
        {
            try
            {
                application.CommandManager.ControlDefinitions["AppUndoCmd"].Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Не удалось выполнить отмену: " + ex.Message, "Scribe", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sheets are handled one at a time in the order given by GetTargetSheets, and on each
        /// sheet the element types are handled in a fixed order, all adding to one shared result.
        /// </summary>
        private static ScribeReplaceResult Process(DrawingDocument drawDoc, ScribeReplaceRequest request, bool applyChanges)
        {
            var result = new ScribeReplaceResult();

            // GetTargetSheets yields lazily, so an invalid sheet number in the list is only thrown
            // once that number is reached, after earlier sheets were already processed.
            foreach (Sheet sheet in GetTargetSheets(drawDoc, request))
            {
                result.ScannedSheets++;

                if (request.ReplaceViewLabels)
                {
                    ReplaceViewLabels(sheet, request, result, applyChanges);
                }

                if (request.ReplaceGeneralNotes || request.ReplaceLeaderNotes)
                {
                    ReplaceDrawingNotes(sheet, request, result, applyChanges);
                }

                if (request.ReplaceSketchText)
                {
                    ReplaceSketchTextBoxes(sheet, request, result, applyChanges);
                }

                if (request.ReplaceSheetNames)
                {
                    ReplaceSheetName(sheet, request, result, applyChanges);
                }

                // The welding and roughness options touch no elements; they only set flags that
                // make BuildResultMessage add a note that these types were skipped.
                if (request.ReplaceWeldingSymbols)
                {
                    result.SkippedWeldingSymbols = true;
                }

                if (request.ReplaceRoughnessSymbols)
                {
                    result.SkippedRoughnessSymbols = true;
                }

                // The sheet is refreshed only in apply mode; preview leaves the drawing untouched.
                if (applyChanges)
                {
                    TryInvoke(sheet, "Update");
                }
            }

            return result;
        }

        /// <summary>
        /// Gets TransactionManager by reflection and calls StartTransaction(document, name); a null
        /// result, including one from a failed reflective call, becomes an exception so Replace
        /// never edits without a transaction.
        /// </summary>
        private static object StartTransaction(Inventor.Application application, DrawingDocument drawDoc, string name)
        {
            object transactionManager = TryGetProperty(application, "TransactionManager");
            object transaction = InvokeMethod(transactionManager, "StartTransaction", drawDoc, name);
            if (transaction == null)
            {
                throw new InvalidOperationException("Не удалось открыть transaction Inventor для замены.");
            }

            return transaction;
        }

        /// <summary>
        /// Commit and rollback both go through TryInvoke, so a null transaction or a failing call
        /// is ignored.
        /// </summary>
        private static void EndTransaction(object transaction)
        {
            TryInvoke(transaction, "End");
        }

        private static void AbortTransaction(object transaction)
        {
            TryInvoke(transaction, "Abort");
        }

        /// <summary>
        /// Rejects a request that has no replacement pairs or no element type selected; welding and
        /// roughness count as selected even though Process only flags them.
        /// </summary>
        private static void ValidateRequest(ScribeReplaceRequest request)
        {
            if (request.Pairs.Count == 0)
            {
                throw new InvalidOperationException("Заполните хотя бы одну пару замены.");
            }

            if (!request.ReplaceViewLabels
                && !request.ReplaceGeneralNotes
                && !request.ReplaceLeaderNotes
                && !request.ReplaceSketchText
                && !request.ReplaceSheetNames
                && !request.ReplaceWeldingSymbols
                && !request.ReplaceRoughnessSymbols)
            {
                throw new InvalidOperationException("Выберите хотя бы один тип элементов для замены.");
            }
        }

        /// <summary>
        /// Chooses sheets by priority: all sheets, then the typed list, then only the active sheet,
        /// which yields nothing when there is no active sheet.
        /// </summary>
        private static IEnumerable<Sheet> GetTargetSheets(DrawingDocument drawDoc, ScribeReplaceRequest request)
        {
            if (request.UseAllSheets)
            {
                foreach (Sheet sheet in drawDoc.Sheets)
                {
                    yield return sheet;
                }

                yield break;
            }

            if (request.UseSheetList)
            {
                IReadOnlyList<int> indexes = ParseSheetIndexes(request.SheetListText);
                foreach (int index in indexes)
                {
                    // Sheet numbers are 1-based, matching the Inventor Sheets collection; for a
                    // drawing with 3 sheets, "4" throws here.
                    if (index < 1 || index > drawDoc.Sheets.Count)
                    {
                        throw new InvalidOperationException("Лист с номером " + index + " не найден.");
                    }

                    yield return drawDoc.Sheets[index];
                }

                yield break;
            }

            if (drawDoc.ActiveSheet != null)
            {
                yield return drawDoc.ActiveSheet;
            }
        }

        /// <summary>
        /// Parses a list of sheet numbers and ranges split by commas, semicolons or spaces, keeping
        /// first-seen order and dropping duplicates; "1, 3-5;3" gives 1, 3, 4, 5, and input with no
        /// numbers throws.
        /// </summary>
        private static IReadOnlyList<int> ParseSheetIndexes(string text)
        {
            var values = new List<int>();
            string[] parts = (text ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string rawPart in parts)
            {
                string part = rawPart.Trim();
                int dashIndex = part.IndexOf('-');
                // Only a dash after the first character starts a range, so "-2" goes to
                // ParsePositiveInt whole and is rejected as not positive; "5-3" is rejected as a
                // reversed range.
                if (dashIndex > 0)
                {
                    int from = ParsePositiveInt(part.Substring(0, dashIndex));
                    int to = ParsePositiveInt(part.Substring(dashIndex + 1));
                    if (to < from)
                    {
                        throw new InvalidOperationException("Некорректный диапазон листов: " + part);
                    }

                    for (int i = from; i <= to; i++)
                    {
                        AddUnique(values, i);
                    }
                }
                else
                {
                    AddUnique(values, ParsePositiveInt(part));
                }
            }

            if (values.Count == 0)
            {
                throw new InvalidOperationException("Укажите номера листов через запятую.");
            }

            return values;
        }

        /// <summary>
        /// Accepts only integers above zero in invariant culture; "0", "abc" and an empty part all
        /// throw with the original text in the message.
        /// </summary>
        private static int ParsePositiveInt(string text)
        {
            int value;
            if (!int.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value <= 0)
            {
                throw new InvalidOperationException("Некорректный номер листа: " + text);
            }

            return value;
        }

        /// <summary>
        /// A linear Contains check keeps the first position of each number, so the order of the
        /// typed list is preserved.
        /// </summary>
        private static void AddUnique(List<int> values, int value)
        {
            if (!values.Contains(value))
            {
                values.Add(value);
            }
        }

        /// <summary>
        /// For each view, the view name is replaced first, then the label's Text; FormattedText is
        /// tried only when Text gave no match or could not be set, so one label is not counted
        /// twice.
        /// </summary>
        private static void ReplaceViewLabels(Sheet sheet, ScribeReplaceRequest request, ScribeReplaceResult result, bool applyChanges)
        {
            foreach (DrawingView view in sheet.DrawingViews)
            {
                ReplaceObjectText(view, "Name", request, result, applyChanges);

                object label = TryGetProperty(view, "Label");
                if (label != null)
                {
                    if (!ReplaceObjectText(label, "Text", request, result, applyChanges))
                    {
                        ReplaceObjectText(label, "FormattedText", request, result, applyChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces only the editable part of a sheet name and keeps the numeric suffix; for
        /// "Detail:2" the pairs act on "Detail" and ":2" is added back.
        /// </summary>
        private static void ReplaceSheetName(Sheet sheet, ScribeReplaceRequest request, ScribeReplaceResult result, bool applyChanges)
        {
            string originalName = sheet.Name ?? string.Empty;
            string editableName = GetSheetEditableName(originalName);
            // Because the editable name is always a prefix of the original, this substring is the
            // removed suffix, such as ":2", or empty when there is none.
            string systemSuffix = originalName.Substring(editableName.Length);

            int replacements;
            string updatedName = ApplyPairs(editableName, request.Pairs, out replacements);
            string fullUpdatedName = updatedName + systemSuffix;

            // A pair that matches but leaves the text unchanged, such as "A" to "A", is not
            // counted as a rename.
            if (replacements == 0 || string.Equals(editableName, updatedName, StringComparison.Ordinal))
            {
                return;
            }

            // This check also runs in preview, so a pair that would empty a sheet name stops the
            // preview with an error as well.
            if (string.IsNullOrWhiteSpace(updatedName))
            {
                throw new InvalidOperationException("Новое имя листа не может быть пустым. Исходное имя: '" + originalName + "'.");
            }

            try
            {
                if (applyChanges)
                {
                    RenameSheetVerified(sheet, originalName, updatedName, systemSuffix);
                }

                result.ChangedObjects++;
                result.Replacements += replacements;
                result.RenamedSheets++;
            }
            catch (Exception ex)
            {
                // Any rename failure is wrapped with the old and the intended full name; inside
                // Replace this aborts the whole transaction.
                throw new InvalidOperationException("Не удалось переименовать лист '" + originalName + "' в '" + fullUpdatedName + "'. Проверьте, что имя уникально и допустимо для Inventor.", ex);
            }
        }

        /// <summary>
        /// Activates the sheet, then tries the bare base name, then the base name with the old
        /// suffix, accepting either one when the editable part read back equals the new base name.
        /// </summary>
        private static void RenameSheetVerified(Sheet sheet, string oldName, string newBaseName, string suffix)
        {
            // Inventor часто отвергает тихое присваивание, если лист не активен или имя пришло с текущим системным суффиксом.
            TryInvoke(sheet, "Activate");

            if (TryRenameSheet(sheet, newBaseName, newBaseName))
            {
                return;
            }

            // The second attempt is skipped when there is no suffix, since it would repeat the
            // first.
            string fullName = newBaseName + suffix;
            if (!string.Equals(fullName, newBaseName, StringComparison.Ordinal)
                && TryRenameSheet(sheet, fullName, newBaseName))
            {
                return;
            }

            // The name read back after both attempts goes into the error so the user can see what
            // Inventor kept.
            string currentName = ConvertToString(TryGetProperty(sheet, "Name"));
            throw new InvalidOperationException(
                "Inventor не применил новое имя листа. Было: '" + oldName + "', нужно: '" + fullName + "', сейчас: '" + currentName + "'.");
        }

        /// <summary>
        /// Tries the typed setter first and the reflective setter second, judging success only by
        /// reading the name back, because a setter that raises no error may still leave the name
        /// unchanged.
        /// </summary>
        private static bool TryRenameSheet(Sheet sheet, string valueToSet, string expectedBaseName)
        {
            try
            {
                // Рекомендуемый путь по API: Name доступен для write, но поведение частично зависит от UI-состояния.
                sheet.Name = valueToSet;
            }
            catch
            {
                // Ниже есть резервный рефлексивный вызов; финальная ошибка будет показана при проверке результата.
            }

            if (IsSheetNameApplied(sheet, expectedBaseName))
            {
                return true;
            }

            TrySetProperty(sheet, "Name", valueToSet);
            return IsSheetNameApplied(sheet, expectedBaseName);
        }

        /// <summary>
        /// Compares ordinally only the part before any numeric suffix, so "Plan:3" counts as
        /// applied for the expected name "Plan".
        /// </summary>
        private static bool IsSheetNameApplied(Sheet sheet, string expectedBaseName)
        {
            string currentEditableName = GetSheetEditableName(ConvertToString(TryGetProperty(sheet, "Name")));
            return string.Equals(currentEditableName, expectedBaseName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Removes a final ":digits" suffix; "Sheet:12" gives "Sheet", while "A:B", ":5", "Name:"
        /// and blank input come back unchanged or as an empty string.
        /// </summary>
        private static string GetSheetEditableName(string sheetName)
        {
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                return string.Empty;
            }

            int suffixIndex = sheetName.LastIndexOf(':');
            // A colon at position 0 or as the last character is not taken as a suffix separator,
            // so the editable part is never empty for a non-blank name.
            if (suffixIndex <= 0 || suffixIndex >= sheetName.Length - 1)
            {
                return sheetName;
            }

            string suffix = sheetName.Substring(suffixIndex + 1);
            // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
            for (int i = 0; i < suffix.Length; i++)
            {
                if (!char.IsDigit(suffix[i]))
                {
                    return sheetName;
                }
            }

            return sheetName.Substring(0, suffixIndex);
        }

        /// <summary>
        /// General and leader notes share one DrawingNotes lookup; when it is missing, both
        /// collections come back empty and nothing is changed.
        /// </summary>
        private static void ReplaceDrawingNotes(Sheet sheet, ScribeReplaceRequest request, ScribeReplaceResult result, bool applyChanges)
        {
            object drawingNotes = TryGetProperty(sheet, "DrawingNotes");

            if (request.ReplaceGeneralNotes)
            {
                object generalNotes = TryGetProperty(drawingNotes, "GeneralNotes");
                foreach (object note in EnumerateCollection(generalNotes))
                {
                    ReplaceObjectText(note, "Text", request, result, applyChanges);
                }
            }

            if (request.ReplaceLeaderNotes)
            {
                object leaderNotes = TryGetProperty(drawingNotes, "LeaderNotes");
                foreach (object note in EnumerateCollection(leaderNotes))
                {
                    // Текст в выноске меняем только при явном выборе режима, чтобы не сломать геометрию/указатели.
                    ReplaceObjectText(note, "Text", request, result, applyChanges);
                }
            }
        }

        /// <summary>
        /// Text boxes are read from each sheet sketch; in apply mode the sketch enters edit mode
        /// once, just before its first write, and leaves it in the finally block even when a write
        /// throws.
        /// </summary>
        private static void ReplaceSketchTextBoxes(Sheet sheet, ScribeReplaceRequest request, ScribeReplaceResult result, bool applyChanges)
        {
            foreach (object sketch in EnumerateCollection(TryGetProperty(sheet, "Sketches")))
            {
                object textBoxes = TryGetProperty(sketch, "TextBoxes");
                if (textBoxes == null)
                {
                    continue;
                }

                // Tracks whether Edit was called for this sketch, so ExitEdit runs only for
                // sketches that actually entered edit mode.
                bool sketchEditStarted = false;
                try
                {
                    foreach (object textBox in EnumerateCollection(textBoxes))
                    {
                        string source = ConvertToString(TryGetProperty(textBox, "Text"));
                        int replacements;
                        string updated = ApplyPairs(source, request.Pairs, out replacements);
                        if (replacements == 0)
                        {
                            continue;
                        }

                        // Preview counts a matching text box without entering edit mode or trying
                        // the setters.
                        if (!applyChanges)
                        {
                            result.ChangedObjects++;
                            result.Replacements += replacements;
                            continue;
                        }

                        // A sketch with no matching text box never enters edit mode.
                        if (!sketchEditStarted)
                        {
                            TryInvoke(sketch, "Edit");
                            sketchEditStarted = true;
                        }

                        // As in ReplaceObjectText, a text box whose setters both fail is not
                        // counted.
                        if (!TrySetProperty(textBox, "Text", updated) && !TrySetProperty(textBox, "FormattedText", updated))
                        {
                            continue;
                        }

                        result.ChangedObjects++;
                        result.Replacements += replacements;
                    }
                }
                finally
                {
                    // Runs after the loop and also on exceptions, so a sketch is not left in edit
                    // mode.
                    if (sketchEditStarted)
                    {
                        TryInvoke(sketch, "ExitEdit");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when at least one pair matched and, in apply mode, the write
        /// succeeded; that value lets ReplaceViewLabels decide whether to try FormattedText.
        /// </summary>
        private static bool ReplaceObjectText(object target, string propertyName, ScribeReplaceRequest request, ScribeReplaceResult result, bool applyChanges)
        {
            string source = ConvertToString(TryGetProperty(target, propertyName));
            int replacements;
            string updated = ApplyPairs(source, request.Pairs, out replacements);
            if (replacements == 0)
            {
                return false;
            }

            // In preview the setter is skipped, so a match counts even if the later write would
            // fail.
            if (applyChanges && !TrySetProperty(target, propertyName, updated))
            {
                return false;
            }

            result.ChangedObjects++;
            result.Replacements += replacements;
            return true;
        }

        /// <summary>
        /// Applies the pairs in list order to the running text, so a later pair sees the output of
        /// earlier ones; with A to B and then B to C, "A" ends as "C" with 2 replacements counted.
        /// </summary>
        private static string ApplyPairs(string source, IReadOnlyList<ScribeTextPair> pairs, out int totalReplacements)
        {
            string current = source ?? string.Empty;
            totalReplacements = 0;

            foreach (ScribeTextPair pair in pairs)
            {
                Regex regex = BuildWholeTokenRegex(pair.FindText);
                int count = regex.Matches(current).Count;
                if (count == 0)
                {
                    continue;
                }

                // The match count is taken before replacing, so it equals the number of
                // substitutions this pair makes.
                current = regex.Replace(current, EscapeReplacement(pair.ReplaceText));
                totalReplacements += count;
            }

            return current;
        }

        /// <summary>
        /// Matches the text literally, and only where it is not touching a letter, decimal digit or
        /// underscore on either side; in "A1-A12", "A1" matches only the first token, because the
        /// second is followed by the digit 2.
        /// </summary>
        private static Regex BuildWholeTokenRegex(string findText)
        {
            string escaped = Regex.Escape(findText);
            return new Regex("(?<![\\p{L}\\p{Nd}_])" + escaped + "(?![\\p{L}\\p{Nd}_])", RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Doubles every dollar sign so Regex.Replace writes the replacement literally; "$1" is
        /// inserted as "$1" rather than read as a group reference. A null replacement becomes an
        /// empty string.
        /// </summary>
        private static string EscapeReplacement(string replacement)
        {
            return (replacement ?? string.Empty).Replace("$", "$$");
        }

        /// <summary>
        /// Builds the summary from the shared counts, using future wording for preview, and adds
        /// notes for the welding and roughness types that were flagged as skipped.
        /// </summary>
        private static string BuildResultMessage(ScribeReplaceResult result, bool preview)
        {
            string message = (preview ? "Предпросмотр." : "Готово.")
                + Environment.NewLine
                + "Листов проверено: " + result.ScannedSheets
                + Environment.NewLine
                + (preview ? "Объектов будет изменено: " : "Объектов изменено: ") + result.ChangedObjects
                + Environment.NewLine
                + (preview ? "Листов будет переименовано: " : "Листов переименовано: ") + result.RenamedSheets
                + Environment.NewLine
                + (preview ? "Замен будет выполнено: " : "Замен выполнено: ") + result.Replacements;

            if (result.SkippedRoughnessSymbols)
            {
                message += Environment.NewLine + Environment.NewLine + "Шероховатость пока пропущена: этот тип элементов ещё не настроен.";
            }

            if (result.SkippedWeldingSymbols)
            {
                message += Environment.NewLine + Environment.NewLine + "Сварка пока пропущена: этот тип элементов ещё не настроен.";
            }

            return message;
        }

        /// <summary>
        /// Reads Count by reflection and walks Item from 1 through Count, as Inventor collections
        /// are 1-based; a null or unreadable collection yields nothing and null items are skipped.
        /// </summary>
        private static IEnumerable<object> EnumerateCollection(object collection)
        {
            int count = ConvertToInt(TryGetProperty(collection, "Count"));
            for (int index = 1; index <= count; index++)
            {
                object item = InvokeProperty(collection, "Item", index);
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Reads a property by late binding and returns null on a null target or any failure, so
        /// callers see a missing property as a missing value.
        /// </summary>
        private static object TryGetProperty(object target, string propertyName)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, target, null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same as TryGetProperty but passes arguments, which lets indexed properties such as
        /// Item(index) be read.
        /// </summary>
        private static object InvokeProperty(object target, string propertyName, params object[] args)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, target, args);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns whether the late-bound assignment ran without an exception; it does not check
        /// that the new value was kept.
        /// </summary>
        private static bool TrySetProperty(object target, string propertyName, object value)
        {
            if (target == null)
            {
                return false;
            }

            try
            {
                target.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, target, new[] { value });
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Calls a method and ignores both a null target and any exception.
        /// </summary>
        private static void TryInvoke(object target, string methodName, params object[] args)
        {
            if (target == null)
            {
                return;
            }

            try
            {
                target.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, target, args);
            }
            catch
            {
                // Не все версии Inventor поддерживают одинаковый набор методов обновления.
            }
        }

        /// <summary>
        /// Like TryInvoke but returns the method's result, or null on a null target or failure.
        /// </summary>
        private static object InvokeMethod(object target, string methodName, params object[] args)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, target, args);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null or non-convertible values become 0, which EnumerateCollection treats as an empty
        /// collection.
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

        /// <summary>
        /// Converts using the current culture; null, and a conversion that gives null, both become
        /// an empty string.
        /// </summary>
        private static string ConvertToString(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// Captures the form settings at the moment of a request so that one Process pass uses one
        /// stable set of options.
        /// </summary>
        private sealed class ScribeReplaceRequest
        {
            public bool ReplaceViewLabels { get; set; }
            public bool ReplaceGeneralNotes { get; set; }
            public bool ReplaceLeaderNotes { get; set; }
            public bool ReplaceSketchText { get; set; }
            public bool ReplaceSheetNames { get; set; }
            public bool ReplaceWeldingSymbols { get; set; }
            public bool ReplaceRoughnessSymbols { get; set; }
            public bool UseAllSheets { get; set; }
            public bool UseSheetList { get; set; }
            public string SheetListText { get; set; }
            /// <summary>
            /// Filled only by FromForm, in the order the form gives the pairs.
            /// </summary>
            public List<ScribeTextPair> Pairs { get; } = new List<ScribeTextPair>();

            public static ScribeReplaceRequest FromForm(ScribeTextReplaceForm form)
            {
                var request = new ScribeReplaceRequest
                {
                    ReplaceViewLabels = form.ReplaceViewLabels,
                    ReplaceGeneralNotes = form.ReplaceGeneralNotes,
                    ReplaceLeaderNotes = form.ReplaceLeaderNotes,
                    ReplaceSketchText = form.ReplaceSketchText,
                    ReplaceSheetNames = form.ReplaceSheetNames,
                    ReplaceWeldingSymbols = form.ReplaceWeldingSymbols,
                    ReplaceRoughnessSymbols = form.ReplaceRoughnessSymbols,
                    UseAllSheets = form.UseAllSheets,
                    UseSheetList = form.UseSheetList,
                    SheetListText = form.SheetListText
                };
                // Pairs whose find text is null, empty or only whitespace are dropped, so
                // ValidateRequest fails when no usable pair is left.
                request.Pairs.AddRange(form.ReplacementPairs.Where(pair => !string.IsNullOrWhiteSpace(pair.FindText)));
                return request;
            }
        }

        /// <summary>
        /// Counts gathered during one pass, in either preview or apply mode, and read by
        /// BuildResultMessage.
        /// </summary>
        private sealed class ScribeReplaceResult
        {
            public int ScannedSheets { get; set; }
            public int ChangedObjects { get; set; }
            public int RenamedSheets { get; set; }
            public int Replacements { get; set; }
            public bool SkippedWeldingSymbols { get; set; }
            public bool SkippedRoughnessSymbols { get; set; }
        }

        /// <summary>
        /// Adapts Inventor's integer window handle to IWin32Window so it can be used as the form
        /// owner.
        /// </summary>
        private sealed class InventorWindow : IWin32Window
        {
            public InventorWindow(int handle)
            {
                Handle = new IntPtr(handle);
            }

            public IntPtr Handle { get; }
        }
    }
}
