/*
 * Drives the BOM jobs end to end as the program chains them: the push checks in IsOkToPassBomInfo,
 * the BOM process counter, staging rows into a template table, comparing with the last pushed BOM,
 * reading a template file, and saving settings. SchemaDatabase, Setup, WriteBomOptions,
 * StdTemplate and StdRows are shared with BomRulesTests, so changing them shifts the expectations
 * in both files. Setup must run before anything touches SharedCode.DBConnection or the BOM
 * settings, because it resets the host and installs the fresh database those calls read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using MW_ERP_Integration;
using MW_ERP_Integration.BOM;
using Xunit;

/// <summary>
/// The BOM jobs as the program joins them: is it ok to push, the BOM process counter, staging the
/// rows of a push, checking against the last pushed BOM, reading a template file, and saving the
/// BOM settings.
/// </summary>
public class BomTests
{
    /// <summary>
    /// The test database, but with only the tables and columns ("TABLE.FIELD") a test names.
    /// </summary>
    internal class SchemaDatabase : FakeDatabase, IDatabaseConnection
    {
        /// <summary>
        /// Both sets ignore case. Fields holds "TABLE.FIELD" pairs, so "DOCUMENT.PROJECT" makes
        /// FieldExists("document", "project") true.
        /// </summary>
        internal readonly HashSet<string> Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> Fields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// These members hide FakeDatabase's. Because the class lists IDatabaseConnection again,
        /// calls made through the interface reach these; a reference typed as FakeDatabase still
        /// reaches the base methods.
        /// </summary>
        public new bool TableExists(string tableName) => Tables.Contains(tableName);
        public new bool FieldExists(string tableName, string fieldName) => Fields.Contains(tableName + "." + fieldName);
    }

    /// <summary>
    /// Includes a comment line, mixed spaces and a tab between name and letter, an alias (QUANTITY
    /// AS QTY), and ID listed after QTY although it sits in column C.
    /// TemplateFileGivesItsColumnsOrSaysWhatIsWrong shows the columns coming back ordered by
    /// letter, with UNIQUE_ID and DESCRIPTION renamed DOC_UNIQUE_ID and DOC_DESCRIPTION.
    /// </summary>
    internal static readonly string[] StdTemplate = { "; standard BOM", "OPTIONS", "FORMAT XLSX", "COLUMNS", "BOM_POSITION A", "UNIQUE_ID   B", "QUANTITY AS QTY D", "ID\t\tC", "TOTAL_QTY E", "DESCRIPTION F" };

    /// <summary>
    /// Fresh host with a schema database whose DOCUMENT has DESCRIPTION, and BomOptions.xml with
    /// the main template STD plus the given sections.
    /// </summary>
    internal static SchemaDatabase Setup(string[] hostSettings, params string[] bomOptionSections)
    {
        TestHost.Setup(hostSettings);
        SchemaDatabase db = new SchemaDatabase();
        // DOCUMENT.DESCRIPTION is the only field known at the start; any other field check fails
        // unless the test adds it.
        db.Fields.Add("DOCUMENT.DESCRIPTION");
        SharedCode.DBConnection = db;
        // STD carries UpdateFlag 1, which makes it the main BOM, as the MainBom check in
        // SavedBomSettingsAreReadBack shows for a template created with true.
        WriteBomOptions("<OkBoms><Bom><ShortName>STD</ShortName><UpdateFlag>1</UpdateFlag></Bom></OkBoms>" + string.Concat(bomOptionSections));
        return db;
    }

    internal static void WriteBomOptions(string content)
    {
        // The sections are wrapped in a BomOptions root and written under the par folder,
        // replacing any earlier file.
        TestHost.WriteParFile(Path.Combine("IXTADOR ERP Integration", "BomOptions.xml"), "<BomOptions>" + content + "</BomOptions>");
    }

    /// <summary>
    /// The rows ReadBomFile gives for the STD template: its columns by letter, as the table names them.
    /// </summary>
    internal static DataTable StdRows(params string[][] rows)
    {
        // The column names and their order match the STD template's columns A to F as
        // BomParameters.Columns gives them.
        return FakeDatabase.Table(new[] { "BOM_POSITION", "DOC_UNIQUE_ID", "ID", "QTY", "TOTAL_QTY", "DOC_DESCRIPTION" }, rows.Select(r => r.Cast<object>().ToArray()).ToArray());
    }

    [Fact]
    public void PushIsRefusedAtTheFirstFailingRuleWithItsMessage()
    {
        SchemaDatabase db = Setup(new string[0], "<BomOptions><BuyOk>0</BuyOk></BomOptions>", "<RevisionOptions><UseSpecificRevs>1</UseSpecificRevs><SpecificRevs>A,B</SpecificRevs></RevisionOptions>");
        // Item-master answers exist for 5 and 6, so 4 fails the first rule after a single query.
        db.Answer("= 5 AND MW_ERP_IM_REV", 5L);
        db.Answer("= 6 AND MW_ERP_IM_REV", 6L);
        db.Answer("IN (5) AND MAKE_BUY", 5L);
        db.SetDocument(5, "MAKE_BUY", "BUY");
        string errMsg = "old";

        Assert.False(ApplicationShared.IsOkToPassBomInfo(4, ref errMsg));
        Assert.Equal("Item Master information for this assembly must be pushed to the ERP first.", errMsg);
        Assert.Single(db.Queries);

        Assert.False(ApplicationShared.IsOkToPassBomInfo(5, ref errMsg));
        // The message carries the document's own MAKE_BUY value, and the revision rule is never
        // asked once this one fails.
        Assert.Equal("MAKE_BUY value (BUY) is not allowed.", errMsg);
        Assert.DoesNotContain(db.Queries, q => q.Contains("REVISION NOT IN"));

        Assert.True(ApplicationShared.IsOkToPassBomInfo(6, ref errMsg));
        // On success the earlier message is cleared to "".
        Assert.Equal("", errMsg);
        Assert.Contains(db.Queries, q => q.Contains("IN (6) AND REVISION IS NOT NULL AND REVISION NOT IN ('A', 'B')"));
    }

    [Fact]
    public void BomProcessIdComesFromTheCounterOrStartsIt()
    {
        FakeDatabase db = TestHost.Setup();
        // The select and the increment come back as one batch, so 41 is used with no separate
        // command.
        db.Answer("SELECT BOM_COUNTER FROM MW_ERP_COUNTER UPDATE MW_ERP_COUNTER SET BOM_COUNTER = BOM_COUNTER + 1", 41L);
        Assert.Equal(41, ApplicationShared.GetNextProcessIdBom());
        Assert.Empty(db.Commands);

        db = TestHost.Setup();
        // A counter row exists but the select returned nothing, so 1 is used and the counter is
        // set to 2 for the next push.
        db.Answer("SELECT COUNT(*) FROM MW_ERP_COUNTER", 1);
        Assert.Equal(1, ApplicationShared.GetNextProcessIdBom());
        Assert.Equal(new[] { "UPDATE MW_ERP_COUNTER SET BOM_COUNTER = 2" }, db.Commands);

        db = TestHost.Setup();
        // With no counter row, a row is inserted that starts both counters at 2, and 1 is used.
        db.Answer("SELECT COUNT(*) FROM MW_ERP_COUNTER", 0);
        Assert.Equal(1, ApplicationShared.GetNextProcessIdBom());
        Assert.Equal(new[] { "INSERT INTO MW_ERP_COUNTER (ITEM_MASTER_COUNTER, BOM_COUNTER) VALUES (2,2)" }, db.Commands);
    }

    [Fact]
    public void PushStagesTheRowsInANewTemplateTableUnderTheProcessId()
    {
        SchemaDatabase db = Setup(new string[0], "<CUSTOM_TOP_LEVEL_FIELDS><Field>PROJECT</Field></CUSTOM_TOP_LEVEL_FIELDS>");
        db.Fields.Add("DOCUMENT.PROJECT");
        TestHost.WriteParFile("DBWBOM_STD.TXT", StdTemplate);
        db.SetDocument(5, "ID", "ASM-1");
        db.SetDocument(5, "PROJECT", "P-9");
        db.Answer("SELECT BOM_COUNTER", 12L);
        DataTable rows = StdRows(new[] { "1", "101", "P-1", "2", "", "Bolt" });

        // As PushBomInfoWindow gathers and stages the BOM.
        BomParameters bp = new BomParameters("DBWBOM_STD.TXT");
        string topLevelAsm = SharedCode.DBConnection.GetDocumentValue(5, SharedCode.Localizer.IdField);
        Dictionary<string, string> topLevelValues = Logic.GetTopLevelValues(5);
        Assert.True(Logic.EnsureBomTable(bp, topLevelValues.Keys));
        long processId = ApplicationShared.GetNextProcessIdBom();
        Assert.True(Logic.InsertBomRow(bp.TableName, processId, topLevelAsm, topLevelValues, rows.Rows[0]));

        // A missing table is created with PROCESS_ID and TOP_LEVEL_ASSEMBLY first, then one
        // TOP_LEVEL_ column per top-level field, then the template columns, then PUSHED_TO_ERP and
        // COMPLETED.
        Assert.Equal("CREATE TABLE [DBWBOM_STD] ([PROCESS_ID] BIGINT NULL, [TOP_LEVEL_ASSEMBLY] NVARCHAR(255) NULL, [TOP_LEVEL_PROJECT] NVARCHAR(300) NULL, " +
            "[BOM_POSITION] NVARCHAR(300) NULL, [DOC_UNIQUE_ID] NVARCHAR(300) NULL, [ID] NVARCHAR(300) NULL, [QTY] NVARCHAR(300) NULL, [TOTAL_QTY] NVARCHAR(300) NULL, " +
            "[DOC_DESCRIPTION] NVARCHAR(300) NULL, [PUSHED_TO_ERP] BIT NULL, [COMPLETED] DATETIME NULL)", db.Commands[0]);
        // Top-level values take the first numbered parameters, so template columns begin at @p1.
        // PUSHED_TO_ERP starts at 0, and COMPLETED is left unset.
        Assert.Equal("INSERT INTO [DBWBOM_STD] ([PROCESS_ID], [TOP_LEVEL_ASSEMBLY], [PUSHED_TO_ERP], [TOP_LEVEL_PROJECT], [BOM_POSITION], [DOC_UNIQUE_ID], [ID], [QTY], [TOTAL_QTY], [DOC_DESCRIPTION]) " +
            "VALUES (@processId, @topLevelAsm, 0, @p0, @p1, @p2, @p3, @p4, @p5, @p6)", db.Commands[1]);
        IDictionary<string, object> parameters = db.Parameters.Last();
        Assert.Equal(12L, parameters["@processId"]);
        Assert.Equal("ASM-1", parameters["@topLevelAsm"]);
        Assert.Equal("P-9", parameters["@p0"]);
        Assert.Equal("P-1", parameters["@p3"]);
        // The empty TOTAL_QTY cell ("", the fifth value, @p5) is sent as DBNull rather than as an
        // empty string.
        Assert.Equal(DBNull.Value, parameters["@p5"]);
    }

    [Fact]
    public void CheckBomGivesModifiedAddedAndRemovedPositions()
    {
        SchemaDatabase db = Setup(new string[0]);
        db.Tables.Add("DBWBOM_STD");
        TestHost.WriteParFile("DBWBOM_STD.TXT", StdTemplate);
        db.SetDocument(5, "ID", "ASM-1");
        // The last process for ASM-1 is 7, and the second answer gives that process's rows:
        // positions 1, 2 and 4.
        db.Answer("SELECT MAX(", 7L);
        db.Answer("= @processId", FakeDatabase.Table(new[] { "BOM_POSITION", "ID", "QTY", "TOTAL_QTY" },
            new object[] { "1", "P-1", "2 ", "4" }, new object[] { "2", "P-2", "1", "2" }, new object[] { "4", "P-4", "5", "5" }));
        // Bom.xlsx: its first sheet holds positions 1 (" P-1 ", then a second row of its own), 2
        // and 3; a later sheet, first by name, holds position 9.
        ApplicationShared.GlobalSettings.BomOptions.LocalSharedPath = TestHost.LstDir;
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bom.xlsx"), Path.Combine(TestHost.LstDir, "DBWBOM_STD_5.xlsx"));
        BackgroundWorker bw = new BackgroundWorker { WorkerReportsProgress = true };
        string progress = "";

        Assert.True(Logic.CheckPreviousBOM(5, "DBWBOM_STD.TXT", out string errTitle, out string errMsg, out DataTable modified, out DataTable added, out DataTable removed, ref bw, ref progress), errMsg);

        Assert.Equal("ASM-1", db.Parameters[0]["@topLevelAsm"]);
        Assert.Equal(7L, db.Parameters[1]["@processId"]);
        // Each underscore in a column name is doubled, and the pushed values follow the file's
        // columns with a PUSHED__ prefix.
        Assert.Equal(new[] { "BOM__POSITION", "ID", "QTY", "TOTAL__QTY", "PUSHED__ID", "PUSHED__QTY", "PUSHED__TOTAL__QTY" }, modified.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Position 2 now has QTY 3 and TOTAL_QTY 6 against the pushed 1 and 2, so it is the one
        // modified row.
        Assert.Equal(new object[] { "2", "P-2", "3", "6", "P-2", "1", "2" }, modified.Rows.Cast<DataRow>().Single().ItemArray);
        Assert.Equal(new object[] { "3", "P-3", "1", "1" }, added.Rows.Cast<DataRow>().Single().ItemArray);
        // Position 3 exists only in the file and 4 only in the table. Position 9 appears nowhere,
        // so only the workbook's first sheet is read, not the sheet that sorts first by name.
        Assert.Equal(new object[] { "4", "P-4", "5", "5" }, removed.Rows.Cast<DataRow>().Single().ItemArray);
    }

    [Fact]
    public void TemplateFileGivesItsColumnsOrSaysWhatIsWrong()
    {
        Setup(new string[0]);
        TestHost.WriteParFile("DBWBOM_STD.TXT", StdTemplate);
        TestHost.WriteParFile("DBWBOM_NOQTY.TXT", "COLUMNS", "BOM_POSITION A", "UNIQUE_ID B", "ID C");

        BomParameters bp = new BomParameters("DBWBOM_STD.TXT");
        Assert.True(bp.BomFileOk, bp.BomFileError);
        Assert.Equal("DBWBOM_STD", bp.TableName);
        Assert.Equal("BOM_POSITION,UNIQUE_ID,ID,QTY,TOTAL_QTY,DESCRIPTION", bp.ColHeaderLine);
        Assert.Equal(new[] { "BOM_POSITION", "DOC_UNIQUE_ID", "ID", "QTY", "TOTAL_QTY", "DOC_DESCRIPTION" }, bp.Columns.OrderBy(c => c.Key).Select(c => c.Value));
        // Column numbers count from 0 at A: position 1, UID 2, ID 3, QTY 4.
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { bp.BomPosColNumber, bp.UidColNumber, bp.IdColNumber, bp.QtyColNumber });
        // TOTAL_QTY is the only quantity column besides QTY.
        Assert.Equal(new[] { "TOTAL_QTY" }, bp.ExtraQtyColumns);

        BomParameters faulty = new BomParameters("DBWBOM_NOQTY.TXT");
        Assert.False(faulty.BomFileOk);
        Assert.Equal("Necessary Field Misssing from BOM: QTY", faulty.BomFileError);
    }

    [Fact]
    public void SavedBomSettingsAreReadBack()
    {
        TestHost.Setup();
        BomSettings settings = new BomSettings();
        // A fresh host has no settings file, so nothing is configured yet.
        Assert.True(settings.NotConfigured);
        settings.AllowReleasedDocs = false;
        settings.AllowNewOnlyWhen = "PROJECT = 'X'";
        settings.RequireWorkflow = true;
        settings.AllowBuyDocs = false;
        settings.AllowMinorReleaseRevs = false;
        settings.AllowSpecificRevs = true;
        settings.SpecificRevsAllowed = "A,B";
        settings.AllowConfigPreReleaseRevs = false;
        settings.SpecificConfigRevsAllowed = "1";
        settings.ReExportSameRevOk = false;
        settings.SqlFilter = "F1";
        settings.SqlFilterAllowedComponents = "F2";
        settings.OkBoms = new List<BomTemplate> { new BomTemplate("STD", false), new BomTemplate("ERP", true) };
        settings.LocalSharedPath = @"C:\bom";
        settings.ServerSharedPath = @"\\server\bom";
        settings.CustomFieldsAdded = new List<string> { "PROJECT" };
        string errMsg = "old";

        Assert.True(settings.SaveMe(ref errMsg));
        Assert.Equal("", errMsg);
        // Saving alone is enough to mark the object in memory as configured.
        Assert.False(settings.NotConfigured);

        BomSettings read = new BomSettings();
        Assert.False(read.NotConfigured);
        // Every flag that was not set reads back as true.
        Assert.Equal(new object[] { true, false, true, true, true, true, false, true },
            new object[] { read.AllowNewDocs, read.AllowReleasedDocs, read.AllowCheckedInDocs, read.AllowBeingModifiedDocs, read.AllowObsoleteDocs, read.RequireWorkflow, read.AllowBuyDocs, read.AllowMakeDocs });
        Assert.Equal("PROJECT = 'X'", read.AllowNewOnlyWhen);
        Assert.Equal(new object[] { true, false, true, "A,B" }, new object[] { read.AllowPreReleaseRevs, read.AllowMinorReleaseRevs, read.AllowSpecificRevs, read.SpecificRevsAllowed });
        // AllowConfigSpecificReleaseRevs stays false even though a configuration list was saved,
        // because only the list was set, not the flag.
        Assert.Equal(new object[] { false, true, false, "1" }, new object[] { read.AllowConfigPreReleaseRevs, read.AllowConfigMajorReleaseRevs, read.AllowConfigSpecificReleaseRevs, read.SpecificConfigRevsAllowed });
        Assert.Equal(new object[] { false, true, "F1", "F2" }, new object[] { read.ReExportSameRevOk, read.ReExportSameConfigRevOk, read.SqlFilter, read.SqlFilterAllowedComponents });
        Assert.Equal(new[] { "STD", "ERP" }, read.OkBoms.Select(b => b.ShortName));
        // ERP, created with true, becomes the main BOM, although STD comes first in the list.
        Assert.Equal("ERP", read.MainBom.ShortName);
        Assert.Equal(new[] { @"C:\bom", @"\\server\bom" }, new[] { read.LocalSharedPath, read.ServerSharedPath });
        Assert.Equal(new[] { "PROJECT" }, read.CustomFieldsAdded);
    }
}
