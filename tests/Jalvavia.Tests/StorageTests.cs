/*
 * Checks that the first JalvaviaRuntimeServices copies per-user files from the old Picasso folder
 * into the Jalvavia storage folder. Known files are copied, a file already there is kept, and
 * unknown files stay behind.
 */
using System.IO;
using Jalvavia.AddIn.Services;
using Xunit;

namespace Jalvavia.Tests
{
    public class StorageTests
    {
        [Fact]
        public void TheLegacyFilesAreCopiedOnceIntoTheJalvaviaFolder()
        {
            using (var home = new TempHome())
            {
                string legacy = Path.Combine(home.Folder, ".config", "Picasso");
                Directory.CreateDirectory(legacy);
                foreach (string name in new[] { "license.json", "PicassoTableTemplates.json", "PicassoRecentFonts.txt", "other.txt" })
                {
                    File.WriteAllText(Path.Combine(legacy, name), "old " + name);
                }

                Directory.CreateDirectory(home.StorageFolder);
                // An existing recent-fonts file must win over the legacy copy.
                File.WriteAllText(Path.Combine(home.StorageFolder, "PicassoRecentFonts.txt"), "Arial");

                var services = new JalvaviaRuntimeServices();
                Assert.Equal(home.StorageFolder, services.StorageFolderPath);
                Assert.Equal("old license.json", File.ReadAllText(services.LicensePath));
                Assert.Equal("old PicassoTableTemplates.json", File.ReadAllText(services.TemplatesPath));
                Assert.Equal("Arial", File.ReadAllText(services.RecentFontsPath));
                Assert.False(File.Exists(Path.Combine(home.StorageFolder, "other.txt")));

                // A second services object must not copy the legacy templates over the changed
                // file.
                File.WriteAllText(services.TemplatesPath, "[]");
                Assert.Equal("[]", File.ReadAllText(new JalvaviaRuntimeServices().TemplatesPath));
            }
        }
    }
}
