/*
 * Exercises the rules that decide whether a BOM may be pushed, together with settings reading,
 * template checks, table staging and comparison with the last pushed BOM. Every test starts from
 * BomTests.Setup or TestHost.Setup, so it gets its own host files and a SchemaDatabase that knows
 * only the tables and fields the test adds. Canned answers are registered against a piece of SQL
 * text, and any query without one gets no answer. The assertions on db.Queries and db.Commands
 * therefore fix which statements each rule issues, and which ones it must skip once its outcome is
 * already known.
 */
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using MW_ERP_Integration;
using MW_ERP_Integration.BOM;
using Xunit;

/// <summary>
/// The rules, branches and error paths under the BOM jobs: each push rule of ApplicationShared,
/// BomSettings' reading, the template file's checks, the table staging and the BOM comparison.
/// </summary>
public class BomRulesTests
{
    /// <summary>
    /// Empty host settings, used where a test needs none of the host options: configuration
    /// revisions, workflow mode and the staged revision scheme all stay off.
    /// </summary>
    private static readonly string[] NoHost = new string[0];
    /// <summary>
    /// Host options that switch on configuration revisions. The NoHost cases below show the
    /// configuration-revision rules passing without any query while these are absent.
    /// </summary>
    private static readonly string[] ConfigRevs = { "OPTION.SAVE_CONFIGURATIONS_AS_DISTINCT_RECORDS=YES", "OPTION.OK_CONFIGURATION_REVISION=YES" };

    /// <summary>
    /// Writes a three-phase revision scheme whose lists A, B and C are joined by '.'. The tests
    /// below expect a revision from list A to fall under the pre-release flags, and a value found
    /// in no list to be refused.
    /// </summary>
    private static void WriteStagedScheme()
    {
        TestHost.WriteParFile("ADV_REVISION.PAR", "REV_PHASE_A=Y", "REV_PHASE_B=Y", "REV_PHASE_C=Y", "REV_SEPARATOR=.", "REVISIONLISTA=X1,X2", "REVISIONLISTB=A,B,C", "REVISIONLISTC=1,2,3");
    }

    [Fact]
    public void StateRuleAsksOnlyAboutTheAllowedStates()
    {
        // New, BeingModified and Obsolete are off, so only CHECKED_IN and RELEASED remain allowed.
        // The query for document 5 outside that list is answered, which means its state is
        // disallowed.
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<StateOptions><NewOk>0</NewOk><BeingModifiedOk>0</BeingModifiedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>");
        db.Answer("NOT IN ('CHECKED_IN','RELEASED')", 5L);
        Assert.False(ApplicationShared.BomStateOk(5));

        // With all five states off nothing can pass, so the rule answers false without asking the
        // database.
        db = BomTests.Setup(NoHost, "<StateOptions><NewOk>0</NewOk><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ReleasedOk>0</ReleasedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>");
        Assert.False(ApplicationShared.BomStateOk(5));
        Assert.Empty(db.Queries);

        // Default settings allow every state, so the rule passes without a query.
        db = BomTests.Setup(NoHost);
        Assert.True(ApplicationShared.BomStateOk(5));
        Assert.Empty(db.Queries);
    }

    [Fact]
    public void NewDocumentsPassOnlyThroughTheirFilter()
    {
        // CheckedIn stays allowed, so the list query names only CHECKED_IN, while new documents
        // are held back by the NewOnlyWhen filter.
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<StateOptions><NewOnlyWhen>PROJECT = 'X'</NewOnlyWhen><BeingModifiedOk>0</BeingModifiedOk><ReleasedOk>0</ReleasedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>");
        db.Answer("NOT IN ('CHECKED_IN')", 1L);
        db.Answer("FILTER PROJECT = 'X' ON 5", "1");
        db.SetDocument(5, "STATE", "new");
        db.SetDocument(6, "STATE", "NEW");
        db.SetDocument(7, "STATE", "RELEASED");
        // Documents 5 and 6 are both new, so each is decided by its filter alone: 5's filter query
        // is answered and passes, while 6's has no answer and is refused.
        Assert.True(ApplicationShared.BomStateOk(5));
        Assert.False(ApplicationShared.BomStateOk(6));
        Assert.False(ApplicationShared.BomStateOk(7));
        // Document 7 is RELEASED, so the filter for new documents is never run for it.
        Assert.DoesNotContain(db.Queries, q => q.Contains("ON 7"));

        // Only new documents under the filter: no list to ask about.
        db = BomTests.Setup(NoHost, "<StateOptions><NewOnlyWhen>PROJECT = 'X'</NewOnlyWhen><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ReleasedOk>0</ReleasedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>");
        db.Answer("FILTER PROJECT = 'X' ON 5", "1");
        db.SetDocument(5, "STATE", "NEW");
        Assert.True(ApplicationShared.BomStateOk(5));
        // With every other state off there is no list query at all; the single filter query is the
        // whole check.
        Assert.Equal(new[] { "FILTER PROJECT = 'X' ON 5" }, db.Queries);
    }

    [Fact]
    public void RequiredWorkflowIsLookedUpWithOrWithoutChangeRecords()
    {
        // Workflow mode is on, so the rule looks the document up in DBW_WORKFLOW; only document 5
        // has an answer there, so 6 fails.
        BomTests.SchemaDatabase db = BomTests.Setup(new[] { "OPTION.OK_WORKFLOW_MODE=YES" }, "<StateOptions><RequireWorkflow>1</RequireWorkflow></StateOptions>");
        db.Answer("FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0 AND UNIQUE_ID = 5", 5L);
        Assert.True(ApplicationShared.BomWorkflowOK(5));
        Assert.False(ApplicationShared.BomWorkflowOK(6));

        // Once DBW_EC exists, the lookup moves to DBW_EC_DOCUMENTS, which has no answer, so
        // document 5 now fails as well.
        db.Tables.Add("DBW_EC");
        Assert.False(ApplicationShared.BomWorkflowOK(5));
        Assert.StartsWith("SELECT DOCUMENT_UNIQUE_ID FROM DBW_EC_DOCUMENTS WHERE DOCUMENT_UNIQUE_ID = 5 AND", db.Queries.Last());
    }

    [Fact]
    public void MakeBuyRuleAsksOnlyAboutTheAllowedValues()
    {
        // With Buy, NoBom, BomGroup and BomNoExpand off, only MAKE and BOM remain. The query finds
        // nothing, so the rule passes, and the query's form shows that a null MAKE_BUY is not
        // refused.
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<BomOptions><BuyOk>0</BuyOk><NoBomOk>0</NoBomOk><BomGroupOk>0</BomGroupOk><BomNoExpandOk>0</BomNoExpandOk></BomOptions>");
        Assert.True(ApplicationShared.BomMakeBuyOk(5));
        Assert.EndsWith("MAKE_BUY IS NOT NULL AND MAKE_BUY NOT IN ('MAKE', 'BOM')", db.Queries.Single());

        // All six MAKE_BUY values are off, so the rule refuses without a query.
        db = BomTests.Setup(NoHost, "<BomOptions><MakeOk>0</MakeOk><BuyOk>0</BuyOk><BomOk>0</BomOk><NoBomOk>0</NoBomOk><BomGroupOk>0</BomGroupOk><BomNoExpandOk>0</BomNoExpandOk></BomOptions>");
        Assert.False(ApplicationShared.BomMakeBuyOk(5));
        Assert.Empty(db.Queries);
    }

    [Fact]
    public void SpecificRevisionListIsQuotedAndAnEmptyListRefusesAll()
    {
        // Each entry of the specific list is quoted, and an embedded quote is doubled: O'B becomes
        // 'O''B'.
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<RevisionOptions><UseSpecificRevs>1</UseSpecificRevs><SpecificRevs>A,O'B</SpecificRevs></RevisionOptions>");
        db.Answer("REVISION NOT IN ('A', 'O''B')", 5L);
        Assert.False(ApplicationShared.BomRevisionOk(5));

        // Specific revisions are on but the list is empty, so every document is refused without a
        // query.
        db = BomTests.Setup(NoHost, "<RevisionOptions><UseSpecificRevs>1</UseSpecificRevs><SpecificRevs></SpecificRevs></RevisionOptions>");
        Assert.False(ApplicationShared.BomRevisionOk(5));
        Assert.Empty(db.Queries);
    }

    [Fact]
    public void StagedRevisionSchemeRefusesDisallowedAndUnknownRevisions()
    {
        // The host option turns on the staged scheme, and with pre-release revisions off the
        // results are: X1 (list A) refused, A (list B) accepted, Q (in no list) refused.
        BomTests.SchemaDatabase db = BomTests.Setup(new[] { "OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=YES" }, "<RevisionOptions><PreReleaseOk>0</PreReleaseOk></RevisionOptions>");
        WriteStagedScheme();
        db.SetDocument(5, "REVISION", "X1");
        db.SetDocument(6, "REVISION", "A");
        db.SetDocument(7, "REVISION", "Q");

        Assert.False(ApplicationShared.BomRevisionOk(5));
        Assert.True(ApplicationShared.BomRevisionOk(6));
        Assert.False(ApplicationShared.BomRevisionOk(7));
        // Document 8 has no REVISION value and passes.
        Assert.True(ApplicationShared.BomRevisionOk(8));
    }

    [Fact]
    public void ConfigurationRevisionRuleAppliesOnlyWithConfigurationRevisions()
    {
        string specific = "<ConfigurationRevisionOptions><ConfigUseSpecificRevs>1</ConfigUseSpecificRevs><ConfigSpecificRevs>1,2</ConfigSpecificRevs></ConfigurationRevisionOptions>";
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, specific);
        db.Answer("CONFIGURATION_REVISION NOT IN ('1', '2')", 5L);
        // The answer would refuse document 5, but without ConfigRevs the rule passes and never
        // asks.
        Assert.True(ApplicationShared.BomConfigRevisionOk(5));
        Assert.Empty(db.Queries);

        db = BomTests.Setup(ConfigRevs, specific);
        db.Answer("CONFIGURATION_REVISION NOT IN ('1', '2')", 5L);
        // With ConfigRevs set, the same answer now refuses.
        Assert.False(ApplicationShared.BomConfigRevisionOk(5));

        // The staged scheme uses the configuration's own flags, not the revision's.
        db = BomTests.Setup(ConfigRevs.Concat(new[] { "OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=YES" }).ToArray(),
            "<RevisionOptions><MajorReleaseOk>0</MajorReleaseOk></RevisionOptions><ConfigurationRevisionOptions><ConfigPreReleaseOk>0</ConfigPreReleaseOk></ConfigurationRevisionOptions>");
        WriteStagedScheme();
        db.SetDocument(5, "CONFIGURATION_REVISION", "X2");
        db.SetDocument(6, "CONFIGURATION_REVISION", "B");
        // MajorReleaseOk is off only for revisions, so B still passes here, while X2 is refused by
        // ConfigPreReleaseOk.
        Assert.False(ApplicationShared.BomConfigRevisionOk(5));
        Assert.True(ApplicationShared.BomConfigRevisionOk(6));
    }

    [Fact]
    public void SqlFiltersDecideThePushAndTheComponentsCountedInTheErp()
    {
        // SqlFilter gates the push itself; SqlFilterAllowedComponents marks which components count
        // as already in the ERP.
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<SqlFilter>PROJECT = 'X'</SqlFilter><SqlFilterAllowedComponents>PURCHASED = 1</SqlFilterAllowedComponents>");
        db.Answer("FILTER PROJECT = 'X' ON 5", "1");
        db.Answer("FILTER PURCHASED = 1 ON 6", "1");
        Assert.True(ApplicationShared.BomSqlFilterOk(5));
        Assert.False(ApplicationShared.BomSqlFilterOk(6));
        // Document 5 passes the push filter but not the components filter, and 6 is the reverse,
        // so the two filters are applied independently.
        Assert.False(ApplicationShared.IsUidInErp(5));
        Assert.True(ApplicationShared.IsUidInErp(6));

        // A filter of only spaces counts as no filter: the rule passes without a query.
        db = BomTests.Setup(NoHost, "<SqlFilter>  </SqlFilter>");
        Assert.True(ApplicationShared.BomSqlFilterOk(5));
        Assert.Empty(db.Queries);
    }

    [Fact]
    public void ComponentsNotInTheErpAreRefusedByUidOrIdUnlessAllowed()
    {
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<SqlFilterAllowedComponents>PURCHASED = 1</SqlFilterAllowedComponents>");
        TestHost.WriteParFile("DBWBOM_STD.TXT", BomTests.StdTemplate);
        // The row with UID 102 passes the allowed-components filter. P-4 has no UID and is found
        // by ID with an item-master revision. P-3 (UID 103, not in the filter) and P-5 (neither)
        // remain.
        db.Answer("FILTER PURCHASED = 1 ON 102", "1");
        db.Answer("WHERE ID = 'P-4' AND MW_ERP_IM_REV IS NOT NULL", 4L);
        DataTable rows = BomTests.StdRows(new[] { "2", "102", "P-2", "1", "", "" }, new[] { "3", "103", "P-3", "1", "", "" },
            new[] { "4", "", "P-4", "1", "", "" }, new[] { "5", "", "P-5", "1", "", "" });

        // The result lists the IDs of the refused rows in row order.
        Assert.Equal(new[] { "P-3", "P-5" }, Logic.GetComponentsNotInErp(new BomParameters("DBWBOM_STD.TXT"), rows));
    }

    [Fact]
    public void ReExportRulesRefuseTheRevisionAlreadyPushed()
    {
        string noReExport = "<ReExportOptions><ReExportRevsOk>0</ReExportRevsOk><ReExportConfigRevsOk>0</ReExportConfigRevsOk></ReExportOptions>";
        BomTests.SchemaDatabase db = BomTests.Setup(ConfigRevs, noReExport);
        // Pushed "b" against current "B" is refused, so the revision comparison ignores case.
        db.SetDocument(5, "MW_ERP_BOM_REV", "b");
        db.SetDocument(5, "REVISION", "B");
        db.SetDocument(6, "MW_ERP_BOM_REV", "A");
        db.SetDocument(6, "REVISION", "B");
        // The 'NEW' marker, which UpdateDaldeRio writes for a new document, matches state "New",
        // so document 7 counts as already pushed.
        db.SetDocument(7, "MW_ERP_BOM_REV", "NEW");
        db.SetDocument(7, "STATE", "New");
        Assert.False(ApplicationShared.BomReExportRevOk(5));
        Assert.True(ApplicationShared.BomReExportRevOk(6));
        Assert.False(ApplicationShared.BomReExportRevOk(7));
        // Document 8 has no pushed value, so re-export is not in question and it passes.
        Assert.True(ApplicationShared.BomReExportRevOk(8));

        db.SetDocument(5, "MW_ERP_BOM_CONFIG_REV", "2");
        db.SetDocument(5, "CONFIGURATION_REVISION", "2");
        db.SetDocument(6, "MW_ERP_BOM_CONFIG_REV", "1");
        db.SetDocument(6, "CONFIGURATION_REVISION", "2");
        Assert.False(ApplicationShared.BomReExportConfigRevOk(5));
        Assert.True(ApplicationShared.BomReExportConfigRevOk(6));

        // Without ConfigRevs, equal configuration revisions do not block a re-export.
        db = BomTests.Setup(NoHost, noReExport);
        db.SetDocument(5, "MW_ERP_BOM_CONFIG_REV", "2");
        db.SetDocument(5, "CONFIGURATION_REVISION", "2");
        Assert.True(ApplicationShared.BomReExportConfigRevOk(5));
    }

    [Fact]
    public void SettingsAreNotConfiguredUntilTheyCanLetABomThrough()
    {
        // The staged-scheme host option is needed so that the all-off revision flags in the staged
        // case below can make the settings unusable.
        TestHost.Setup("OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=YES");
        string okBoms = "<OkBoms><Bom><ShortName>STD</ShortName></Bom></OkBoms>";
        bool NotConfigured(string content)
        {
            BomTests.WriteBomOptions(content);
            return new BomSettings().NotConfigured;
        }

        // A single ok BOM with default rules is enough to be configured.
        Assert.False(NotConfigured(okBoms));
        // Without any ok BOM the settings are not configured.
        Assert.True(NotConfigured("<StateOptions />"));
        Assert.True(NotConfigured(okBoms + "<StateOptions><NewOk>0</NewOk><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ReleasedOk>0</ReleasedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>"));
        Assert.True(NotConfigured(okBoms + "<BomOptions><MakeOk>0</MakeOk><BuyOk>0</BuyOk><BomOk>0</BomOk><NoBomOk>0</NoBomOk><BomGroupOk>0</BomGroupOk><BomNoExpandOk>0</BomNoExpandOk></BomOptions>"));
        // Specific revisions switched on with no list would refuse every BOM.
        Assert.True(NotConfigured(okBoms + "<RevisionOptions><UseSpecificRevs>1</UseSpecificRevs></RevisionOptions>"));
        Assert.True(NotConfigured(okBoms + "<RevisionOptions><PreReleaseOk>0</PreReleaseOk><MajorReleaseOk>0</MajorReleaseOk><MinorReleaseOk>0</MinorReleaseOk></RevisionOptions>"));
        // A second, unclosed OkBoms makes the file unparsable, and that too reads as not
        // configured.
        Assert.True(NotConfigured(okBoms + "<OkBoms>"));
    }

    [Fact]
    public void TopLevelFieldsAreKeptOnlyWhenTheDocumentHasThemAndBlankFiltersAreIgnored()
    {
        // PROJECT is listed twice and COLOR is not a DOCUMENT field; the blank filters contain
        // only whitespace.
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost, "<CUSTOM_TOP_LEVEL_FIELDS><Field>PROJECT</Field><Field>COLOR</Field><Field>AREA</Field><Field>PROJECT</Field></CUSTOM_TOP_LEVEL_FIELDS>",
            "<StateOptions><NewOnlyWhen> </NewOnlyWhen></StateOptions><SqlFilterAllowedComponents> </SqlFilterAllowedComponents>");
        db.Fields.UnionWith(new[] { "DOCUMENT.PROJECT", "DOCUMENT.AREA" });
        BomSettings settings = new BomSettings();

        // Unknown fields are dropped and duplicates removed; the result comes back as AREA then
        // PROJECT, not in file order.
        Assert.Equal(new[] { "AREA", "PROJECT" }, settings.CustomFieldsAdded);
        Assert.Equal("", settings.AllowNewOnlyWhen);
        Assert.Equal("", settings.SqlFilterAllowedComponents);
    }

    [Fact]
    public void FaultyTemplateFilesAreRefusedWithTheirReason()
    {
        BomTests.Setup(NoHost);
        // Writes the given lines as a template file, checks that it is refused, and returns the
        // reason.
        string Error(params string[] lines)
        {
            TestHost.WriteParFile("DBWBOM_BAD.TXT", lines);
            BomParameters bp = new BomParameters("DBWBOM_BAD.TXT");
            Assert.False(bp.BomFileOk);
            return bp.BomFileError;
        }
        // The fields a template must have before any other check is reached.
        string[] required = { "COLUMNS", "BOM_POSITION A", "UNIQUE_ID B", "ID C" };

        Assert.Equal("BOM parameter file does not exist", new BomParameters("DBWBOM_NONE.TXT").BomFileError);
        Assert.Equal("Necessary Field Misssing from BOM: UNIQUE_ID", Error("COLUMNS", "BOM_POSITION A", "QTY B"));
        // A non-Excel FORMAT is refused whether OPTIONS comes before or after COLUMNS.
        Assert.Equal("The BOM Format must be an Excel format (xls, xlsx or xlsm).", Error(new[] { "OPTIONS", "FORMAT CSV" }.Concat(required).Concat(new[] { "QTY D" }).ToArray()));
        Assert.Equal("The BOM Format must be an Excel format (xls, xlsx or xlsm).", Error(required.Concat(new[] { "QTY D", "OPTIONS", "FORMAT CSV" }).ToArray()));
        // Jumping from C to E leaves column D empty.
        Assert.Equal("The BOM cannot contain empty columns.", Error(required.Concat(new[] { "QTY E" }).ToArray()));
        Assert.Equal("Unable to create the Excel BOM. BOM option to hide headers is not allowed.", Error(new[] { "OPTIONS", "HIDE_COLUMN_HEADERS" }.Concat(required).Concat(new[] { "QTY D" }).ToArray()));
        // Two fields on column D are reported only as an unreadable file.
        Assert.Equal("Unable to read BOM parameter file", Error(required.Concat(new[] { "QTY D", "NOTES D" }).ToArray()));
    }

    [Fact]
    public void StagingAddsOnlyTheMissingColumnsAndStopsAtAFailure()
    {
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost);
        TestHost.WriteParFile("DBWBOM_STD.TXT", BomTests.StdTemplate);
        BomParameters bp = new BomParameters("DBWBOM_STD.TXT");
        db.Tables.Add("DBWBOM_STD");
        // The table already has every column except TOTAL_QTY and PUSHED_TO_ERP.
        db.Fields.UnionWith(new[] { "PROCESS_ID", "TOP_LEVEL_ASSEMBLY", "BOM_POSITION", "DOC_UNIQUE_ID", "ID", "QTY", "DOC_DESCRIPTION", "COMPLETED" }.Select(f => "DBWBOM_STD." + f));

        Assert.True(Logic.EnsureBomTable(bp, new string[0]));
        // Only the two missing columns are added, TOTAL_QTY first, and no CREATE is issued.
        Assert.Equal(new[] { "ALTER TABLE [DBWBOM_STD] ADD [TOTAL_QTY] NVARCHAR(300) NULL", "ALTER TABLE [DBWBOM_STD] ADD [PUSHED_TO_ERP] BIT NULL" }, db.Commands);

        db.Commands.Clear();
        db.CommandsSucceed = false;
        // TOP_LEVEL_PROJECT and the two earlier columns are all missing, but the first failed
        // ALTER stops the rest, so only one command is tried.
        Assert.False(Logic.EnsureBomTable(bp, new[] { "TOP_LEVEL_PROJECT" }));
        Assert.Single(db.Commands);
    }

    [Fact]
    public void CheckBomSaysWhyItCannotCompare()
    {
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost);
        // The local folder does not exist, so the BOM file is looked for under the server path.
        ApplicationShared.GlobalSettings.BomOptions.LocalSharedPath = "/no/such/folder";
        ApplicationShared.GlobalSettings.BomOptions.ServerSharedPath = TestHost.ParDir;
        TestHost.WriteParFile("DBWBOM_STD.TXT", BomTests.StdTemplate);
        TestHost.WriteParFile("DBWBOM_BAD.TXT", "COLUMNS", "QTY A");
        BackgroundWorker bw = new BackgroundWorker { WorkerReportsProgress = true };
        string progress = "";

        Assert.False(Logic.CheckPreviousBOM(5, "DBWBOM_BAD.TXT", out string errTitle, out string errMsg, out _, out _, out _, ref bw, ref progress));
        Assert.Equal("BOM Template Error", errTitle);
        Assert.Equal("Necessary Field Misssing from BOM: UNIQUE_ID", errMsg);

        // The template is fine, but no DBWBOM_STD_5.xlsx exists under the server path. The
        // progress text set before the read is left as it was.
        Assert.False(Logic.CheckPreviousBOM(5, "DBWBOM_STD.TXT", out errTitle, out errMsg, out _, out _, out _, ref bw, ref progress));
        Assert.Equal("Unable to Read BOM", errTitle);
        Assert.Equal("The BOM file does not exist: " + Path.Combine(TestHost.ParDir, "DBWBOM_STD_5.xlsx"), errMsg);
        Assert.Equal("Reading the BOM file...", progress);

        // With no DBWBOM_STD table there is nothing to compare against: the result is "No BOM
        // Pushed", with no query and no result tables.
        Assert.False(Logic.CompareWithPushedBom(5, new BomParameters("DBWBOM_STD.TXT"), BomTests.StdRows(), out errTitle, out errMsg, out DataTable modified, out _, out _));
        Assert.Equal("No BOM Pushed", errTitle);
        Assert.Null(modified);
        Assert.Empty(db.Queries);

        // A failed query is an error, not a BOM whose every row is new.
        db.Tables.Add("DBWBOM_STD");
        db.Answer("SELECT MAX(", 7L);
        db.Fail("= @processId");
        Assert.False(Logic.CompareWithPushedBom(5, new BomParameters("DBWBOM_STD.TXT"), BomTests.StdRows(new[] { "1", "101", "P-1", "2", "", "" }), out errTitle, out errMsg, out modified, out _, out _));
        Assert.Equal("Error querying database.  Please see the log for more details.", errMsg);
        Assert.Null(modified);

        ApplicationShared.GlobalSettings.BomOptions.LocalSharedPath = TestHost.LstDir;
        // Once the local folder exists it is preferred, and the file name is the table name, "_",
        // the UID, then ".xlsx": DBWBOM_STD and 5 give DBWBOM_STD_5.xlsx.
        Assert.Equal(Path.Combine(TestHost.LstDir, "DBWBOM_STD_5.xlsx"), Logic.GetBomFilePath(5, new BomParameters("DBWBOM_STD.TXT")));
    }

    [Fact]
    public void AfterTheErpTheMainTemplatesPushFlagsTheAssembly()
    {
        BomTests.SchemaDatabase db = BomTests.Setup(NoHost);
        // Process 12 still has a row without COMPLETED, so it is unfinished; 13 has none, so it
        // counts as finished.
        db.Answer("SELECT PROCESS_ID FROM DBWBOM_STD WHERE COMPLETED IS NULL AND PROCESS_ID = 12", 12L);
        db.Answer("SELECT TOP_LEVEL_ASSEMBLY FROM DBWBOM_STD WHERE PROCESS_ID = 12 AND PUSHED_TO_ERP = 1", "ASM-5");
        // The assembly ID contains a quote, which the lookup below must double.
        db.Answer("SELECT TOP_LEVEL_ASSEMBLY FROM DBWBOM_STD WHERE PROCESS_ID = 13 AND PUSHED_TO_ERP = 1", "O'B-6");
        db.Answer("SELECT UNIQUE_ID FROM DOCUMENT WHERE T = 'A' AND ID = 'ASM-5'", 5L);
        db.Answer("SELECT UNIQUE_ID FROM DOCUMENT WHERE T = 'A' AND ID = 'O''B-6'", 6L);
        db.SetDocument(5, "STATE", "New");
        db.SetDocument(6, "REVISION", "O'B");

        Assert.False(ApplicationShared.ProcessIsFinished("DBWBOM_STD", 12, true));
        Assert.True(ApplicationShared.ProcessIsFinished("DBWBOM_STD", 13, true));
        // The template name is matched against the main BOM STD regardless of case.
        Assert.True(Logic.IsMainTemplate("dbwbom_std.txt"));
        Assert.False(Logic.IsMainTemplate("DBWBOM_OTHER.TXT"));

        // The ERP took no row of process 11: no flag is set.
        Assert.True(ApplicationShared.UpdateDaldeRio("DBWBOM_STD", 11, true));
        Assert.Empty(db.Commands);

        // Document 5 is in state New, so the pushed revision is stored as the 'NEW' marker rather
        // than its REVISION.
        Assert.True(ApplicationShared.UpdateDaldeRio("DBWBOM_STD", 12, true));
        Assert.Equal(new[] { "UPDATE DOCUMENT SET MW_ERP_BOM_REV = 'NEW', MW_ERP_BOM_BY = 'tester', MW_ERP_BOM_DATE = GetDate(), MW_ERP_BOM_CONFIG_REV = CONFIGURATION_REVISION WHERE UNIQUE_ID = 5" }, db.Commands);
        Assert.True(ApplicationShared.UpdateDaldeRio("DBWBOM_STD", 13, true));
        Assert.StartsWith("UPDATE DOCUMENT SET MW_ERP_BOM_REV = REVISION,", db.Commands[1]);
        // For a document that is not new, the REVISIONS row is stamped too, with the revision
        // quoted and doubled as 'O''B'.
        Assert.Equal("UPDATE REVISIONS SET MW_ERP_BOM_BY = 'tester', MW_ERP_BOM_DATE = GETDATE() WHERE DOCUMENT_UNIQUE_ID = 6 AND REVISION = 'O''B'", db.Commands[2]);
    }

    [Fact]
    public void ThePushEventIsLoggedOnlyOnceTheErpCompletedIt()
    {
        // The lookup renames the document table to DOCS, which the component insert must join
        // against.
        BomTests.SchemaDatabase db = BomTests.Setup(new[] { "LOOKUP.NAME_DOCUMENT_TABLE=DOCS" });
        db.SetDocument(5, "ID", "ASM-5");
        db.SetDocument(5, "STATE", "Released");
        db.SetDocument(5, "REVISION", "B");

        // COMPLETED has no answer yet, so nothing is logged.
        ApplicationShared.AddBOMEventToEventLog(5, "DBWBOM_STD", 12);
        Assert.Empty(db.Commands);

        db.Answer("SELECT COMPLETED FROM DBWBOM_STD", "2026-12-13T10:00:00.000");
        ApplicationShared.AddBOMEventToEventLog(5, "DBWBOM_STD", 12);
        // Once completed, one event is logged for the assembly with its state, revision and
        // completion time, and one for each component row the ERP accepted.
        Assert.Equal(2, db.Commands.Count);
        Assert.Contains("(5, 'Released', 'B',", db.Commands[0]);
        Assert.Contains("'tester', '2026-12-13T10:00:00.000'", db.Commands[0]);
        Assert.Contains("2, 'PUSHED BOM INFORMATION', 12, 'DBWBOM_STD')", db.Commands[0]);
        Assert.Contains("'COMPONENT IN BOM (ASM-5)'", db.Commands[1]);
        Assert.Contains("WHERE B.PUSHED_TO_ERP = 1", db.Commands[1]);
        Assert.Contains("INNER JOIN DOCS AS D", db.Commands[1]);
    }
}
