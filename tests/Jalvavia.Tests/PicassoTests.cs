/*
 * Tests the Picasso studio form, which builds a table from an Excel range as a sketch on the
 * active drawing sheet. The form also keeps named table templates, both globally and next to the
 * drawing. Each test writes a workbook, opens a drawing in a temporary home and shows the form
 * without a modal loop. It then fills controls by name and presses buttons, recording any dialog
 * titles so that an empty list means every step passed. The checks read the drawing's sketches and
 * text boxes, the saved template files and the recent fonts file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Inventor;
using Jalvavia.AddIn.Forms;
using Jalvavia.AddIn.Models;
using Jalvavia.AddIn.Services;
using Xunit;

namespace Jalvavia.Tests
{
    public class PicassoTests
    {
        /// <summary>
        /// A title merged over A1:C1, a header row and one data row whose last cell contains a line
        /// break, so both merges and multi-line text reach the table.
        /// </summary>
        private static string WriteWorkbook(string folder)
        {
            string path = Path.Combine(folder, "table.xlsx");
            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.AddWorksheet("Данные");
                sheet.Cell(1, 1).Value = "Заголовок";
                sheet.Range("A1:C1").Merge();
                sheet.Cell(2, 1).Value = "Имя";
                sheet.Cell(2, 2).Value = "Кол-во";
                sheet.Cell(2, 3).Value = "Примечание";
                sheet.Cell(3, 1).Value = "Болт";
                sheet.Cell(3, 2).Value = 4;
                sheet.Cell(3, 3).Value = "строка1\nстрока2";
                workbook.SaveAs(path);
            }

            return path;
        }

        /// <summary>
        /// Finds the first control with that name anywhere in the form; the cast throws if the
        /// control has another type.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control =>
            (T)DialogDriver.All(form).First(c => c.Name == name);

        /// <summary>
        /// Any dialog raised by the button is closed with OK, and its title is recorded in dialogs.
        /// </summary>
        private static void Click(Form form, string text, List<string> dialogs)
        {
            using (var driver = new DialogDriver(DialogDriver.Press("OK")))
            {
                DialogDriver.FindButton(form, text).PerformClick();
                dialogs.AddRange(driver.Titles);
            }
        }

        /// <summary>
        /// The form gets the application whose active document is the new drawing, and Show keeps
        /// it modeless so the test can go on driving it.
        /// </summary>
        private static PicassoStudioForm Open(TempHome home, out DrawingDocument drawing)
        {
            var application = new Inventor.Application();
            drawing = (DrawingDocument)application.Documents.Open(home.Write("drawing/drawing.json", "{\"type\":\"Drawing\"}"));
            application.ActiveDocument = drawing;
            var form = new PicassoStudioForm(application, new JalvaviaRuntimeServices());
            form.Show();
            return form;
        }

        [Fact]
        public void BuildsTheTableOnTheActiveSheetAndReplacesItAtTheSamePlace()
        {
            using (var home = new TempHome())
            {
                var services = new JalvaviaRuntimeServices();
                // Six recent fonts are stored so that the trimming of the list after the build can
                // be seen.
                File.WriteAllLines(services.RecentFontsPath, new[] { "F1", "F2", "F3", "F4", "F5", "F6" });
                string excel = WriteWorkbook(home.Folder);
                var dialogs = new List<string>();
                DrawingDocument drawing;
                using (PicassoStudioForm form = Open(home, out drawing))
                {
                    Find<System.Windows.Forms.TextBox>(form, "textBoxExcel").Text = excel;
                    // Обновить reads the workbook, and each of the three columns starts at 20 mm.
                    Click(form, "Обновить", dialogs);
                    Assert.Equal("Данные", Find<ComboBox>(form, "comboBoxSheet").SelectedItem);
                    Assert.Equal("1: 20 мм\r\n2: 20 мм\r\n3: 20 мм", Find<System.Windows.Forms.TextBox>(form, "textBoxColumnValues").Text);
                    Find<System.Windows.Forms.TextBox>(form, "textBoxColumnValues").Text = "1: 30 мм\r\n2: 40 мм\r\n3: 50 мм";
                    Find<System.Windows.Forms.TextBox>(form, "textBoxRowValues").Text = "1: 12 мм\r\n2: 7 мм\r\n3: 5 мм";

                    // Creating the table twice must replace the first one, which the single sketch
                    // named PICASSO_TABLE_1 below confirms.
                    Click(form, "Создать таблицу", dialogs);
                    Click(form, "Создать таблицу", dialogs);

                    Assert.Empty(dialogs);
                    // The preview size is the sum of the entered values: 30 + 40 + 50 = 120 and 12
                    // + 7 + 5 = 24.
                    Assert.Equal("120", Find<System.Windows.Forms.TextBox>(form, "textBoxPreviewWidth").Text);
                    Assert.Equal("24", Find<System.Windows.Forms.TextBox>(form, "textBoxPreviewHeight").Text);
                }

                Sheet sheet = drawing.Sheets[1];
                DrawingSketch sketch = Assert.Single(sheet.Sketches.Cast<DrawingSketch>());
                Assert.Equal("PICASSO_TABLE_1", sketch.Name);
                Assert.True(sketch.AttributeSets.get_NameIsUsed("PICASSO_TABLE_META"));
                // The metadata stores the width in centimetres, so 120 mm becomes 12.0.
                Assert.Equal(12.0, (double)sketch.AttributeSets["PICASSO_TABLE_META"]["W"].Value, 6);

                // 3 x 3 cells: 12 vertical and 12 horizontal segments, less the two inside the merged top row.
                List<SketchLine> lines = sketch.SketchLines.Cast<SketchLine>().ToList();
                // From the top edge at 20 cm, the rows step down 1.2, 0.7 and 0.5 cm, which gives
                // the horizontal lines at 18.8, 18.1 and 17.6 checked below.
                Assert.Equal(22, lines.Count);
                // Centred 10 cm right of the sheet's middle: columns from x = 25 to 37, the top row from y = 18.8 to 20.
                Assert.Equal(
                    new[] { 25.0, 37.0 },
                    lines.Where(l => l.StartPoint.X == l.EndPoint.X && l.StartPoint.Y > 18.5).Select(l => System.Math.Round(l.StartPoint.X, 6)));
                // Row 1 (12 mm) is the top row, row 3 (5 mm) the bottom one.
                Assert.Equal(
                    new[] { 17.6, 18.1, 18.8, 20.0 },
                    lines.Where(l => l.StartPoint.Y == l.EndPoint.Y).Select(l => System.Math.Round(l.StartPoint.Y, 6)).Distinct().OrderBy(y => y));

                // Text boxes come bottom row first, each row from left to right, with the merged
                // title appearing once.
                Assert.Equal(
                    new[] { "Болт", "4", "строка1\nстрока2", "Имя", "Кол-во", "Примечание", "Заголовок" },
                    sketch.TextBoxes.Cast<Inventor.TextBox>().Select(t => t.Text));
                // The font used, Arial, moves to the front, and the list stays at six entries by
                // dropping F6.
                Assert.Equal(new[] { "Arial", "F1", "F2", "F3", "F4", "F5" }, File.ReadAllLines(services.RecentFontsPath));
            }
        }

        [Fact]
        public void MergesCutByTheRangeAreClippedAndOnlyTopMergedRowsAreCentred()
        {
            using (var home = new TempHome())
            {
                var services = new JalvaviaRuntimeServices();
                // A global template that left-aligns all three columns. Saved as the only global
                // template, it is the one the form below builds with, as the alignment check
                // shows.
                TableTemplate left = services.TemplateStore.CreateDefault("Слева");
                left.ColumnTextAlignments = new List<string> { "left", "left", "left" };
                services.TemplateStore.Save(services.TemplatesPath, new List<TableTemplate> { left });
                string excel = Path.Combine(home.Folder, "cut.xlsx");
                using (var workbook = new XLWorkbook())
                {
                    // B2:D2 and C3:C4 are the merges that the range cuts; each still yields a
                    // single text box below.
                    IXLWorksheet sheet = workbook.AddWorksheet("Данные");
                    sheet.Cell(1, 1).Value = "Имя";
                    sheet.Cell(1, 3).Value = "Прим";
                    sheet.Cell(2, 2).Value = "Группа";
                    sheet.Range("B2:D2").Merge();
                    sheet.Cell(3, 1).Value = "Болт";
                    sheet.Cell(3, 3).Value = "итого";
                    sheet.Range("C3:C4").Merge();
                    workbook.SaveAs(excel);
                }

                var dialogs = new List<string>();
                DrawingDocument drawing;
                using (PicassoStudioForm form = Open(home, out drawing))
                {
                    Find<System.Windows.Forms.TextBox>(form, "textBoxExcel").Text = excel;
                    Click(form, "Обновить", dialogs);
                    Click(form, "Создать таблицу", dialogs);
                    Assert.Empty(dialogs);
                }

                List<Inventor.TextBox> texts = drawing.Sheets[1].Sketches[1].TextBoxes.Cast<Inventor.TextBox>().ToList();
                // Bottom row first again. Группа's merge is in the second row rather than the top
                // one, so like every other text it keeps the template's left alignment.
                Assert.Equal(new[] { "Болт", "итого", "Группа", "Имя", "Прим" }, texts.Select(t => t.Text));
                Assert.All(texts, t => Assert.Equal(HorizontalTextAlignmentEnum.kAlignTextLeft, t.HorizontalJustification));
            }
        }

        [Fact]
        public void TemplatesAreSavedGlobalAndLocalAndNeedAName()
        {
            using (var home = new TempHome())
            {
                var services = new JalvaviaRuntimeServices();
                var dialogs = new List<string>();
                DrawingDocument drawing;
                using (PicassoStudioForm form = Open(home, out drawing))
                {
                    // A blank name raises one dialog and writes no file.
                    Find<System.Windows.Forms.TextBox>(form, "textBoxTemplateName").Text = " ";
                    Click(form, "Сохранить как глобальный", dialogs);
                    Assert.Single(dialogs);
                    Assert.False(File.Exists(services.TemplatesPath));

                    Find<NumericUpDown>(form, "numericAnchorX").Value = -50;
                    Find<NumericUpDown>(form, "numericAnchorY").Value = -20;
                    // 25,5 with a decimal comma is accepted and saved as 25.5.
                    Find<System.Windows.Forms.TextBox>(form, "textBoxColumnValues").Text = "1: 15 мм\r\n2: 25,5 мм";
                    Find<System.Windows.Forms.TextBox>(form, "textBoxRowValues").Text = "1: 12 мм\r\n2: 7 мм";
                    Find<System.Windows.Forms.TextBox>(form, "textBoxTemplateName").Text = "Спецификация";
                    // No further dialog appears after the two saves, so both succeeded; the local
                    // save selects the template in the local list and clears the global selection.
                    Click(form, "Сохранить как глобальный", dialogs);
                    Click(form, "Сохранить как локальный", dialogs);
                    Assert.Single(dialogs);
                    Assert.Equal("Спецификация", Find<ComboBox>(form, "comboBoxLocal").SelectedItem);
                    Assert.Equal(-1, Find<ComboBox>(form, "comboBoxGlobal").SelectedIndex);
                }

                // The local file sits in the drawing's folder under the name taken from Config.
                string localPath = Path.Combine(Path.GetDirectoryName(drawing.FullFileName), services.Config.LocalTemplateFileName);
                foreach (string path in new[] { services.TemplatesPath, localPath })
                {
                    TableTemplate template = Assert.Single(services.TemplateStore.Load(path));
                    Assert.Equal("Спецификация", template.Name);
                    Assert.Equal(-50.0, template.AnchorX);
                    Assert.Equal(-20.0, template.AnchorY);
                    Assert.Equal(new[] { 15.0, 25.5 }, template.ColumnWidths);
                    // Row heights are stored in reverse of the entered order, so row 1 (12 mm)
                    // comes last; RangeAddress stays at AUTO.
                    Assert.Equal(new[] { 7.0, 12.0 }, template.RowHeights);
                    Assert.Equal("AUTO", template.RangeAddress);
                }

                // A second form opened on the same home selects the saved global template and
                // shows its anchor and values again, with the rows back in entered order and 25.5
                // written with a point.
                using (PicassoStudioForm form = Open(home, out drawing))
                {
                    Assert.Equal("Спецификация", Find<ComboBox>(form, "comboBoxGlobal").SelectedItem);
                    Assert.Equal(-50m, Find<NumericUpDown>(form, "numericAnchorX").Value);
                    Assert.Equal("1: 15 мм\r\n2: 25.5 мм", Find<System.Windows.Forms.TextBox>(form, "textBoxColumnValues").Text);
                    Assert.Equal("1: 12 мм\r\n2: 7 мм", Find<System.Windows.Forms.TextBox>(form, "textBoxRowValues").Text);
                }
            }
        }
    }
}
