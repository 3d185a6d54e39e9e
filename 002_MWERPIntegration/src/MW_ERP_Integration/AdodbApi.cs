/*
 * Checks whether a SQL Server database can be reached with the given credentials by opening an
 * ADODB connection and closing it at once. It returns true only when the open succeeds. Failures
 * are logged rather than thrown, and the trace lines record server, database and user but not the
 * password.
 */
using System;

namespace MW_ERP_Integration {
    internal static class AdodbApi {
        internal static bool IsDbConnectionOK(string serverName, string dbName, string userId, string pwd) {
            SharedCode.Log.TraceStart(nameof(AdodbApi), System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                         serverName + "|" + dbName + "|" + userId);
            bool connStatus = true;
            string connString = "Server=" + serverName
                                          + ";Database=" + dbName
                                          + ";Uid=" + userId
                                          + ";Pwd=" + pwd
                                          + ";";

            ADODB.ConnectionClass connClass = new ADODB.ConnectionClass();
            ADODB.Connection conn = connClass;

            try {
                // The ODBC "SQL Server" driver is put in front of the built string, so the Uid and
                // Pwd in that string carry the credentials instead of the two empty arguments, and
                // -1 leaves the open options unspecified.
                conn.Open("Driver={SQL Server};" + connString, "", "", -1);
            } catch (Exception exc) {
                connStatus = false;
                SharedCode.Log.WriteError(exc, "Unable to open connection", nameof(AdodbApi),
                    System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            // Close is tried only after a successful open; a failure to close is logged but does
            // not change the returned status.
            if (connStatus) {
                try {
                    conn.Close();
                } catch (Exception exc) {
                    SharedCode.Log.WriteError(exc, "Unable to close connection", nameof(AdodbApi),
                        System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
            }

            SharedCode.Log.TraceEnd(nameof(AdodbApi), System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                         serverName + "|" + dbName + "|" + userId + "|" + connStatus);
            return connStatus;
        }
    }
}
