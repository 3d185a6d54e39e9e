/*
 * Tests the item-master flow against a scripted database: selecting documents by saved conditions,
 * staging a process, stamping the rows the ERP took, flag checks and the data checker.
 * ItemMasterHost builds on TestHost.Setup, which resets ApplicationShared and hands back the
 * FakeDatabase. ItemMasterHost then writes the conditions XML and puts the loaded settings into
 * ApplicationShared. Each test scripts its replies on that database by a fragment of the query,
 * then checks the SQL that the code sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MW_ERP_Integration;
using MW_ERP_Integration.ErpIntegrators;
using Xunit;
using ConditionsType = MW_ERP_Integration.ItemMasterConditions.ItemMasterConditionsType;

/// <summary>
/// Gives ApplicationShared item-master settings read from an ItemMasterOptions.xml written under
/// PAR_DIR. ItemMasterSettings cannot be constructed under Mono (its field list is a
/// List&lt;ItemMasterFieldToExport&gt;, whose element type holds WPF types), so the settings object
/// is made without its constructor and each conditions set is loaded from its element by the
/// real ItemMasterConditions.LoadFromXmlElement, as LoadMe does; it has no export fields.
/// </summary>
internal static class ItemMasterHost
{
    /// <summary>
    /// This array is indexed by the enum's integer value at the SetField call below, so its order
    /// must follow ConditionsType's declared order.
    /// </summary>
    private static readonly string[] ConditionFields = { "_conditionsMain", "_conditionsFlagSynched", "_conditionsFlagOutOfDate", "_conditionsFlagNotSynched" };

    internal static FakeDatabase Setup(string conditionsXml, params string[] settings)
    {
        FakeDatabase db = TestHost.Setup(settings);
        // TestHost.Setup only resets ApplicationShared, so ItemMasterLogic's static caches are
        // cleared here as well, or they would keep an earlier test's state.
        TestHost.ResetStatics(typeof(ItemMasterLogic));
        string file = Path.Combine(TestHost.ParDir, "IXTADOR ERP Integration", "ItemMasterOptions.xml");
        // The snippets are wrapped in one root. An empty string gives a root with no children, so
        // root.Element returns null for every conditions set and each loader is handed null.
        File.WriteAllText(file, "<ItemMasterOptions>" + conditionsXml + "</ItemMasterOptions>");

        XElement root = XElement.Load(file);
        // No constructor runs, so every field not set below keeps its default value.
        ItemMasterSettings imSettings = (ItemMasterSettings)FormatterServices.GetUninitializedObject(typeof(ItemMasterSettings));
        foreach (ConditionsType type in Enum.GetValues(typeof(ConditionsType)))
        {
            ItemMasterConditions conditions = new ItemMasterConditions(type);
            // Each set finds its own element by MyName. A set whose element is absent from
            // conditionsXml, such as ManualFlag_OutOfDate in the flagging test, is loaded from
            // null.
            conditions.LoadFromXmlElement(root.Element(conditions.MyName));
            SetField(imSettings, ConditionFields[(int)type], conditions);
        }
        SetField(imSettings, "_iLoaded", true);
        AllSettings all = new AllSettings();
        SetField(all, "_iMSettings", imSettings);
        // This must come after TestHost.Setup: its ResetStatics(typeof(ApplicationShared)) nulls
        // every non-readonly static field, _globalSettings included.
        typeof(ApplicationShared).GetField("_globalSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, all);
        return db;
    }

    private static void SetField(object target, string name, object value)
    {
        // GetField with these flags sees only non-public instance fields declared on the runtime
        // type. A misspelt name returns null, and SetValue then throws NullReferenceException.
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}

public class ItemMasterTests
{
    /// <summary>
    /// Folds every whitespace run into one space and trims the ends, so multi-line SQL can be
    /// matched as one line; "UPDATE\n   X " becomes "UPDATE X".
    /// </summary>
    private static string OneLine(string sql) => Regex.Replace(sql, @"\s+", " ").Trim();

    /// <summary>
    /// These state options let only Released documents through, which shows up in the SQL as STATE
    /// IN ('RELEASED').
    /// </summary>
    private const string ReleasedOnly = "<StateOptions><NewOk>0</NewOk><BeingModifiedOk>0</BeingModifiedOk><CheckedInOk>0</CheckedInOk><ReleasedOk>1</ReleasedOk><ObsoleteOk>0</ObsoleteOk></StateOptions>";

    [Fact]
    public void PushSelectsTheTreeBySavedConditionsAndStagesAProcess()
    {
        // Main conditions: released only, no re-export of revisions already sent, and descendants
        // taken two levels deep.
        FakeDatabase db = ItemMasterHost.Setup("<MainTool>" + ReleasedOnly + "<ReExportOptions><ReExportRevsOk>0</ReExportRevsOk></ReExportOptions><TreeOptions><TreeLevel>2</TreeLevel></TreeOptions></MainTool>");
        // Answering the sys.objects probe with 1 makes the procedures count as installed, which
        // ShouldUseNewLogic below then reports.
        db.Answer("sys.objects", "1");
        db.Answer("UNIQUE_ID = 10 AND", "10");
        // The scripted tree: document 10 passes its own check, and GetAllDescendants at depth 2
        // returns 11 and 12. The negated conditions query then flags 12, and the positive one
        // keeps 11.
        db.Answer("GetAllDescendants 10, 2", 11L, 12L);
        db.Answer("IN (11, 12) AND NOT (", "12");
        db.Answer("IN (11, 12) AND (", "11");
        // The counter value becomes the process id, so processId is 5 and the staged rows carry
        // '5'.
        db.Answer("ITEM_MASTER_COUNTER FROM MW_ERP_COUNTER", "5");

        Assert.True(ItemMasterLogic.ShouldUseNewLogic());
        ItemMasterLogic.RetrieveUidsToProcess(new List<long> { 10 }, out List<long> uids);
        long processId = ApplicationShared.GetNextProcessIdItemMaster();
        string insert = ItemMasterLogic.GetInsertStatement(processId, uids);

        // The selection is 10 plus the descendant 11 that passed; 12 is dropped and only turns up
        // in the PARENT_UNIQUE_ID query that is checked next.
        Assert.Equal(new List<long> { 10, 11 }, uids);
        Assert.Contains("SELECT UNIQUE_ID FROM DOCUMENT WHERE UNIQUE_ID = 10 AND ((STATE IN ('RELEASED')) AND (T IN ('A', 'P', 'G')) AND (MW_ERP_IM_REV IS NULL OR NOT REVISION = MW_ERP_IM_REV))", db.Queries);
        Assert.Contains(db.Queries, q => q.EndsWith("WHERE PARENT_UNIQUE_ID = 12"));
        Assert.Equal(5, processId);
        Assert.Contains("SELECT '5', ID, UNIQUE_ID, '0', '0'", insert);
        Assert.Contains("FROM DOCUMENT WHERE UNIQUE_ID IN (10,11)", insert);
        // The drawing update is limited to rows staged for process 5.
        Assert.EndsWith("WHERE D.T = 'D' AND PC.PARENT_CHILD_INDEX = 0 AND I.PROCESS_ID = 5", OneLine(ItemMasterLogic.GetUpdateDrawingUidsStatement(processId)));
    }

    [Fact]
    public void CompletingAnItemMasterPushStampsTheRowsTheErpTookAndLogsTheEvent()
    {
        // With no conditions XML, only the stamping SQL is being tested here.
        FakeDatabase db = ItemMasterHost.Setup("");

        Assert.True(ApplicationShared.UpdateDaldeRio(DBTablesAndFields.TableItemMaster, 5, false));

        // The DOCUMENT and REVISIONS updates take only the rows of process 5 that the ERP took.
        string[] commands = db.Commands.Select(OneLine).ToArray();
        // Four updates and one event-log insert; commands[2] is counted but its text is not
        // checked.
        Assert.Equal(5, commands.Length);
        Assert.All(commands.Take(4), c => Assert.Contains("PROCESS_ID = 5 AND PUSHED_TO_ERP = 1", c));
        // 'tester' is the USER_NAME that TestHost writes into the host settings.
        Assert.StartsWith("UPDATE DOCUMENT SET MW_ERP_IM_REV = REVISION, MW_ERP_IM_BY = 'tester'", commands[0]);
        Assert.StartsWith("UPDATE DOCUMENT SET MW_ERP_IM_REV = 'NEW', MW_ERP_IM_BY = 'tester'", commands[1]);
        Assert.StartsWith("UPDATE REVISIONS SET MW_ERP_IM_BY = 'tester', MW_ERP_IM_DATE = GETDATE() FROM DOCUMENT WHERE DOCUMENT.UNIQUE_ID = REVISIONS.DOCUMENT_UNIQUE_ID AND DOCUMENT.REVISION = REVISIONS.REVISION", commands[3]);
        Assert.StartsWith("INSERT INTO MW_ERP_EVENT_LOG", commands[4]);
        Assert.EndsWith("FROM MW_ERP_ITEM_MASTER AS I INNER JOIN DOCUMENT AS D ON D.UNIQUE_ID = I.MODEL_UNIQUE_ID WHERE I.PUSHED_TO_ERP = 1 AND I.PROCESS_ID = 5", commands[4]);
        // The space in "I. COMPLETED" is the whitespace in the SQL at that point, folded to one
        // space by OneLine.
        Assert.Contains("'tester', I. COMPLETED, 1, 'PUSHED ITEM MASTER INFORMATION', I.PROCESS_ID", commands[4]);
    }

    [Fact]
    public void CadLinkRefusesThePushWhenItsConnectionTestFails()
    {
        // No SQL login settings are supplied, so the connection test run before the push fails.
        ItemMasterHost.Setup("");

        bool pushed = new CadLinkIntegration().InvokeItemMasterPush(5, out string errMsg);

        Assert.False(pushed);
        Assert.StartsWith("Unable to connect to DaldeRio PDM database: SQL Authentication requirements not met.", errMsg);
    }

    [Fact]
    public void FlaggingChecksEachFlagsOwnConditionsAndLogsTheFlagEvent()
    {
        // Main, Synched and NotSynched are released only; ManualFlag_OutOfDate has no element.
        FakeDatabase db = ItemMasterHost.Setup("<MainTool>" + ReleasedOnly + "</MainTool><ManualFlag_Synched>" + ReleasedOnly + "</ManualFlag_Synched><ManualFlag_NotSynched>" + ReleasedOnly + "</ManualFlag_NotSynched>");
        // The two spaces are part of the generated query text. The reply marks document 20 as not
        // released.
        db.Answer("STATE  NOT IN ('RELEASED')", "20");

        Assert.False(ApplicationShared.IsOkToPassItemMasterInfo(20, ConditionsType.ManualFlag_Synched));
        // Only OutOfDate passes, since it is the only one of the three without released-only
        // conditions.
        Assert.True(ApplicationShared.IsOkToPassItemMasterInfo(20, ConditionsType.ManualFlag_OutOfDate));
        Assert.False(ApplicationShared.IsOkToPassItemMasterInfo(20, ConditionsType.ManualFlag_NotSynched));

        // The "x" entry does not reach the SQL (only 20 and 21 appear in the IN list); flag type 2
        // is logged as 'Never Synched' with event type 4.
        ApplicationShared.AddSetFlagEventToEventLog("20,x,21", 2);
        Assert.Equal("INSERT INTO MW_ERP_EVENT_LOG (DOCUMENT_UNIQUE_ID, USER_NAME, EVENT_DATE, EVENT_TYPE, DESCRIPTION, STATE, REVISION, FLAG_TYPE, FLAG_DESCRIPTION)"
            + " SELECT UNIQUE_ID, 'tester', GetDate(), 4, 'FLAG SET', STATE, REVISION, 2, 'Never Synched' FROM DOCUMENT WHERE UNIQUE_ID IN (20,21)", OneLine(db.Commands.Single()));
    }

    [Fact]
    public void DataCheckerNeedsTheProceduresAndTheDocumentsDescendants()
    {
        // With a tree level of 3, the descendants call is issued as "EXEC GetAllDescendants 7, 3".
        FakeDatabase db = ItemMasterHost.Setup("<MainTool><TreeOptions><TreeLevel>3</TreeLevel></TreeOptions></MainTool>");

        // No sys.objects reply yet, so the procedures count as missing.
        Assert.False(MW_ERP_Integration.DataChecker.Logic.GetModifiedItems(7, out List<long> modified, out string errMsg));
        Assert.Equal("Database procedures must be installed before using this functionality.", errMsg);

        db.Answer("sys.objects", "1");
        // The procedures are now present, but the descendants query gets no rows, so the check
        // stops and modified stays empty.
        Assert.False(MW_ERP_Integration.DataChecker.Logic.GetModifiedItems(7, out modified, out errMsg));
        Assert.Equal("Unable to determine descendants.", errMsg);
        Assert.Contains("EXEC GetAllDescendants 7, 3", db.Queries);
        Assert.Empty(modified);

        // A comparison query that fails counts as a failure, and what the others found stays.
        // GetModelDocQuery's field lists name ItemMasterFieldToExport, which Mono cannot load, so
        // the check's step for one query is called as GetModifiedItems calls it.
        MethodInfo addModifiedDocs = typeof(MW_ERP_Integration.DataChecker.Logic).GetMethod("AddModifiedDocs", BindingFlags.NonPublic | BindingFlags.Static);
        db.Answer("IN (8,7)", 8L);
        db.Fail("IN (9,7)");
        // arguments[1] holds the same list as modified, so what AddModifiedDocs adds can be read
        // back from it.
        object[] arguments = { "SELECT E.MODEL_UNIQUE_ID FROM MW_ERP_ITEM_MASTER WHERE E.MODEL_UNIQUE_ID IN (8,7)", modified };
        Assert.True((bool)addModifiedDocs.Invoke(null, arguments));
        arguments[0] = "SELECT E.MODEL_UNIQUE_ID FROM MW_ERP_ITEM_MASTER WHERE E.MODEL_UNIQUE_ID IN (9,7)";
        Assert.False((bool)addModifiedDocs.Invoke(null, arguments));
        // The failing (9,7) query left the 8 found by the first query in place.
        Assert.Equal(new List<long> { 8 }, arguments[1]);
    }

    [Fact]
    public void SavedConditionsReadBackAsSaved()
    {
        ItemMasterHost.Setup("");
        // The non-public writable properties except the List<string> ones; the excluded-generics
        // list is compared on its own at the end.
        PropertyInfo[] properties = typeof(ItemMasterConditions).GetProperties(BindingFlags.NonPublic | BindingFlags.Instance).Where(p => p.CanWrite && p.PropertyType != typeof(List<string>)).ToArray();
        ItemMasterConditions saved = new ItemMasterConditions(ConditionsType.ManualFlag_OutOfDate) { AllowNewOnlyWhen = "X = 1", SpecificRevsAllowed = "A,B", SpecificConfigRevsAllowed = "1", TreeLevel = 0, SqlFilter = "Y = 2" };
        foreach (PropertyInfo flag in properties.Where(p => p.PropertyType == typeof(bool)))
        {
            // Every bool is flipped from its default, so a flag that did not round-trip would read
            // back as its default and fail.
            flag.SetValue(saved, !(bool)flag.GetValue(saved));
        }
        saved.ExcludedGenerics.Add(".SLDPRT");
        string file = Path.Combine(TestHost.ParDir, "IXTADOR ERP Integration", "ItemMasterOptions.xml");
        // This overwrites the options file that Setup wrote, leaving only the ManualFlag_OutOfDate
        // element.
        new XElement("ItemMasterOptions", saved.ConvertToXElement()).Save(file);

        ItemMasterConditions read = new ItemMasterConditions(ConditionsType.ManualFlag_OutOfDate);
        read.LoadFromXmlElement(XElement.Load(file).Element("ManualFlag_OutOfDate"));

        foreach (PropertyInfo property in properties)
        {
            Assert.Equal(property.GetValue(saved), property.GetValue(read));
        }
        Assert.Equal(new[] { ".SLDPRT" }, read.ExcludedGenerics);
    }
}
