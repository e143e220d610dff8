/*
 * Saves and loads a StoredLicense as JSON at a caller-given path and answers questions about it:
 * expiry, lifetime status, remaining time, expiry warnings and offline use. Date fields are kept
 * as strings and reparsed with DateTimeOffset.TryParse on every call, so a blank or unparsable
 * ValidUntilUtc counts as no end date; such a license reads as lifetime and never expires. Offline
 * use is granted to non-trial, unexpired licenses for 14 days after the last validation or
 * activation, capped at the license's own end date. No state is held besides the file.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    public sealed class LocalLicenseStore
    {
        private static readonly DataContractJsonSerializer Serializer =
            new DataContractJsonSerializer(typeof(StoredLicense));

        /// <summary>
        /// Counted from LastValidatedAtUtc, or from ActivatedAtUtc when that is missing.
        /// </summary>
        private static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(14);

        public StoredLicense Load(string path)
        {
            // A missing file gives null; a present file holding invalid JSON lets the serializer's
            // exception reach the caller.
            if (!File.Exists(path))
            {
                return null;
            }

            using (var stream = File.OpenRead(path))
            {
                return Serializer.ReadObject(stream) as StoredLicense;
            }
        }

        public void Save(string path, StoredLicense license)
        {
            var directory = Path.GetDirectoryName(path);
            // The folder is created when missing, and File.Create replaces any existing file.
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var stream = File.Create(path))
            {
                Serializer.WriteObject(stream, license);
            }
        }

        public bool IsActivatedForDevice(StoredLicense license, string productCode, string deviceId)
        {
            // Requires a non-blank token, no passed end date and a device id equal to the stored
            // one, ignoring case.
            return license != null &&
                   !string.IsNullOrWhiteSpace(license.Token) &&
                   !IsExpired(license) &&
                   string.Equals(license.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsExpired(StoredLicense license)
        {
            var validUntil = GetValidUntilUtc(license);
            // Expiry is inclusive: an end time equal to now already counts as expired.
            return validUntil.HasValue && validUntil.Value <= DateTimeOffset.UtcNow;
        }

        public bool IsLifetime(StoredLicense license)
        {
            return !GetValidUntilUtc(license).HasValue;
        }

        public DateTimeOffset? GetValidUntilUtc(StoredLicense license)
        {
            if (license == null || string.IsNullOrWhiteSpace(license.ValidUntilUtc))
            {
                return null;
            }

            DateTimeOffset parsed;
            if (DateTimeOffset.TryParse(license.ValidUntilUtc, out parsed))
            {
                return parsed;
            }

            return null;
        }

        public TimeSpan? GetRemainingTime(StoredLicense license)
        {
            var validUntil = GetValidUntilUtc(license);
            if (!validUntil.HasValue)
            {
                return null;
            }

            // Goes negative once the end time has passed.
            return validUntil.Value - DateTimeOffset.UtcNow;
        }

        public LicenseWarningInfo GetExpiryWarning(StoredLicense license)
        {
            var remaining = GetRemainingTime(license);
            // Lifetime and already expired licenses produce no warning.
            if (!remaining.HasValue || remaining.Value <= TimeSpan.Zero)
            {
                return null;
            }

            // Ceiling rounds partial days up, so 2 days 3 hours gives 3 and 6.2 days gives 7, both
            // warned; 5.5 days gives 6 and returns null.
            var daysRemaining = (int)Math.Ceiling(remaining.Value.TotalDays);
            if (daysRemaining != 7 && daysRemaining != 3 && daysRemaining != 1)
            {
                return null;
            }

            return new LicenseWarningInfo
            {
                DaysRemaining = daysRemaining,
                Message = BuildWarningMessage(daysRemaining)
            };
        }

        public DateTimeOffset? GetLastValidatedAtUtc(StoredLicense license)
        {
            if (license == null)
            {
                return null;
            }

            DateTimeOffset parsed;
            // Last validation wins; activation time is the fallback, so a never-validated license
            // still gets a grace start.
            if (!string.IsNullOrWhiteSpace(license.LastValidatedAtUtc) &&
                DateTimeOffset.TryParse(license.LastValidatedAtUtc, out parsed))
            {
                return parsed;
            }

            if (!string.IsNullOrWhiteSpace(license.ActivatedAtUtc) &&
                DateTimeOffset.TryParse(license.ActivatedAtUtc, out parsed))
            {
                return parsed;
            }

            return null;
        }

        public DateTimeOffset? GetOfflineValidUntilUtc(StoredLicense license)
        {
            // Trials never get an offline allowance.
            if (license == null || IsTrial(license))
            {
                return null;
            }

            var lastValidatedAtUtc = GetLastValidatedAtUtc(license);
            if (!lastValidatedAtUtc.HasValue)
            {
                return null;
            }

            // Example: validated on day 0 with the license ending on day 10, the offline limit
            // becomes day 10 instead of day 14.
            var offlineValidUntilUtc = lastValidatedAtUtc.Value.Add(OfflineGracePeriod);
            var licenseValidUntil = GetValidUntilUtc(license);
            if (licenseValidUntil.HasValue && licenseValidUntil.Value < offlineValidUntilUtc)
            {
                offlineValidUntilUtc = licenseValidUntil.Value;
            }

            return offlineValidUntilUtc;
        }

        public bool CanUseOffline(StoredLicense license)
        {
            if (license == null || IsTrial(license) || IsExpired(license))
            {
                return false;
            }

            var offlineValidUntilUtc = GetOfflineValidUntilUtc(license);
            // The deadline must lie strictly in the future.
            return offlineValidUntilUtc.HasValue && offlineValidUntilUtc.Value > DateTimeOffset.UtcNow;
        }

        public bool IsTrial(StoredLicense license)
        {
            // A trial is recognized only by BillingPlan equal to "trial", ignoring case.
            return license != null &&
                   string.Equals(license.BillingPlan, "trial", StringComparison.OrdinalIgnoreCase);
        }

        private static string BuildWarningMessage(int daysRemaining)
        {
            // One day uses fixed "tomorrow" wording instead of a count.
            if (daysRemaining == 1)
            {
                return "Срок действия лицензии Jalvavia истекает завтра. После окончания срока инструменты будут недоступны до продления лицензии или активации другого ключа.";
            }

            return string.Format(
                "Срок действия лицензии Jalvavia истекает через {0} {1}. После окончания срока инструменты будут недоступны до продления лицензии или активации другого ключа.",
                daysRemaining,
                GetDaysLabel(daysRemaining));
        }

        private static string GetDaysLabel(int days)
        {
            // Picks the Russian plural form by the last digits: 1 (except 11) takes the singular,
            // 2–4 (except 12–14) the second form, all others the third; the warning days 3 and 7
            // get the second and third forms.
            var mod10 = days % 10;
            var mod100 = days % 100;

            if (mod10 == 1 && mod100 != 11)
            {
                return "день";
            }

            if (mod10 >= 2 && mod10 <= 4 && (mod100 < 12 || mod100 > 14))
            {
                return "дня";
            }

            return "дней";
        }
    }
}
