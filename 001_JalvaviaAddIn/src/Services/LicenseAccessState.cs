namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Represents the outcome of the local license evaluation.
    /// </summary>
    public enum LicenseAccessState
    {
        /// <summary>
        /// No license activation was attempted or no local license state has been resolved.
        /// </summary>
        NotActivated = 0,

        /// <summary>
        /// The current installation has an active online license.
        /// </summary>
        Active = 1,

        /// <summary>
        /// The current installation has an active offline license.
        /// </summary>
        ActiveOffline = 2,

        /// <summary>
        /// The license is blocked and must not be used.
        /// </summary>
        Blocked = 3,

        /// <summary>
        /// The license has expired.
        /// </summary>
        Expired = 4,

        /// <summary>
        /// An offline license exists locally but has expired for offline use.
        /// </summary>
        OfflineExpired = 5
    }
}
