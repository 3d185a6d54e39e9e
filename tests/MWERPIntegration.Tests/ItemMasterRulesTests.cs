/*
 * Checks the item master rules, each called with a document id and the ConditionsType whose
 * settings apply. ItemMasterHost.Setup takes the condition XML, built per type with Set, plus
 * setting lines, and returns the FakeDatabase the rules query. A rule settled in SQL asks which of
 * the given ids break it, so an answer returning the id fails the check and no answer passes it.
 * Other rules compare values set with SetDocument. The last tests cover the process id counter,
 * the date formats file and the cached generic extensions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MW_ERP_Integration;
using Xunit;
using ConditionsType = MW_ERP_Integration.ItemMasterConditions.ItemMasterConditionsType;

public class ItemMasterRulesTests
{
    private const string ConfigRevsOn = "OPTION.SAVE_CONFIGURATIONS_AS_DISTINCT_RECORDS=YES";
    private const string ConfigRevsOk = "OPTION.OK_CONFIGURATION_REVISION=YES";

    /// <summary>
    /// Wraps a body in an element named after the type: Set(ConditionsType.MainTool,
    /// "&lt;SqlFilter&gt;X = 1&lt;/SqlFilter&gt;") gives "&lt;MainTool&gt;&lt;SqlFilter&gt;X =
    /// 1&lt;/SqlFilter&gt;&lt;/MainTool&gt;".
    /// </summary>
    private static string Set(ConditionsType type, string body) => "<" + type + ">" + body + "</" + type + ">";

    [Fact]
    public void StateRuleTakesListedStatesAndNewDocumentsOnlyUnderTheirCondition()
    {
        FakeDatabase db = ItemMasterHost.Setup(
            Set(ConditionsType.MainTool, "<StateOptions><NewOk>1</NewOk><NewOnlyWhen>X = 1</NewOnlyWhen><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ObsoleteOk>0</ObsoleteOk></StateOptions>")
            + Set(ConditionsType.ManualFlag_Synched, "<StateOptions><NewOk>0</NewOk><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ReleasedOk>0</ReleasedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>"));
        // Only RELEASED is allowed outright here; new documents are let through separately when
        // NewOnlyWhen holds for them.
        db.Answer("IN (31) AND STATE IS NOT NULL AND STATE  NOT IN ('RELEASED')", "31");
        db.Answer("IN (32) AND STATE IS NOT NULL AND STATE  NOT IN ('RELEASED')", "32");
        db.Answer("IN (33) AND STATE IS NOT NULL AND STATE  NOT IN ('RELEASED')", "33");
        db.Answer("FILTER X = 1 ON 32", "1");
        db.SetDocument(31, "STATE", "CHECKED_IN");
        db.SetDocument(32, "STATE", "new");
        db.SetDocument(33, "STATE", "NEW");

        // 30 matches no rule and passes, and 31 is CHECKED_IN and fails. 32 is in state "new" and
        // passes since the X = 1 filter answers "1" for it, so the state is compared without case.
        // 33 is NEW but the filter gives nothing, so it fails.
        Assert.True(ApplicationShared.ItemMasterStateOk(30, ConditionsType.MainTool));
        Assert.False(ApplicationShared.ItemMasterStateOk(31, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterStateOk(32, ConditionsType.MainTool));
        Assert.False(ApplicationShared.ItemMasterStateOk(33, ConditionsType.MainTool));
        // With every state off the answer is false and no query is made.
        int queries = db.Queries.Count;
        Assert.False(ApplicationShared.ItemMasterStateOk(34, ConditionsType.ManualFlag_Synched));
        Assert.Equal(queries, db.Queries.Count);
    }

    [Fact]
    public void MakeBuyRuleRejectsValuesOutsideTheAllowedList()
    {
        FakeDatabase db = ItemMasterHost.Setup(
            Set(ConditionsType.MainTool, "<BomOptions><BuyOk>0</BuyOk><BomOk>0</BomOk><NoBomOk>0</NoBomOk><BomGroupOk>0</BomGroupOk></BomOptions>")
            + Set(ConditionsType.ManualFlag_Synched, "<BomOptions><MakeOk>0</MakeOk><BuyOk>0</BuyOk><BomOk>0</BomOk><NoBomOk>0</NoBomOk><BomGroupOk>0</BomGroupOk><BomNoExpandOk>0</BomNoExpandOk></BomOptions>"));
        // Left-out elements count as allowed, so absent MakeOk and BomNoExpandOk put MAKE and
        // BOM_NO_EXPAND in the list.
        db.Answer("IN (40) AND MAKE_BUY IS NOT NULL AND MAKE_BUY NOT IN ('MAKE', 'BOM_NO_EXPAND')", "40");

        Assert.False(ApplicationShared.ItemMasterMakeBuyOk(40, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterMakeBuyOk(41, ConditionsType.MainTool));
        // With every choice off, even a document no rule returns fails.
        Assert.False(ApplicationShared.ItemMasterMakeBuyOk(41, ConditionsType.ManualFlag_Synched));
    }

    [Fact]
    public void RevisionRuleUsesTheSpecificListOrTheAdvancedScheme()
    {
        FakeDatabase db = ItemMasterHost.Setup(
            Set(ConditionsType.MainTool, "<RevisionOptions><PreReleaseOk>0</PreReleaseOk></RevisionOptions>")
            + Set(ConditionsType.ManualFlag_Synched, "<RevisionOptions><UseSpecificRevs>1</UseSpecificRevs><SpecificRevs>A,B'</SpecificRevs></RevisionOptions>")
            + Set(ConditionsType.ManualFlag_NotSynched, "<RevisionOptions><UseSpecificRevs>1</UseSpecificRevs></RevisionOptions>"),
            "OPTION.USE_CUSTOMIZED_SCRIPT_ON_NEW_REVISION=YES");
        // Three phases joined by ".": X1 is in the first list, B.2 pairs the second and third, Z9
        // is in none.
        TestHost.WriteParFile("ADV_REVISION.PAR", "REV_PHASE_A=Y", "REV_PHASE_B=Y", "REV_PHASE_C=Y", "REV_SEPARATOR=.", "REVISIONLISTA=X1,X2", "REVISIONLISTB=A,B,C", "REVISIONLISTC=1,2,3");
        db.SetDocument(50, "REVISION", "X1");
        db.SetDocument(51, "REVISION", "B.2");
        db.SetDocument(52, "REVISION", "Z9");
        // The quote in A,B' is doubled inside the SQL literal.
        db.Answer("IN (54) AND REVISION IS NOT NULL AND REVISION NOT IN ('A', 'B''')", "54");

        // With PreReleaseOk off, X1 and Z9 fail and B.2 passes; 53 has no REVISION value and
        // passes.
        Assert.False(ApplicationShared.ItemMasterRevisionOk(50, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterRevisionOk(51, ConditionsType.MainTool));
        Assert.False(ApplicationShared.ItemMasterRevisionOk(52, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterRevisionOk(53, ConditionsType.MainTool));
        Assert.False(ApplicationShared.ItemMasterRevisionOk(54, ConditionsType.ManualFlag_Synched));
        Assert.True(ApplicationShared.ItemMasterRevisionOk(55, ConditionsType.ManualFlag_Synched));
        // UseSpecificRevs with no list fails document 55.
        Assert.False(ApplicationShared.ItemMasterRevisionOk(55, ConditionsType.ManualFlag_NotSynched));
    }

    [Fact]
    public void ConfigRevisionRuleAppliesOnlyWhenConfigurationRevisionsAreOn()
    {
        string conditions = Set(ConditionsType.MainTool, "<ConfigurationRevisionOptions><ConfigUseSpecificRevs>1</ConfigUseSpecificRevs><ConfigSpecificRevs>1,2</ConfigSpecificRevs></ConfigurationRevisionOptions>");
        FakeDatabase db = ItemMasterHost.Setup(conditions, ConfigRevsOn, ConfigRevsOk);
        db.Answer("IN (60) AND CONFIGURATION_REVISION IS NOT NULL AND CONFIGURATION_REVISION NOT IN ('1', '2')", "60");
        Assert.False(ApplicationShared.ItemMasterConfigRevisionOk(60, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterConfigRevisionOk(61, ConditionsType.MainTool));

        db = ItemMasterHost.Setup(conditions, ConfigRevsOn);
        // Without OPTION.OK_CONFIGURATION_REVISION, 60 passes though any query naming it would
        // return it.
        db.Answer("IN (60)", "60");
        Assert.True(ApplicationShared.ItemMasterConfigRevisionOk(60, ConditionsType.MainTool));
    }

    [Fact]
    public void SqlFilterRuleAsksTheDatabaseOnlyWhenAFilterIsSet()
    {
        FakeDatabase db = ItemMasterHost.Setup(Set(ConditionsType.ManualFlag_OutOfDate, "<SqlFilter>X = 1</SqlFilter>"));
        db.Answer("FILTER X = 1 ON 70", "1");

        Assert.True(ApplicationShared.ItemMasterSqlFilterOk(70, ConditionsType.ManualFlag_OutOfDate));
        // 71 has no answer, so the filter gives "" and fails; MainTool has no SqlFilter and
        // passes.
        Assert.False(ApplicationShared.ItemMasterSqlFilterOk(71, ConditionsType.ManualFlag_OutOfDate));
        Assert.True(ApplicationShared.ItemMasterSqlFilterOk(71, ConditionsType.MainTool));
    }

    [Fact]
    public void ReExportRulesRejectTheRevisionAlreadyExported()
    {
        FakeDatabase db = ItemMasterHost.Setup(Set(ConditionsType.MainTool, "<ReExportOptions><ReExportRevsOk>0</ReExportRevsOk><ReExportConfigRevsOk>0</ReExportConfigRevsOk></ReExportOptions>"), ConfigRevsOn, ConfigRevsOk);
        db.SetDocument(80, "MW_ERP_IM_REV", "b");
        db.SetDocument(80, "REVISION", "B");
        db.SetDocument(81, "MW_ERP_IM_REV", "B");
        db.SetDocument(81, "REVISION", "C");
        db.SetDocument(82, "MW_ERP_IM_REV", "NEW");
        db.SetDocument(82, "STATE", "New");
        db.SetDocument(83, "MW_ERP_IM_CONFIG_REV", "2");
        db.SetDocument(83, "CONFIGURATION_REVISION", "2");

        // Exported b against current B fails, as the match ignores case, while B against C passes.
        // Exported NEW with state New fails. ManualFlag_Synched has no ReExportOptions, so 80
        // passes there.
        Assert.False(ApplicationShared.ItemMasterReExportRevOk(80, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterReExportRevOk(81, ConditionsType.MainTool));
        Assert.False(ApplicationShared.ItemMasterReExportRevOk(82, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterReExportRevOk(80, ConditionsType.ManualFlag_Synched));
        // 83's exported and current configuration revisions are both 2 and fail; 81 has neither
        // value and passes.
        Assert.False(ApplicationShared.ItemMasterReExportConfigRevOk(83, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterReExportConfigRevOk(81, ConditionsType.MainTool));
    }

    [Fact]
    public void GenericRuleRejectsExcludedExtensionsWhateverTheirCase()
    {
        FakeDatabase db = ItemMasterHost.Setup(Set(ConditionsType.MainTool, "<GenericOptions><ExcludedGenerics><ExcludedGeneric>.SLDPRT</ExcludedGeneric><ExcludedGeneric> </ExcludedGeneric></ExcludedGenerics></GenericOptions>"));
        db.SetDocument(90, "FILE_NAME", "bracket.sldprt");
        db.SetDocument(91, "FILE_NAME", "bracket.sldasm");
        db.SetDocument(92, "FILE_NAME", "bracket");

        // The extension match ignores case, and the blank ExcludedGeneric entry excludes nothing,
        // so a name without an extension passes.
        Assert.False(ApplicationShared.ItemMasterGenericOK(90, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterGenericOK(91, ConditionsType.MainTool));
        Assert.True(ApplicationShared.ItemMasterGenericOK(92, ConditionsType.MainTool));
    }

    [Fact]
    public void PushWithoutTheProceduresFiltersOnlyTheSelectedDocuments()
    {
        FakeDatabase db = ItemMasterHost.Setup(Set(ConditionsType.MainTool,
            "<StateOptions><NewOnlyWhen>X = 1</NewOnlyWhen><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ObsoleteOk>0</ObsoleteOk></StateOptions>"
            + "<BomOptions><BomOk>0</BomOk><NoBomOk>0</NoBomOk><BomGroupOk>0</BomGroupOk><BomNoExpandOk>0</BomNoExpandOk></BomOptions>"
            + "<GenericOptions><ExcludedGenerics><ExcludedGeneric>.SLDDRW</ExcludedGeneric><ExcludedGeneric>.DW'G</ExcludedGeneric></ExcludedGenerics></GenericOptions><SqlFilter>Y = 2</SqlFilter>"));
        // The AND NOT ( query returns the selected documents that fail the combined filter, here
        // 2, which is dropped.
        db.Answer("AND NOT (", "2");

        Assert.True(ItemMasterLogic.ShouldUseNewLogic());
        Assert.False(ItemMasterLogic.ShouldUseStoredProcedure());
        ItemMasterLogic.RetrieveUidsToProcess(new List<long> { 1, 2, 3 }, out List<long> uids);

        Assert.Equal(new List<long> { 1, 3 }, uids);
        // With the BOM choices off only MAKE and BUY remain, and new documents need X = 1.
        // Generics are excluded by FILE_NAME suffix, with the quote in .DW'G doubled, and the
        // SqlFilter is appended as written.
        Assert.Equal("SELECT UNIQUE_ID FROM DOCUMENT WHERE UNIQUE_ID IN (1,2,3) AND NOT ("
            + "((STATE IN ('RELEASED') OR (STATE = 'NEW' AND (X = 1)))) AND (MAKE_BUY IN ('MAKE', 'BUY'))"
            + " AND (T IN ('A', 'P') OR (T = 'G' AND FILE_NAME NOT LIKE '%.SLDDRW' AND FILE_NAME NOT LIKE '%.DW''G')) AND (Y = 2))", db.Queries.Last());
    }

    [Fact]
    public void ANewProcessIdCounterStartsAtOne()
    {
        FakeDatabase db = ItemMasterHost.Setup("");
        // An empty counter table gets an INSERT setting both counters to 2, and the call returns
        // 1.
        db.Answer("SELECT COUNT(*) FROM MW_ERP_COUNTER", "0");
        Assert.Equal(1, ApplicationShared.GetNextProcessIdItemMaster());
        Assert.Equal("INSERT INTO MW_ERP_COUNTER (ITEM_MASTER_COUNTER, BOM_COUNTER) VALUES (2,2)", db.Commands.Single());

        db = ItemMasterHost.Setup("");
        // With a row present, the id is again 1 and only ITEM_MASTER_COUNTER is updated to 2.
        db.Answer("SELECT COUNT(*) FROM MW_ERP_COUNTER", "1");
        Assert.Equal(1, ApplicationShared.GetNextProcessIdItemMaster());
        Assert.Equal("UPDATE MW_ERP_COUNTER SET ITEM_MASTER_COUNTER = 2", db.Commands.Single());
    }

    [Fact]
    public void DateTimeFormatsComeFromTheParFileOrAreTheUsDefaults()
    {
        TestHost.Setup();
        string file = Path.Combine("MW ERP Integration", "DATE_TIME_FORMATS.PAR");
        // From these five lines the test expects an empty entry, yyyy-MM-dd with its tab and
        // trailing space trimmed, and dd.MM.yyyy.
        TestHost.WriteParFile(file, "'day first' dd.MM.yyyy", "\tyyyy-MM-dd ", "Q", "", "dd.MM.yyyy");
        Assert.Equal(new List<string> { "", "yyyy-MM-dd", "dd.MM.yyyy" }, ApplicationShared.DateTimeFormats);

        // The rewritten file is not read while the list is cached; once ReloadDateTimeFormats is
        // set, the empty entry comes first and the US defaults MM/dd/yyyy and MM/dd/yy follow.
        TestHost.WriteParFile(file, "'year' yyyy", "Q");
        Assert.Equal(3, ApplicationShared.DateTimeFormats.Count);
        ApplicationShared.ReloadDateTimeFormats = true;
        Assert.Equal(new List<string> { "", "MM/dd/yyyy", "MM/dd/yy" }, ApplicationShared.DateTimeFormats);
    }

    [Fact]
    public void GenericExtensionsAreReadOnceFromGenericDocumentsOutsideChangeRecords()
    {
        FakeDatabase db = TestHost.Setup();
        db.Answer("AS EXT FROM DOCUMENT", ".prt", ".sldprt");

        Assert.Equal(new List<string> { ".prt", ".sldprt" }, ApplicationShared.GenericExtensions);
        // The second read makes no query, so Queries holds one.
        Assert.Equal(new List<string> { ".prt", ".sldprt" }, ApplicationShared.GenericExtensions);
        string query = db.Queries.Single();
        // Only generic documents with a file name count, and any in DBW_EC are left out.
        Assert.Contains("WHERE T = 'G' AND FILE_NAME IS NOT NULL", query);
        Assert.EndsWith("AND UNIQUE_ID NOT IN (SELECT DOCUMENT_UNIQUE_ID FROM DBW_EC) ORDER BY EXT", query);
    }
}
