/*
 * Tests the two Mimic tools. Mimic-D copies a drawing's template sheets once for each further
 * model state of the referenced model, and Mimic-M creates or updates model states from Excel
 * rows. Each test writes model or drawing JSON and a workbook into a temporary home, opens the
 * document as the active one and runs the tool service. DialogDriver answers the tool's forms, and
 * the test then checks sheets, notes, views or parameters. The workbook is placed next to the
 * document, and removing it makes Mimic-D report a missing Excel file. Parameters switches the
 * model state to read values and then switches back, so later checks see the same active state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Inventor;
using Jalvavia.AddIn.Forms;
using Jalvavia.AddIn.Services;
using Xunit;

namespace Jalvavia.Tests
{
    public class MimicTests
    {
        /// <summary>
        /// An assembly with a [master] state and three Кв states whose расст_у1 is 200, 250 and 300
        /// mm; Кв-00 is the state the drawing's sheets are named after.
        /// </summary>
        private const string Cassette = @"{""type"":""Assembly"",""activeModelState"":""[master]"",""modelStates"":[
 {""name"":""[master]"",""parameters"":[{""name"":""расст_у1"",""expression"":""100 mm"",""units"":""mm""}]},
 {""name"":""Кв-00"",""parameters"":[{""name"":""расст_у1"",""expression"":""200 mm"",""units"":""mm""}]},
 {""name"":""Кв-01"",""parameters"":[{""name"":""расст_у1"",""expression"":""250 mm"",""units"":""mm""}]},
 {""name"":""Кв-02"",""parameters"":[{""name"":""расст_у1"",""expression"":""300 mm"",""units"":""mm""}]}]}";

        /// <summary>
        /// Four template sheets, each prefixed with Кв-00 and holding one view of the cassette
        /// model; Mimic-D copies this set for every other Кв state.
        /// </summary>
        private const string CassetteDrawing = @"{""type"":""Drawing"",""sheets"":[
 {""name"":""Кв-00 Сборочный чертеж"",""width"":42,""height"":29.7,""views"":[{""name"":""Главный вид"",""file"":""cassette.json""}]},
 {""name"":""Кв-00 Спецификация"",""width"":21,""height"":29.7,""views"":[{""name"":""Вид"",""file"":""cassette.json""}]},
 {""name"":""Кв-00 Верхняя кассета"",""width"":42,""height"":29.7,""views"":[{""name"":""Развертка кассеты Кв-00"",""file"":""cassette.json""}]},
 {""name"":""Кв-00 Элементы каркаса"",""width"":42,""height"":29.7,""views"":[{""name"":""Изометрия кассеты Кв-00 (1)"",""file"":""cassette.json""}]}]}";

        private static List<string> Notes(Sheet sheet) =>
            sheet.DrawingNotes.GeneralNotes.Cast<GeneralNote>().Select(n => n.Text).ToList();

        /// <summary>
        /// Both dialogs the tool shows are answered with OK; the returned list holds the texts of
        /// the message boxes.
        /// </summary>
        private static List<string> RunMimicD(string drawingPath, out DrawingDocument drawing)
        {
            var application = new Inventor.Application();
            drawing = (DrawingDocument)application.Documents.Open(drawingPath);
            application.ActiveDocument = drawing;
            using (var driver = new DialogDriver(DialogDriver.Press("OK"), DialogDriver.Press("OK")))
            {
                new JalvaviaRuntimeServices().SheetCopyToolService.Execute(application);
                return driver.Messages;
            }
        }

        [Fact]
        public void MimicDCopiesTheTemplateSheetsForEachModelState()
        {
            using (var home = new TempHome())
            {
                home.Write("job/cassette.json", Cassette);
                string drawingPath = home.Write("job/drawing.json", CassetteDrawing);
                using (var workbook = new XLWorkbook())
                {
                    // Row 2 describes Кв-01 only: column F holds 497.5, and columns L to Q (12 +
                    // i) hold the six values expected on its assembly sheet. Кв-02 has no row.
                    IXLWorksheet sheet = workbook.AddWorksheet("Кассеты");
                    sheet.Cell(1, 1).Value = "Состояние";
                    sheet.Cell(2, 1).Value = "Кв-01";
                    sheet.Cell(2, 6).Value = 497.5;
                    string[] data = { "1200x600", "0.72", "0.7", "12.5", "13", "26" };
                    for (int i = 0; i < data.Length; i++)
                    {
                        sheet.Cell(2, 12 + i).Value = data[i];
                    }

                    workbook.SaveAs(Path.Combine(home.Folder, "job", "Разносторонние кассеты.xlsx"));
                }

                // Two sets are made, for Кв-01 and Кв-02; neither the [master] state nor the
                // template's own Кв-00 is copied.
                Assert.Equal(new[] { "Готово. Создано наборов листов: 2." }, RunMimicD(drawingPath, out DrawingDocument drawing));

                List<Sheet> sheets = drawing.Sheets.Cast<Sheet>().ToList();
                // The copies follow the four originals, renamed from Кв-00 to the new state and
                // numbered on from 5 to 12 in the order the sheets are added.
                Assert.Equal(
                    new[] { "Кв-01 Сборочный чертеж:5", "Кв-01 Спецификация:6", "Кв-01 Верхняя кассета:7", "Кв-01 Элементы каркаса:8",
                            "Кв-02 Сборочный чертеж:9", "Кв-02 Спецификация:10", "Кв-02 Верхняя кассета:11", "Кв-02 Элементы каркаса:12" },
                    sheets.Skip(4).Select(s => s.Name));
                // Every view of the first copied set shows the Кв-01 model state. View names also
                // have Кв-00 replaced: index 10 is Кв-02's Верхняя кассета sheet, and index 7 is
                // Кв-01's Элементы каркаса sheet.
                Assert.All(sheets.Skip(4).Take(4), s => Assert.Equal("Кв-01", s.DrawingViews[1].ActiveModelState));
                Assert.Equal("Развертка кассеты Кв-02", sheets[10].DrawingViews[1].Name);
                Assert.Equal("Изометрия кассеты Кв-01 (1)", sheets[7].DrawingViews[1].Name);

                // The angle length comes from column F when the state has a row (497.5 is shown as
                // 500). Without a row it is расст_у1 plus 2 mm (for Кв-02, 300 gives 302).
                Assert.Contains("Уголок 60х40х2 L=500 мм", Notes(sheets[5]));
                Assert.Contains("Уголок 60х40х2 L=302 мм", Notes(sheets[9]));
                Assert.Contains("Кассета \"Кв-01\"", Notes(sheets[6]));
                Assert.Contains("2", Notes(sheets[5]));
                // The assembly sheet gets a title note plus each of the L to Q values from the
                // Кв-01 row.
                Assert.Contains(Notes(sheets[4]), n => n.StartsWith("Кассета Кв-01") && n.EndsWith("Сборочный чертеж"));
                Assert.True(new[] { "Кв-01", "1200x600", "0.72", "0.7", "12.5", "13", "26" }.All(Notes(sheets[4]).Contains));
                // Кв-02 has no Excel row, so its assembly sheet shows bracketed notes for the
                // missing values.
                Assert.Contains("[нет строки: габариты]", Notes(sheets[8]));
                Assert.Contains("[нет строки: весвкс]", Notes(sheets[8]));

                // Without any workbook, the tool reports the missing Excel file first and still
                // builds both sets, now taking Кв-01's length from расст_у1: 250 gives 252.
                File.Delete(Path.Combine(home.Folder, "job", "Разносторонние кассеты.xlsx"));
                string bare = home.Write("bare/drawing.json", CassetteDrawing);
                home.Write("bare/cassette.json", Cassette);
                List<string> messages = RunMimicD(bare, out drawing);
                Assert.Equal(2, messages.Count);
                Assert.StartsWith("Не найден Excel: ", messages[0]);
                Assert.Equal("Готово. Создано наборов листов: 2.", messages[1]);
                Assert.Contains("Уголок 60х40х2 L=252 мм", Notes(drawing.Sheets[6]));
                Assert.Contains("[нет строки: габариты]", Notes(drawing.Sheets[5]));
            }
        }

        /// <summary>
        /// A part with [Primary] and S2; S2 stores длина in cm, so the update below also shows a
        /// unit change.
        /// </summary>
        private const string Part = @"{""type"":""Part"",""activeModelState"":""[Primary]"",""modelStates"":[
 {""name"":""[Primary]"",""parameters"":[{""name"":""длина"",""expression"":""100 mm"",""units"":""mm""},{""name"":""масса"",""expression"":""5 g"",""units"":""g""}]},
 {""name"":""S2"",""parameters"":[{""name"":""длина"",""expression"":""5 cm"",""units"":""cm""},{""name"":""масса"",""expression"":""7 g"",""units"":""g""}]}]}";

        /// <summary>
        /// Writes the rows from A1 down, one object per cell; XLCellValue.FromObject keeps numbers
        /// numeric and strings as text.
        /// </summary>
        private static void WriteSheet(XLWorkbook workbook, string name, params object[][] rows)
        {
            IXLWorksheet sheet = workbook.AddWorksheet(name);
            for (int r = 0; r < rows.Length; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
                }
            }
        }

        /// <summary>
        /// Runs Mimic-M on the application's active document: the sheet and count are chosen in its
        /// form, the button pressed, and the dialog that follows answered; returns what it said.
        /// </summary>
        private static List<string> RunMimicM(Inventor.Application application, string sheetName, int count, string button)
        {
            var said = new List<string>();
            using (var driver = new DialogDriver(
                shown =>
                {
                    // The form's sheet and state count are set directly before the button is
                    // pressed, and Close ends the form once the click has returned.
                    var form = (MimicModelDraftForm)shown;
                    form.SheetComboBox.SelectedItem = sheetName;
                    form.StateCountNumeric.Value = count;
                    DialogDriver.FindButton(form, button).PerformClick();
                    form.Close();
                },
                dialog =>
                {
                    // The report shown after the run holds its text in text boxes, which are read
                    // before OK closes it; the message boxes collected by the driver are appended
                    // after them.
                    said.AddRange(DialogDriver.All(dialog).OfType<System.Windows.Forms.TextBox>().Select(t => t.Text));
                    DialogDriver.FindButton(dialog, "OK").PerformClick();
                }))
            {
                new JalvaviaRuntimeServices().ModelStateCopyToolService.Execute(application);
                said.AddRange(driver.Messages);
            }

            return said;
        }

        private static Dictionary<string, string> Parameters(ComponentDefinition definition, string state)
        {
            // The active state is read first and restored last, so calling this leaves
            // ActiveModelState as it was.
            string active = definition.ActiveModelState.Name;
            definition.ModelStates[state].Activate();
            // Each user parameter maps to "expression (units)", for example "120 mm (mm)".
            Dictionary<string, string> result = definition.Parameters.UserParameters.Cast<UserParameter>()
                .ToDictionary(p => p.Name, p => p.Expression + " (" + p.Units + ")");
            definition.ModelStates[active].Activate();
            return result;
        }

        private static PartDocument OpenPart(TempHome home, string folder, string json, out Inventor.Application application)
        {
            application = new Inventor.Application();
            // The JSON goes into its own folder, where the test also saves the workbook the tool
            // reads.
            var part = (PartDocument)application.Documents.Open(home.Write(folder + "/part.json", json));
            application.ActiveDocument = part;
            return part;
        }

        [Fact]
        public void MimicMCreatesAndUpdatesStatesFromExcelRows()
        {
            using (var home = new TempHome())
            {
                PartDocument part = OpenPart(home, "model", Part, out Inventor.Application application);
                using (var workbook = new XLWorkbook())
                {
                    // Row 1 names the parameters and row 2 gives their types: "- мм", "- г" and "-
                    // град" give mm, g and deg; число gives ul, текст gives text and логика gives
                    // boolean. The игнор column is not imported at all.
                    WriteSheet(
                        workbook,
                        "Состояния",
                        new object[] { "Состояние", "длина", "масса", "наклон", "кол", "имя", "флаг", "заметка" },
                        new object[] { "", "длина - мм", "масса - г", "наклон - град", "число", "текст", "логика", "игнор" },
                        new object[] { "[Primary]", 100, 5, 0, 1, "А", "нет", "-" },
                        new object[] { "S1", 120, 6, 15, 3, "Б \"В\"", "да", "x" },
                        new object[] { "S2", 130, "", 20, 4, "Г", "нет", "y" },
                        new object[] { "S3", 140, "", 25, 5, "Д", "да", "z" });
                    workbook.SaveAs(Path.Combine(home.Folder, "model", "states.xlsx"));
                }

                // With a count of 3, the report gives one updated state (S2, which already
                // exists), two created (S1 and S3) and four states in the file.
                List<string> said = RunMimicM(application, "Состояния", 3, "Создать состояния");

                string report = Assert.Single(said);
                Assert.StartsWith("1 - состояний обновлено" + System.Environment.NewLine + "2 - состояний создано" + System.Environment.NewLine + "4 - состояний имеет файл", report);
                ComponentDefinition definition = part.ComponentDefinition;
                // New states are added after the existing ones in row order, and [Primary] is
                // active again afterwards.
                Assert.Equal(new[] { "[Primary]", "S2", "S1", "S3" }, definition.ModelStates.Cast<ModelState>().Select(s => s.Name));
                Assert.Equal("[Primary]", definition.ActiveModelState.Name);
                Dictionary<string, string> s1 = Parameters(definition, "S1");
                Assert.Equal("120 mm (mm)", s1["длина"]);
                Assert.Equal("6 g (g)", s1["масса"]);
                Assert.Equal("15 deg (deg)", s1["наклон"]);
                Assert.Equal("3 ul (ul)", s1["кол"]);
                // Text is stored quoted with inner quotes doubled, and да becomes True.
                Assert.Equal("\"Б \"\"В\"\"\" (text)", s1["имя"]);
                Assert.Equal("True (boolean)", s1["флаг"]);
                Assert.False(s1.ContainsKey("заметка"));
                Dictionary<string, string> s2 = Parameters(definition, "S2");
                // S2's длина changes from 5 cm to 130 mm, taking the column's unit, while its
                // blank масса keeps the 7 g it already had.
                Assert.Equal("130 mm (mm)", s2["длина"]);
                Assert.Equal("7 g (g)", s2["масса"]);
                Assert.Equal("False (boolean)", s2["флаг"]);
                // A blank cell of a new state keeps the template state's value.
                Assert.Equal("5 g (g)", Parameters(definition, "S3")["масса"]);
                Assert.Equal("100 mm (mm)", Parameters(definition, "[Primary]")["длина"]);
            }
        }

        [Fact]
        public void MimicMRulesForTypesValuesAndImport()
        {
            using (var home = new TempHome())
            {
                // A part with one state and no parameters, so the import has to create them.
                PartDocument part = OpenPart(home, "single", @"{""type"":""Part"",""modelStates"":[{""name"":""[Primary]""}]}", out Inventor.Application application);
                using (var workbook = new XLWorkbook())
                {
                    object[] header = { "Состояние", "длина", "флаг1", "флаг2" };
                    object[] types = { "", "длина - мм", "логика", "логика" };
                    // The Импорт row shows that a decimal comma is accepted (12,5 becomes 12.5 mm)
                    // and that 0 reads as False; each of the other sheets carries one bad input.
                    WriteSheet(workbook, "Импорт", header, types, new object[] { "[Primary]", "12,5", "да", "0" });
                    WriteSheet(workbook, "Тип", new object[] { "Состояние", "вес" }, new object[] { "", "вес - кг" }, new object[] { "[Primary]", 1 });
                    WriteSheet(workbook, "Логика", header, types, new object[] { "[Primary]", 1, "может", "1" });
                    WriteSheet(workbook, "Длина", header, types, new object[] { "[Primary]", 1, "да", "1" }, new object[] { "S9", "abc", "да", "1" });
                    workbook.SaveAs(Path.Combine(home.Folder, "single", "import.xlsx"));
                }

                Assert.StartsWith("Переменные импортированы в текущее состояние.", Assert.Single(RunMimicM(application, "Импорт", 1, "Импорт переменных")));
                Dictionary<string, string> imported = Parameters(part.ComponentDefinition, "[Primary]");
                Assert.Equal("12.5 mm (mm)", imported["длина"]);
                Assert.Equal(new[] { "True (boolean)", "False (boolean)" }, new[] { imported["флаг1"], imported["флаг2"] });

                // An unknown type name, or a boolean cell holding может, stops the import with a
                // single message naming the problem.
                Assert.Equal(new[] { "Неизвестный тип переменной: вес - кг" }, RunMimicM(application, "Тип", 1, "Импорт переменных"));
                Assert.Equal(new[] { "некорректный тип данных" }, RunMimicM(application, "Логика", 1, "Импорт переменных"));

                // On the two-state part, a row with abc as a length fails the whole run with the
                // same message and leaves [Primary] active.
                PartDocument states = OpenPart(home, "states", Part, out application);
                File.Copy(Path.Combine(home.Folder, "single", "import.xlsx"), Path.Combine(home.Folder, "states", "import.xlsx"));
                Assert.Equal(new[] { "некорректный тип данных" }, RunMimicM(application, "Длина", 1, "Создать состояния"));
                Assert.Equal("[Primary]", states.ComponentDefinition.ActiveModelState.Name);
            }
        }
    }
}
