/*
 * Drives the Scribe replace form against a five-sheet drawing loaded from JSON. Open runs the
 * service and returns the modeless form. SetPair and Choose fill its grid and options, and Run
 * clicks a button while a DialogDriver answers the one message box that button must show. Each
 * test closes the form in finally, since Open expects exactly one such form open.
 */
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn.Forms;
using Jalvavia.AddIn.Services;
using Xunit;

namespace Jalvavia.Tests
{
    public class ScribeTests
    {
        /// <summary>
        /// Only the first sheet holds every kind of text, and M100 and M10_A sit beside M10 to
        /// check whole-token matching. Sheets 2 to 5 each hold one general note M10, which shows
        /// how far the sheet scope reaches.
        /// </summary>
        private const string Drawing = @"{""type"":""Drawing"",""sheets"":[
 {""name"":""Лист M10"",""width"":42,""height"":29.7,""views"":[{""name"":""Вид M10"",""label"":""Разрез M10 и M100""}],
  ""generalNotes"":[{""text"":""Болт M10, M10_A"",""position"":{""x"":5,""y"":5}}],""leaderNotes"":[{""text"":""M10""}],
  ""sketches"":[{""name"":""Эскиз1"",""texts"":[{""text"":""M10 x1"",""corner"":{""x"":1,""y"":2},""oppositeCorner"":{""x"":3,""y"":1}}]}]},
 {""name"":""Лист 2"",""width"":42,""height"":29.7,""generalNotes"":[{""text"":""M10"",""position"":{""x"":5,""y"":5}}]},
 {""name"":""Лист 3"",""width"":42,""height"":29.7,""generalNotes"":[{""text"":""M10"",""position"":{""x"":5,""y"":5}}]},
 {""name"":""Лист 4"",""width"":42,""height"":29.7,""generalNotes"":[{""text"":""M10"",""position"":{""x"":5,""y"":5}}]},
 {""name"":""Лист 5"",""width"":42,""height"":29.7,""generalNotes"":[{""text"":""M10"",""position"":{""x"":5,""y"":5}}]}]}";

        /// <summary>
        /// Collections are 1-based, so this reads the first general note of the given sheet.
        /// </summary>
        private static string Note(DrawingDocument drawing, int sheet) => drawing.Sheets[sheet].DrawingNotes.GeneralNotes[1].Text;

        private static void Click(ScribeTextReplaceForm form, string button) =>
            DialogDriver.FindButton(form, button).PerformClick();

        /// <summary>Presses a button of the form and answers the message that follows.</summary>
        private static void Run(ScribeTextReplaceForm form, string button)
        {
            // The driver is built before the click, so it already counts the Scribe form as seen
            // and its one OK step goes to the message box.
            using (var driver = new DialogDriver(DialogDriver.Press("OK")))
            {
                Click(form, button);
                // Remaining 0 proves a dialog appeared, and a single title proves no second one
                // did.
                Assert.Equal(0, driver.Remaining);
                Assert.Single(driver.Titles);
            }
        }

        private static void SetPair(ScribeTextReplaceForm form, string find, string replace)
        {
            // Single throws unless the form holds exactly one grid, and clearing it leaves one
            // find/replace row.
            DataGridView grid = DialogDriver.All(form).OfType<DataGridView>().Single();
            grid.Rows.Clear();
            grid.Rows.Add(find, replace);
        }

        private static void Choose(ScribeTextReplaceForm form, string text, bool value = true)
        {
            // Takes the first control in depth-first order with this caption; anything but a
            // CheckBox or RadioButton makes the cast throw.
            Control control = DialogDriver.All(form).First(c => c.Text == text);
            if (control is CheckBox checkBox)
            {
                checkBox.Checked = value;
            }
            else
            {
                ((RadioButton)control).Checked = value;
            }
        }

        /// <summary>Opens the drawing in the stand-in and runs Scribe on it, as its button does.</summary>
        private static ScribeTextReplaceForm Open(TempHome home, Form owner, out DrawingDocument drawing)
        {
            var application = new Inventor.Application { MainFrameHWND = owner.Handle.ToInt32() };
            drawing = (DrawingDocument)application.Documents.Open(home.Write("scribe.json", Drawing));
            application.ActiveDocument = drawing;
            // Execute returns with the form still open, so the form is picked from
            // Application.OpenForms.
            new JalvaviaRuntimeServices().ScribeTextReplaceService.Execute(application);
            return System.Windows.Forms.Application.OpenForms.OfType<ScribeTextReplaceForm>().Single();
        }

        [Fact]
        public void ReplacesWholeTokensOfTheChosenKindsAndUndoes()
        {
            using (var home = new TempHome())
            using (var owner = new Form())
            {
                ScribeTextReplaceForm form = Open(home, owner, out DrawingDocument drawing);
                try
                {
                    SetPair(form, "M10", "M12");
                    // Preview shows its message but changes nothing.
                    Run(form, "Предпросмотр");
                    Assert.Equal("Болт M10, M10_A", Note(drawing, 1));

                    Run(form, "Заменить");
                    Sheet sheet = drawing.Sheets[1];
                    Assert.Equal("Вид M12", sheet.DrawingViews[1].Name);
                    // M100 and M10_A keep their text, so M10 is replaced only as a whole token and
                    // an underscore belongs to a token.
                    Assert.Equal("Разрез M12 и M100", sheet.DrawingViews[1].Label.Text);
                    Assert.Equal("Болт M12, M10_A", Note(drawing, 1));
                    Assert.Equal("M12 x1", sheet.Sketches[1].TextBoxes[1].Text);
                    // Leader notes, sheet names and sheet 2 are outside the default choice, so
                    // they keep M10.
                    Assert.Equal("M10", sheet.DrawingNotes.LeaderNotes[1].Text);
                    Assert.Equal("Лист M10:1", sheet.Name);
                    Assert.Equal("M10", Note(drawing, 2));

                    // Click is used rather than Run because undo shows no message box.
                    Click(form, "Отменить");
                    Assert.Equal("Болт M10, M10_A", Note(drawing, 1));
                    Assert.Equal("Вид M10", drawing.Sheets[1].DrawingViews[1].Name);

                    // These choices widen both the kinds and the scope. The next replacement
                    // reaches the leader note, the sheet name before its ':1' suffix, and the last
                    // sheet.
                    Choose(form, "Выноски");
                    Choose(form, "Имена листов");
                    Choose(form, "Все листы");
                    Run(form, "Заменить");
                    Assert.Equal("M12", drawing.Sheets[1].DrawingNotes.LeaderNotes[1].Text);
                    Assert.Equal("Лист M12:1", drawing.Sheets[1].Name);
                    Assert.Equal("M12", Note(drawing, 5));
                }
                finally
                {
                    // Closing the form removes it from Application.OpenForms before the next Open.
                    form.Close();
                }
            }
        }

        [Fact]
        public void SheetListTakesEachSheetOnceAndRefusesBadLists()
        {
            using (var home = new TempHome())
            using (var owner = new Form())
            {
                ScribeTextReplaceForm form = Open(home, owner, out DrawingDocument drawing);
                try
                {
                    // The replacement contains the token, so a sheet handled twice would read 'M10
                    // M10 M10 M10'.
                    SetPair(form, "M10", "M10 M10");
                    Choose(form, "Листы по номерам");
                    // '2,6' names a sheet past the fifth. A refused list shows one message and
                    // changes nothing, not even sheet 2, which '2,6' names.
                    foreach (string refused in new[] { "1 - 3", "2,6" })
                    {
                        // The sheet list is the last TextBox in control order.
                        DialogDriver.All(form).OfType<System.Windows.Forms.TextBox>().Last().Text = refused;
                        Run(form, "Заменить");
                        Assert.Equal("M10", Note(drawing, 2));
                    }

                    // This list is the range 3 to 5 plus a repeated 4. Sheet 4 changing only once
                    // shows the repeat is dropped, and sheet 2 stays outside the list.
                    DialogDriver.All(form).OfType<System.Windows.Forms.TextBox>().Last().Text = "3-5,4";
                    Run(form, "Заменить");
                    Assert.Equal("M10", Note(drawing, 2));
                    Assert.Equal("M10 M10", Note(drawing, 3));
                    Assert.Equal("M10 M10", Note(drawing, 4));
                    Assert.Equal("M10 M10", Note(drawing, 5));
                }
                finally
                {
                    form.Close();
                }
            }
        }
    }
}
