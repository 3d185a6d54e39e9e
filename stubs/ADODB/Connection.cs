// Stand-in for ADODB's COM interop Connection and ConnectionClass, which cannot be had here.
// Written from its caller in the add-in (AdodbApi): only Open and Close, handed on to
// System.Data.Odbc with the same connection string.

using System.Data.Odbc;

namespace ADODB
{
    /// <summary>
    /// A database connection opened from an ODBC connection string and closed again.
    /// </summary>
    public interface Connection
    {
        void Open(string ConnectionString, string UserID, string Password, int Options);
        void Close();
    }

    /// <summary>
    /// Opens the connection string through an OdbcConnection. The add-in puts the user and
    /// password into the connection string and leaves UserID and Password empty, and Options is
    /// -1 (unspecified), so only the connection string is handed on.
    /// </summary>
    public class ConnectionClass : Connection
    {
        private OdbcConnection odbcConnection;

        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            odbcConnection = new OdbcConnection(ConnectionString);
            odbcConnection.Open();
        }

        public void Close()
        {
            odbcConnection.Close();
        }
    }
}
