using System.Data;
using Xunit;

public class DatabaseTests
{
    /// <summary>
    /// Nothing listens on port 1 of this machine, so the query fails at once.
    /// </summary>
    [Fact]
    public void AFailedQueryGivesNoTableAndSetsTheErrorFlag()
    {
        TestHost.Setup();
        SqlDatabaseConnection connection = new SqlDatabaseConnection("localhost,1", "MWERP", "tester", "");

        DataTable table = connection.GetDataTable("SELECT 1", connection.ConnectionString + ";Connect Timeout=1", out bool error);

        Assert.Null(table);
        Assert.True(error);
    }
}
