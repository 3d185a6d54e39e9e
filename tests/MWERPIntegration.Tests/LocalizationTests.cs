/*
 * Tests name lookups taken from LOOKUP settings and message translation read from a language's MSG
 * file under the par folder.
 */
using System.IO;
using MW_ERP_Integration;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void HostNamesAreLookedUpAndFallBackToTheKey()
    {
        TestHost.Setup("LOOKUP.NAME_DOCUMENT_TABLE=DOCS", "LOOKUP.NAME_FIELD_REVISION=REVISION_LABEL", "LOOKUP.NAME_STATE_RELEASED_STRING=Freigegeben");

        Assert.Equal("DOCS", SharedCode.Localizer.DocTable);
        Assert.Equal("REVISION_LABEL", SharedCode.Localizer.RevField);
        Assert.Equal("Freigegeben", SharedCode.Localizer.ReleasedState);
        // No LOOKUP entry is given for this name, so the key "REVISIONS" itself comes back.
        Assert.Equal("REVISIONS", SharedCode.Localizer.RevTable);
    }

    [Fact]
    public void AppLocalizerTranslatesFromTheLanguagesMsgFile()
    {
        TestHost.Setup("LANG=DE");
        TestHost.WriteParFile(Path.Combine("IXTADOR ERP Integration", "GERMAN.MSG"), "Loading: Please wait...=Laden: Bitte warten...", "broken line=");
        AppLocalizer localizer = new AppLocalizer();

        // The lookup matches the source text regardless of case.
        Assert.Equal("Laden: Bitte warten...", localizer.TranslateThis("loading: please wait..."));
        // "broken line=" has an empty translation, so the source text comes back unchanged, just
        // as for text not in the file.
        Assert.Equal("broken line", localizer.TranslateThis("broken line"));
        Assert.Equal("Not in the file", localizer.TranslateThis("Not in the file"));
    }
}
