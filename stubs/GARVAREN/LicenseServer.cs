// Stand-in for the licensing library GARVAREN.dll and the licence server it asks. No licence
// server can be had here, so this stand-in always refuses: every request answers that there is
// no licence, and nothing (setting, key or call) makes it grant one.
namespace GARVAREN
{
    public static class LicenseServer
    {
        /// <summary>
        /// Status code the server answers when it has no licence for the product; the add-in
        /// reads it as its GarvarenLicenseStatus.NoLicenseFile.
        /// </summary>
        public const int NoLicense = 7;

        /// <summary>
        /// Asks for a licence of the product; returns the status code and the licence type code
        /// (0, undefined, when none is granted).
        /// </summary>
        public static int RequestLicense(string product, out int licenseType)
        {
            licenseType = 0;
            return NoLicense;
        }

        /// <summary>
        /// Gives a licence back; the stand-in never grants one, so there is nothing to release.
        /// </summary>
        public static void ReleaseLicense(string product)
        {
        }
    }
}
