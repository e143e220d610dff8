/*
 * Builds per-model-state sheet sets in an Inventor drawing. It finds the template sheets whose
 * names carry the "Кв-00" prefix and takes the assembly behind their first view. Then, for each
 * model state after the template one, it copies every template sheet with the UI copy and paste
 * commands, renames the copy and points its views at that state. It also stamps positioned text
 * notes on the copy, filled from an Excel workbook beside the drawing or from the assembly's user
 * parameters. Excel and note properties are reached by late-bound reflection helpers that turn
 * failures into null or no-ops, so one missing member does not stop the batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;
using Application = Inventor.Application;
using Environment = System.Environment;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Stateless apart from its constants; every helper is static, so one instance can run Execute
    /// repeatedly against different drawings.
    /// </summary>
    public sealed class SheetCopyToolService
    {
        /// <summary>
        /// Used both as the substring that marks template sheets and as the exact model state name
        /// after which copying starts; a state whose name equals it is skipped.
        /// </summary>
        private const string TemplatePrefix = "Кв-00";

        /// <summary>
        /// Fallback start position in the model state collection. The collection is 1-based, and
        /// position 1 is normally the master state, so the fallback starts after it.
        /// </summary>
        private const int StartFromIndex = 2;

        private const int MaxSetsToCreate = 0;

        // Колонка 6 = F.
        private const int ExcelColumnRasstU1 = 6;

        // Имя файла в той же папке, что и чертеж.
        private const string ExcelFileName = "Разносторонние кассеты.xlsx";

        /// <summary>
        /// Runs the whole batch on the active drawing: checks the preconditions in order, stopping
        /// with a message at the first failure, then loops model states × template sheets. A failed
        /// sheet copy throws and aborts the run, but sheets already created stay in the drawing.
        /// </summary>
        public void Execute(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            // Any non-drawing active document, including none, yields null here and ends the run
            // with a warning.
            DrawingDocument drawDoc = application.ActiveDocument as DrawingDocument;
            if (drawDoc == null)
            {
                MessageBox.Show(
                    "Активный документ должен быть чертежом (.idw).",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (drawDoc.Sheets.Count == 0)
            {
                MessageBox.Show(
                    "В чертеже нет листов.",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // The workbook is looked up only in the drawing's own folder; for a drawing never
            // saved the directory part is empty, so the bare file name is tested relative to the
            // current directory.
            string excelPath = Path.Combine(Path.GetDirectoryName(drawDoc.FullFileName) ?? string.Empty, ExcelFileName);
            // A missing workbook gives an empty case-insensitive map rather than null, so every
            // later GetExcelField call returns its "[нет строки: …]" placeholder and that text is
            // placed on the sheets.
            Dictionary<string, Dictionary<string, string>> excelData = File.Exists(excelPath)
                ? LoadExcelData(excelPath, ExcelColumnRasstU1)
                : new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            // Only informs: the run continues with placeholder text in the data cells.
            if (!File.Exists(excelPath))
            {
                MessageBox.Show(
                    "Не найден Excel: " + excelPath + Environment.NewLine + "Блоки на сборочном будут заполнены заглушками.",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            // Collected once before any copying, so sheets pasted during the loop are never picked
            // up as templates themselves.
            Dictionary<string, Sheet> templateSheets = FindTemplateSheets(drawDoc);
            if (templateSheets.Count == 0)
            {
                MessageBox.Show(
                    "Не найдены шаблонные листы с префиксом '" + TemplatePrefix + "'." + Environment.NewLine +
                    "Ожидаются листы:" + Environment.NewLine +
                    " - " + TemplatePrefix + " Сборочный чертеж" + Environment.NewLine +
                    " - " + TemplatePrefix + " Спецификация" + Environment.NewLine +
                    " - " + TemplatePrefix + " Верхняя кассета" + Environment.NewLine +
                    " - " + TemplatePrefix + " Элементы каркаса",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // The assembly is read from one view only; every template sheet is assumed to show the
            // same model.
            DrawingView anyView = FindAnyView(templateSheets);
            if (anyView == null)
            {
                MessageBox.Show(
                    "На шаблонных листах нет вида для получения модели.",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // The null-conditional guards a view without a referenced document descriptor; the
            // pattern match also rejects part documents.
            Document refDoc = anyView.ReferencedDocumentDescriptor?.ReferencedDocument;
            if (!(refDoc is AssemblyDocument asmDoc))
            {
                MessageBox.Show(
                    "Не удалось получить документ сборки из вида.",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            ModelStates modelStates = asmDoc.ComponentDefinition?.ModelStates;
            // A collection holding only the master state leaves nothing to copy.
            if (modelStates == null || modelStates.Count <= 1)
            {
                MessageBox.Show(
                    "В модели недостаточно Model State для копирования листов.",
                    "Копирование листов",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            int createdSets = 0;
            // Example: 5 states with "Кв-00" at position 3 gives start 4, so states 4 and 5 are
            // processed; if "Кв-00" is absent the loop starts at 2.
            int startPos = FindModelStateStartIndex(modelStates, TemplatePrefix, StartFromIndex);
            // The collection is 1-based, hence the inclusive upper bound.
            for (int pos = startPos; pos <= modelStates.Count; pos++)
            {
                string modelStateName = modelStates[pos].Name;
                // Needed only on the fallback path, where the template state can sit after
                // position 2.
                if (string.Equals(modelStateName, TemplatePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Each state produces one copy of every template found, so with four templates and
                // three states twelve sheets are added.
                foreach (KeyValuePair<string, Sheet> template in templateSheets)
                {
                    string tail = template.Key;
                    Sheet source = template.Value;

                    // The result is the sheet the paste appended, or null when the copy commands
                    // failed or added nothing.
                    Sheet createdSheet = CopySheetSafe(application, drawDoc, source);
                    if (createdSheet == null)
                    {
                        throw new InvalidOperationException("Не удалось скопировать лист '" + source.Name + "'.");
                    }

                    // Example: state "Кв-12" and tail "Спецификация" give the sheet name "Кв-12
                    // Спецификация".
                    createdSheet.Name = modelStateName + " " + tail;
                    if (createdSheet.DrawingViews.Count > 0)
                    {
                        // Each view on the copy is switched to the current state; a view that
                        // rejects it keeps the template's state and the batch goes on.
                        foreach (DrawingView targetView in createdSheet.DrawingViews)
                        {
                            try
                            {
                                targetView.SetActiveModelState(modelStateName, true, true);
                            }
                            catch
                            {
                                // чтобы не останавливать пакетное копирование.
                            }
                        }
                    }

                    // для Элементов и Верхней кассеты отдельное переименование вида по его имени.
                    if (string.Equals(tail, "Элементы каркаса", StringComparison.OrdinalIgnoreCase))
                    {
                        // Views whose names contain the given phrase get their "Кв-…" code
                        // replaced by the current state name.
                        RenameViewByPattern(createdSheet, "Изометрия кассеты", modelStateName);
                    }
                    else if (string.Equals(tail, "Верхняя кассета", StringComparison.OrdinalIgnoreCase))
                    {
                        RenameViewByPattern(createdSheet, "Развертка кассеты", modelStateName);
                    }

                    // Runs after the model-state switch; for the specification sheet it may
                    // activate the state in the assembly itself to read a parameter.
                    AddSheetNotes(application, createdSheet, tail, modelStateName, asmDoc, excelData);

                    createdSheet.Update();
                }

                createdSets++;
            }

            // One drawing update after all sets; each sheet was already updated on its own inside
            // the loop.
            drawDoc.Update();

            MessageBox.Show(
                "Готово. Создано наборов листов: " + createdSets + ".",
                "Копирование листов",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Maps each of the four known tails to a template sheet. A sheet must contain the prefix
        /// and is then tested against the tails in a fixed order, so the first matching tail wins;
        /// a later sheet with the same tail replaces an earlier one. Sheets matching no tail are
        /// ignored.
        /// </summary>
        private static Dictionary<string, Sheet> FindTemplateSheets(DrawingDocument drawDoc)
        {
            Dictionary<string, Sheet> result = new Dictionary<string, Sheet>(StringComparer.OrdinalIgnoreCase);

            foreach (Sheet sheet in drawDoc.Sheets)
            {
                // Drops the ":N" style suffix before matching, so only the visible part of the
                // name counts.
                string name = CleanSheetName(sheet.Name);
                // A substring test, not a prefix test: the prefix may appear anywhere in the name.
                if (name.IndexOf(TemplatePrefix, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                if (name.IndexOf("Сборочный чертеж", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result["Сборочный чертеж"] = sheet;
                }
                else if (name.IndexOf("Спецификация", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result["Спецификация"] = sheet;
                }
                else if (name.IndexOf("Верхняя кассета", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result["Верхняя кассета"] = sheet;
                }
                else if (name.IndexOf("Элементы каркаса", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result["Элементы каркаса"] = sheet;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first view of the first template sheet that has any views, or null when all
        /// are empty.
        /// </summary>
        private static DrawingView FindAnyView(Dictionary<string, Sheet> templates)
        {
            foreach (KeyValuePair<string, Sheet> kv in templates)
            {
                if (kv.Value.DrawingViews.Count > 0)
                {
                    // DrawingViews is 1-based, so index 1 is the first view.
                    return kv.Value.DrawingViews[1];
                }
            }

            return null;
        }

        /// <summary>
        /// Если в модели есть Model State "Кв-00", копирование начинается с индекса после него.
        /// </summary>
        private static int FindModelStateStartIndex(ModelStates modelStates, string templatePrefix, int defaultStart)
        {
            try
            {
                for (int i = 1; i <= modelStates.Count; i++)
                {
                    ModelState state = modelStates[i];
                    if (!string.Equals(state.Name, templatePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // When "Кв-00" is the last state this returns Count + 1, which makes the
                    // caller's loop run zero times instead of falling back to 2.
                    return (i + 1 <= modelStates.Count) ? i + 1 : modelStates.Count + 1;
                }
            }
            catch
            {
                // если коллекция ведет себя нестандартно - вернем резервный стартовый индекс.
            }

            return defaultStart;
        }

        /// <summary>
        /// Example: view "Развертка кассеты Кв-00 вид" with new prefix "Кв-12" splits into left
        /// "Развертка кассеты ", suffix "Кв-00 вид" and tail " вид", giving "Развертка кассеты
        /// Кв-12 вид". Views lacking the phrase or any "Кв-" are left unchanged.
        /// </summary>
        private static void RenameViewByPattern(Sheet sheet, string requiredContains, string newPrefix)
        {
            foreach (DrawingView view in sheet.DrawingViews)
            {
                string name = view.Name ?? string.Empty;
                if (name.IndexOf(requiredContains, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                // Only the first "Кв-" occurrence is replaced; any later ones stay inside the
                // tail.
                int idx = name.IndexOf("Кв-", StringComparison.OrdinalIgnoreCase);
                if (idx < 0)
                {
                    continue;
                }

                string left = name.Substring(0, idx);
                string suffix = name.Substring(idx);
                int spaceAfterCode = suffix.IndexOf(" ", StringComparison.Ordinal);
                // Without a space after the code everything from "Кв-" to the end is replaced, so
                // "… Кв-00" becomes "… Кв-12".
                string tail = spaceAfterCode > 0 ? suffix.Substring(spaceAfterCode) : string.Empty;
                try
                {
                    view.Name = left + newPrefix + tail;
                }
                catch
                {
                    // переименование вида можно пропустить без остановки всего набора.
                }
            }
        }

        /// <summary>
        /// Places every note for one copied sheet. The title block is placed first because its
        /// bottom-left corner is the anchor for the numbered cell. The specification and assembly
        /// sheets then get extra notes at fixed sheet positions. Here prefix is the model state
        /// name.
        /// </summary>
        private static void AddSheetNotes(
            Application application,
            Sheet sheet,
            string tail,
            string prefix,
            AssemblyDocument asmDoc,
            Dictionary<string, Dictionary<string, string>> excelData)
        {
            double titleBaseX;
            double titleBaseY;
            // The "Верхняя кассета" sheet gets a one-line quoted title; every other tail gets a
            // two-line title that repeats the tail.
            if (string.Equals(tail, "Верхняя кассета", StringComparison.OrdinalIgnoreCase))
            {
                AddTitleBlockOneLineFromRightBottom(
                    application,
                    sheet,
                    prefix,
                    rightMarginMm: 55.0,
                    bottomMarginMm: 5.0,
                    widthMm: 70.0,
                    heightMm: 15.0,
                    fontHeightMm: 2.5,
                    out titleBaseX,
                    out titleBaseY);
            }
            else
            {
                AddTitleBlockTwoLineFromRightBottom(
                    application,
                    sheet,
                    prefix,
                    tail,
                    rightMarginMm: 55.0,
                    bottomMarginMm: 5.0,
                    widthMm: 70.0,
                    heightMm: 15.0,
                    fontHeightMm: 2.5,
                    out titleBaseX,
                    out titleBaseY);
            }

            // An empty digit, for a tail outside the four known ones, makes AddNumberBlockRelative
            // place nothing.
            string digit = GetDigitByTail(tail);
            AddNumberBlockRelative(
                application,
                sheet,
                digit,
                baseX: titleBaseX,
                baseY: titleBaseY,
                offsetXmm: 85.0,
                offsetYmm: 15.0,
                widthMm: 17.0,
                heightMm: 10.0,
                fontHeightMm: 2.5);

            if (string.Equals(tail, "Спецификация", StringComparison.OrdinalIgnoreCase))
            {
                AddFixedBlockAtXY(
                    application,
                    sheet,
                    "Спецификация деталей для кассеты " + prefix,
                    xFromLeftMm: 25.0,
                    yFromBottomMm: 256.0,
                    widthMm: 175.0,
                    heightMm: 6.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    "Кассета " + prefix,
                    xFromLeftMm: 33.0,
                    yFromBottomMm: 238.0,
                    widthMm: 65.0,
                    heightMm: 6.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                // Приоритет берем из Excel (раст_у1).
                double rasstU1Mm = 0.0;
                bool gotRasstU1FromExcel = false;
                // Returns a bracketed placeholder when the row or cell is absent, which
                // IsMissingExcel treats as missing.
                string excelRasstU1Raw = GetExcelField(excelData, prefix, "расст_у1");
                if (!IsMissingExcel(excelRasstU1Raw))
                {
                    double parsedMm = ParseDoubleLoose(excelRasstU1Raw);
                    // A value that parses to zero, or fails to parse, counts as absent and sends
                    // the lookup to the model.
                    if (Math.Abs(parsedMm) > double.Epsilon)
                    {
                        rasstU1Mm = parsedMm;
                        gotRasstU1FromExcel = true;
                    }
                }

                // Fallback - из моделей, если в Excel пусто.
                if (!gotRasstU1FromExcel)
                {
                    // Activates the state in the assembly and returns the parameter in mm, or 0 on
                    // any failure, which then gives an angle length of 2.
                    rasstU1Mm = GetAssemblyUserParameterMmForModelState(asmDoc, prefix, "расст_у1");
                }

                // Example: a spacing of 600 mm gives 602, printed as "602"; 600.5 gives 602.5,
                // which rounds away from zero to "603".
                double angleLenMm = rasstU1Mm + 2.0;
                // Invariant culture keeps a dot as the separator whatever the user's locale,
                // although rounding to 0 digits normally leaves no fraction to print.
                string angleLenText = Math.Round(angleLenMm, 0, MidpointRounding.AwayFromZero)
                    .ToString(CultureInfo.InvariantCulture);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    "Уголок 60х40х2 L=" + angleLenText + " мм",
                    xFromLeftMm: 33.0,
                    yFromBottomMm: 190.0,
                    widthMm: 65.0,
                    heightMm: 6.0,
                    fontHeightMm: 2.5,
                    showBorder: false);
            }

            if (string.Equals(tail, "Сборочный чертеж", StringComparison.OrdinalIgnoreCase))
            {
                AddFixedBlockAtXY(
                    application,
                    sheet,
                    prefix,
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 69.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                // These cells print the Excel text exactly as read, including placeholders such as
                // "[пусто: габариты]" when data is missing.
                AddFixedBlockAtXY(
                    application,
                    sheet,
                    GetExcelField(excelData, prefix, "габариты"),
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 45.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    GetExcelField(excelData, prefix, "площ.в"),
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 41.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    GetExcelField(excelData, prefix, "площ.р"),
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 37.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    GetExcelField(excelData, prefix, "вес1к"),
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 33.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    GetExcelField(excelData, prefix, "вес1кс"),
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 25.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);

                AddFixedBlockAtXY(
                    application,
                    sheet,
                    GetExcelField(excelData, prefix, "весвкс"),
                    xFromLeftMm: 375.0,
                    yFromBottomMm: 21.0,
                    widthMm: 25.0,
                    heightMm: 4.0,
                    fontHeightMm: 2.5,
                    showBorder: false);
            }
        }

        /// <summary>
        /// Single-line title with the state name in quotes; the base point of the placed note is
        /// passed back for relative placement.
        /// </summary>
        private static void AddTitleBlockOneLineFromRightBottom(
            Application application,
            Sheet sheet,
            string prefix,
            double rightMarginMm,
            double bottomMarginMm,
            double widthMm,
            double heightMm,
            double fontHeightMm,
            out double baseX,
            out double baseY)
        {
            string text = "Кассета \"" + prefix + "\"";
            PlaceNoteFixedFromRightBottom(
                application,
                sheet,
                text,
                rightMarginMm,
                bottomMarginMm,
                widthMm,
                heightMm,
                fontHeightMm,
                showBorder: false,
                out baseX,
                out baseY);
        }

        /// <summary>
        /// Two-line title: state name on the first line, tail on the second.
        /// </summary>
        private static void AddTitleBlockTwoLineFromRightBottom(
            Application application,
            Sheet sheet,
            string prefix,
            string tail,
            double rightMarginMm,
            double bottomMarginMm,
            double widthMm,
            double heightMm,
            double fontHeightMm,
            out double baseX,
            out double baseY)
        {
            string text = "Кассета " + prefix + Environment.NewLine + tail;
            PlaceNoteFixedFromRightBottom(
                application,
                sheet,
                text,
                rightMarginMm,
                bottomMarginMm,
                widthMm,
                heightMm,
                fontHeightMm,
                showBorder: false,
                out baseX,
                out baseY);
        }

        /// <summary>
        /// Places a fitted note whose box is anchored at the bottom-right of the sheet. Margins and
        /// sizes come in millimetres and are divided by 10 to match the sheet units. The computed
        /// bottom-left corner is returned through baseX and baseY.
        /// </summary>
        private static void PlaceNoteFixedFromRightBottom(
            Application application,
            Sheet sheet,
            string text,
            double rightMarginMm,
            double bottomMarginMm,
            double widthMm,
            double heightMm,
            double fontHeightMm,
            bool showBorder,
            out double baseX,
            out double baseY)
        {
            double width = widthMm / 10.0;
            double height = heightMm / 10.0;
            double fontHeight = fontHeightMm / 10.0;

            // Example: on a sheet 42.0 wide with right margin 55 mm and width 70 mm, x = 42.0 −
            // 5.5 − 7.0 = 29.5 and y = 0.5.
            double x = sheet.Width - (rightMarginMm / 10.0) - width;
            double y = (bottomMarginMm / 10.0);
            baseX = x;
            baseY = y;

            Point2d pos = application.TransientGeometry.CreatePoint2d(x, y);
            // AddFitted creates the note at the raw point; the formatting step then moves it so
            // its box corner lands on that point.
            GeneralNote note = sheet.DrawingNotes.GeneralNotes.AddFitted(pos, text);

            ApplyNoteFormattingAndPin(note, application, x, y, width, height, fontHeight, showBorder);
        }

        /// <summary>
        /// Places the bordered sheet-number cell at a fixed offset from the title's base point.
        /// Example: base (29.5, 0.5) with offsets 85 and 15 mm puts the cell at (38.0, 2.0).
        /// </summary>
        private static void AddNumberBlockRelative(
            Application application,
            Sheet sheet,
            string digit,
            double baseX,
            double baseY,
            double offsetXmm,
            double offsetYmm,
            double widthMm,
            double heightMm,
            double fontHeightMm)
        {
            if (string.IsNullOrWhiteSpace(digit))
            {
                return;
            }

            double width = widthMm / 10.0;
            double height = heightMm / 10.0;
            double fontHeight = fontHeightMm / 10.0;
            // Offsets are added to the base, so the cell moves with the title when the sheet width
            // changes.
            double x = baseX + (offsetXmm / 10.0);
            double y = baseY + (offsetYmm / 10.0);

            Point2d pos = application.TransientGeometry.CreatePoint2d(x, y);
            GeneralNote note = sheet.DrawingNotes.GeneralNotes.AddFitted(pos, digit);

            // по требованию эта ячейка с рамкой.
            ApplyNoteFormattingAndPin(note, application, x, y, width, height, fontHeight, showBorder: true);
        }

        /// <summary>
        /// Places a note with its box corner at absolute sheet coordinates measured from the
        /// bottom-left, given in millimetres and divided by 10.
        /// </summary>
        private static void AddFixedBlockAtXY(
            Application application,
            Sheet sheet,
            string text,
            double xFromLeftMm,
            double yFromBottomMm,
            double widthMm,
            double heightMm,
            double fontHeightMm,
            bool showBorder)
        {
            double width = widthMm / 10.0;
            double height = heightMm / 10.0;
            double fontHeight = fontHeightMm / 10.0;
            double x = xFromLeftMm / 10.0;
            double y = yFromBottomMm / 10.0;

            Point2d pos = application.TransientGeometry.CreatePoint2d(x, y);
            GeneralNote note = sheet.DrawingNotes.GeneralNotes.AddFitted(pos, text);
            ApplyNoteFormattingAndPin(note, application, x, y, width, height, fontHeight, showBorder);
        }

        /// <summary>
        /// Best-effort styling followed by repositioning. Every property is set by name and any
        /// that a given note or version rejects is skipped silently. Afterwards the note is shifted
        /// so the bottom-left of its range box sits exactly on the target point.
        /// </summary>
        private static void ApplyNoteFormattingAndPin(
            GeneralNote note,
            Application application,
            double targetX,
            double targetY,
            double width,
            double height,
            double fontHeight,
            bool showBorder)
        {
            // Both size property name pairs are tried, so whichever pair the object accepts takes
            // effect.
            TrySetProperty(note, "Width", width);
            TrySetProperty(note, "Height", height);
            TrySetProperty(note, "TextBoxWidth", width);
            TrySetProperty(note, "TextBoxHeight", height);
            TrySetProperty(note, "HorizontalJustification", HorizontalTextAlignmentEnum.kAlignTextCenter);
            TrySetProperty(note, "VerticalJustification", VerticalTextAlignmentEnum.kAlignTextMiddle);
            TrySetProperty(note, "ShowBorder", showBorder);
            TrySetProperty(note, "FontSize", fontHeight);

            // Font settings go to the note and to its text style; a missing style only skips this
            // block.
            object textStyle = TryGetProperty(note, "TextStyle");
            if (textStyle != null)
            {
                TrySetProperty(textStyle, "FontSize", fontHeight);
                TrySetProperty(textStyle, "Bold", false);
                TrySetProperty(textStyle, "Italic", false);
                TrySetProperty(textStyle, "Oblique", false);
                TrySetProperty(textStyle, "Slant", false);
            }

            // A null range box makes MinPoint null too, because TryGetProperty returns null for a
            // null target.
            object range = TryGetProperty(note, "RangeBox");
            object minPoint = TryGetProperty(range, "MinPoint");
            object position = TryGetProperty(note, "Position");
            // Without both points no correction is possible, and the note stays where AddFitted
            // put it.
            if (minPoint == null || position == null)
            {
                return;
            }

            double minX = Convert.ToDouble(TryGetProperty(minPoint, "X"), CultureInfo.InvariantCulture);
            double minY = Convert.ToDouble(TryGetProperty(minPoint, "Y"), CultureInfo.InvariantCulture);
            double posX = Convert.ToDouble(TryGetProperty(position, "X"), CultureInfo.InvariantCulture);
            double posY = Convert.ToDouble(TryGetProperty(position, "Y"), CultureInfo.InvariantCulture);

            // привязка именно по нижней-левой точке бокса (после настройки Justification).
            double dx = targetX - minX;
            double dy = targetY - minY;
            // Example: target (2.0, 3.0), box min (1.5, 2.8) and position (2.0, 3.1) give a shift
            // of (0.5, 0.2) and a new position of (2.5, 3.3).
            Point2d newPos = application.TransientGeometry.CreatePoint2d(posX + dx, posY + dy);
            TrySetProperty(note, "Position", newPos);
        }

        /// <summary>
        /// Reads a user parameter of the assembly in the named model state and returns it in mm.
        /// The state is activated on the assembly itself and is left active afterwards. Any failure
        /// along the chain returns 0.
        /// </summary>
        private static double GetAssemblyUserParameterMmForModelState(AssemblyDocument asmDoc, string modelStateName, string parameterName)
        {
            try
            {
                AssemblyComponentDefinition asmDef = asmDoc.ComponentDefinition;

                // сначала активируем Model State, затем читаем UserParameters в этом состоянии.
                try
                {
                    // If activation fails the parameter is still read, from whichever state is
                    // active.
                    asmDef.ModelStates[modelStateName].Activate();
                }
                catch
                {
                    // состояние можно уже быть активным или имя кастомным.
                }

                try
                {
                    // The fallback to Update runs only when Update2 throws; failures of both are
                    // ignored.
                    asmDoc.Update2(true);
                }
                catch
                {
                    try
                    {
                        asmDoc.Update();
                    }
                    catch
                    {
                    }
                }

                // A missing parameter name makes InvokeProperty return null, so Value is null and
                // 0 is returned.
                object parameters = TryGetProperty(asmDef, "Parameters");
                object userParameters = TryGetProperty(parameters, "UserParameters");
                object parameter = InvokeProperty(userParameters, "Item", new object[] { parameterName });
                object valueObj = TryGetProperty(parameter, "Value");
                if (valueObj == null)
                {
                    return 0.0;
                }

                // The value is treated as centimetres and scaled to mm, so 60.0 becomes 600.0.
                double cm = Convert.ToDouble(valueObj, CultureInfo.InvariantCulture);
                return cm * 10.0;
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Reads the first worksheet through a hidden Excel instance into a map keyed by column A,
        /// which is trimmed and case-insensitive. Each row maps fixed field names to columns 12–17,
        /// plus the given column for "расст_у1". The header row is skipped, blank keys are ignored,
        /// and a repeated key keeps its last row. Returns an empty map if Excel cannot be started
        /// or the file cannot be opened.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> LoadExcelData(string filePath, int colRasstU1)
        {
            Dictionary<string, Dictionary<string, string>> result =
                new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            object excelApp = null;
            object workbooks = null;
            object workbook = null;
            object worksheet = null;

            try
            {
                // Failing to create the instance returns early; the finally block still runs on
                // null handles, which every helper tolerates.
                try
                {
                    // CreateObject resolves the ProgID as Type.GetTypeFromProgID does on Windows,
                    // and also works on runtimes without unmanaged activation.
                    excelApp = Microsoft.VisualBasic.Interaction.CreateObject("Excel.Application");
                }
                catch
                {
                    return result;
                }

                TrySetProperty(excelApp, "Visible", false);
                TrySetProperty(excelApp, "DisplayAlerts", false);

                workbooks = TryGetProperty(excelApp, "Workbooks");
                // If Open fails, workbook is null and the whole chain yields null, so
                // GetLastUsedRow returns 0 and no row is read.
                workbook = InvokeMember(workbooks, "Open", new object[] { filePath });
                worksheet = GetWorksheetByIndex(workbook, 1);

                // The last row comes from column A only; data in other columns beyond it is not
                // read.
                int lastRow = GetLastUsedRow(worksheet);
                // Starts at row 2 because row 1 is treated as the header.
                for (int row = 2; row <= lastRow; row++)
                {
                    // Keys are normalised here and again in GetExcelField, so non-breaking spaces
                    // and surrounding blanks do not prevent a match.
                    string key = NormalizeKey(GetCellText(worksheet, row, 1));
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        continue;
                    }

                    // Cell text is read one cell at a time, each through its own call into Excel.
                    Dictionary<string, string> rowMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["габариты"] = GetCellText(worksheet, row, 12),
                        ["площ.в"] = GetCellText(worksheet, row, 13),
                        ["площ.р"] = GetCellText(worksheet, row, 14),
                        ["вес1к"] = GetCellText(worksheet, row, 15),
                        ["вес1кс"] = GetCellText(worksheet, row, 16),
                        ["весвкс"] = GetCellText(worksheet, row, 17),
                        ["расст_у1"] = GetCellText(worksheet, row, colRasstU1)
                    };

                    // строка Model State только из столбца A (A2:A*).
                    result[key] = rowMap;
                }
            }
            finally
            {
                // Closes without saving, then quits, before the references are released.
                TryInvoke(workbook, "Close", new object[] { false });
                TryInvoke(excelApp, "Quit", null);

                SafeReleaseCom(worksheet);
                SafeReleaseCom(workbook);
                SafeReleaseCom(excelApp);
            }

            return result;
        }

        /// <summary>
        /// Returns Sheets.Item(index), which is 1-based, and releases the intermediate Sheets
        /// collection; the caller owns the returned sheet.
        /// </summary>
        private static object GetWorksheetByIndex(object workbook, int index)
        {
            object sheets = null;
            try
            {
                sheets = TryGetProperty(workbook, "Sheets");
                return InvokeProperty(sheets, "Item", new object[] { index });
            }
            finally
            {
                SafeReleaseCom(sheets);
            }
        }

        /// <summary>
        /// Jumps up from the bottom cell of column A to the last non-empty cell and returns its
        /// row. Null along the way converts to 0.
        /// </summary>
        private static int GetLastUsedRow(object worksheet)
        {
            object rows = null;
            object lastCell = null;
            object endCell = null;
            try
            {
                rows = TryGetProperty(worksheet, "Rows");
                int rowCount = Convert.ToInt32(TryGetProperty(rows, "Count"), CultureInfo.InvariantCulture);
                lastCell = GetWorksheetCell(worksheet, rowCount, 1);
                // If column A is empty, End stops at row 1, so the caller's loop from row 2 does
                // not run.
                endCell = InvokeMember(lastCell, "End", new object[] { -4162 }); // xlUp
                return Convert.ToInt32(TryGetProperty(endCell, "Row"), CultureInfo.InvariantCulture);
            }
            finally
            {
                SafeReleaseCom(endCell);
                SafeReleaseCom(lastCell);
                SafeReleaseCom(rows);
            }
        }

        /// <summary>
        /// Returns the cell at (row, col), both 1-based, releasing the Cells collection it went
        /// through.
        /// </summary>
        private static object GetWorksheetCell(object worksheet, int row, int col)
        {
            object cells = null;
            try
            {
                cells = TryGetProperty(worksheet, "Cells");
                return InvokeProperty(cells, "Item", new object[] { row, col });
            }
            finally
            {
                SafeReleaseCom(cells);
            }
        }

        /// <summary>
        /// Returns the cell value as text, or an empty string for an empty cell or a failed read.
        /// </summary>
        private static string GetCellText(object worksheet, int row, int col)
        {
            object cell = null;
            try
            {
                cell = GetWorksheetCell(worksheet, row, col);
                object value = TryGetProperty(cell, "Value");
                // Numbers are formatted in the user's current culture, so a decimal may carry a
                // comma; ParseDoubleLoose accepts that.
                return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
            }
            finally
            {
                SafeReleaseCom(cell);
            }
        }

        /// <summary>
        /// Looks up one field for one model state. When the value is not there, it returns
        /// bracketed placeholder text naming the field, and that text may be printed on the
        /// drawing.
        /// </summary>
        private static string GetExcelField(
            Dictionary<string, Dictionary<string, string>> excelData,
            string stateName,
            string fieldName)
        {
            if (excelData == null)
            {
                return "[нет: " + fieldName + "]";
            }

            string key = NormalizeKey(stateName);
            Dictionary<string, string> row;
            // The state name is normalised the same way as the column A keys, and the lookup
            // ignores case.
            if (!excelData.TryGetValue(key, out row) || row == null)
            {
                return "[нет строки: " + fieldName + "]";
            }

            string value;
            if (!row.TryGetValue(fieldName, out value))
            {
                return "[нет: " + fieldName + "]";
            }

            // A whitespace-only cell is reported as "[пусто: …]" rather than returned.
            return string.IsNullOrWhiteSpace(value) ? "[пусто: " + fieldName + "]" : value;
        }

        /// <summary>
        /// True for blank text or for any text wrapped in square brackets, which covers every
        /// placeholder GetExcelField produces and also any cell that really holds bracketed text.
        /// </summary>
        private static bool IsMissingExcel(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            string t = text.Trim();
            // Tested after trimming, so surrounding spaces do not hide the brackets.
            return t.StartsWith("[", StringComparison.Ordinal) && t.EndsWith("]", StringComparison.Ordinal);
        }

        /// <summary>
        /// Extracts a number from free-form cell text. It strips units and spaces, turns commas
        /// into dots and keeps only digits, dots and minus signs. Anything unparsable gives 0.
        /// Example: "1 234,5 мм" becomes "1234.5" and then 1234.5.
        /// </summary>
        private static double ParseDoubleLoose(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0.0;
            }

            string cleaned = text.Trim();
            // Non-breaking spaces are first turned into ordinary spaces so the next step removes
            // them as well.
            cleaned = cleaned.Replace('\u00A0'.ToString(), " ").Replace("мм", string.Empty).Replace("mm", string.Empty);
            cleaned = cleaned.Replace(" ", string.Empty).Replace(",", ".");

            string buffer = string.Empty;
            // Any other character, including letters, is dropped, so "L=600" yields 600.
            foreach (char ch in cleaned)
            {
                if (char.IsDigit(ch) || ch == '.' || ch == '-')
                {
                    buffer += ch;
                }
            }

            // A lone "-" or "." would fail to parse; it is answered directly with 0.
            if (string.IsNullOrWhiteSpace(buffer) || buffer == "-" || buffer == ".")
            {
                return 0.0;
            }

            double value;
            // Leftovers such as "1.2.3" or "5-6" fail here and return 0.
            if (!double.TryParse(buffer, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return 0.0;
            }

            return value;
        }

        /// <summary>
        /// Null becomes an empty string, non-breaking spaces become plain spaces, and the result is
        /// trimmed; case is left alone because the dictionaries ignore it.
        /// </summary>
        private static string NormalizeKey(string text)
        {
            return (text ?? string.Empty).Replace('\u00A0'.ToString(), " ").Trim();
        }

        /// <summary>
        /// The switch is exact and case-sensitive; only the four keys written by FindTemplateSheets
        /// match it, and any other tail gives an empty string.
        /// </summary>
        private static string GetDigitByTail(string tail)
        {
            switch (tail)
            {
                case "Сборочный чертеж": return "1";
                case "Спецификация": return "2";
                case "Верхняя кассета": return "3";
                case "Элементы каркаса": return "4";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Keeps the text before the first colon, trimmed; a name without a colon, or one that
        /// starts with a colon, is returned whole after trimming.
        /// </summary>
        private static string CleanSheetName(string rawName)
        {
            string name = (rawName ?? string.Empty).Trim();
            // Example: "Кв-00 Спецификация:3" becomes "Кв-00 Спецификация".
            int idx = name.IndexOf(':');
            if (idx <= 0)
            {
                return name;
            }

            return name.Substring(0, idx).Trim();
        }

        /// <summary>
        /// Copies a sheet by driving the UI copy and paste commands, because this path works
        /// through the selection. The drawing and source sheet are activated first so that the
        /// commands act on them, but failures there are ignored. Returns the new sheet, or null if
        /// the commands threw or no sheet was added.
        /// </summary>
        private static Sheet CopySheetSafe(Application application, DrawingDocument drawDoc, Sheet sourceSheet)
        {
            try
            {
                drawDoc.Activate();
            }
            catch
            {
                // активация окна - дополнительно.
            }

            try
            {
                sourceSheet.Activate();
            }
            catch
            {
                // переход на исходный лист - дополнительно.
            }
            // The sheet count before pasting is the only evidence that the paste produced a sheet.
            int before = drawDoc.Sheets.Count;

            try
            {
                // The source is deselected before the paste, so the paste does not run with the
                // sheet still selected.
                application.CommandManager.DoSelect(sourceSheet);
                application.CommandManager.ControlDefinitions["AppCopyCmd"].Execute();
                application.CommandManager.DoUnSelect(sourceSheet);
                application.CommandManager.ControlDefinitions["AppPasteCmd"].Execute();
            }
            catch
            {
                return null;
            }

            // A paste that runs without error but adds no sheet is caught here.
            if (drawDoc.Sheets.Count <= before)
            {
                return null;
            }

            // The newest sheet is taken to be the last one in the 1-based collection.
            return drawDoc.Sheets[drawDoc.Sheets.Count];
        }

        /// <summary>
        /// Late-bound property read through Type.InvokeMember, which also works on COM objects. It
        /// returns null for a null target or any error, so calls can be chained without checks.
        /// </summary>
        private static object TryGetProperty(object target, string propertyName)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(
                    propertyName,
                    BindingFlags.GetProperty,
                    null,
                    target,
                    null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Late-bound property write; a null target or any failure is ignored.
        /// </summary>
        private static void TrySetProperty(object target, string propertyName, object value)
        {
            if (target == null)
            {
                return;
            }

            try
            {
                target.GetType().InvokeMember(
                    propertyName,
                    BindingFlags.SetProperty,
                    null,
                    target,
                    new[] { value });
            }
            catch
            {
                // если свойство недоступно в конкретной версии Inventor - пропускаем.
            }
        }

        /// <summary>
        /// Late-bound method call returning the result, or null for a null target or any failure.
        /// </summary>
        private static object InvokeMember(object target, string methodName, object[] args)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(
                    methodName,
                    BindingFlags.InvokeMethod,
                    null,
                    target,
                    args);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads an indexed property such as Item(key) or Item(row, col) by passing args as its
        /// index; returns null on any failure.
        /// </summary>
        private static object InvokeProperty(object target, string propertyName, object[] args)
        {
            if (target == null)
            {
                return null;
            }

            try
            {
                return target.GetType().InvokeMember(
                    propertyName,
                    BindingFlags.GetProperty,
                    null,
                    target,
                    args);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Calls a method for cleanup without using its result; no exception escapes.
        /// </summary>
        private static void TryInvoke(object target, string methodName, object[] args)
        {
            try
            {
                InvokeMember(target, methodName, args);
            }
            catch
            {
                // безопасное освобождение ресурсов Excel.
            }
        }

        /// <summary>
        /// Drops every runtime reference to a COM object at once, so the object must not be used
        /// after this call. Non-COM values and null are ignored.
        /// </summary>
        private static void SafeReleaseCom(object value)
        {
            try
            {
                if (value != null && Marshal.IsComObject(value))
                {
                    Marshal.FinalReleaseComObject(value);
                }
            }
            catch
            {
                // отпускание по возможности.
            }
        }
    }
}
