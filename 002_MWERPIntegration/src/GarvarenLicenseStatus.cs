/// <summary>
/// Names the states a license check can report; Undefined is zero, so it is the default value.
/// </summary>
internal enum GarvarenLicenseStatus
{
    Undefined,
    InvalidLicense,
    NoMoreLicenses,
    NotActivated,
    Activated,
    OfflineLicenseExpired,
    ApplicationExpired,
    NoLicenseFile,
    LicenseNotRequired,
    ApplicationNotYetExpired,
    TooManyRoaming
}
