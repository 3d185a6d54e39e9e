// Stand-in for the ERP connector's API (assembly Dalderio.Addin.Integration), which is outside
// code that cannot be had. Written from its callers in the add-in (CadLinkIntegration): only the
// members the add-in calls.

using System.Data.SqlClient;

namespace Dalderio.Addin.Integration
{
    /// <summary>
    /// Keeps the database connection the add-in gives it and does the connector's part of a push:
    /// the staging rows of a process are marked pushed to the ERP and completed. The connector's
    /// own dialogs cannot be shown by a stand-in.
    /// </summary>
    public static class MWIPSAddin
    {
        private static string connectionString;

        /// <summary>
        /// Keeps the connection to the host's database; CADLinkStarter uses it.
        /// </summary>
        public static void SetDBConnection(string server, string database, string user, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            builder.UserID = user;
            builder.Password = password;
            connectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Marks every row of the process in the staging table as pushed to the ERP and completed,
        /// which is what the add-in waits for (ApplicationShared.ProcessIsFinished). The item-master
        /// and the BOM tables name these columns alike, so both kinds are handled the same way.
        /// </summary>
        public static void CADLinkStarter(int processId, string table, bool isItemMaster)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "UPDATE [" + table.Replace("]", "]]") + "] SET PUSHED_TO_ERP = 1, COMPLETED = GETDATE() WHERE PROCESS_ID = @processId";
                cmd.Parameters.AddWithValue("@processId", processId);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The connector's ERP server connection dialog; the stand-in only says it has none.
        /// </summary>
        public static void ErpServerConnection()
        {
            System.Windows.Forms.MessageBox.Show("This is a stand-in for the ERP connector: it has no ERP server connection dialog.", "ERP connector stand-in");
        }

        /// <summary>
        /// The connector's configuration dialog; the stand-in only says it has none.
        /// </summary>
        public static void CADLinkConfigurationStarter()
        {
            System.Windows.Forms.MessageBox.Show("This is a stand-in for the ERP connector: it has no configuration dialog.", "ERP connector stand-in");
        }
    }
}
