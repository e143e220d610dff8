/*
 * Checks UpdaterArguments.Parse. A full set of switches is valid and exposes its values. A missing
 * version, a version holding path characters, or a relative download URL each make it invalid with
 * its own message.
 */
using Jalvavia.Updater;
using Xunit;

namespace Jalvavia.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void ParseAcceptsValidArgumentsAndRefusesBadOnes()
        {
            UpdaterArguments valid = UpdaterArguments.Parse(new[] { "--version", "1.0.1", "--download-url", "http://127.0.0.1:8765/updates/Jalvavia-Setup.exe", "--inventor-path", "/opt/Inventor" });
            Assert.True(valid.IsValid);
            Assert.Equal("1.0.1", valid.Version);
            Assert.Equal("/opt/Inventor", valid.InventorPath);

            UpdaterArguments noVersion = UpdaterArguments.Parse(new[] { "--download-url", "http://127.0.0.1/x.exe" });
            Assert.False(noVersion.IsValid);
            Assert.Equal("Не указана версия обновления.", noVersion.ValidationMessage);

            // A version holding '/' and '..' is refused.
            UpdaterArguments badVersion = UpdaterArguments.Parse(new[] { "--version", "1.0/../x", "--download-url", "http://127.0.0.1/x.exe" });
            Assert.False(badVersion.IsValid);
            Assert.Equal("Указана некорректная версия обновления.", badVersion.ValidationMessage);

            // The download URL must be absolute.
            UpdaterArguments relativeUrl = UpdaterArguments.Parse(new[] { "--version", "1.0.1", "--download-url", "updates/x.exe" });
            Assert.False(relativeUrl.IsValid);
            Assert.Equal("Не указан корректный адрес загрузки обновления.", relativeUrl.ValidationMessage);
        }
    }
}
