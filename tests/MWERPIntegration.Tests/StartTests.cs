using System.IO;
using System.Reflection;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The host's first call sets up the add-in and hooks the assembly resolver; a load that the
    /// resolver does not know then fails as the runtime's own load failure.
    /// </summary>
    [Fact]
    public void StartHooksTheResolverWhichPassesOnNamesItDoesNotKnow()
    {
        TestHost.Setup();
        new MW_ERP_Integration.Application().ReleaseLicense();

        Assert.IsType<SqlDatabaseConnection>(SharedCode.DBConnection);
        Assert.Throws<FileNotFoundException>(() => Assembly.Load("NoSuchAddInPart"));
    }
}
