/*
 * Keeps the licence state in two fields that GetTheLicense fills from the licence server's answer
 * and ReleaseLicense resets. GetTheLicense asks the server only while the stored status is none of
 * the three accepting ones, so repeated calls reuse a held licence until ReleaseLicense gives it
 * back. For a refused status, ReasonText supplies English text, which is translated, logged as an
 * error and shown in a message box.
 */
using System.Reflection;
using static SharedCode;

/// <summary>
/// The add-in's licence: asks the licensing library GARVAREN for one when an entry point needs
/// it and gives it back on release. A refusal is logged and told to the user.
/// </summary>
internal class SoracoLicensing
{
    /// <summary>
    /// Sent with both the request and the release, and used as the title of the refusal message
    /// box.
    /// </summary>
    private const string ProductName = "MWERPIntegration";

    /// <summary>
    /// Undefined before the first request and after ReleaseLicense, which LicenseHeld reads as not
    /// held.
    /// </summary>
    private GarvarenLicenseStatus status = GarvarenLicenseStatus.Undefined;
    /// <summary>
    /// Only written to the trace log; it plays no part in whether a licence counts as held.
    /// </summary>
    private GarvarenLicenseType licenseType = GarvarenLicenseType.Undefined;

    private bool LicenseHeld
    {
        get
        {
            // Every other status, Undefined included, counts as not held and makes the next
            // GetTheLicense ask the server again.
            return status == GarvarenLicenseStatus.Activated || status == GarvarenLicenseStatus.LicenseNotRequired || status == GarvarenLicenseStatus.ApplicationNotYetExpired;
        }
    }

    /// <summary>
    /// Asks the licence server only while no licence is held, so one licence serves every later
    /// entry point until ReleaseLicense.
    /// </summary>
    internal bool GetTheLicense()
    {
        Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

        if (!LicenseHeld)
        {
            // The integer code is cast to the enum as it stands, so a code the enum does not name
            // fails LicenseHeld and gets ReasonText's default text.
            status = (GarvarenLicenseStatus)GARVAREN.LicenseServer.RequestLicense(ProductName, out int typeCode);
            licenseType = (GarvarenLicenseType)typeCode;
        }

        // Checked again after the request, so a licence held from earlier and a fresh answer go
        // through the same test.
        bool ok = LicenseHeld;
        if (!ok)
        {
            string reason = MW_ERP_Integration.ApplicationShared.MyLocalizer.TranslateThis(ReasonText(status));
            Log.WriteError(reason, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // The box is modal, so a refusal holds up the calling entry point until the user
            // dismisses it.
            System.Windows.Forms.MessageBox.Show(reason, ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        // A refusal with no licence file traces as "NoLicenseFile|Undefined".
        Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), status.ToString() + "|" + licenseType.ToString());
        return ok;
    }

    internal void ReleaseLicense()
    {
        Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        // A refused or never-requested licence is not handed back.
        if (LicenseHeld)
        {
            GARVAREN.LicenseServer.ReleaseLicense(ProductName);
        }
        // Reset even when nothing was released, so the next GetTheLicense always asks the server.
        status = GarvarenLicenseStatus.Undefined;
        licenseType = GarvarenLicenseType.Undefined;
        Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
    }

    private static string ReasonText(GarvarenLicenseStatus licenseStatus)
    {
        // Undefined and any status not listed here fall to the default text.
        switch (licenseStatus)
        {
            case GarvarenLicenseStatus.InvalidLicense:
                return "The license is not valid.";
            case GarvarenLicenseStatus.NoMoreLicenses:
                return "No more licenses are available.";
            case GarvarenLicenseStatus.NotActivated:
                return "The license is not activated.";
            case GarvarenLicenseStatus.OfflineLicenseExpired:
                return "The offline license has expired.";
            case GarvarenLicenseStatus.ApplicationExpired:
                return "The application has expired.";
            case GarvarenLicenseStatus.NoLicenseFile:
                return "No license was found.";
            case GarvarenLicenseStatus.TooManyRoaming:
                return "Too many licenses are roaming.";
            default:
                return "Unable to get a license.";
        }
    }
}
