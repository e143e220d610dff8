/*
 * Settings with built-in defaults: file names for templates, recent fonts and the license, a
 * default template name, a cap on recent fonts, the product code for license requests, and the
 * licensing, portal and update addresses.
 */
namespace Jalvavia.AddIn.Models
{
    public sealed class RuleConfig
    {
        public string DefaultExcelPath { get; set; } = string.Empty;
        public string TemplateFileName { get; set; } = "PicassoTableTemplates.json";
        public string LocalTemplateFileName { get; set; } = "PicassoDrawingTemplates.json";
        public string RecentFontsFileName { get; set; } = "PicassoRecentFonts.txt";
        public string LicenseFileName { get; set; } = "license.json";
        public string DefaultTemplateName { get; set; } = "Шаблон 1";
        public int MaxRecentFonts { get; set; } = 6;
        public string ProductCode { get; set; } = "JALVAVIA";
        public string LicensingApiBaseUrl { get; set; } = "https://api.jalvavia.example";
        public string LicensingPortalUrl { get; set; } = "https://jalvavia.example";
        public string UpdatesManifestUrl { get; set; } = "https://jalvavia.example/updates/jalvavia.json";
        /// <summary>
        /// UpdateService looks for this file in the directory of the executing assembly and throws
        /// if it is missing.
        /// </summary>
        public string UpdaterExecutableName { get; set; } = "Jalvavia.Updater.exe";
    }
}
