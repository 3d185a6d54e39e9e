/*
 * xUnit tests for the admin tool's settings classes: visual cue lines in a text file, user and
 * group push rights read from and written to the database, per-user logging options in an XML
 * file, and calculated fields added to the item-master staging table and its view. Each test first
 * calls TestHost.Setup, which returns the FakeDatabase whose answers the test registers and whose
 * recorded Commands and Parameters it checks afterwards. The last test swaps in FailingDatabase as
 * SharedCode.DBConnection so that a save can stop part way. Process-wide state (imgDir, an
 * environment variable, the logger levels) is set inside each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using GARVAREN.Common.Logging;
using MW_ERP_Integration;
using Xunit;

public class AdminTests
{
    /// <summary>
    /// Replaced with a new folder by each SetupVisualCues call, so CueFile points into the folder
    /// of the test that is running.
    /// </summary>
    private static string imgDir;

    private static string CueFile => Path.Combine(imgDir, "DBWVisualCuesDef.txt");

    /// <summary>
    /// A schema folder whose IMG folder holds the cue images; the test writes the definition file.
    /// </summary>
    private static void SetupVisualCues()
    {
        // A new GUID-named folder on every call, so no test reads another test's cue file or
        // images.
        string schemaDir = Path.Combine(Path.GetTempPath(), "mwerp-tests", Guid.NewGuid().ToString("N"));
        // The test expects VisualCueSettings to look for its images in the IMG folder under this
        // SCHEMA_DIR option.
        TestHost.Setup("OPTION.SCHEMA_DIR=" + schemaDir);
        imgDir = Path.Combine(schemaDir, "IMG");
        Directory.CreateDirectory(imgDir);
        foreach (string image in new[] { "old.png", "im_ok.png", "im_old.png", "never.png", "bom_ok.png" })
        {
            // Empty files are enough: only whether an image exists matters, as the missing.png
            // line in the second test shows.
            File.WriteAllText(Path.Combine(imgDir, image), "");
        }
    }

    private static string CueLine(string key, string image, string column)
    {
        // For example, CueLine(key, "old.png", "ERP_IM") gives
        // "@SQLERP","<key>","old.png",0,0,0,0,"ERP_IM": tag, cue key, image file name, four zero
        // fields, then the column name.
        return "\"@SQLERP\",\"" + key + "\",\"" + image + "\",0,0,0,0,\"" + column + "\"";
    }

    [Fact]
    public void VisualCuesAreSavedAndReadBack()
    {
        SetupVisualCues();
        File.WriteAllLines(CueFile, new[] { "; cues", CueLine(ApplicationShared.SynchedImThisRev, "old.png", "ERP_IM") });
        VisualCueSettings settings = new VisualCueSettings();
        // The stored bare file name is read back as a full path inside the IMG folder.
        Assert.Equal(Path.Combine(imgDir, "old.png"), settings.ImSynchedImage);

        // The admin tool hands over the Windows paths the user picked; only the file name is written.
        settings.ImSynchedImage = @"C:\Pictures\im_ok.png";
        settings.BomSynchedImage = @"C:\Pictures\bom_ok.png";
        Assert.True(settings.SaveVisualCues());

        VisualCueSettings reread = new VisualCueSettings();
        // The item-master cue keeps its column (ERP_IM) from the old line, and the BOM cue, which
        // had no line before, gets BOM.
        Assert.Equal(Path.Combine(imgDir, "im_ok.png"), reread.ImSynchedImage);
        Assert.Equal("ERP_IM", reread.ImColumnName);
        Assert.Equal(Path.Combine(imgDir, "bom_ok.png"), reread.BomSynchedImage);
        Assert.Equal("BOM", reread.BomColumnName);
        // A cue with no line reads as an empty string, not as a path.
        Assert.Equal("", reread.ImOutOfDateImage);
    }

    [Fact]
    public void SavingVisualCuesDropsDisabledLinesAndFillsEachColumnsBlock()
    {
        SetupVisualCues();
        // An item-master cue, a never.png cue, an unrelated cue, and a repeat of the first key
        // whose image does not exist.
        File.WriteAllLines(CueFile, new[] { CueLine(ApplicationShared.SynchedImThisRev, "old.png", "IM"), CueLine(ApplicationShared.SynchedImNever, "never.png", "IM"),
            CueLine("OTHER CUE", "old.png", "OTHER"), CueLine(ApplicationShared.SynchedImThisRev, "missing.png", "IM") });
        VisualCueSettings settings = new VisualCueSettings();
        // A line whose image is not in the IMG folder is not taken.
        Assert.Equal(Path.Combine(imgDir, "old.png"), settings.ImSynchedImage);

        // "-" disables this cue, so the never.png line must be gone after the save.
        settings.ImNotSynchedImage = "-";
        settings.ImOutOfDateImage = @"C:\Pictures\im_old.png";
        Assert.True(settings.SaveVisualCues());

        string[] lines = File.ReadAllLines(CueFile);
        Assert.DoesNotContain(lines, l => l.Contains(ApplicationShared.SynchedImNever));
        // The new out-of-date cue goes right after the existing IM line, in the IM column's block,
        // with its own tag and the bare file name only.
        Assert.Equal("\"@SQLERP2\",\"" + ApplicationShared.SynchedImPreviousRev + "\",\"im_old.png\",0,0,0,0,\"IM\"", lines[1]);
        Assert.Contains("OTHER CUE", lines[2]);
        // Still four lines: one line was dropped and one was added.
        Assert.Equal(4, lines.Length);

        File.Delete(CueFile);
        // Without a definition file the save returns false.
        Assert.False(new VisualCueSettings().SaveVisualCues());
    }

    private static DataTable UserRow(string useGroup, string own, string group)
    {
        // Mirrors the joined user query: the group id, the user's flag, then a U_ (user) and a G_
        // (group) column for each right field.
        List<string> columns = new List<string> { "GROUP_ID", "USE_GROUP_RIGHTS" };
        List<object> row = new List<object> { "DESIGN", useGroup };
        foreach (string field in new DBWarmSettings().RightFields)
        {
            columns.Add("U_" + field);
            columns.Add("G_" + field);
            // UserRow("Y", "0", "1") puts "0" in every U_ column and "1" in every G_ column.
            row.Add(own);
            row.Add(group);
        }
        return FakeDatabase.Table(columns.ToArray(), row.ToArray());
    }

    [Fact]
    public void AUserWhoUsesGroupRightsGetsTheGroupsAndKeepsItsOwn()
    {
        FakeDatabase db = TestHost.Setup();
        db.Answer("FROM DBWORKS_USERS AS U LEFT JOIN DBWARM AS G ON G.GROUP_ID = U.GROUP_ID WHERE U.USER_ID = @id", UserRow("Y", "0", "1"));

        DBWarmRights rights = new DBWarmRights(DBWarmRights.RightTypes.User, "7");
        // The id goes in as the @id parameter, not into the query text.
        Assert.Equal("7", db.Parameters[0]["@id"]);
        Assert.True(rights.UseGroupRights);
        Assert.Equal("DESIGN", rights.MyGroup);
        // With the flag Y the G_ values are shown, so every right is true although the user's own
        // are "0".
        Assert.True(rights.AllowPushItemMaster && rights.AllowPushBom && rights.AllowNoSynchFlag);
        Assert.False(rights.ThisChanged);

        // Unticking "Use Group Rights" gives the user's own rights back; Apply saves them.
        rights.UseGroupRights = false;
        Assert.True(rights.ThisChanged);
        // Unticking shows the user's own "0" values from the loaded row.
        Assert.False(rights.AllowPushItemMaster || rights.AllowPushBom || rights.AllowNoSynchFlag);
        rights.AllowPushBom = true;
        Assert.True(rights.SaveRights());
        Assert.False(rights.ThisChanged);
        Assert.Equal("UPDATE DBWORKS_USERS SET MW_ERP_PUSH_ITEM_MASTER = @r0, MW_ERP_PUSH_BOM = @r1, MW_ERP_IM_LEGACY_FLAG = @r2, MW_ERP_SYNCH_FLAG = @r3, "
            + "MW_ERP_SYNCH_PREV_REV_FLAG = @r4, MW_ERP_NO_SYNCH_FLAG = @r5, MW_ERP_USE_GROUP_RIGHTS = @useGroup WHERE USER_ID = @id", db.Commands.Single());
        IDictionary<string, object> saved = db.Parameters.Last();
        // Only @r1 (push BOM, ticked above) is true, and @useGroup records the unticked flag.
        Assert.Equal(new object[] { "7", false, true, false, false, false, false, false }, new[] { "@id", "@r0", "@r1", "@r2", "@r3", "@r4", "@r5", "@useGroup" }.Select(k => saved[k]));
    }

    [Fact]
    public void RightsComeFromTheUsersOwnOrTheGroupsRowAndStayChangedWhenTheSaveFails()
    {
        FakeDatabase db = TestHost.Setup();
        // The flag N makes the own values count; the asserts below show "X" reading as true and
        // the nulled push-BOM value as false.
        DataTable user = UserRow("N", "X", "1");
        user.Rows[0]["U_MW_ERP_PUSH_BOM"] = DBNull.Value;
        db.Answer("WHERE U.USER_ID = @id", user);
        // The group query answers six booleans, one per right, in RightFields order.
        db.Answer("FROM DBWARM WHERE GROUP_ID = @id", FakeDatabase.Table(new DBWarmSettings().RightFields, new object[] { true, false, true, false, true, false }));

        DBWarmRights own = new DBWarmRights(DBWarmRights.RightTypes.User, "7");
        Assert.True(own.AllowPushItemMaster);
        Assert.False(own.AllowPushBom);
        Assert.False(own.UseGroupRights);

        DBWarmRights group = new DBWarmRights(DBWarmRights.RightTypes.Group, "DESIGN");
        Assert.Equal(new[] { true, false, true, false, true, false }, new[] { group.AllowPushItemMaster, group.AllowPushBom, group.AllowItemMasterLegacyFlag, group.AllowSynchFlag, group.AllowSynchPrevRevFlag, group.AllowNoSynchFlag });
        group.AllowSynchFlag = true;
        // From here every command reports failure, so the save returns false and ThisChanged stays
        // set, leaving the edit to be applied again.
        db.CommandsSucceed = false;
        Assert.False(group.SaveRights());
        Assert.True(group.ThisChanged);
        Assert.StartsWith("UPDATE DBWARM SET ", db.Commands.Single());
        // A group save writes only the rights; the use-group-rights column belongs to users.
        Assert.DoesNotContain("USE_GROUP", db.Commands.Single());

        TestHost.Setup();
        // After a fresh setup no answer matches this group, and its push right reads false.
        Assert.False(new DBWarmRights(DBWarmRights.RightTypes.Group, "NOBODY").AllowPushItemMaster);
    }

    [Fact]
    public void UserOptionsSavedForTheUserAreAppliedToTheLoggerAtStartup()
    {
        TestHost.Setup();
        string configHome = Path.Combine(Path.GetTempPath(), "mwerp-tests", Guid.NewGuid().ToString("N"));
        // Under Mono the per-user application data folder is XDG_CONFIG_HOME.
        string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        ((ILoggingMediator)SharedCode.Log).RegisterLogger(new GARVAREN_Logger_NLOG("MWERPIntegration"));
        SharedCode.SetApplication("MWERPIntegration");
        try
        {
            string errMsg = "";
            // The reverse of the levels that the finally block restores, so the checks below pass
            // only if startup applied the saved file.
            UserOptions options = new UserOptions() { LogDebugAndTrace = true, LogWarningsAndInfo = false };
            Assert.True(options.SaveMe(ref errMsg));
            Assert.True(File.Exists(Path.Combine(configHome, "GARVAREN", "MWERPIntegration", "UserOptions.xml")));

            Assert.True(ApplicationShared.ApplicationChecksAtStartup(out errMsg));
            Assert.True(SharedCode.Log.IsDebugEnabled());
            Assert.False(SharedCode.Log.IsInfoEnabled());
        }
        finally
        {
            // The variable and the logger levels are process-wide, so they are put back for the
            // tests that run later.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            SharedCode.Log.DisableDebugAndTraceLogging();
            SharedCode.Log.EnableInfoAndWarningLogging();
        }
    }

    [Fact]
    public void UserOptionsKeepTheirDefaultsWhenTheFileCannotBeUsed()
    {
        TestHost.Setup();
        string folder = Path.Combine(Path.GetTempPath(), "mwerp-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string partial = Path.Combine(folder, "partial.xml");
        // The partial file sets one option only; the broken file stops mid-element and cannot be
        // parsed.
        File.WriteAllText(partial, "<UserOptions><LogDebugAndTrace>yes</LogDebugAndTrace></UserOptions>");
        string broken = Path.Combine(folder, "broken.xml");
        File.WriteAllText(broken, "<UserOptions><LogDebugAndTrace>1");

        UserOptions read = new UserOptions(partial);
        // "yes" reads as true, and the missing LogWarningsAndInfo keeps its default of true.
        Assert.True(read.LogDebugAndTrace && read.LogWarningsAndInfo);
        UserOptions unread = new UserOptions(broken);
        // An unparsable file leaves LogDebugAndTrace at its default of false.
        Assert.False(unread.LogDebugAndTrace);

        string errMsg = "";
        // The path puts a file name under an existing file, so the write fails and the error names
        // that path.
        Assert.False(new UserOptions(Path.Combine(partial, "UserOptions.xml")).SaveMe(ref errMsg));
        Assert.Equal("Unable to write to file: " + Path.Combine(partial, "UserOptions.xml"), errMsg);
    }

    private static CalculatedField Field(string name, CalculatedFieldType type, string dataType, string length, string value, string formula)
    {
        CalculatedField field = new CalculatedField(name) { FType = type, DataType = dataType, Length = length, UniversalValue = value, CalculatedValue = formula };
        // Cleared after the initializer so the field starts out unedited; tests set it again to
        // mark a field as edited.
        field.IHaveChanges = false;
        return field;
    }

    [Fact]
    public void CalculatedFieldsAreRemovedAddedAndRedefinedThenTheViewIsRebuilt()
    {
        FakeDatabase db = TestHost.Setup();
        // Length -1 becomes varchar(MAX) in the ADD command.
        CalculatedField added = Field("PLANT", CalculatedFieldType.Regular, "varchar", "-1", "P1", "");
        CalculatedField nowComputed = Field("WEIGHT_KG", CalculatedFieldType.Computed, "", "", "", "WEIGHT / 1000");
        nowComputed.IHaveChanges = true;
        CalculatedField unchanged = Field("SITE", CalculatedFieldType.Regular, "varchar", "10", "S", "");
        // What the table holds before the save; OLD is also listed for removal.
        var inDatabase = new Dictionary<string, CalculatedFieldType> { { "WEIGHT_KG", CalculatedFieldType.Regular }, { "SITE", CalculatedFieldType.Regular }, { "OLD", CalculatedFieldType.Regular } };
        var removed = new List<string> { "OLD" };
        string errMsg = "";

        Assert.True(AdminToolDatabase.SaveCalculatedFields(new List<CalculatedField> { added, nowComputed, unchanged }, inDatabase, removed, new List<string> { "DOC_DESCRIPTION" }, ref errMsg));

        // OLD's constraint and column are dropped first; PLANT is added with its default;
        // WEIGHT_KG is dropped and re-added as a formula; unchanged SITE gets no command; the view
        // is rebuilt last, fixed columns first and then the fields in list order. Constraint
        // commands are matched by phrase only.
        Assert.Equal(new[] { "DROP CONSTRAINT", "ALTER TABLE MW_ERP_ITEM_MASTER DROP COLUMN [OLD]", "ALTER TABLE MW_ERP_ITEM_MASTER ADD [PLANT] varchar(MAX) NULL", "ADD DEFAULT",
            "DROP CONSTRAINT", "ALTER TABLE MW_ERP_ITEM_MASTER DROP COLUMN [WEIGHT_KG]", "ALTER TABLE MW_ERP_ITEM_MASTER ADD [WEIGHT_KG] AS (WEIGHT / 1000)",
            "ALTER VIEW [DBO].[MW_ERP_ITEM_MASTER_VIEW] AS SELECT PROCESS_ID, PART_NUMBER, DOC_DESCRIPTION, [PLANT], [WEIGHT_KG], [SITE] FROM MW_ERP_ITEM_MASTER" },
            db.Commands.Select(c => c.Contains("DROP CONSTRAINT") ? "DROP CONSTRAINT" : c.Contains("ADD DEFAULT") ? "ADD DEFAULT" : c));
        Assert.Equal("OLD", db.Parameters[0]["@column"]);
        // The constraint lookup takes the column and the schema-qualified table as parameters.
        Assert.Equal("DBO.MW_ERP_ITEM_MASTER", db.Parameters[0]["@table"]);
        Assert.Equal("P1", db.Parameters[1]["@value"]);
        // After success, removed is emptied and inDatabase matches the saved fields and their new
        // types.
        Assert.Empty(removed);
        Assert.Equal(new[] { "PLANT", "SITE", "WEIGHT_KG" }, inDatabase.Keys.OrderBy(k => k));
        Assert.Equal(CalculatedFieldType.Computed, inDatabase["WEIGHT_KG"]);
        Assert.False(nowComputed.IHaveChanges);
    }

    [Fact]
    public void LoadedFieldsShowDefaultsAndFormulasWithoutTheirOuterParentheses()
    {
        FakeDatabase db = TestHost.Setup();
        db.Answer("INFORMATION_SCHEMA.COLUMNS AS C", FakeDatabase.Table(new[] { "COLUMN_NAME", "DATA_TYPE", "LENGTH" },
            new object[] { "CREATED", "datetime", "" }, new object[] { "NOTE", "nvarchar", "20" }, new object[] { "TOTAL", "int", "" }));
        // Defaults come back in stored form, wrapped in outer parentheses, with N'' quoting on
        // strings.
        db.Answer("COLUMN_NAME = 'CREATED'", "(getdate())");
        db.Answer("COLUMN_NAME = 'NOTE'", "(N'abc')");
        db.Answer("('DBO.MW_ERP_ITEM_MASTER') AND NAME = 'TOTAL'", "([A]+[B])");
        CalculatedFieldsViewModel model = new CalculatedFieldsViewModel(CalculatedFieldsViewModel.tableType.itemMaster);

        model.LoadFields();

        // Only the outer parentheses go, so getdate() keeps its own; N'abc' loses its prefix and
        // quotes; the computed column has no default.
        Assert.Equal(new[] { "getdate()", "abc", "" }, model.Fields.Select(f => f.UniversalValue));
        Assert.Equal("[A]+[B]", model.Fields[2].CalculatedValue);
        // A column that has a formula answer is loaded as Computed.
        Assert.Equal(CalculatedFieldType.Computed, model.Fields[2].FType);
    }

    /// <summary>
    /// Fails the commands that contain FailOn, so a save can stop part way.
    /// </summary>
    private class FailingDatabase : FakeDatabase, IDatabaseConnection
    {
        /// <summary>
        /// Text that makes a command report failure; null fails none.
        /// </summary>
        internal string FailOn;

        bool IDatabaseConnection.ExecuteCommand(string cmd)
        {
            Commands.Add(cmd);
            // The command is recorded even when it fails, so the test can see what was tried.
            return FailOn == null || !cmd.Contains(FailOn);
        }

        bool IDatabaseConnection.ExecuteCommand(string cmd, IDictionary<string, object> parameters)
        {
            Parameters.Add(parameters);
            // Parameters are recorded, then the text goes through the same failure check as a
            // plain command.
            return ((IDatabaseConnection)this).ExecuteCommand(cmd);
        }
    }

    [Fact]
    public void AFailedStepStopsTheSaveAndARetryDoesOnlyWhatIsLeft()
    {
        TestHost.Setup();
        // A NOTE command that holds this text fails, so the save stops at NOTE after OLD and CODE
        // are done.
        FailingDatabase db = new FailingDatabase() { FailOn = "FOR [NOTE]" };
        SharedCode.DBConnection = db;
        CalculatedField code = Field("CODE", CalculatedFieldType.Regular, "varchar", "20", "", "");
        CalculatedField note = Field("NOTE", CalculatedFieldType.Regular, "varchar", "20", "N", "");
        note.IHaveChanges = true;
        var fields = new List<CalculatedField> { code, note };
        var inDatabase = new Dictionary<string, CalculatedFieldType> { { "NOTE", CalculatedFieldType.Regular }, { "OLD", CalculatedFieldType.Regular } };
        var removed = new List<string> { "OLD" };
        string errMsg = "";

        Assert.False(AdminToolDatabase.SaveCalculatedFields(fields, inDatabase, removed, new List<string>(), ref errMsg));
        Assert.Equal("Unable to update field in staging table: NOTE. Please see the log for more details.", errMsg);
        // Stopping early leaves the view unchanged.
        Assert.DoesNotContain(db.Commands, c => c.StartsWith("ALTER VIEW"));
        // The steps that succeeded are already recorded in removed and inDatabase, which lets the
        // retry skip them.
        Assert.Empty(removed);
        Assert.True(inDatabase.ContainsKey("CODE"));

        db.FailOn = null;
        db.Commands.Clear();
        // The same lists are reused, so the retry starts from the state the failed run left.
        Assert.True(AdminToolDatabase.SaveCalculatedFields(fields, inDatabase, removed, new List<string>(), ref errMsg));
        // Only the changed regular field is left: its default is replaced.
        Assert.Equal(3, db.Commands.Count);
        Assert.Contains("DROP CONSTRAINT", db.Commands[0]);
        Assert.Contains("ADD DEFAULT", db.Commands[1]);
        Assert.StartsWith("ALTER VIEW", db.Commands[2]);
    }
}
