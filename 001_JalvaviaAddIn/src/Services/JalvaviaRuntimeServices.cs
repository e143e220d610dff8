/*
 * Builds one instance of each service the add-in uses and hands them out through read-only
 * properties. Settings come first, from the per-user storage folder. The licensing and update
 * clients are then built from the URLs in those settings, and two services receive this container
 * itself. Reading StorageFolderPath makes sure the current folder exists and copies a few named
 * files over from a legacy folder when the current one lacks them. Every derived path property
 * goes through it, so that work is repeated on each read.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    public sealed class JalvaviaRuntimeServices
    {
        private const string CurrentStorageFolderName = "Jalvavia";
        private const string LegacyStorageFolderName = "Picasso";

        public JalvaviaRuntimeServices()
        {
            // settings.json in the storage folder, when there is one, sets the members it names;
            // the others keep their defaults.
            string settingsPath = Path.Combine(StorageFolderPath, "settings.json");
            // A malformed settings file makes ReadObject throw, so the constructor throws and no
            // container is built. StorageFolderPath can be read here, before Config is set,
            // because it does not use Config; the path properties below do.
            Config = File.Exists(settingsPath) ? ReadSettings(settingsPath) : new RuleConfig();
            TemplateStore = new TemplateStore();
            ExcelService = new ExcelInteropService();
            TableBuilder = new InventorTableBuilder();
            ModelStateCopyToolService = new ModelStateCopyToolService();
            SheetCopyToolService = new SheetCopyToolService();
            ScribeTextReplaceService = new ScribeTextReplaceService();
            DeviceIdentityService = new DeviceIdentityService();
            LocalLicenseStore = new LocalLicenseStore();
            // Config must already be assigned, because the licensing and update clients take their
            // base URLs from it.
            LicenseApiClient = new LicenseApiClient(Config.LicensingApiBaseUrl);
            // LicenseAccessService and UpdateService receive this object while it is still being
            // built. Properties assigned below their own line are still null during their
            // constructors, so anything those constructors read from this has to be set above
            // them.
            LicenseAccessService = new LicenseAccessService(this);
            UpdateApiClient = new UpdateApiClient(Config.UpdatesManifestUrl);
            UpdateStateStore = new UpdateStateStore();
            UpdateService = new UpdateService(this);
        }

        public RuleConfig Config { get; }
        public TemplateStore TemplateStore { get; }
        public ExcelInteropService ExcelService { get; }
        public InventorTableBuilder TableBuilder { get; }
        public ModelStateCopyToolService ModelStateCopyToolService { get; }
        public SheetCopyToolService SheetCopyToolService { get; }
        public ScribeTextReplaceService ScribeTextReplaceService { get; }
        public DeviceIdentityService DeviceIdentityService { get; }
        public LocalLicenseStore LocalLicenseStore { get; }
        public LicenseApiClient LicenseApiClient { get; }
        public LicenseAccessService LicenseAccessService { get; }
        public UpdateApiClient UpdateApiClient { get; }
        public UpdateStateStore UpdateStateStore { get; }
        public UpdateService UpdateService { get; }

        public string StorageFolderPath
        {
            get
            {
                var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var currentPath = Path.Combine(baseFolder, CurrentStorageFolderName);
                var legacyPath = Path.Combine(baseFolder, LegacyStorageFolderName);
                // This runs on every read, not once; after the files exist in the current folder,
                // each later call finds them present and copies nothing.
                EnsureStorageFolder(currentPath, legacyPath);
                return currentPath;
            }
        }

        public string TemplatesPath => Path.Combine(StorageFolderPath, Config.TemplateFileName);
        public string RecentFontsPath => Path.Combine(StorageFolderPath, Config.RecentFontsFileName);
        public string LicensePath => Path.Combine(StorageFolderPath, Config.LicenseFileName);
        public string UpdateStatePath => Path.Combine(StorageFolderPath, "update-state.json");

        private static RuleConfig ReadSettings(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (RuleConfig)new DataContractJsonSerializer(typeof(RuleConfig)).ReadObject(stream);
            }
        }

        private static void EnsureStorageFolder(string currentPath, string legacyPath)
        {
            if (!Directory.Exists(currentPath))
            {
                Directory.CreateDirectory(currentPath);
            }

            // Without a legacy folder there is nothing to migrate. Only the three named files are
            // copied, and anything else in the legacy folder stays where it is.
            if (!Directory.Exists(legacyPath))
            {
                return;
            }

            CopyIfMissing(
                Path.Combine(legacyPath, "license.json"),
                Path.Combine(currentPath, "license.json"));
            CopyIfMissing(
                Path.Combine(legacyPath, "PicassoTableTemplates.json"),
                Path.Combine(currentPath, "PicassoTableTemplates.json"));
            CopyIfMissing(
                Path.Combine(legacyPath, "PicassoRecentFonts.txt"),
                Path.Combine(currentPath, "PicassoRecentFonts.txt"));
        }

        private static void CopyIfMissing(string sourcePath, string destinationPath)
        {
            // The copy never replaces a file already in the current folder. A file deleted there
            // but still present in the legacy folder is copied back on the next read of
            // StorageFolderPath.
            if (!File.Exists(sourcePath) || File.Exists(destinationPath))
            {
                return;
            }

            File.Copy(sourcePath, destinationPath, false);
        }
    }
}
