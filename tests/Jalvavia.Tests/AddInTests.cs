/*
 * Drives the add-in through its Inventor entry points and checks the resulting ribbon and command
 * states. Each test activates the add-in on a fresh application with an empty temporary home, then
 * checks which ribbon controls exist and which command definitions are enabled. Controls flattens
 * a ribbon into "tab/panel/control" paths in enumeration order. DeleteTabs empties the drawing,
 * part and assembly ribbons so that a ribbon reset shows only what the add-in rebuilds. The
 * licence test runs the licence command with a DialogDriver that reads the dialog it opens and
 * then closes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn;
using Xunit;

namespace Jalvavia.Tests
{
    public class AddInTests
    {
        /// <summary>
        /// Returns one "tab/panel/control" string per command control of the named ribbon, so both
        /// order and duplicates show up in the assertions.
        /// </summary>
        private static List<string> Controls(Inventor.Application application, string ribbonName)
        {
            var result = new List<string>();
            foreach (RibbonTab tab in application.UserInterfaceManager.Ribbons[ribbonName].RibbonTabs)
            {
                foreach (RibbonPanel panel in tab.RibbonPanels)
                {
                    foreach (CommandControl control in panel.CommandControls)
                    {
                        result.Add(tab.DisplayName + "/" + panel.DisplayName + "/" + control.ControlDefinition.DisplayName);
                    }
                }
            }

            return result;
        }

        private static void DeleteTabs(Inventor.Application application)
        {
            // Removes every tab of the three ribbons the add-in fills; after this, a ribbon reset
            // shows only what the add-in adds back.
            foreach (string name in new[] { "Drawing", "Part", "Assembly" })
            {
                foreach (RibbonTab tab in application.UserInterfaceManager.Ribbons[name].RibbonTabs)
                {
                    tab.Delete();
                }
            }
        }

        [Fact]
        public void ActivateBuildsTheRibbonAndResetRebuildsItOnce()
        {
            using (new TempHome())
            {
                var application = new Inventor.Application();
                application.ActiveDocument = application.Documents.Add();
                ApplicationAddInServer addIn = new InventorAddInServer();

                // The true argument is Activate's first-time flag; the Jalvavia tab, its
                // Инструменты panel and the buttons are checked right after.
                addIn.Activate(new ApplicationAddInSite(application), true);

                Assert.Equal(new[] { "Jalvavia/Инструменты/Picasso", "Jalvavia/Инструменты/Scribe", "Jalvavia/Инструменты/Mimic-D", "Jalvavia/Инструменты/Лицензия" }, Controls(application, "Drawing"));
                Assert.Equal(new[] { "Jalvavia/Инструменты/Mimic-M", "Jalvavia/Инструменты/Лицензия" }, Controls(application, "Part"));
                Assert.Equal(new[] { "Jalvavia/Инструменты/Mimic-M", "Jalvavia/Инструменты/Лицензия" }, Controls(application, "Assembly"));
                // With nothing stored in the temporary home, the four tool commands start disabled
                // and only the licence command can be run.
                ControlDefinitions definitions = application.CommandManager.ControlDefinitions;
                Assert.False(definitions["Jalvavia.Picasso"].Enabled);
                Assert.False(definitions["Jalvavia.Scribe"].Enabled);
                Assert.False(definitions["Jalvavia.MimicDrawing"].Enabled);
                Assert.False(definitions["Jalvavia.MimicModel"].Enabled);
                Assert.True(definitions["Jalvavia.License"].Enabled);

                DeleteTabs(application);
                // After two resets with the tabs gone, the ribbons must still hold 4, 2 and 2
                // controls, so each reset rebuilds the ribbon without stacking a second copy of
                // the buttons.
                application.UserInterfaceManager.UserInterfaceEvents.ResetRibbonInterface();
                application.UserInterfaceManager.UserInterfaceEvents.ResetRibbonInterface();
                Assert.Equal(4, Controls(application, "Drawing").Count);
                Assert.Equal(2, Controls(application, "Part").Count);
                Assert.Equal(2, Controls(application, "Assembly").Count);

                // After Deactivate, a reset adds nothing back, so the add-in no longer answers the
                // ribbon reset event.
                addIn.Deactivate();
                DeleteTabs(application);
                application.UserInterfaceManager.UserInterfaceEvents.ResetRibbonInterface();
                Assert.Empty(Controls(application, "Drawing"));
            }
        }

        [Fact]
        public void LicenseButtonShowsTheStatusWithNothingStored()
        {
            using (new TempHome())
            {
                var application = new Inventor.Application();
                application.ActiveDocument = application.Documents.Add();
                var addIn = new InventorAddInServer();
                addIn.Activate(new ApplicationAddInSite(application), true);

                var labels = new List<string>();
                // The handler collects every label text of the licence dialog before closing it
                // with Закрыть; Titles must then hold that one dialog and no other.
                using (var driver = new DialogDriver(form =>
                {
                    labels.AddRange(DialogDriver.All(form).OfType<Label>().Select(l => l.Text));
                    DialogDriver.FindButton(form, "Закрыть").PerformClick();
                }))
                {
                    application.CommandManager.ControlDefinitions["Jalvavia.License"].Execute();
                    Assert.Equal(new[] { "Лицензия Jalvavia" }, driver.Titles);
                }

                Assert.Contains("Лицензия не активирована", labels);
                Assert.Contains("Нет активной лицензии", labels);
                Assert.Contains("Неактивна", labels);
                Assert.Contains(labels, l => l.StartsWith("Инструменты Jalvavia пока недоступны."));

                addIn.Deactivate();
            }
        }
    }
}
