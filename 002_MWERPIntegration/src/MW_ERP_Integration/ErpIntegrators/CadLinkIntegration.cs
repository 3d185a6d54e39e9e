/*
 * Drives the MWIPSAddin API to push BOM and item master data for a process, and opens its
 * connection and configuration tools. Before any of these actions, the SqlConnectionOk property
 * runs TestSqlConnection once per instance. That test checks a fixed SQL login against the PDM
 * server and database and, if it works, hands the connection to the add-in. Both push overrides
 * share CallCadLinkStarter and differ only in the table name and item master flag they pass.
 * Failures are logged and either returned as errMsg or shown in a message box.
 */
using static MW_ERP_Integration.ApplicationShared;
using static SharedCode;
using System;

namespace MW_ERP_Integration.ErpIntegrators
{
    class CadLinkIntegration: ErpIntegrator
    {
        /// <summary>
        /// Fixed SQL login used for both the connection test and the add-in, in place of the
        /// account the PDM API reports.
        /// </summary>
        private const string SqlUser = "CADLink";
        private const string SqlPassword = "<SQL_PASSWORD>";
        /// <summary>
        /// Returned as errMsg by the push methods, and shown by the admin tools, whenever the
        /// connection test failed.
        /// </summary>
        private const string SqlConnectionErrMsg = "Unable to connect to DaldeRio PDM database: SQL Authentication requirements not met.  Please contact your administrator regarding SQL Authentication.";

        /// <summary>
        /// Null means not tested yet. After the first read it holds the result for the life of the
        /// instance, so a failed test is not retried.
        /// </summary>
        private bool? sqlConnectionOk = null;
        private bool? SqlConnectionOk
        {
            get
            {
                if (sqlConnectionOk == null)
                {
                    sqlConnectionOk = TestSqlConnection();
                }
                return sqlConnectionOk;
            }
        }

        // ---------------------------------------
        // OVERRIDES

        public override bool InvokeBomPush(long processId, string tableName, out string errMsg)
        {
            // Trace entries bracket the call with the process id and table name, and the closing
            // entry adds the result.
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString() + "|" + tableName);
            bool allOk = true;
            errMsg = "";
            // Compared with true because the property is nullable.
            if (SqlConnectionOk == true)
            {
                allOk = CallCadLinkStarter(processId, tableName, false, out errMsg);
            }
            else
            {
                allOk = false;
                errMsg = SqlConnectionErrMsg;
            }
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString() + "|" + tableName + "|" + allOk.ToString());
            return allOk;
        }

        // ---------------------------------------

        public override bool InvokeItemMasterPush(long processId, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString());
            bool allOk = true;
            errMsg = "";
            if (SqlConnectionOk == true)
            {
                // Item master pushes reuse the starter with the item master table and the flag set
                // to true.
                allOk = CallCadLinkStarter(processId, DBTablesAndFields.TableItemMaster, true, out errMsg);
            }
            else
            {
                allOk = false;
                errMsg = SqlConnectionErrMsg;
            }
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString() + "|" + allOk.ToString());
            return allOk;
        }

        // ---------------------------------------

        internal void ErpConnectionAdminTool()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Add-in exceptions are logged and not rethrown, so the caller gets no result either
            // way; a failed connection test shows a message box instead.
            if (SqlConnectionOk == true)
            {
                try
                {
                    Dalderio.Addin.Integration.MWIPSAddin.ErpServerConnection();
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, "Exception calling CADLink MWIPSAddin.ErpServerConnection()", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(SqlConnectionErrMsg, "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        // -------------------------------

        internal void ConfigurationAdminTool()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Same pattern as ErpConnectionAdminTool, but calls CADLinkConfigurationStarter
            // instead.
            if (SqlConnectionOk == true)
            {
                try
                {
                    Dalderio.Addin.Integration.MWIPSAddin.CADLinkConfigurationStarter();
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, "Exception calling CADLink MWIPSAddin.ErpServerConnection()", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(SqlConnectionErrMsg, "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        // ---------------------------------------

        private bool TestSqlConnection()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            bool canConnect = true;

            string server;
            string database;
            string pdmSqlUser;
            string pdmSqlPassword;
            // Only server and database are used here; the PDM user and password returned by this
            // call are replaced by the fixed login below.
            SharedCode.MyMwPdmApi.GetDatabaseConnectionInfo(out server, out database, out pdmSqlUser, out pdmSqlPassword);

            // The add-in is configured only after the test connection succeeds, and an exception
            // from SetDBConnection also counts as a failed test.
            canConnect = AdodbApi.IsDbConnectionOK(server, database, SqlUser, SqlPassword);
            if (canConnect)
            {
                try
                {
                    Dalderio.Addin.Integration.MWIPSAddin.SetDBConnection(server, database, SqlUser, SqlPassword);
                }
                catch (Exception ex)
                {
                    canConnect = false;
                    Log.WriteError(ex, "Exception calling MWIPSAddin.SetDBConnection(" + server + ", " + database + ", CADLink, SqlPassword)", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
            }

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), canConnect.ToString());
            return canConnect;
        }

        // ---------------------------------------

        private bool CallCadLinkStarter(long processId, string tableName, bool isItemMaster, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString() + "|" + tableName + "|" + isItemMaster.ToString());
            errMsg = "";
            bool allOk = true;
            int cadlinkPid;
            // The add-in takes an int, so a process id outside the Int32 range fails here:
            // 3000000000 is rejected, while 42 becomes 42.
            allOk = Int32.TryParse(processId.ToString(), out cadlinkPid);
            if (allOk)
            {
                try
                {
                    Log.WriteDebug(String.Format("About to call MWIPSAddin.CADLinkStarter({0}, {1}, {2})...", cadlinkPid.ToString(), tableName, isItemMaster), GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString());
                    // Exceptions are caught and turned into a localized errMsg that carries the
                    // exception message, so callers see a failure only through the return value.
                    Dalderio.Addin.Integration.MWIPSAddin.CADLinkStarter(cadlinkPid, tableName, isItemMaster);
                    Log.WriteDebug("After CADLink API", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString());
                }
                catch (Exception ex)
                {
                    allOk = false;
                    errMsg = MyLocalizer.TranslateThis("Exception invoking") + " CADLink: " + ex.Message;
                    Log.WriteError(ex, "Exception calling to CADLink", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
            }
            else
            {
                // Reports the id that could not be converted in errMsg; allOk is already false
                // from TryParse.
                errMsg = String.Format("{0} {1} {2}", MyLocalizer.TranslateThis("Unable to invoke CADLink."),
                                                      MyLocalizer.TranslateThis("Process ID cannot be converted to int:"),
                                                      processId);
                Log.WriteError("Unable to convert to in: " + processId.ToString(), GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), processId.ToString() + "|" + tableName + "|" + isItemMaster.ToString() + "|" + allOk.ToString());
            return allOk;
        }
    }
}
