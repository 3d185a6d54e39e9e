/*
 * Tests revision schemes: a simple list read from REVISION.LST, a single-entry list used as a
 * pattern, and the phased scheme read from ADV_REVISION.PAR when the custom script option is on.
 */
using System.IO;
using Xunit;

public class RevisionSchemeTests
{
    [Fact]
    public void SimpleListFileGivesValidAndNextRevisions()
    {
        // With the script option off, revisions come from REVISION.LST in the lst folder.
        TestHost.Setup("OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=NO");
        // The ";" line is skipped and "\tB " counts as B, so FirstRev is A and "b" is valid, which
        // shows the match ignores case.
        File.WriteAllLines(Path.Combine(TestHost.LstDir, "REVISION.LST"), new[] { "; revisions", "A", "\tB ", "C" });
        RevisionScheme scheme = SharedCode.RevScheme;

        Assert.True(scheme.IsValidRelease("b"));
        Assert.False(scheme.IsValidRelease("D"));
        Assert.Equal("A", scheme.FirstRev);
    }

    [Fact]
    public void SingleEntryListIsAPattern()
    {
        TestHost.Setup("OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=NO");
        File.WriteAllLines(Path.Combine(TestHost.LstDir, "REVISION.LST"), new[] { "00" });
        RevisionScheme scheme = SharedCode.RevScheme;

        Assert.False(scheme.IsValidRelease("7"));
        // The single "00" entry works as a two-digit pattern: "7" is rejected, and after "09"
        // comes "10".
        Assert.Equal("10", scheme.GetNextSimpleRelease("09"));
    }

    [Fact]
    public void AdvancedSchemeFileGivesStagesAndNextRevisions()
    {
        TestHost.Setup("OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=YES");
        // Three phases joined by ".": X1 and X2 are pre-releases, A to C are majors, and 1 to 3
        // are minor suffixes.
        TestHost.WriteParFile("ADV_REVISION.PAR", "REV_PHASE_A=Y", "REV_PHASE_B=Y", "REV_PHASE_C=Y", "REV_SEPARATOR=.", "REVISIONLISTA=X1,X2", "REVISIONLISTB=A,B,C", "REVISIONLISTC=1,2,3");
        RevisionScheme scheme = SharedCode.RevScheme;

        Assert.Equal("X1", scheme.FirstRev);
        Assert.True(scheme.IsPreRelease("x2"));
        Assert.True(scheme.IsMinorRelease("B.2"));
        // A minor suffix on the pre-release X1 does not make a minor release.
        Assert.False(scheme.IsMinorRelease("X1.2"));
        // After the last pre-release comes the first major; B.2 goes up to the next major, C.
        Assert.Equal("A", scheme.GetNextMajorRelease("X2"));
        Assert.Equal("C", scheme.GetNextMajorRelease("B.2"));
        Assert.Equal("B.1", scheme.GetNextMinorRelease("B"));
        Assert.Equal("B.3", scheme.GetNextMinorRelease("B.2"));
        // Under this phased scheme the simple next revision is an empty string.
        Assert.Equal("", scheme.GetNextSimpleRelease("A"));
    }
}
