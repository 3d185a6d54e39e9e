/*
 * Drives the event log viewer's view model and its query helpers against an in-memory database
 * whose rules match on query text. Each test calls Setup, which installs a fresh ExpandingDatabase
 * and writes the DBWBOM_MAIN.TXT template. The test then adds rules and runs EventLogViewerVM,
 * CompareEventsQueries or BOMCompare. Parameter values are written into the query text before
 * matching, so rules can name event ids and the recorded Queries hold the expanded SQL. Rules are
 * tried in the order added, so a narrow rule whose text also occurs in a broader query must come
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MW_ERP_Integration.EventLogViewer;
using Xunit;

public class EventLogTests
{
    /// <summary>
    /// Matches parameterized queries on their text with the values put in, so that two events'
    /// queries, which differ only in @eventId, get their own answers.
    /// </summary>
    private class ExpandingDatabase : FakeDatabase, IDatabaseConnection
    {
        DataTable IDatabaseConnection.GetDataTable(string query, IDictionary<string, object> parameters)
        {
            Parameters.Add(parameters);
            return GetDataTable(parameters.Aggregate(query, (q, p) => q.Replace(p.Key, Convert.ToString(p.Value))));
        }
    }

    /// <summary>
    /// The ExpandingDatabase is assigned to SharedCode.DBConnection after TestHost.Setup has taken
    /// the settings, so the rules added to the returned object answer the code under test.
    /// </summary>
    private static ExpandingDatabase Setup(params string[] settings)
    {
        TestHost.Setup(settings);
        ExpandingDatabase db = new ExpandingDatabase();
        SharedCode.DBConnection = db;
        // The template file that BOM events name through their table DBWBOM_MAIN; UM is an extra column.
        TestHost.WriteParFile("DBWBOM_MAIN.TXT", "COLUMNS", "UNIQUE_ID A", "ID B", "QTY C", "BOM_POSITION D", "UM E");
        return db;
    }

    /// <summary>
    /// Table types these columns from the row: long, string, long.
    /// </summary>
    private static DataTable EventRow(long processId, string bomTable, long docUid)
    {
        return FakeDatabase.Table(new[] { "PROCESS_ID", "BOM_TABLE", "DOCUMENT_UNIQUE_ID" }, new object[] { processId, bomTable, docUid });
    }

    [Fact]
    public void ViewModelFillsEachTabFromItsOwnQuery()
    {
        ExpandingDatabase db = Setup();
        // The INFORMATION_SCHEMA answer lists the item master columns, which the query aliases
        // with doubled underscores, as asserted below.
        db.Answer("INFORMATION_SCHEMA", "PROCESS_ID", "PART_NUMBER");
        db.Answer("EVENT_TYPE = 1", "item master");
        db.Answer("EVENT_TYPE = 2", "bom");
        db.Answer("EVENT_TYPE = 3", "component");
        db.Answer("EVENT_TYPE = 4", "flag");
        // Added last because the per-type queries also contain DOCUMENT_UNIQUE_ID = 42; placed
        // earlier, it would answer every tab with "all".
        db.Answer("DOCUMENT_UNIQUE_ID = 42", "all");

        EventLogViewerVM vm = new EventLogViewerVM(42);

        Assert.Equal("all", vm.AllRecords.Rows[0][0]);
        Assert.Equal("item master", vm.ItemMasterRecords.Rows[0][0]);
        Assert.Equal("bom", vm.BOMRecords.Rows[0][0]);
        Assert.Equal("component", vm.BomComponentRecords.Rows[0][0]);
        Assert.Equal("flag", vm.FlagRecords.Rows[0][0]);
        string itemMaster = db.Queries.Single(q => q.Contains("EVENT_TYPE = 1"));
        Assert.Contains("E.EVENT_DATE AS [EVENT__DATE]", itemMaster);
        Assert.Contains("I.PROCESS_ID AS [PROCESS__ID], I.PART_NUMBER AS [PART__NUMBER]", itemMaster);
        Assert.Contains("E.DOCUMENT_UNIQUE_ID = 42", itemMaster);
        Assert.Contains("FLAG_DESCRIPTION AS", db.Queries.Single(q => q.Contains("EVENT_TYPE = 4")));
        Assert.DoesNotContain("FLAG_DESCRIPTION", db.Queries.Single(q => q.Contains("EVENT_TYPE = 2")));
    }

    [Fact]
    public void ComparingAnItemMasterEventWithAFlagEventShowsEachEventsRowsAndLabel()
    {
        ExpandingDatabase db = Setup();
        db.Answer("INFORMATION_SCHEMA", "PART_NUMBER");
        db.Answer("AS I INNER JOIN MW_ERP_EVENT_LOG AS E", FakeDatabase.Table(new[] { "PART__NUMBER" }, new object[] { "P-100" }));
        db.Answer("FROM MW_ERP_EVENT_LOG AS E WHERE E.EVENT_ID = 14", FakeDatabase.Table(new[] { "FLAG__DESCRIPTION" }, new object[] { "set by hand" }));
        // Only event 11's caption lookup matches; event 14's gets an empty table, which gives the
        // blank second caption. The item master query holds "E.EVENT_ID = 11", which this text
        // does not match.
        db.Answer("WHERE EVENT_ID = 11", FakeDatabase.Table(new[] { "EVENT_DATE", "USER_NAME", "DESCRIPTION", "STATE", "REVISION" }, new object[] { "2024-01-02", "ann", "PUSHED ITEM MASTER INFORMATION", "Released", "B" }));
        EventLogViewerVM vm = new EventLogViewerVM(42);
        bool shown = false;
        vm.ShowComparison += (s, e) => shown = true;

        // Arguments are id and type for each event: 11 is item master, 14 a flag.
        vm.CompareTables(11, 1, 14, 4);
        vm.LoadCompareTables();

        Assert.True(shown);
        Assert.Equal("P-100", vm.CompareRecordOne.Rows[0][0]);
        Assert.Equal("set by hand", vm.CompareRecordTwo.Rows[0][0]);
        string itemMaster = db.Queries.Single(q => q.Contains("AS I INNER JOIN"));
        Assert.Contains("SELECT I.PART_NUMBER AS [PART__NUMBER] FROM MW_ERP_ITEM_MASTER AS I", itemMaster);
        Assert.Contains("E.PROCESS_ID = I.PROCESS_ID AND I.MODEL_UNIQUE_ID = E.DOCUMENT_UNIQUE_ID WHERE E.EVENT_ID = 11", itemMaster);
        Assert.Equal("EVENT ONE: PUSHED ITEM MASTER INFORMATION (2024-01-02 - ann) (STATE: Released, REVISION: B)", vm.ComparisonOneLabel);
        // An event that is not found gives an empty caption.
        Assert.Equal("EVENT TWO:  ( - ) (STATE: , REVISION: )", vm.ComparisonTwoLabel);
    }

    [Fact]
    public void ViewingABomEventShowsItsProcessRowsAndAComponentEventOnlyTheComponentsRows()
    {
        ExpandingDatabase db = Setup();
        db.Answer("DOCUMENT_UNIQUE_ID FROM MW_ERP_EVENT_LOG WHERE EVENT_ID = 12", EventRow(5, "DBWBOM_MAIN", 42));
        db.Answer("DOCUMENT_UNIQUE_ID FROM MW_ERP_EVENT_LOG WHERE EVENT_ID = 13", EventRow(5, "DBWBOM_MAIN", 77));
        // The component query contains both this text and FROM DBWBOM_MAIN AS B, so this rule goes
        // first.
        db.Answer("B.DOC_UNIQUE_ID = 77", "component row");
        db.Answer("FROM DBWBOM_MAIN AS B", "all rows");
        EventLogViewerVM vm = new EventLogViewerVM(42);

        vm.ViewEvent(12, 2);
        vm.LoadViewEvent();
        Assert.Equal("all rows", vm.ViewerTable.Rows[0][0]);
        // The BOM view filters on the process alone and orders by BOM_POSITION.
        Assert.Equal("SELECT B.BOM_POSITION AS [BOM__POSITION], B.ID, D.DESCRIPTION AS [CURRENT__DESCRIPTION (FOR REFERENCE ONLY)], B.QTY, B.DOC_UM AS [DOC__UM]"
            + " FROM DBWBOM_MAIN AS B INNER JOIN DOCUMENT AS D ON B.DOC_UNIQUE_ID = D.UNIQUE_ID WHERE B.PROCESS_ID = 5 ORDER BY B.BOM_POSITION",
            db.Queries.Single(q => q.Contains("AS B INNER JOIN")));

        vm.ViewEvent(13, 3);
        vm.LoadViewEvent();
        Assert.Equal("component row", vm.ViewerTable.Rows[0][0]);
        // Last picks the component query, since both loads ran one with AS B INNER JOIN.
        Assert.Contains("WHERE B.PROCESS_ID = 5 AND B.DOC_UNIQUE_ID = 77 ORDER BY", db.Queries.Last(q => q.Contains("AS B INNER JOIN")));
    }

    [Fact]
    public void AnEventWithoutRowsGivesNoTable()
    {
        ExpandingDatabase db = Setup();
        // Event 31 names a table whose template file Setup never writes.
        db.Answer("WHERE EVENT_ID = 31", EventRow(5, "DBWBOM_GONE", 42));

        Assert.Null(CompareEventsQueries.GetDataTable(31, 2));   // its template file is missing
        Assert.Null(CompareEventsQueries.GetDataTable(32, 3));   // the event is not in the log
        Assert.Null(CompareEventsQueries.GetDataTable(31, 9));   // an unknown event type
        Assert.DoesNotContain(db.Queries, q => q.Contains("AS B INNER JOIN"));
    }

    [Fact]
    public void ComparingTwoBomEventsMarksEachSideAgainstTheOtherAndCountsBothWays()
    {
        ExpandingDatabase db = Setup();
        // Each side's batch is answered by its own process filter; UNIQUE and DIFFERENCE are the
        // aliases the batch gives NEW_ITEM and MODIFIED_ITEM.
        db.Answer("WHERE B.PROCESS_ID = 5", FakeDatabase.Table(new[] { "BOM__POSITION", "UNIQUE", "DIFFERENCE" },
            new object[] { "1", false, true }, new object[] { "2", true, false }, new object[] { "3", true, false }));
        db.Answer("WHERE B.PROCESS_ID = 6", FakeDatabase.Table(new[] { "BOM__POSITION", "UNIQUE", "DIFFERENCE" },
            new object[] { "1", false, true }, new object[] { "4", true, false }));
        // Added before the event rules, so any query holding both this text and an event id gets
        // the empty table.
        db.Answer("REVISION FROM MW_ERP_EVENT_LOG", new DataTable());
        db.Answer("WHERE EVENT_ID = 21", EventRow(5, "DBWBOM_MAIN", 42));
        db.Answer("WHERE EVENT_ID = 22", EventRow(6, "DBWBOM_MAIN", 42));
        EventLogViewerVM vm = new EventLogViewerVM(42);

        vm.CompareTables(21, 2, 22, 2);
        vm.LoadCompareTables();

        Assert.Equal(3, vm.CompareRecordOne.Rows.Count);
        Assert.Equal(2, vm.CompareRecordTwo.Rows.Count);
        // New items add both sides' UNIQUE rows, 2 + 1 = 3; position 1 is marked DIFFERENCE on
        // both sides yet counts once.
        Assert.Equal(3, vm.NewItemCount);
        Assert.Equal(1, vm.ModifiedItemCount);
        string batch = db.Queries.Single(q => q.Contains("WHERE B.PROCESS_ID = 5"));
        Assert.StartsWith("SET NOCOUNT ON IF OBJECT_ID('tempdb..#BOM') IS NOT NULL DROP TABLE #BOM CREATE TABLE #BOM (BOM_POSITION VARCHAR(300), ID VARCHAR(300), DESCRIPTION VARCHAR(300), QTY VARCHAR(300), DOC_UM VARCHAR(300), NEW_ITEM BIT", batch);
        Assert.Contains("INSERT INTO #BOM (BOM_POSITION, ID, DESCRIPTION, QTY, DOC_UM) SELECT B.BOM_POSITION, B.ID, D.DESCRIPTION, B.QTY, B.DOC_UM FROM DBWBOM_MAIN AS B", batch);
        // NOT IN against a list holding a NULL is never true in SQL, so the IS NOT NULL filter
        // keeps one NULL position from leaving every row unmarked.
        Assert.Contains("UPDATE #BOM SET NEW_ITEM = 1 WHERE BOM_POSITION NOT IN (SELECT BOM_POSITION FROM DBWBOM_MAIN WHERE PROCESS_ID = 6 AND BOM_POSITION IS NOT NULL)", batch);
        Assert.Contains("A.PROCESS_ID = 5 AND B.PROCESS_ID = 6 AND (", batch);
        // <> gives no true result when either side is NULL, so the two IS NULL cases are spelled
        // out.
        Assert.Contains(" OR (A.DOC_UM <> B.DOC_UM OR (A.DOC_UM IS NULL AND B.DOC_UM IS NOT NULL) OR (A.DOC_UM IS NOT NULL AND B.DOC_UM IS NULL))", batch);
        Assert.EndsWith("SELECT BOM_POSITION AS [BOM__POSITION], ID, DESCRIPTION AS [CURRENT__DESCRIPTION (FOR REFERENCE ONLY)], QTY, DOC_UM AS [DOC__UM], NEW_ITEM AS [UNIQUE], MODIFIED_ITEM AS [DIFFERENCE] FROM #BOM ORDER BY BOM_POSITION", batch);
    }

    [Fact]
    public void ComparedBomsAreCountedUnderTheTranslatedAndLocalizedColumnNames()
    {
        // The test expects result columns named by GERMAN.MSG and a #BOM description column named
        // by LOOKUP.NAME_FIELD_DESCRIPTION.
        ExpandingDatabase db = Setup("LANG=DE", "LOOKUP.NAME_FIELD_DESCRIPTION=BESCHREIBUNG");
        TestHost.WriteParFile(Path.Combine("IXTADOR ERP Integration", "GERMAN.MSG"), "UNIQUE=NEU", "DIFFERENCE=GEAENDERT");
        db.Answer("WHERE B.PROCESS_ID = 5", FakeDatabase.Table(new[] { "BOM__POSITION", "NEU", "GEAENDERT" }, new object[] { "1", true, true }, new object[] { "2", true, false }));
        db.Answer("WHERE EVENT_ID = 21", EventRow(5, "DBWBOM_MAIN", 42));
        db.Answer("WHERE EVENT_ID = 22", EventRow(6, "DBWBOM_MAIN", 42));

        // Event 22's batch matches no rule and gets an empty table, so the counts come from
        // process 5 alone: two NEU rows and one GEAENDERT row.
        Assert.True(BOMCompare.GetBomCompareTable(21, 22, out _, out int newItems, out int modifiedItems, out _));
        Assert.Equal(2, newItems);
        Assert.Equal(1, modifiedItems);
        Assert.Contains("ID VARCHAR(300), BESCHREIBUNG VARCHAR(300), QTY", db.Queries.Single(q => q.Contains("WHERE B.PROCESS_ID = 5")));
    }

    [Fact]
    public void BomEventsThatCannotBeComparedRunNoBatch()
    {
        ExpandingDatabase db = Setup();
        db.Answer("WHERE EVENT_ID = 21", EventRow(5, "DBWBOM_MAIN", 42));
        db.Answer("WHERE EVENT_ID = 22", EventRow(6, "DBWBOM_OTHER", 42));
        db.Answer("WHERE EVENT_ID = 23", EventRow(7, "DBWBOM_GONE", 42));
        db.Answer("WHERE EVENT_ID = 24", EventRow(8, "DBWBOM_GONE", 42));
        db.Answer("WHERE EVENT_ID = 25", EventRow(0, "DBWBOM_MAIN", 42));

        // Events 21 and 22 name different BOM tables, 23 and 24 name a table without a template
        // file, and 25 has process id 0; none of these pairs runs a batch.
        Assert.False(BOMCompare.GetBomCompareTable(21, 22, out DataTable dt, out int added, out int modified, out string errMsg));
        Assert.Equal("", errMsg);
        Assert.False(BOMCompare.GetBomCompareTable(23, 24, out dt, out added, out modified, out errMsg));
        Assert.Equal("BOM parameter file does not exist", errMsg);
        Assert.False(BOMCompare.GetBomCompareTable(21, 25, out dt, out added, out modified, out errMsg));
        Assert.Null(dt);
        Assert.DoesNotContain(db.Queries, q => q.Contains("#BOM"));
    }
}
