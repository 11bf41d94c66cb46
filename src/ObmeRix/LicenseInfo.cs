namespace BelraVex.ObmeRix
{
    public static class LicenseInfoExtensions
    {
        public enum LicenseTypes
        {
            Unknown,
            TrialLicense,
            TeamLicense,
            EnterpriseLicense
        }
    }

    /// <summary>
    /// The state of the licence entered in the settings. A key can't be verified here, so an
    /// entered key is never valid.
    /// </summary>
    public class LicenseInfo
    {
        public enum RegistrationStates
        {
            NoLicense,
            Invalid,
            Timeout,
            Valid
        }

        public RegistrationStates RegistrationState { get; private set; } = RegistrationStates.NoLicense;
        public LicenseInfoExtensions.LicenseTypes LicenseType { get; private set; } = LicenseInfoExtensions.LicenseTypes.Unknown;

        public void Reload(ApplicationSettings settings)
        {
            LicenseType = LicenseInfoExtensions.LicenseTypes.Unknown;
            RegistrationState = string.IsNullOrWhiteSpace(settings?.UserName) || string.IsNullOrWhiteSpace(settings.SerialNumber)
                ? RegistrationStates.NoLicense
                : RegistrationStates.Invalid;
        }
    }
}
