/*
 * Exposes the integration's public entry points to a host program, and each operation follows the
 * same order. InitializeAll prepares assembly resolution and shared logging, then the call is
 * traced and a license is requested through one static SoracoLicensing instance. Next the startup
 * checks run, and only then is the work handed to ApplicationShared, DataChecker or the event log
 * window. A failed startup check is shown to the user in a message box, while a missing license
 * skips the work with no message from this class.
 */
using System.Windows;

namespace MW_ERP_Integration {
    public class Application : ApplicationInterface, ApplicationEvents {
        private const string appName = "MWERPIntegration";

        /// <summary>
        /// Static, so all Application instances share one licensing object, which LicManager
        /// creates on first use.
        /// </summary>
        private static SoracoLicensing lManager;

        private static SoracoLicensing LicManager {
            get {
                if (lManager == null) {
                    lManager = new SoracoLicensing();
                }

                return lManager;
            }
        }

        /// <summary>
        /// Initialization runs first so the shared setup is in place before the license is
        /// released; unlike the other entry points, this call writes no trace and makes no license
        /// or startup check.
        /// </summary>
        public void ReleaseLicense() {
            InitializeAll();
            LicManager.ReleaseLicense();
        }

        #region DALDERIO INTEGRATION METHODS

        /// <summary>
        /// Assembly resolution events and SharedCode.Initialize run only while
        /// ResolvingAssemblies.EventsHandled reports false, but SetApplication runs on every call,
        /// which is why each entry point begins here.
        /// </summary>
        public void InitializeAll() {
            if (!ResolvingAssemblies.EventsHandled) {
                ResolvingAssemblies.SetEvents();
                SharedCode.Initialize(appName);
            }
            SharedCode.SetApplication(appName);
        }
        public void CheckItemMasterData(long docUid) {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // Both gates must pass before the check runs; without a license nothing is shown, and
            // if the startup checks fail their message is displayed instead.
            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    DataChecker.Logic.CheckItemMasterData(docUid);
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        public void CheckBOMData(long docUid) {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    // BOM checks go through ApplicationShared, while the item master check above
                    // goes directly to DataChecker.Logic.
                    ApplicationShared.CheckMostRecentBOM(docUid);
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        public void ShowUserOptions() {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    ApplicationShared.ShowUserOptions();
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        public void ShowEventLog(long docUid) {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    // The window is modal, so ShowDialog blocks until the user closes it, and only
                    // then is the end trace written.
                    MW_ERP_Integration.EventLogViewer.EventLogWindow eLog = new MW_ERP_Integration.EventLogViewer.EventLogWindow(docUid);
                    eLog.ShowDialog();
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        public void PushItemMasterData(string UidList) {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    // UidList is passed on unchanged as one string, and this class neither splits
                    // nor validates it.
                    ApplicationShared.PassItemMasterInfo(UidList);
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        public void ShowAdminToolItemMaster() {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    ApplicationShared.ShowAdminTool();
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        public void PushBomData(long docUid, string parFile) {
            InitializeAll();
            // This trace carries the arguments, so docUid 42 with parFile "a.par" is logged as
            // "42|a.par".
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    ApplicationShared.PassBomInfo(docUid, parFile);
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);
        }

        public string SelectBom() {
            InitializeAll();

            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // Stays empty when the license or startup checks fail, so callers then receive ""
            // rather than null.
            string parFile = "";

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    parFile = ApplicationShared.SelectBom();
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), parFile);

            return parFile;
        }

        public bool IsOkToPassBomInfo(long docUid, ref string errMsg) {
            InitializeAll();
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString());

            bool retVal = false;
            // errMsg is cleared first so no value from the caller comes back, and only
            // ApplicationShared.IsOkToPassBomInfo fills it.
            errMsg = "";

            if (LicManager.GetTheLicense()) {
                // The startup error goes to a separate variable and is shown in a message box
                // instead of being returned through errMsg, so in that case the caller gets false
                // with an empty errMsg.
                if (ApplicationShared.ApplicationChecksAtStartup(out string startupErrMsg)) {
                    retVal = ApplicationShared.IsOkToPassBomInfo(docUid, ref errMsg);
                } else {
                    MessageBox.Show(startupErrMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + retVal.ToString());

            return retVal;
        }

        public void ItemMasterAlreadyInErp(string UidList) {
            InitializeAll();
            // The same UidList is written to the trace at start and end, since the call returns
            // nothing to log.
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), UidList.ToString());

            if (LicManager.GetTheLicense()) {
                if (ApplicationShared.ApplicationChecksAtStartup(out string errMsg)) {
                    ApplicationShared.ItemMasterInfoAlreadyInErp(UidList);
                } else {
                    MessageBox.Show(errMsg);
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), UidList.ToString());
        }

        #endregion
    }
}
