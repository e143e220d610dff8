/*
 * Decides whether the add-in may run from the license file stored on this device and, for
 * non-trial licenses that have not expired, a server validation. Evaluate checks in a fixed order:
 * a missing or mismatched license means not activated, trials are judged locally, expired licenses
 * stop there, and the rest go to the server. A network failure falls back to the store's offline
 * allowance, and any other failure marks the license blocked. Outcomes other than not activated
 * and an active trial write the updated record back to LicensePath.
 */
using System;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    public sealed class LicenseAccessService
    {
        private readonly JalvaviaRuntimeServices _services;

        public LicenseAccessService(JalvaviaRuntimeServices services)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public LicenseAccessResult Evaluate()
        {
            // The stored device id must match this device case-insensitively, and a token must be
            // present, before any further check runs.
            string deviceId = _services.DeviceIdentityService.GetDeviceId();
            StoredLicense storedLicense = _services.LocalLicenseStore.Load(_services.LicensePath);

            if (storedLicense == null ||
                string.IsNullOrWhiteSpace(storedLicense.Token) ||
                !string.Equals(storedLicense.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase))
            {
                return new LicenseAccessResult
                {
                    State = LicenseAccessState.NotActivated,
                    StoredLicense = storedLicense,
                    Message = "Лицензия не активирована на этом устройстве."
                };
            }

            // Trial licenses are judged only by local expiry and never contact the server.
            if (_services.LocalLicenseStore.IsTrial(storedLicense))
            {
                if (_services.LocalLicenseStore.IsExpired(storedLicense))
                {
                    storedLicense.LastKnownLicenseStatus = "expired";
                    storedLicense.LastValidationMessage = "Пробный период истёк.";
                    _services.LocalLicenseStore.Save(_services.LicensePath, storedLicense);
                    return new LicenseAccessResult
                    {
                        State = LicenseAccessState.Expired,
                        StoredLicense = storedLicense,
                        Message = "Пробный период истёк."
                    };
                }

                return new LicenseAccessResult
                {
                    State = LicenseAccessState.Active,
                    StoredLicense = storedLicense,
                    Message = "Пробный период активен."
                };
            }

            if (_services.LocalLicenseStore.IsExpired(storedLicense))
            {
                storedLicense.LastKnownLicenseStatus = "expired";
                storedLicense.LastValidationMessage = "Срок действия лицензии истёк.";
                _services.LocalLicenseStore.Save(_services.LicensePath, storedLicense);
                return new LicenseAccessResult
                {
                    State = LicenseAccessState.Expired,
                    StoredLicense = storedLicense,
                    Message = "Срок действия лицензии истёк."
                };
            }

            // Validation sends the stored key, the current device id and the configured product
            // code.
            LicenseActionResult validation = _services.LicenseApiClient.Validate(new ValidateLicenseRequest
            {
                LicenseKey = storedLicense.LicenseKey,
                DeviceId = deviceId,
                ProductCode = _services.Config.ProductCode
            });

            // A null validation result falls through to the blocked branch.
            if (validation != null && validation.Success)
            {
                ApplySuccessfulValidation(storedLicense, validation);
                return new LicenseAccessResult
                {
                    State = LicenseAccessState.Active,
                    StoredLicense = storedLicense,
                    Message = validation.Message
                };
            }

            if (validation != null && validation.IsNetworkError)
            {
                // Whether offline use is still allowed is decided by the store; the message below
                // names 14 days, but this code does not check that number itself.
                if (_services.LocalLicenseStore.CanUseOffline(storedLicense))
                {
                    storedLicense.LastKnownLicenseStatus = "offline";
                    storedLicense.LastValidationMessage = validation.Message;
                    _services.LocalLicenseStore.Save(_services.LicensePath, storedLicense);
                    return new LicenseAccessResult
                    {
                        State = LicenseAccessState.ActiveOffline,
                        StoredLicense = storedLicense,
                        Message = validation.Message
                    };
                }

                storedLicense.LastKnownLicenseStatus = "offline_expired";
                storedLicense.LastValidationMessage = "Нет связи с сервером лицензий, а офлайн-период 14 дней уже истёк.";
                _services.LocalLicenseStore.Save(_services.LicensePath, storedLicense);
                return new LicenseAccessResult
                {
                    State = LicenseAccessState.OfflineExpired,
                    StoredLicense = storedLicense,
                    Message = storedLicense.LastValidationMessage
                };
            }

            storedLicense.LastKnownLicenseStatus = "blocked";
            // Falls back to a generic message when validation is null or its message is blank.
            storedLicense.LastValidationMessage = string.IsNullOrWhiteSpace(validation?.Message)
                ? "Лицензия недействительна."
                : validation.Message;
            _services.LocalLicenseStore.Save(_services.LicensePath, storedLicense);
            return new LicenseAccessResult
            {
                State = LicenseAccessState.Blocked,
                StoredLicense = storedLicense,
                Message = storedLicense.LastValidationMessage
            };
        }

        /// <summary>
        /// Overwrites the stored fields with the server's response, including DeviceId and Token,
        /// and stamps the time as a round-trip UTC string ("O"). A null expiry is stored as an
        /// empty string, and the record is saved immediately.
        /// </summary>
        private void ApplySuccessfulValidation(StoredLicense storedLicense, LicenseActionResult validation)
        {
            storedLicense.DeviceId = validation.DeviceId;
            storedLicense.Edition = validation.Edition;
            storedLicense.ProductCode = validation.ProductCode;
            storedLicense.LicenseType = validation.LicenseType;
            storedLicense.BillingPlan = validation.BillingPlan;
            storedLicense.Token = validation.Token;
            storedLicense.ValidUntilUtc = validation.ValidUntilUtc ?? string.Empty;
            storedLicense.LastValidatedAtUtc = DateTime.UtcNow.ToString("O");
            storedLicense.LastKnownLicenseStatus = "active";
            storedLicense.LastValidationMessage = validation.Message ?? string.Empty;
            _services.LocalLicenseStore.Save(_services.LicensePath, storedLicense);
        }
    }

    public sealed class LicenseAccessResult
    {
        public LicenseAccessState State { get; set; }
        public string Message { get; set; } = string.Empty;
        public StoredLicense StoredLicense { get; set; }

        /// <summary>
        /// Offline-allowed access counts as active just like online-validated access; every other
        /// state does not.
        /// </summary>
        public bool IsActive
        {
            get { return State == LicenseAccessState.Active || State == LicenseAccessState.ActiveOffline; }
        }
    }
}
