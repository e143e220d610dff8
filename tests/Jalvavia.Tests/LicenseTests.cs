/*
 * Tests the licensing path: the licence and activation dialogs, how a stored licence is judged,
 * and the offline window and expiry warnings. Tests that need a licence server start a
 * StandInServer and write its settings into the temporary home. They then read the server's
 * request log to see which POSTs were made. Licences are written with LocalLicenseStore.Save and
 * judged by LicenseAccessService.Evaluate. As the Load calls after each Evaluate show, Evaluate
 * also writes its verdict back into the stored file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Jalvavia.AddIn;
using Jalvavia.AddIn.Models;
using Jalvavia.AddIn.Services;
using Xunit;

namespace Jalvavia.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The message the add-in shows and stores when the server refuses a request; here the
        /// server refuses activation, trial start and validation alike.
        /// </summary>
        private const string Refusal = "Сервер лицензий отклонил запрос.";

        /// <summary>
        /// Reads the status line, which is the last Fill-docked label with text, so labels left
        /// empty are skipped.
        /// </summary>
        private static string Status(Form form) =>
            DialogDriver.All(form).OfType<Label>().Last(l => l.Dock == DockStyle.Fill && l.Text.Length > 0).Text;

        /// <summary>
        /// Single throws unless the activation form has exactly one text box, the key field.
        /// </summary>
        private static void SetKey(Form form, string key) =>
            DialogDriver.All(form).OfType<System.Windows.Forms.TextBox>().Single().Text = key;

        [Fact]
        public void ActivationFromTheLicenceFormShowsTheServersRefusalAndStoresNothing()
        {
            using (var home = new TempHome())
            using (var server = new StandInServer())
            {
                server.WriteSettings(home);
                var application = new Inventor.Application();
                application.ActiveDocument = application.Documents.Add();
                var addIn = new InventorAddInServer();
                addIn.Activate(new ApplicationAddInSite(application), true);

                var statuses = new List<string>();
                using (var driver = new DialogDriver(
                    form =>
                    {
                        // The first handler answers the licence dialog: Активировать opens the
                        // activation form handled below, and Закрыть runs once that form is gone,
                        // which is why Titles lists the licence dialog first.
                        DialogDriver.FindButton(form, "Активировать").PerformClick();
                        DialogDriver.FindButton(form, "Закрыть").PerformClick();
                    },
                    form =>
                {
                    // A blank key is caught before any request is sent; requestsBefore, taken
                    // right after it, is 0 and proves that.
                    SetKey(form, " ");
                    DialogDriver.FindButton(form, "Активировать").PerformClick();
                    statuses.Add(Status(form));
                    int requestsBefore = server.Log.Count(line => line.StartsWith("POST"));
                    SetKey(form, "JLV-1234-5678");
                    DialogDriver.FindButton(form, "Активировать").PerformClick();
                    statuses.Add(Status(form));
                    // The trial button gets the same refusal, and after Отмена nothing is stored
                    // and Picasso stays disabled.
                    DialogDriver.FindButton(form, "Пробный период").PerformClick();
                    statuses.Add(Status(form));
                    statuses.Add(requestsBefore.ToString());
                    DialogDriver.FindButton(form, "Отмена").PerformClick();
                }))
                {
                    application.CommandManager.ControlDefinitions["Jalvavia.License"].Execute();
                    Assert.Equal(new[] { "Лицензия Jalvavia", "Активация Jalvavia" }, driver.Titles);
                }

                Assert.Equal(new[] { "Введите лицензионный ключ.", Refusal, Refusal, "0" }, statuses);
                // Waits briefly before the server's log is read.
                System.Threading.Thread.Sleep(200);
                Assert.Equal(new[] { "POST /api/license/activate", "POST /api/license/trial/start" }, server.Log.Where(line => line.StartsWith("POST")));
                Assert.False(File.Exists(new JalvaviaRuntimeServices().LicensePath));
                Assert.False(application.CommandManager.ControlDefinitions["Jalvavia.Picasso"].Enabled);
                addIn.Deactivate();
            }
        }

        /// <summary>
        /// Builds a licence bound to this machine's device id that ends validFor from now and was
        /// last validated validatedAgo ago, both as round-trip ("O") UTC strings.
        /// </summary>
        private static StoredLicense License(JalvaviaRuntimeServices services, string plan, TimeSpan validFor, TimeSpan validatedAgo)
        {
            return new StoredLicense
            {
                LicenseKey = "JLV-TEST",
                DeviceId = services.DeviceIdentityService.GetDeviceId(),
                BillingPlan = plan,
                Token = "token",
                ValidUntilUtc = DateTime.UtcNow.Add(validFor).ToString("O"),
                LastValidatedAtUtc = DateTime.UtcNow.Subtract(validatedAgo).ToString("O")
            };
        }

        /// <summary>
        /// Saves first so that Evaluate reads each case from disk, overwriting the file left by the
        /// previous case.
        /// </summary>
        private static LicenseAccessResult Evaluate(JalvaviaRuntimeServices services, StoredLicense license)
        {
            services.LocalLicenseStore.Save(services.LicensePath, license);
            return services.LicenseAccessService.Evaluate();
        }

        [Fact]
        public void EvaluationRules()
        {
            using (var home = new TempHome())
            using (var server = new StandInServer())
            {
                server.WriteSettings(home);
                var services = new JalvaviaRuntimeServices();

                // A licence bound to another device counts as not activated, and its stored status
                // is cleared to an empty string.
                StoredLicense otherDevice = License(services, "annual", TimeSpan.FromDays(30), TimeSpan.Zero);
                otherDevice.DeviceId = "another-device";
                Assert.Equal(LicenseAccessState.NotActivated, Evaluate(services, otherDevice).State);
                Assert.Equal("", services.LocalLicenseStore.Load(services.LicensePath).LastKnownLicenseStatus);

                foreach (string plan in new[] { "trial", "annual" })
                {
                    // An end date one day in the past gives Expired for both the trial and the
                    // annual plan.
                    Assert.Equal(LicenseAccessState.Expired, Evaluate(services, License(services, plan, TimeSpan.FromDays(-1), TimeSpan.Zero)).State);
                    Assert.Equal("expired", services.LocalLicenseStore.Load(services.LicensePath).LastKnownLicenseStatus);
                }

                // A current licence with the server running is sent for validation; the refusal
                // makes it Blocked, and the message is stored along with the status.
                LicenseAccessResult refused = Evaluate(services, License(services, "annual", TimeSpan.FromDays(30), TimeSpan.Zero));
                Assert.Equal(LicenseAccessState.Blocked, refused.State);
                Assert.Equal(Refusal, refused.Message);
                Assert.Equal("blocked", services.LocalLicenseStore.Load(services.LicensePath).LastKnownLicenseStatus);
                Assert.Equal(Refusal, services.LocalLicenseStore.Load(services.LicensePath).LastValidationMessage);

                // With the server stopped, a licence last validated 15 days ago is past the 14-day
                // offline window checked in OfflineWindowAndExpiryWarnings, so it gives
                // OfflineExpired even though it stays valid for 30 more days.
                server.Dispose();
                LicenseAccessResult offline = Evaluate(services, License(services, "annual", TimeSpan.FromDays(30), TimeSpan.FromDays(15)));
                Assert.Equal(LicenseAccessState.OfflineExpired, offline.State);
                Assert.Equal("offline_expired", services.LocalLicenseStore.Load(services.LicensePath).LastKnownLicenseStatus);
            }
        }

        [Fact]
        public void OfflineWindowAndExpiryWarnings()
        {
            var store = new LocalLicenseStore();
            // The offline window ends 14 days after the last validation, here 12 days from now,
            // unless the licence itself ends sooner.
            DateTime validated = DateTime.UtcNow.AddDays(-2);
            var license = new StoredLicense { BillingPlan = "annual", LastValidatedAtUtc = validated.ToString("O"), ValidUntilUtc = DateTime.UtcNow.AddDays(100).ToString("O") };
            Assert.Equal(validated.AddDays(14), store.GetOfflineValidUntilUtc(license).Value.UtcDateTime, TimeSpan.FromSeconds(1));

            DateTime end = DateTime.UtcNow.AddDays(5);
            // An end 5 days away comes before those 12 days, so the window stops at the end date
            // instead.
            license.ValidUntilUtc = end.ToString("O");
            Assert.Equal(end, store.GetOfflineValidUntilUtc(license).Value.UtcDateTime, TimeSpan.FromSeconds(1));

            // A trial gets no offline window at all.
            license.BillingPlan = "trial";
            Assert.Null(store.GetOfflineValidUntilUtc(license));

            // Warnings appear only near the 7-, 3- and 1-day marks: 6.5 days left reads as 7 days,
            // 2.5 as 3 and 0.5 as tomorrow, while 4.5 days or an end already passed give none.
            string Warning(double days) => store.GetExpiryWarning(new StoredLicense { ValidUntilUtc = DateTime.UtcNow.AddDays(days).ToString("O") })?.Message;
            Assert.Contains("через 7 дней", Warning(6.5));
            Assert.Contains("через 3 дня", Warning(2.5));
            Assert.Contains("истекает завтра", Warning(0.5));
            Assert.Null(Warning(4.5));
            Assert.Null(Warning(-1));
        }
    }
}
