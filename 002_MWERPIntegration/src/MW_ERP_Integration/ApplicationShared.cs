/*
 * Static hub for pushing document data from the PDM database to an ERP. It builds and caches
 * shared objects on first use: the detected integration, settings, user options, option flags and
 * SQL fragments. It also exposes checks, SQL builders, database updates and the dialogs that start
 * each action. Item master and BOM pushes each pass a chain of eligibility checks. Each check
 * reads the chosen condition set and the document's fields, and the chain stops at the first
 * failure. Item master rows carry a process id from a counter table and start with both pushed
 * flags at 0; UpdateDaldeRio later copies rev, user and date onto documents whose rows have the
 * ERP pushed flag at 1, and the event-log methods record the same process.
 */
using MW_ERP_Integration.BOM;
using MW_ERP_Integration.ErpIntegrators;
using static SharedCode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MW_ERP_Integration
{
  /// <summary>
  /// All state lives in static fields, so each cached value below is built on first read and then
  /// shared by every caller in the process for its lifetime.
  /// </summary>
  public class ApplicationShared
  {
    /// <summary>
    /// Undefined means detection has not run yet. On first read the ErpIntegrationType getter
    /// replaces it with NotFound or a detected type, so the installed-application lookups happen
    /// once per process.
    /// </summary>
    private static EnumIntegrations _erpIntegrationType = EnumIntegrations.Undefined;
    /// <summary>
    /// Stays null while no integration type is detected. In that case every read of ErpIntegration
    /// re-enters its creation branch, logs again and still returns null, so callers must handle a
    /// null integrator.
    /// </summary>
    private static ErpIntegrator _erpIntegration;
    private static AppLocalizer _myLocalizer;
    private static AllSettings _globalSettings;
    private static UserOptions _myOptions;
    /// <summary>
    /// This and the next field are nullable so that null can mean the database option has not been
    /// read yet; once true or false is stored, the option is not consulted again in this process.
    /// </summary>
    private static bool? _configsEnabled;
    private static bool? _workflowEnabled;
    /// <summary>
    /// Null until GenericExtensions first runs its query; nothing in this class resets it, so
    /// extensions added to the database afterwards are not seen by this process.
    /// </summary>
    private static List<string> _genericExtensions = null;
    /// <summary>
    /// Starts true so the first read of DateTimeFormats loads the file; other code can set it true
    /// again to make the next read re-parse the file, after which the getter clears it.
    /// </summary>
    internal static bool ReloadDateTimeFormats = true;
    private static List<string> _dateTimeFormats = null;
    /// <summary>
    /// These six fields cache SQL conditions for the synch-status filters; a null, empty or
    /// whitespace value counts as not built, and each getter fills only its own field on first use.
    /// </summary>
    private static string _synchedImThisRev = null;
    private static string _synchedImPreviousRev = null;
    private static string _synchedImNever = null;
    private static string _synchedBomThisRev = null;
    private static string _synchedBomPreviousRev = null;
    private static string _synchedBomNever = null;
    /// <summary>
    /// Caches the INSERT ... SELECT prefix for item master events; the text stops just before the
    /// process id, which AddItemMasterEventToEventLog appends on every call.
    /// </summary>
    private static string eventLogItemMasterCmd;

    internal static EnumIntegrations ErpIntegrationType
    {
      get
      {
        // Detection runs only while the value is still Undefined; after the first call the stored
        // result, NotFound included, is returned without looking again.
        if (ApplicationShared._erpIntegrationType == EnumIntegrations.Undefined)
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // NotFound is stored before the checks so every outcome other than exactly one installed
          // application keeps it, and that value also stops later reads from repeating detection.
          ApplicationShared._erpIntegrationType = EnumIntegrations.NotFound;
          bool cadLinkInstalled = General_Library.IsApplicationInstalled("CADLink");
          bool cadTalkInstalled = General_Library.IsApplicationInstalled("CADTalk");
          // Exactly one of the two applications must be installed. With both installed, or
          // neither, the type stays NotFound and ErpIntegration creates no integrator.
          if (cadLinkInstalled && !cadTalkInstalled)
          {
            ApplicationShared._erpIntegrationType = EnumIntegrations.CadLink;
          }
          else if (cadTalkInstalled && !cadLinkInstalled)
          {
            ApplicationShared._erpIntegrationType = EnumIntegrations.CadTalk;
          }
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), ApplicationShared._erpIntegrationType.ToString());
          return ApplicationShared._erpIntegrationType;
        }
        return ApplicationShared._erpIntegrationType;
      }
    }

    internal static ErpIntegrator ErpIntegration
    {
      get
      {
        // The integrator is created on the first read that finds the field null, based on the
        // detected type; once created, the same instance is returned to all callers.
        if (ApplicationShared._erpIntegration == null)
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // The switch has no default branch, so for NotFound the field stays null and this getter
          // returns null.
          switch (ApplicationShared.ErpIntegrationType)
          {
            case EnumIntegrations.CadLink:
              Log.WriteDebug("Setting Integrator to CadLink", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              ApplicationShared._erpIntegration = new CadLinkIntegration();
              break;
            case EnumIntegrations.CadTalk:
              Log.WriteDebug("Setting Integrator to CadTalk", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              ApplicationShared._erpIntegration = new CadTalkIntegration();
              break;
          }
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._erpIntegration;
        }
        return ApplicationShared._erpIntegration;
      }
    }

    internal static AppLocalizer MyLocalizer
    {
      get
      {
        if (ApplicationShared._myLocalizer == null)
        {
          // Created once and reused; the event-log methods further down call its TranslateThis to
          // localise the descriptions they write.
          ApplicationShared._myLocalizer = new AppLocalizer();
          return ApplicationShared._myLocalizer;
        }
        return ApplicationShared._myLocalizer;
      }
    }

    internal static AllSettings GlobalSettings
    {
      get
      {
        if (ApplicationShared._globalSettings == null)
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Built once on first read; every pass and check method reads IMSettings and BomOptions
          // from this single instance, so a changed setting is only seen through it.
          ApplicationShared._globalSettings = new AllSettings();
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._globalSettings;
        }
        return ApplicationShared._globalSettings;
      }
    }

    public static UserOptions MyOptions
    {
      get
      {
        if (ApplicationShared._myOptions == null)
        {
          // Created on first read; ApplicationChecksAtStartup reads its logging switches, so that
          // call creates the options object if nothing read it earlier.
          ApplicationShared._myOptions = new UserOptions();
          return ApplicationShared._myOptions;
        }
        return ApplicationShared._myOptions;
      }
    }

    internal static bool? ConfigsEnabled
    {
      get
      {
        if (!ApplicationShared._configsEnabled.HasValue)
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Defaults to false before the option is read, so an option that is missing or not
          // recognised by StringMeansTrue leaves configurations off.
          ApplicationShared._configsEnabled = false;
          string option = MyMwPdmApi.GetOption("SAVE_CONFIGURATIONS_AS_DISTINCT_RECORDS");
          if (General_Library.StringMeansTrue(option))
            ApplicationShared._configsEnabled = true;
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._configsEnabled;
        }
        return ApplicationShared._configsEnabled;
      }
    }

    internal static bool? WorkflowEnabled
    {
      get
      {
        if (!ApplicationShared._workflowEnabled.HasValue)
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Same pattern for workflow mode; the workflow checks compare this value with true, so
          // only an option that StringMeansTrue accepts turns them on.
          ApplicationShared._workflowEnabled = false;
          string option = MyMwPdmApi.GetOption("OK_WORKFLOW_MODE");
          if (General_Library.StringMeansTrue(option))
            ApplicationShared._workflowEnabled = true;
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._workflowEnabled;
        }
        return ApplicationShared._workflowEnabled;
      }
    }

    internal static List<string> GenericExtensions
    {
      get
      {
        if (ApplicationShared._genericExtensions == null)
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Takes the text after the last dot of each file name, dot included, for rows whose type
          // field is 'G'. For bracket.abc, LEN is 11 and the dot is 4th in the reversed name.
          // SUBSTRING therefore starts at 11 - 4 + 1 = 8 and takes 4 characters, giving .abc. The
          // last condition leaves out names without a dot.
          string cmdStr = "SELECT DISTINCT(SUBSTRING(" + Localizer.FileNameField + ", LEN(" + Localizer.FileNameField + ") - CHARINDEX('.', REVERSE(" + Localizer.FileNameField + ")) + 1, CHARINDEX('.', REVERSE(" + Localizer.FileNameField + ")))) AS EXT FROM " + Localizer.DocTable + " WHERE " + Localizer.TField + " = 'G' AND " + Localizer.FileNameField + " IS NOT NULL AND CHARINDEX('.', REVERSE(" + Localizer.FileNameField + ")) > 0";
          // When the DBW_EC table exists, documents whose unique id is listed in it are left out
          // of the extension list.
          if (DBConnection.TableExists("DBW_EC"))
            cmdStr = cmdStr + " AND " + Localizer.UidField + " NOT IN (SELECT DOCUMENT_UNIQUE_ID FROM DBW_EC)";
          string str = cmdStr + " ORDER BY EXT";
          // The query returns distinct extensions sorted by EXT, and this list is kept for the
          // rest of the process.
          ApplicationShared._genericExtensions = DBConnection.GetAllValues(str);
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._genericExtensions;
        }
        return ApplicationShared._genericExtensions;
      }
    }

    internal static List<string> DateTimeFormats
    {
      get
      {
        // Rebuilds when asked or when never built; otherwise the same list object is returned, so
        // callers that change it change the shared copy.
        if (ApplicationShared.ReloadDateTimeFormats || ApplicationShared._dateTimeFormats == null)
        {
          // A new list replaces the old one on each reload, so a caller still holding the previous
          // list keeps its old contents.
          ApplicationShared._dateTimeFormats = new List<string>();
          // The list always begins with an empty entry, ahead of the file formats and the
          // defaults.
          ApplicationShared._dateTimeFormats.Add("");
          string option = MyMwPdmApi.GetOption("PAR_DIR");
          // The file is looked for in a "MW ERP Integration" folder under the directory given by
          // the PAR_DIR option; when the file is missing only the defaults below are added.
          string dateFileName = Path.Combine(option, "MW ERP Integration", "DATE_TIME_FORMATS.PAR");
          if (File.Exists(dateFileName))
          {
            StreamReader streamReader = null;
            try
            {
              // The file is read as ASCII; if opening it throws, the error is logged, the reader
              // stays null and only the defaults are used.
              streamReader = new StreamReader(dateFileName, Encoding.ASCII);
            }
            catch (Exception ex)
            {
              Log.WriteError(ex, "Unable to read file: " + dateFileName, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              streamReader = null;
            }
            if (streamReader != null)
            {
              while (!streamReader.EndOfStream)
              {
                string line = streamReader.ReadLine();
                // Empty lines are skipped before any other processing.
                if (line.Length > 0)
                {
                  // Tabs become spaces and the line is trimmed, so a tab followed by MM/dd/yyyy
                  // and two spaces yields MM/dd/yyyy; a line of only tabs trims to empty and is
                  // dropped.
                  string withSpaces = line.Replace("\t", " ");
                  string format = withSpaces.Trim();
                  // A line starting with an apostrophe is skipped as a comment line, a format
                  // rejected by IsValidDateTimeFormat is dropped without a log entry, and
                  // duplicate lines are all kept.
                  if (format.Length > 0 && !format.StartsWith("'", StringComparison.OrdinalIgnoreCase) && General_Library.IsValidDateTimeFormat(format))
                    ApplicationShared._dateTimeFormats.Add(format);
                }
              }
              streamReader.Close();
            }
          }
          // A count of 1 means only the leading empty entry exists because the file was missing,
          // unreadable or held no valid format; two month-first defaults are then added.
          if (ApplicationShared._dateTimeFormats.Count == 1)
          {
            ApplicationShared._dateTimeFormats.Add("MM/dd/yyyy");
            ApplicationShared._dateTimeFormats.Add("MM/dd/yy");
          }
          // Cleared only after a full rebuild, so later reads return the cached list until
          // something sets ReloadDateTimeFormats again.
          ApplicationShared.ReloadDateTimeFormats = false;
        }
        return ApplicationShared._dateTimeFormats;
      }
    }

    internal static string SynchedImThisRev
    {
      get
      {
        // Each of these getters returns a bare SQL condition with no WHERE keyword, built from
        // Localizer and DBTablesAndFields names on first read and cached.
        if (string.IsNullOrEmpty(ApplicationShared._synchedImThisRev) || string.IsNullOrWhiteSpace(ApplicationShared._synchedImThisRev))
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // "Synched this revision" has two forms. Either the item-master rev stored on the
          // document equals its current rev, or the document is still in the new state and the
          // stored value is the new-state text itself. UpdateDaldeRioItemMaster writes that text
          // for new documents because they have no rev yet.
          ApplicationShared._synchedImThisRev = DBTablesAndFields.FieldDocumentItemMasterRev + " IS NOT NULL AND ((" + DBTablesAndFields.FieldDocumentItemMasterRev + " = " + Localizer.RevField + ") OR (" + Localizer.StateField + " = '" + Localizer.NewState + "' AND " + DBTablesAndFields.FieldDocumentItemMasterRev + " = '" + Localizer.NewState + "'))";
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._synchedImThisRev;
        }
        return ApplicationShared._synchedImThisRev;
      }
    }

    internal static string SynchedImPreviousRev
    {
      get
      {
        if (string.IsNullOrEmpty(ApplicationShared._synchedImPreviousRev) || string.IsNullOrWhiteSpace(ApplicationShared._synchedImPreviousRev))
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Previous revision means the stored item master rev is the literal PREVIOUS_REV, or
          // both revs are set and differ, e.g. stored B with current C. The condition has a
          // top-level OR without outer parentheses, so a caller combining it with AND must wrap it
          // in parentheses to keep the intended precedence.
          ApplicationShared._synchedImPreviousRev = DBTablesAndFields.FieldDocumentItemMasterRev + " = 'PREVIOUS_REV' OR (" + DBTablesAndFields.FieldDocumentItemMasterRev + " IS NOT NULL AND " + Localizer.RevField + " IS NOT NULL AND " + DBTablesAndFields.FieldDocumentItemMasterRev + " <> " + Localizer.RevField + ")";
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._synchedImPreviousRev;
        }
        return ApplicationShared._synchedImPreviousRev;
      }
    }

    internal static string SynchedImNever
    {
      get
      {
        if (string.IsNullOrEmpty(ApplicationShared._synchedImNever) || string.IsNullOrWhiteSpace(ApplicationShared._synchedImNever))
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Never synched is only a null stored item master rev, whatever the document state.
          ApplicationShared._synchedImNever = DBTablesAndFields.FieldDocumentItemMasterRev + " IS NULL";
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._synchedImNever;
        }
        return ApplicationShared._synchedImNever;
      }
    }

    internal static string SynchedBomThisRev
    {
      get
      {
        if (string.IsNullOrEmpty(ApplicationShared._synchedBomThisRev) || string.IsNullOrWhiteSpace(ApplicationShared._synchedBomThisRev))
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Same rule as SynchedImThisRev, applied to the stored BOM rev and limited to rows whose
          // type field is 'A'.
          ApplicationShared._synchedBomThisRev = Localizer.TField + " = 'A' AND " + DBTablesAndFields.FieldDocumentBomRev + " IS NOT NULL AND ((" + DBTablesAndFields.FieldDocumentBomRev + " = " + Localizer.RevField + ") OR (" + Localizer.StateField + " = '" + Localizer.NewState + "' AND " + DBTablesAndFields.FieldDocumentBomRev + " = '" + Localizer.NewState + "'))";
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._synchedBomThisRev;
        }
        return ApplicationShared._synchedBomThisRev;
      }
    }

    internal static string SynchedBomPreviousRev
    {
      get
      {
        if (string.IsNullOrEmpty(ApplicationShared._synchedBomPreviousRev) || string.IsNullOrWhiteSpace(ApplicationShared._synchedBomPreviousRev))
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Needs both revs set and different. A new document that stores the new-state text and
          // has no rev fails the IS NOT NULL test on the rev, so it does not count as a
          // previous-revision BOM.
          ApplicationShared._synchedBomPreviousRev = Localizer.TField + " = 'A' AND " + DBTablesAndFields.FieldDocumentBomRev + " IS NOT NULL AND " + Localizer.RevField + " IS NOT NULL AND " + DBTablesAndFields.FieldDocumentBomRev + " <> " + Localizer.RevField;
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._synchedBomPreviousRev;
        }
        return ApplicationShared._synchedBomPreviousRev;
      }
    }

    internal static string SynchedBomNever
    {
      get
      {
        if (string.IsNullOrEmpty(ApplicationShared._synchedBomNever) || string.IsNullOrWhiteSpace(ApplicationShared._synchedBomNever))
        {
          Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          // Limited to type 'A' rows, so documents of other types are left out of the
          // never-synched BOM set even when their stored BOM rev is null.
          ApplicationShared._synchedBomNever = Localizer.TField + " = 'A' AND " + DBTablesAndFields.FieldDocumentBomRev + " IS NULL";
          Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          return ApplicationShared._synchedBomNever;
        }
        return ApplicationShared._synchedBomNever;
      }
    }

    internal static void ItemMasterInfoAlreadyInErp(string UidList)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), UidList);
      // Opens the window modally with the comma-separated uid list and returns only after the user
      // closes it.
      new ItemMasterAlreadyInErpWindow(UidList).ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), UidList);
    }

    public static void ShowAdminTool()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      // Each admin-tool method here opens its window with ShowDialog, so control returns to the
      // caller only after the user closes that window.
      new AdminTool_All().ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
    }

    internal static void ShowAdminToolItemMaster()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      new AdminTool_ItemMasterExport().ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
    }

    internal static void ShowAdminToolBom()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      new AdminTool_BOM().ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
    }

    internal static void ShowAdminToolVisualCues()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      new AdminTool_VisualCues().ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
    }

    internal static void ShowAdminToolDBWarm()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      new AdminTool_DBWarm().ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
    }

    internal static void MatchButtonWidth(List<Button> lstButtons)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      // ActualWidth is set only once WPF has laid the buttons out, so calling this before layout
      // reads 0 for each and sets every Width to 0.
      double maxWidth = 0.0;
      foreach (Button button in lstButtons)
      {
        double actualWidth = button.ActualWidth;
        Log.WriteDebug("Button Name: " + button.Name + "  Button Width: " + actualWidth.ToString(), "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        if (actualWidth > maxWidth)
          maxWidth = actualWidth;
      }
      Log.WriteDebug("Max Width: " + maxWidth.ToString(), "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      // Width is set as a fixed value, so widths 75, 90 and 60 all become 90; a later change of
      // content, such as translated text, does not resize the buttons unless this runs again.
      foreach (Button button in lstButtons)
        button.Width = maxWidth;
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
    }

    public static void PassItemMasterInfo(string UidsToPass)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), UidsToPass);
      // Nothing is passed while the item master settings report NotConfigured; the user only sees
      // a message and no window opens.
      if (ApplicationShared.GlobalSettings.IMSettings.NotConfigured)
      {
        System.Windows.MessageBox.Show("The options have not yet been configured for this tool.  Please have the administrator launch the Admin Tool and configure the options.");
      }
      else
        new ItemMasterLinkWindow(UidsToPass).ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), UidsToPass);
    }

    public static void PassBomInfo(long docUid, string parFile)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);
      // Same gate for BOM pushes, read from BomOptions instead of IMSettings.
      if (ApplicationShared.GlobalSettings.BomOptions.NotConfigured)
      {
        System.Windows.MessageBox.Show("The options have not yet been configured for this tool.  Please have the administrator launch the Admin Tool and configure the options.");
      }
      else
        new PushBomInfoWindow(docUid, parFile).ShowDialog();
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);
    }

    internal static string SelectBom()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      string str = "";
      // With exactly one allowed BOM template its short name is used without asking; with zero or
      // several, the selection window is shown and its BomSelected value returned.
      if (ApplicationShared.GlobalSettings.BomOptions.OkBoms.Count == 1)
      {
        BomTemplate okBom = ApplicationShared.GlobalSettings.BomOptions.OkBoms[0];
        str = okBom.ShortName;
      }
      else
      {
        SelectBomWindow selectBomWindow = new SelectBomWindow();
        selectBomWindow.ShowDialog();
        // CheckMostRecentBOM treats an empty or whitespace result from this method as nothing
        // chosen and stops.
        str = selectBomWindow.BomSelected;
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), str);
      return str;
    }

    public static void CheckMostRecentBOM(long DocUid)
    {
      // Applies the same NotConfigured gate as PassBomInfo before asking for a BOM, but writes no
      // trace entries of its own.
      if (ApplicationShared.GlobalSettings.BomOptions.NotConfigured)
      {
        System.Windows.MessageBox.Show("The options have not yet been configured for this tool.  Please have the administrator launch the Admin Tool and configure the options.");
      }
      else
      {
        string bomName = ApplicationShared.SelectBom();
        // Stops without a message when SelectBom returned no name.
        if (string.IsNullOrEmpty(bomName) || string.IsNullOrWhiteSpace(bomName))
          return;
        // The checker receives a file name built from the short name, e.g. a short name of Std
        // gives DBWBOM_Std.TXT.
        string parFileName = "DBWBOM_" + bomName + ".TXT";
        new BomChecker(DocUid, parFileName).ShowDialog();
      }
    }

    public static bool DBProcedureExists(string pName)
    {
      // A null name becomes empty and single quotes are doubled before the name enters the SQL
      // text. Only stored procedures (type 'P') in the dbo schema are found, and the query answers
      // with the text 1 or 0.
      if (DBConnection.GetValue("IF EXISTS (SELECT * FROM sys.objects WHERE type = 'P' AND OBJECT_ID = OBJECT_ID('dbo." + (pName ?? "").Replace("'", "''") + "')) BEGIN SELECT 1 END ELSE BEGIN SELECT 0 END") == "1")
        return true;
      return false;
    }

    private static bool LinkedGroupInList(long docUid, string ListOfUids)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + ListOfUids);
      bool flag = false;
      // An empty list returns false without reading the linked group.
      if (ListOfUids != "")
      {
        // Each comma-separated entry is converted with Convert.ToInt64 inside the inner loop, so
        // every entry must be a whole number or the conversion throws.
        string[] strArray = ListOfUids.Split(',');
        // Both loops stop as soon as any uid in the document's linked group equals any entry, e.g.
        // list 10,20 with linked group 5 and 20 returns true on 20.
        foreach (long linkedUid in MyMwPdmApi.GetLinkedGroup(docUid, false))
        {
          foreach (string str in strArray)
          {
            if (Convert.ToInt64(str) == linkedUid)
            {
              flag = true;
              break;
            }
          }
          if (flag)
            break;
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + ListOfUids + "|" + flag.ToString());
      return flag;
    }

    internal static bool IsOkToPassBomInfo(long docUid, ref string errMsg)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      // errMsg is cleared first and the checks then run in a fixed order, each only while all
      // earlier ones passed, so errMsg ends up holding the message of the first failing check.
      bool flag = true;
      errMsg = "";
      // The assembly must already count as in the ERP, by a stored item master rev or by matching
      // the components filter, before any BOM condition is examined.
      if (flag && !ApplicationShared.IsUidInErp(docUid))
      {
        flag = false;
        errMsg = "Item Master information for this assembly must be pushed to the ERP first.";
      }
      if (flag)
      {
        flag = ApplicationShared.BomStateOk(docUid);
        if (!flag)
        {
          // The state is read again only to build the message; BomStateOk has already made the
          // decision.
          string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
          errMsg = Localizer.StateField + " value (" + documentValue + ") is not allowed.";
        }
      }
      if (flag)
      {
        // Fails only when workflow mode is on and the BOM options require workflow for checked-in
        // documents; see BomWorkflowOK.
        flag = ApplicationShared.BomWorkflowOK(docUid);
        if (!flag)
          errMsg = "The document must be in Workflow to allow passing the BOM information.";
      }
      if (flag)
      {
        flag = ApplicationShared.BomMakeBuyOk(docUid);
        if (!flag)
        {
          string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.MakeBuyField);
          errMsg = Localizer.MakeBuyField + " value (" + documentValue + ") is not allowed.";
        }
      }
      if (flag)
      {
        // Revision and configuration revision follow make/buy; the config rev check passes
        // whenever RevScheme does not report configuration revisions as enabled.
        flag = ApplicationShared.BomRevisionOk(docUid);
        if (!flag)
        {
          string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
          errMsg = Localizer.RevField + " value (" + documentValue + ") is not allowed.";
        }
      }
      if (flag)
      {
        flag = ApplicationShared.BomConfigRevisionOk(docUid);
        if (!flag)
        {
          string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
          errMsg = Localizer.ConfigRevField + " value (" + documentValue + ") is not allowed.";
        }
      }
      if (flag)
      {
        // The administrator's SQL filter runs before the re-export checks, so a document outside
        // the filter is reported as such even if it was already exported.
        flag = ApplicationShared.BomSqlFilterOk(docUid);
        if (!flag)
          errMsg = "The assembly does not match the required SQL filter configured by the administrator.";
      }
      if (flag)
      {
        // The two re-export checks run last, comparing the stored BOM rev and BOM config rev with
        // the document's current values.
        flag = ApplicationShared.BomReExportRevOk(docUid);
        if (!flag)
          errMsg = "This " + Localizer.RevField + " has already been exported.";
      }
      if (flag)
      {
        flag = ApplicationShared.BomReExportConfigRevOk(docUid);
        if (!flag)
          errMsg = "This " + Localizer.ConfigRevField + " has already been exported.";
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    public static void Initialize()
    {
      SharedCode.Initialize("MWERPIntegration");
    }

    internal static bool IsOkToPassItemMasterInfo(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      // Runs the item master checks in a fixed order and stops at the first failure. Unlike
      // IsOkToPassBomInfo it returns no message and has no in-ERP check, but it adds the
      // generic-extension check. iType picks which condition set every check reads.
      bool flag = true;
      if (flag)
        flag = ApplicationShared.ItemMasterStateOk(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterWorkflowOK(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterMakeBuyOk(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterGenericOK(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterRevisionOk(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterConfigRevisionOk(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterSqlFilterOk(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterReExportRevOk(docUid, iType);
      if (flag)
        flag = ApplicationShared.ItemMasterReExportConfigRevOk(docUid, iType);
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static string GetInsertStringItemMaster(long docUid, long processId)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      string insertCmd = "";
      // The part number comes from the document's id field; a linked parent drawing, when there is
      // one, supplies values for drawing-first fields and its own uid column.
      string partNumber = DBConnection.GetDocumentValue(docUid, Localizer.IdField);
      long linkedParentDrawing = DBConnection.GetLinkedParentDrawing(docUid);
      string modelRev = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
      string drawingRev = "";
      // A value of 0 or less counts as no linked drawing; drawingRev then stays empty, which also
      // blocks revision-table lookups on the drawing.
      if (linkedParentDrawing > 0L)
        drawingRev = DBConnection.GetDocumentValue(linkedParentDrawing, Localizer.RevField);
      // Fixed columns come first: process id, part number, model uid and the two pushed flags,
      // which start at 0 in every row this method builds.
      StringBuilder fieldList = new StringBuilder(DBTablesAndFields.FieldItemMasterProcessId + ", " + DBTablesAndFields.FieldItemMasterPartNumber + ", " + DBTablesAndFields.FieldItemMasterModelUid + ", " + DBTablesAndFields.FieldItemMasterPushsedToErp + ", " + DBTablesAndFields.FieldItemMasterPushsedToMW);
      // The part number is the only quoted fixed value, with single quotes doubled, e.g. AB'1
      // becomes 'AB''1'; process id and uid go in as plain numbers.
      StringBuilder valueList = new StringBuilder(string.Format("{0}, '{1}', {2}, 0, 0", processId, partNumber.Replace("'", "''"), docUid.ToString()));
      if (linkedParentDrawing > 0L)
      {
        // The drawing uid column and its value are appended together, only when a drawing is
        // linked, so column and value positions stay aligned.
        fieldList.Append(", " + DBTablesAndFields.FieldItemMasterDrawingUid);
        valueList.Append(", " + linkedParentDrawing.ToString());
      }
      foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
      {
        // Configured fields are handled in settings order, and each adds at most one column and
        // one value.
        string convertedFieldName = field.GetConvertedFieldName();
        string fieldValue = "";
        // For fields whose primary document is the drawing or parent, the value is taken from the
        // linked drawing first when one exists. An empty drawing value falls through to the
        // model's own value below.
        if (field.PrimaryDoc == PrimaryDocumentType.Drawing_or_Parent && linkedParentDrawing > 0L)
        {
          // Table names are compared case-insensitively; a field from any table other than the
          // document or revision table gets no value and is left out of the insert.
          if (field.Table.ToUpper() == Localizer.DocTable.ToUpper())
          {
            fieldValue = DBConnection.GetDocumentValue(linkedParentDrawing, field.Field);
          }
          else
          {
            // Revision-table values need the drawing's current rev; without it the lookup is
            // skipped and the model's value is tried below.
            if (field.Table.ToUpper() == Localizer.RevTable.ToUpper() && drawingRev != "")
              fieldValue = DBConnection.GetRevisionValue(linkedParentDrawing, drawingRev, field.Field);
          }
        }
        // Reached when there is no drawing, the field is model-primary, or the drawing gave an
        // empty value.
        if (!(fieldValue != ""))
        {
          if (field.Table.ToUpper() == Localizer.DocTable.ToUpper())
          {
            fieldValue = DBConnection.GetDocumentValue(docUid, field.Field);
          }
          else
          {
            // Likewise for the model: a revision-table value is read only when the model has a
            // rev.
            if (field.Table.ToUpper() == Localizer.RevTable.ToUpper() && modelRev != "")
              fieldValue = DBConnection.GetRevisionValue(docUid, modelRev, field.Field);
          }
        }
        // An empty value, whether not found or blank in the database, leaves the column out of the
        // insert.
        if (fieldValue != "")
        {
          // CaseType is compared exactly with Upper and Lower; any other value keeps the text as
          // read.
          if (field.CaseType == "Upper")
          {
            fieldValue = fieldValue.ToUpper();
          }
          else
          {
            if (field.CaseType == "Lower")
              fieldValue = fieldValue.ToLower();
          }
          // Truncation applies only when enabled with a positive length, e.g. MaxLength 5 turns
          // ABCDEFG into ABCDE. It runs before date formatting, so a date is parsed from the
          // already shortened text.
          if (field.MaxLenEnabled && field.MaxLength > 0 && fieldValue.Length > field.MaxLength)
            fieldValue = fieldValue.Substring(0, field.MaxLength);
          // Formatting happens only when a date format is configured. A value that does not parse
          // as a date, or a format that throws, leaves the value as read and writes an error to
          // the log.
          if (!string.IsNullOrEmpty(field.DateTimeFormat) && !string.IsNullOrWhiteSpace(field.DateTimeFormat))
          {
            DateTime result;
            // TryParse uses the current culture, so the same stored text can parse differently on
            // machines with different regional settings.
            if (DateTime.TryParse(fieldValue, out result))
            {
              string formatted = "";
              try
              {
                // DateTime.ToString throws FormatException for an invalid format string; it is
                // caught here, and the empty result keeps the unformatted value.
                formatted = result.ToString(field.DateTimeFormat);
              }
              catch (Exception ex)
              {
                formatted = "";
                Log.WriteError(ex, "Invalid date time format " + field.DateTimeFormat, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              }
              if (formatted != "")
                fieldValue = formatted;
            }
            else
              Log.WriteError("Unable to convert value to datetime object " + fieldValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
          fieldList.Append(", " + convertedFieldName);
          // Every configured value is quoted with single quotes doubled, so it is inserted as text
          // whatever the column type.
          valueList.Append(", '" + fieldValue.Replace("'", "''") + "'");
        }
      }
      // fieldList always starts with the fixed columns, so this test always passes and every call
      // returns an INSERT statement.
      if (fieldList.ToString() != "")
        insertCmd = "INSERT INTO " + DBTablesAndFields.TableItemMaster + " (" + fieldList.ToString() + ") VALUES (" + valueList.ToString() + ")";
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + insertCmd);
      return insertCmd;
    }

    internal static long GetNextProcessIdItemMaster()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      long processId = 0L;
      // One batch reads the counter and then increments it, so the caller gets the value from
      // before the increment: a stored 7 returns 7 and leaves 8.
      string cmdStr = "SELECT " + DBTablesAndFields.FieldItemMasterCounter + " FROM " + DBTablesAndFields.TableCounter + " UPDATE " + DBTablesAndFields.TableCounter + " SET " + DBTablesAndFields.FieldItemMasterCounter + " = " + DBTablesAndFields.FieldItemMasterCounter + " + 1";
      string value = DBConnection.GetValue(cmdStr);
      // An empty result means the counter table has no row or the column is null; process id 1 is
      // then returned and the counter is moved to 2.
      if (value != "")
      {
        processId = Convert.ToInt64(value);
      }
      else
      {
        processId = 1L;
        cmdStr = "SELECT COUNT(*) FROM " + DBTablesAndFields.TableCounter;
        value = DBConnection.GetValue(cmdStr);
        // With an existing row only the item master counter is set to 2. With no row, one is
        // inserted with both counters at 2, so the first BOM process id after that is 2.
        if (value != "0")
        {
          cmdStr = "UPDATE " + DBTablesAndFields.TableCounter + " SET " + DBTablesAndFields.FieldItemMasterCounter + " = 2";
        }
        else
        {
          cmdStr = "INSERT INTO " + DBTablesAndFields.TableCounter + " (" + DBTablesAndFields.FieldItemMasterCounter + ", " + DBTablesAndFields.FieldBomCounter + ") VALUES (2,2)";
        }
        DBConnection.ExecuteCommand(cmdStr);
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      return processId;
    }

    internal static long GetNextProcessIdBom()
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      long processId = 0L;
      // Mirrors GetNextProcessIdItemMaster for the BOM counter in the same counter row, e.g. a
      // stored 12 returns 12 and leaves 13.
      string cmdStr = "SELECT " + DBTablesAndFields.FieldBomCounter + " FROM " + DBTablesAndFields.TableCounter + " UPDATE " + DBTablesAndFields.TableCounter + " SET " + DBTablesAndFields.FieldBomCounter + " = " + DBTablesAndFields.FieldBomCounter + " + 1";
      string value = DBConnection.GetValue(cmdStr);
      if (value != "")
      {
        processId = Convert.ToInt64(value);
      }
      else
      {
        processId = 1L;
        cmdStr = "SELECT COUNT(*) FROM " + DBTablesAndFields.TableCounter;
        value = DBConnection.GetValue(cmdStr);
        // With an existing row only the BOM counter is set to 2; with none, the inserted row
        // starts the item master counter at 2 as well.
        if (value != "0")
        {
          cmdStr = "UPDATE " + DBTablesAndFields.TableCounter + " SET " + DBTablesAndFields.FieldBomCounter + " = 2";
        }
        else
        {
          cmdStr = "INSERT INTO " + DBTablesAndFields.TableCounter + " (" + DBTablesAndFields.FieldItemMasterCounter + ", " + DBTablesAndFields.FieldBomCounter + ") VALUES (2,2)";
        }
        DBConnection.ExecuteCommand(cmdStr);
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      return processId;
    }

    internal static string ConvertListInt64ToString(List<long> MyList)
    {
      StringBuilder stringBuilder = new StringBuilder("");
      foreach (long num in MyList)
      {
        // The builder is empty only before the first number, so commas fall between numbers: 3, 14
        // and 15 give 3,14,15, and an empty list gives an empty string.
        if (stringBuilder.ToString() == "")
        {
          stringBuilder.Append(num.ToString());
        }
        else
        {
          stringBuilder.Append("," + num.ToString());
        }
      }
      return stringBuilder.ToString();
    }

    public static void ShowUserOptions()
    {
      new UserOptionsControl().ShowDialog();
    }

    internal static bool BomStateOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // When every state is allowed, the check is skipped and the document passes.
      if (!ApplicationShared.GlobalSettings.BomOptions.AllStatesAllowed())
      {
        StringBuilder stringBuilder = new StringBuilder("");
        // The new state enters the plain allowed list only when it has no extra condition; with an
        // AllowNewOnlyWhen filter it is handled by the filter path further down.
        if (ApplicationShared.GlobalSettings.BomOptions.AllowNewDocs && ApplicationShared.GlobalSettings.BomOptions.AllowNewOnlyWhen == "")
        {
          // Each allowed state is quoted with single quotes doubled, and the builder is empty only
          // for the first entry, so commas separate the entries.
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.NewState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.NewState.Replace("'", "''") + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowCheckedInDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.CheckedInState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.CheckedInState.Replace("'", "''") + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowBeingModifiedDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.CheckedOutString.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.CheckedOutString.Replace("'", "''") + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowReleasedDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.ReleasedState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.ReleasedState.Replace("'", "''") + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowObsoleteDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.ObsoleteState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.ObsoleteState.Replace("'", "''") + "'");
          }
        }
        // checkNewFilter marks documents outside the plain allowed list that may still pass as new
        // documents meeting AllowNewOnlyWhen.
        bool checkNewFilter = false;
        if (stringBuilder.ToString() == "")
        {
          // With no plain states allowed, only new documents passing the filter can succeed; with
          // no filter either, every document fails.
          if (ApplicationShared.GlobalSettings.BomOptions.AllowNewDocs && ApplicationShared.GlobalSettings.BomOptions.AllowNewOnlyWhen != "")
          {
            checkNewFilter = true;
          }
          else
          {
            flag = false;
            Log.WriteDebug("No states are allowed to be pushed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
        else
        {
          // Returns the uid only when the document has a state outside the allowed list; a
          // document whose state is null is not returned and so passes.
          string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.StateField + " IS NOT NULL AND " + Localizer.StateField + "  NOT IN (" + stringBuilder.ToString() + ")";
          if (DBConnection.GetValue(cmdStr) != "")
          {
            // A state outside the list can still pass if it is the new state and a new-state
            // filter is configured.
            if (ApplicationShared.GlobalSettings.BomOptions.AllowNewDocs && ApplicationShared.GlobalSettings.BomOptions.AllowNewOnlyWhen != "")
            {
              checkNewFilter = true;
            }
            else
            {
              string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
              flag = false;
              Log.WriteDebug(Localizer.StateField + " value (" + documentValue + ") not acceptable " + docUid.ToString(), "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
        }
        if (checkNewFilter)
        {
          string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
          // The comparison ignores case. Take only Released in the list, with new documents
          // allowed under a filter: a new document passes when DocsMatchFilter accepts it. An
          // obsolete document also reaches this point but fails.
          if (documentValue.ToUpper() == Localizer.NewState.ToUpper())
          {
            if (!DBConnection.DocsMatchFilter(docUid.ToString(), ApplicationShared.GlobalSettings.BomOptions.AllowNewOnlyWhen))
            {
              flag = false;
              Log.WriteDebug(Localizer.NewState + " documents are only allowed if " + ApplicationShared.GlobalSettings.BomOptions.AllowNewOnlyWhen, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
          else
          {
            flag = false;
            Log.WriteDebug(Localizer.StateField + " value (" + documentValue + ") not acceptable " + docUid.ToString(), "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterStateOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      // ConditionsMain is the default; each of the three manual-flag types switches to its own
      // condition set, and any other type keeps the main set.
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // Same algorithm as BomStateOk, applied to the condition set chosen above.
      if (!itemMasterConditions.AllStatesAllowed())
      {
        StringBuilder stringBuilder = new StringBuilder("");
        if (itemMasterConditions.AllowNewDocs && itemMasterConditions.AllowNewOnlyWhen == "")
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.NewState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.NewState.Replace("'", "''") + "'");
          }
        }
        if (itemMasterConditions.AllowCheckedInDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.CheckedInState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.CheckedInState.Replace("'", "''") + "'");
          }
        }
        if (itemMasterConditions.AllowBeingModifiedDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.CheckedOutString.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.CheckedOutString.Replace("'", "''") + "'");
          }
        }
        if (itemMasterConditions.AllowReleasedDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.ReleasedState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.ReleasedState.Replace("'", "''") + "'");
          }
        }
        if (itemMasterConditions.AllowObsoleteDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.ObsoleteState.Replace("'", "''") + "'");
          }
          else
          {
            stringBuilder.Append(",'" + Localizer.ObsoleteState.Replace("'", "''") + "'");
          }
        }
        bool checkNewFilter = false;
        if (stringBuilder.ToString() == "")
        {
          if (itemMasterConditions.AllowNewDocs && itemMasterConditions.AllowNewOnlyWhen != "")
          {
            checkNewFilter = true;
          }
          else
          {
            flag = false;
            Log.WriteDebug("No states are allowed to be pushed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
        else
        {
          string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.StateField + " IS NOT NULL AND " + Localizer.StateField + "  NOT IN (" + stringBuilder.ToString() + ")";
          if (DBConnection.GetValue(cmdStr) != "")
          {
            if (itemMasterConditions.AllowNewDocs && itemMasterConditions.AllowNewOnlyWhen != "")
            {
              checkNewFilter = true;
            }
            else
            {
              string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
              flag = false;
              Log.WriteDebug(Localizer.StateField + " value not acceptable " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
        }
        if (checkNewFilter)
        {
          string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
          if (documentValue.ToUpper() == Localizer.NewState.ToUpper())
          {
            if (!DBConnection.DocsMatchFilter(docUid.ToString(), itemMasterConditions.AllowNewOnlyWhen))
            {
              flag = false;
              Log.WriteDebug(Localizer.NewState + " documents not allowed unless: " + itemMasterConditions.AllowNewOnlyWhen, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
          else
          {
            flag = false;
            Log.WriteDebug(Localizer.StateField + " value not acceptable " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString() + "|" + iType.ToString());
      return flag;
    }

    internal static bool ItemMasterGenericOK(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // The extension comes from the document's file name; a document without a file name or
      // without an extension passes.
      string fileName = DBConnection.GetDocumentValue(docUid, Localizer.FileNameField);
      string extension = "";
      if (fileName != "")
        extension = General_Library.GetFileExtension(fileName);
      if (extension != "")
      {
        // Fails on the first excluded generic that equals the extension, compared
        // case-insensitively.
        foreach (string excludedGeneric in itemMasterConditions.ExcludedGenerics)
        {
          if (extension.ToUpper() == excludedGeneric.ToUpper())
          {
            flag = false;
            break;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterWorkflowOK(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // Workflow is enforced only when workflow mode is on, checked-in documents are allowed and
      // the condition set requires workflow; otherwise the document passes.
      if (ApplicationShared.WorkflowEnabled == true && itemMasterConditions.AllowCheckedInDocs && itemMasterConditions.RequireWorkflow)
      {
        // With DBW_EC present, the document must be listed under an IR or ECN item whose workflow
        // row has a process state index of 0 or more.
        if (DBConnection.TableExists("DBW_EC"))
        {
          string cmdStr = "SELECT DOCUMENT_UNIQUE_ID FROM DBW_EC_DOCUMENTS WHERE DOCUMENT_UNIQUE_ID = " + docUid.ToString() + " AND EC_UNIQUE_ID IN (SELECT EC_UNIQUE_ID FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0 AND EC_UNIQUE_ID IN (SELECT EC_UNIQUE_ID FROM DBW_EC WHERE EC_TYPE IN ('IR', 'ECN')))";
          if (DBConnection.GetValue(cmdStr) == "")
            flag = false;
        }
        else
        {
          // Without DBW_EC, the document's own uid must have a workflow row with a process state
          // index of 0 or more.
          string cmdStr = "SELECT UNIQUE_ID FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0 AND UNIQUE_ID = " + docUid.ToString();
          if (DBConnection.GetValue(cmdStr) == "")
            flag = false;
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomWorkflowOK(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // Same rules as ItemMasterWorkflowOK, read from BomOptions.
      if (ApplicationShared.WorkflowEnabled == true && ApplicationShared.GlobalSettings.BomOptions.AllowCheckedInDocs && ApplicationShared.GlobalSettings.BomOptions.RequireWorkflow)
      {
        if (DBConnection.TableExists("DBW_EC"))
        {
          string cmdStr = "SELECT DOCUMENT_UNIQUE_ID FROM DBW_EC_DOCUMENTS WHERE DOCUMENT_UNIQUE_ID = " + docUid.ToString() + " AND EC_UNIQUE_ID IN (SELECT EC_UNIQUE_ID FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0 AND EC_UNIQUE_ID IN (SELECT EC_UNIQUE_ID FROM DBW_EC WHERE EC_TYPE IN ('IR', 'ECN')))";
          if (DBConnection.GetValue(cmdStr) == "")
            flag = false;
        }
        else
        {
          string cmdStr = "SELECT UNIQUE_ID FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0 AND UNIQUE_ID = " + docUid.ToString();
          if (DBConnection.GetValue(cmdStr) == "")
            flag = false;
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterMakeBuyOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // Skipped when every make/buy value is allowed; otherwise the allowed values are collected
      // into a quoted, comma-separated SQL list.
      if (!itemMasterConditions.AllMakeBuyAllowed())
      {
        StringBuilder stringBuilder = new StringBuilder("");
        if (itemMasterConditions.AllowMakeDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.MakeValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.MakeValue + "'");
          }
        }
        if (itemMasterConditions.AllowBuyDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BuyValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BuyValue + "'");
          }
        }
        if (itemMasterConditions.AllowBomDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BomValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BomValue + "'");
          }
        }
        if (itemMasterConditions.AllowNoBomDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.NoBomValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.NoBomValue + "'");
          }
        }
        if (itemMasterConditions.AllowBomGroupDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BomGroupValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BomGroupValue + "'");
          }
        }
        if (itemMasterConditions.AllowBomNoExpandDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BomNoExpandValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BomNoExpandValue + "'");
          }
        }
        // When no make/buy value is allowed, every document fails.
        if (stringBuilder.ToString() == "")
        {
          flag = false;
          Log.WriteDebug("No make_buy values are allowed to be pushed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        }
        else
        {
          // The uid is returned only when make/buy is set and not in the list, so a document with
          // a null make/buy value passes.
          string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.MakeBuyField + " IS NOT NULL AND " + Localizer.MakeBuyField + " NOT IN (" + stringBuilder.ToString() + ")";
          string foundUid = DBConnection.GetValue(cmdStr);
          if (foundUid != "")
          {
            flag = false;
            Log.WriteDebug(Localizer.MakeBuyField + " not acceptable: " + foundUid, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomMakeBuyOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // Same algorithm as ItemMasterMakeBuyOk, read from BomOptions.
      if (!ApplicationShared.GlobalSettings.BomOptions.AllMakeBuyAllowed())
      {
        StringBuilder stringBuilder = new StringBuilder("");
        if (ApplicationShared.GlobalSettings.BomOptions.AllowMakeDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.MakeValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.MakeValue + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowBuyDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BuyValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BuyValue + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowBomDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BomValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BomValue + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowNoBomDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.NoBomValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.NoBomValue + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowBomGroupDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BomGroupValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BomGroupValue + "'");
          }
        }
        if (ApplicationShared.GlobalSettings.BomOptions.AllowBomNoExpandDocs)
        {
          if (stringBuilder.ToString() == "")
          {
            stringBuilder.Append("'" + Localizer.BomNoExpandValue + "'");
          }
          else
          {
            stringBuilder.Append(", '" + Localizer.BomNoExpandValue + "'");
          }
        }
        if (stringBuilder.ToString() == "")
        {
          flag = false;
          Log.WriteDebug("No make_buy values are allowed to be pushed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        }
        else
        {
          string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.MakeBuyField + " IS NOT NULL AND " + Localizer.MakeBuyField + " NOT IN (" + stringBuilder.ToString() + ")";
          string foundUid = DBConnection.GetValue(cmdStr);
          if (foundUid != "")
          {
            flag = false;
            Log.WriteDebug(Localizer.MakeBuyField + " not acceptable: " + foundUid, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterRevisionOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // Skipped when all revs are allowed; otherwise either the specific-rev list or the advanced
      // rev scheme classes decide.
      if (!itemMasterConditions.AllRevsAllowed())
      {
        if (itemMasterConditions.AllowSpecificRevs)
        {
          // With specific revs selected but the list empty, every document fails.
          if (itemMasterConditions.SpecificRevsAllowed != "")
          {
            // Single quotes are doubled and each comma becomes ', ', so A,B gives ('A', 'B').
            // Entries are compared as written, so A, B gives 'A' and ' B'. A document with a null
            // rev passes.
            string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.RevField + " IS NOT NULL AND " + Localizer.RevField + " NOT IN ('" + itemMasterConditions.SpecificRevsAllowed.Replace("'", "''").Replace(",", "', '") + "')";
            if (DBConnection.GetValue(cmdStr) != "")
            {
              flag = false;
              string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
              Log.WriteDebug(Localizer.RevField + " not acceptable " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
          else
          {
            flag = false;
            Log.WriteDebug("No revisions configured as allowed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
        else
        {
          // Without specific revs, the rev classes apply only when the advanced scheme is enabled;
          // if it is not, or the rev is empty, the document passes.
          if (RevScheme.AdvRevSchemeEnabled == true)
          {
            string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
            if (documentValue != "")
            {
              bool isPreRelease = RevScheme.IsPreRelease(documentValue);
              bool isMajorRelease = RevScheme.IsMajorRelease(documentValue);
              bool isMinorRelease = RevScheme.IsMinorRelease(documentValue);
              // A rev in none of the three classes fails as unrecognised. Each class is tested in
              // turn, so a rev belonging to several classes must be allowed in every one of them.
              if (isPreRelease | isMajorRelease | isMinorRelease)
              {
                if (isPreRelease && !itemMasterConditions.AllowPreReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("PreRelease revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMajorRelease && !itemMasterConditions.AllowMajorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Major Release revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMinorRelease && !itemMasterConditions.AllowMinorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Minor Release revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
              }
              else
              {
                flag = false;
                Log.WriteDebug("Unrecognized revision: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              }
            }
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomRevisionOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // Same algorithm as ItemMasterRevisionOk, read from BomOptions.
      if (!ApplicationShared.GlobalSettings.BomOptions.AllRevsAllowed())
      {
        if (ApplicationShared.GlobalSettings.BomOptions.AllowSpecificRevs)
        {
          if (ApplicationShared.GlobalSettings.BomOptions.SpecificRevsAllowed != "")
          {
            string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.RevField + " IS NOT NULL AND " + Localizer.RevField + " NOT IN ('" + ApplicationShared.GlobalSettings.BomOptions.SpecificRevsAllowed.Replace("'", "''").Replace(",", "', '") + "')";
            if (DBConnection.GetValue(cmdStr) != "")
            {
              flag = false;
              string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
              Log.WriteDebug(Localizer.RevField + " not acceptable " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
          else
          {
            flag = false;
            Log.WriteDebug("No revisions configured as allowed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
        else
        {
          if (RevScheme.AdvRevSchemeEnabled == true)
          {
            string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
            if (documentValue != "")
            {
              bool isPreRelease = RevScheme.IsPreRelease(documentValue);
              bool isMajorRelease = RevScheme.IsMajorRelease(documentValue);
              bool isMinorRelease = RevScheme.IsMinorRelease(documentValue);
              if (isPreRelease | isMajorRelease | isMinorRelease)
              {
                if (isPreRelease && !ApplicationShared.GlobalSettings.BomOptions.AllowPreReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("PreRelease revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMajorRelease && !ApplicationShared.GlobalSettings.BomOptions.AllowMajorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Major Release revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMinorRelease && !ApplicationShared.GlobalSettings.BomOptions.AllowMinorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Minor Release revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
              }
              else
              {
                flag = false;
                Log.WriteDebug("Unrecognized revision: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              }
            }
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterConfigRevisionOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // Config revs are checked only when RevScheme reports them enabled and the set does not
      // allow all of them; the rest follows ItemMasterRevisionOk using the config rev field.
      if (RevScheme.ConfigRevsEnabled == true && !itemMasterConditions.AllConfigRevsAllowed())
      {
        if (itemMasterConditions.AllowConfigSpecificReleaseRevs)
        {
          if (itemMasterConditions.SpecificConfigRevsAllowed != "")
          {
            string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.ConfigRevField + " IS NOT NULL AND " + Localizer.ConfigRevField + " NOT IN ('" + itemMasterConditions.SpecificConfigRevsAllowed.Replace("'", "''").Replace(",", "', '") + "')";
            if (DBConnection.GetValue(cmdStr) != "")
            {
              flag = false;
              string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
              Log.WriteDebug(Localizer.ConfigRevField + " not acceptable " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
          else
          {
            flag = false;
            Log.WriteDebug("No configuration revisions configured as allowed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
        else
        {
          if (RevScheme.AdvRevSchemeEnabled == true)
          {
            string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
            if (documentValue != "")
            {
              bool isPreRelease = RevScheme.IsPreRelease(documentValue);
              bool isMajorRelease = RevScheme.IsMajorRelease(documentValue);
              bool isMinorRelease = RevScheme.IsMinorRelease(documentValue);
              if (isPreRelease | isMajorRelease | isMinorRelease)
              {
                if (isPreRelease && !itemMasterConditions.AllowConfigPreReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("PreRelease config revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMajorRelease && !itemMasterConditions.AllowConfigMajorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Major Release config revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMinorRelease && !itemMasterConditions.AllowConfigMinorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Minor Release config revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
              }
              else
              {
                flag = false;
                Log.WriteDebug("Unrecognized configuration revision: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              }
            }
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomConfigRevisionOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // BOM version of ItemMasterConfigRevisionOk, read from BomOptions.
      if (RevScheme.ConfigRevsEnabled == true && !ApplicationShared.GlobalSettings.BomOptions.AllConfigRevsAllowed())
      {
        if (ApplicationShared.GlobalSettings.BomOptions.AllowConfigSpecificReleaseRevs)
        {
          if (ApplicationShared.GlobalSettings.BomOptions.SpecificConfigRevsAllowed != "")
          {
            string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + docUid.ToString() + ") AND " + Localizer.ConfigRevField + " IS NOT NULL AND " + Localizer.ConfigRevField + " NOT IN ('" + ApplicationShared.GlobalSettings.BomOptions.SpecificConfigRevsAllowed.Replace("'", "''").Replace(",", "', '") + "')";
            if (DBConnection.GetValue(cmdStr) != "")
            {
              flag = false;
              string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
              Log.WriteDebug(Localizer.ConfigRevField + " not acceptable " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
            }
          }
          else
          {
            flag = false;
            Log.WriteDebug("No configuration revisions configured as allowed", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
          }
        }
        else
        {
          if (RevScheme.AdvRevSchemeEnabled == true)
          {
            string documentValue = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
            if (documentValue != "")
            {
              bool isPreRelease = RevScheme.IsPreRelease(documentValue);
              bool isMajorRelease = RevScheme.IsMajorRelease(documentValue);
              bool isMinorRelease = RevScheme.IsMinorRelease(documentValue);
              if (isPreRelease | isMajorRelease | isMinorRelease)
              {
                if (isPreRelease && !ApplicationShared.GlobalSettings.BomOptions.AllowConfigPreReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("PreRelease config revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMajorRelease && !ApplicationShared.GlobalSettings.BomOptions.AllowConfigMajorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Major Release config revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
                else if (isMinorRelease && !ApplicationShared.GlobalSettings.BomOptions.AllowConfigMinorReleaseRevs)
                {
                  flag = false;
                  Log.WriteDebug("Minor Release config revs not allowed: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
                }
              }
              else
              {
                flag = false;
                Log.WriteDebug("Unrecognized configuration revision: " + docUid.ToString() + ": " + documentValue, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
              }
            }
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterReExportRevOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // When re-exporting the same rev is allowed the document passes; otherwise the stored item
      // master rev is compared with the current one.
      if (!itemMasterConditions.ReExportSameRevOk)
      {
        string exportedRev = DBConnection.GetDocumentValue(docUid, DBTablesAndFields.FieldDocumentItemMasterRev);
        // An empty stored rev means nothing was recorded for this document yet, so it passes.
        if (exportedRev != "")
        {
          string currentRev = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
          // A document without a rev can only be matched through the new-state text that
          // UpdateDaldeRioItemMaster stores for new documents.
          if (currentRev != "")
          {
            // Compared ignoring case, so a stored b with current rev B blocks the export.
            if (currentRev.ToUpper() == exportedRev.ToUpper())
              flag = false;
          }
          else
          {
            string state = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
            if (state.ToUpper() == Localizer.NewState.ToUpper() && exportedRev.ToUpper() == Localizer.NewState.ToUpper())
              flag = false;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomReExportRevOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // BOM version using the stored BOM rev, with the same empty-value and new-state rules as
      // ItemMasterReExportRevOk.
      if (!ApplicationShared.GlobalSettings.BomOptions.ReExportSameRevOk)
      {
        string exportedRev = DBConnection.GetDocumentValue(docUid, DBTablesAndFields.FieldDocumentBomRev);
        if (exportedRev != "")
        {
          string currentRev = DBConnection.GetDocumentValue(docUid, Localizer.RevField);
          if (currentRev != "")
          {
            if (currentRev.ToUpper() == exportedRev.ToUpper())
              flag = false;
          }
          else
          {
            string state = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
            if (state.ToUpper() == Localizer.NewState.ToUpper() && exportedRev.ToUpper() == Localizer.NewState.ToUpper())
              flag = false;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterReExportConfigRevOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      bool checkConfigRev;
      // The config rev is compared only when re-exporting the same config rev is not allowed and
      // config revs are enabled.
      if (!itemMasterConditions.ReExportSameConfigRevOk)
      {
        checkConfigRev = RevScheme.ConfigRevsEnabled == true;
      }
      else
        checkConfigRev = false;
      if (checkConfigRev)
      {
        // An empty stored config rev passes. Otherwise equal values, ignoring case, block the
        // export, and a missing current config rev falls back to the new-state text test.
        string exportedConfigRev = DBConnection.GetDocumentValue(docUid, DBTablesAndFields.FieldDocumentItemMasterConfigRev);
        if (exportedConfigRev != "")
        {
          string currentConfigRev = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
          if (currentConfigRev != "")
          {
            if (currentConfigRev.ToUpper() == exportedConfigRev.ToUpper())
              flag = false;
          }
          else
          {
            string state = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
            if (state.ToUpper() == Localizer.NewState.ToUpper() && exportedConfigRev.ToUpper() == Localizer.NewState.ToUpper())
              flag = false;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomReExportConfigRevOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      bool checkConfigRev;
      // BOM version of the config rev test, using the stored BOM config rev.
      if (!ApplicationShared.GlobalSettings.BomOptions.ReExportSameConfigRevOk)
      {
        checkConfigRev = RevScheme.ConfigRevsEnabled == true;
      }
      else
        checkConfigRev = false;
      if (checkConfigRev)
      {
        string exportedConfigRev = DBConnection.GetDocumentValue(docUid, DBTablesAndFields.FieldDocumentBomConfigRev);
        if (exportedConfigRev != "")
        {
          string currentConfigRev = DBConnection.GetDocumentValue(docUid, Localizer.ConfigRevField);
          if (currentConfigRev != "")
          {
            if (currentConfigRev.ToUpper() == exportedConfigRev.ToUpper())
              flag = false;
          }
          else
          {
            string state = DBConnection.GetDocumentValue(docUid, Localizer.StateField);
            if (state.ToUpper() == Localizer.NewState.ToUpper() && exportedConfigRev.ToUpper() == Localizer.NewState.ToUpper())
              flag = false;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool ItemMasterSqlFilterOk(long docUid, ItemMasterConditions.ItemMasterConditionsType iType)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + iType.ToString());
      bool flag = true;
      ItemMasterConditions itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
      switch (iType)
      {
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagSynched;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagOutOfDate;
          break;
        case ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched:
          itemMasterConditions = ApplicationShared.GlobalSettings.IMSettings.ConditionsFlagNotSynched;
          break;
      }
      // An empty or whitespace filter passes every document; otherwise DocsMatchFilter decides for
      // this single uid.
      if (!string.IsNullOrEmpty(itemMasterConditions.SqlFilter) && !string.IsNullOrWhiteSpace(itemMasterConditions.SqlFilter) && !DBConnection.DocsMatchFilter(docUid.ToString(), itemMasterConditions.SqlFilter))
        flag = false;
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool BomSqlFilterOk(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      bool flag = true;
      // Same rule using the BOM options filter.
      if (!string.IsNullOrEmpty(ApplicationShared.GlobalSettings.BomOptions.SqlFilter) && !string.IsNullOrWhiteSpace(ApplicationShared.GlobalSettings.BomOptions.SqlFilter) && !DBConnection.DocsMatchFilter(docUid.ToString(), ApplicationShared.GlobalSettings.BomOptions.SqlFilter))
        flag = false;
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static List<long> ConvertStringToListInt64(string uids)
    {
      // uids must not be null, because Split is called on it directly.
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), uids);
      List<long> longList = new List<long>();
      foreach (string s in uids.Split(','))
      {
        long result;
        // Entries that do not parse are dropped, and TryParse accepts surrounding spaces, so 12,
        // x, 7 gives 12 and 7.
        if (long.TryParse(s, out result))
          longList.Add(result);
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), uids);
      return longList;
    }

    internal static long GetModelUidForGroup(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      long modelUid = 0;
      // The type field picks the path: A and P return the uid itself, D and G look for a linked
      // model, and any other type returns 0.
      string docType = DBConnection.GetDocumentValue(docUid, Localizer.TField);
      if (docType.ToUpper() == "A" || docType.ToUpper() == "P")
      {
        modelUid = docUid;
      }
      else if (docType.ToUpper() == "D" || docType.ToUpper() == "G")
      {
        // A linked child model wins; a G document without one falls back to the child model of its
        // parent drawing, and 0 is returned when that fails too.
        long childModel = DBConnection.GetLinkedChildModel(docUid);
        if (childModel > 0L)
        {
          modelUid = childModel;
        }
        else if (docType == "G")
        {
          long linkedParentDrawing = DBConnection.GetLinkedParentDrawing(docUid);
          if (linkedParentDrawing > 0L)
          {
            long drawingChildModel = DBConnection.GetLinkedChildModel(linkedParentDrawing);
            if (drawingChildModel > 0L)
              modelUid = drawingChildModel;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + modelUid.ToString());
      return modelUid;
    }

    internal static List<long> GetBrotherConfigs(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      List<long> longList = new List<long>();
      // Returns the other rows whose directory plus file name equals this document's, the document
      // itself excluded; each uid goes through long.Parse, which throws on non-numeric text.
      foreach (string uid in DBConnection.GetAllValues("SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.FileDirectoryField + " + " + Localizer.FileNameField + " IN (SELECT " + Localizer.FileDirectoryField + " + " + Localizer.FileNameField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " = " + docUid.ToString() + ") AND " + Localizer.UidField + " <> " + docUid.ToString()))
        longList.Add(long.Parse(uid));
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + longList.Count.ToString());
      return longList;
    }

    internal static long GetMainUidForGroup(long docUid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
      // Starts as the given uid, so any type other than D or G, and a D or G document with no
      // linked model found, returns the input unchanged.
      long mainUid = docUid;
      string docType = DBConnection.GetDocumentValue(docUid, Localizer.TField);
      if (docType.ToUpper() == "D" || docType.ToUpper() == "G")
      {
        long childModel = DBConnection.GetLinkedChildModel(docUid);
        if (childModel > 0L)
        {
          mainUid = childModel;
        }
        else if (docType == "G")
        {
          long linkedParentDrawing = DBConnection.GetLinkedParentDrawing(docUid);
          if (linkedParentDrawing > 0L)
          {
            long drawingChildModel = DBConnection.GetLinkedChildModel(linkedParentDrawing);
            if (drawingChildModel > 0L)
              mainUid = drawingChildModel;
          }
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + mainUid.ToString());
      return mainUid;
    }

    internal static bool ProcessIsFinished(string tableName, long processId, bool isBom)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + processId.ToString() + "|" + isBom.ToString());
      bool flag = false;
      // Item master columns are the default; isBom switches both the process id and completed
      // columns to the BOM ones.
      string processIdField = DBTablesAndFields.FieldItemMasterProcessId;
      string completedField = DBTablesAndFields.FieldItemMasterCompleted;
      if (isBom)
      {
        processIdField = DBTablesAndFields.FieldBomProcessId;
        completedField = DBTablesAndFields.FieldBomCompleted;
      }
      string cmdStr = "SELECT " + processIdField + " FROM " + tableName + " WHERE " + completedField + " IS NULL AND " + processIdField + " = " + processId.ToString();
      // Finished means no row for this process still has a null completed value; a process id with
      // no rows at all also counts as finished.
      if (DBConnection.GetValue(cmdStr) == "")
        flag = true;
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + processId.ToString() + "|" + isBom.ToString() + "|" + flag.ToString());
      return flag;
    }

    /// <summary>
    /// Updates the documents for what the ERP took in this process: the item master's documents,
    /// or for a BOM process the top-level assembly's BOM flags.
    /// </summary>
    internal static bool UpdateDaldeRio(string tableName, long processId, bool isBom)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + processId.ToString() + "|" + isBom.ToString());
      // isBom false updates item master documents; true updates the top-level assembly's BOM
      // fields, and only that path uses tableName.
      bool flag = !isBom ? ApplicationShared.UpdateDaldeRioItemMaster(processId) : ApplicationShared.UpdateDaldeRioBom(tableName, processId);
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + processId.ToString() + "|" + isBom.ToString() + "|" + flag.ToString());
      return flag;
    }

    private static bool UpdateDaldeRioItemMaster(long processId)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), (processId.ToString() ?? ""));
      StringBuilder stringBuilder = new StringBuilder("UPDATE " + Localizer.DocTable + " SET ");
      // Step 1 targets documents not in the new state that appear as a model in this process's
      // rows pushed to the ERP. Their current rev, user, date and config rev are copied. A null
      // state fails the <> test in SQL, so those documents are not touched here.
      stringBuilder.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = " + Localizer.RevField + ", " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GetDate(), " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = " + Localizer.ConfigRevField + " WHERE " + Localizer.StateField + " <> '" + Localizer.NewState.Replace("'", "''") + "' AND (");
      stringBuilder.Append(Localizer.UidField + " IN (SELECT MODEL_UNIQUE_ID FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + DBTablesAndFields.FieldItemMasterProcessId + " = " + processId.ToString() + " AND " + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1)");
      stringBuilder.Append(")");
      bool flag = DBConnection.ExecuteCommand(stringBuilder.ToString());
      if (flag)
      {
        // Step 2 runs only after step 1 succeeds. Documents in the new state get the new-state
        // text as their stored rev.
        stringBuilder = new StringBuilder("UPDATE " + Localizer.DocTable + " SET ");
        stringBuilder.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = '" + Localizer.NewState.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GetDate(), " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = " + Localizer.ConfigRevField + " WHERE " + Localizer.StateField + " = '" + Localizer.NewState.Replace("'", "''") + "' AND (");
        stringBuilder.Append(Localizer.UidField + " IN (SELECT MODEL_UNIQUE_ID FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + DBTablesAndFields.FieldItemMasterProcessId + " = " + processId.ToString() + " AND " + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1)");
        stringBuilder.Append(")");
        flag = DBConnection.ExecuteCommand(stringBuilder.ToString());
      }
      if (flag)
      {
        // Ties each document to this process's pushed item master rows through the model uid
        // column; the next two updates share this condition.
        string existsClause = "EXISTS (SELECT " + DBTablesAndFields.FieldItemMasterModelUid + " FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + Localizer.DocTable + "." + Localizer.UidField + " = " + DBTablesAndFields.TableItemMaster + "." + DBTablesAndFields.FieldItemMasterModelUid + " AND " + DBTablesAndFields.FieldItemMasterProcessId + " = " + processId.ToString() + " AND " + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1)";
        string updateCmd;
        // Step 3 copies the rev again for every matched document that has one, and the config rev
        // only when config revs are enabled. A new-state document that has a rev therefore ends
        // with that rev rather than step 2's new-state text.
        if (RevScheme.ConfigRevsEnabled == true)
          updateCmd = "UPDATE " + Localizer.DocTable + " SET " + DBTablesAndFields.FieldDocumentItemMasterRev + " = " + Localizer.RevField + ", " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GETDATE(), " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = " + Localizer.ConfigRevField + " WHERE " + Localizer.RevField + " IS NOT NULL AND " + existsClause;
        else
          updateCmd = "UPDATE " + Localizer.DocTable + " SET " + DBTablesAndFields.FieldDocumentItemMasterRev + " = " + Localizer.RevField + ", " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GETDATE() WHERE " + Localizer.RevField + " IS NOT NULL AND " + existsClause;
        flag = DBConnection.ExecuteCommand(updateCmd);
        if (flag)
        {
          // Step 4 stamps user and date on the revision row that matches each document's current
          // rev.
          string revisionCmd = "UPDATE " + Localizer.RevTable + " SET " + DBTablesAndFields.FieldRevisionsImBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldRevisionsImDate + " = GETDATE() FROM " + Localizer.DocTable + " WHERE " + Localizer.DocTable + "." + Localizer.UidField + " = " + Localizer.RevTable + "." + Localizer.DocUidField + " AND " + Localizer.DocTable + "." + Localizer.RevField + " = " + Localizer.RevTable + "." + Localizer.RevField + " AND " + Localizer.DocTable + "." + Localizer.RevField + " IS NOT NULL AND " + existsClause;
          flag = DBConnection.ExecuteCommand(revisionCmd);
        }
      }
      // The event log entry is written whatever the update results were; the returned flag
      // reflects the last update step that ran.
      ApplicationShared.AddItemMasterEventToEventLog(processId);
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), processId.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool UpdateBomFlag(long asmUid, string tableName)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), (tableName ?? ""));
      bool flag = false;
      StringBuilder stringBuilder = new StringBuilder("");
      stringBuilder.Append("UPDATE " + Localizer.DocTable + " SET ");
      // A new-state assembly stores the new-state text as its BOM rev; otherwise its current rev
      // is copied.
      if (DBConnection.GetDocumentValue(asmUid, Localizer.StateField).ToUpper() == Localizer.NewState.ToUpper())
        stringBuilder.Append(DBTablesAndFields.FieldDocumentBomRev + " = '" + Localizer.NewState.Replace("'", "''") + "',");
      else
        stringBuilder.Append(DBTablesAndFields.FieldDocumentBomRev + " = " + Localizer.RevField + ",");
      // User, date and config rev are set in the same statement for this single assembly uid;
      // tableName appears only in trace output.
      stringBuilder.Append(string.Format(" {0} = '{1}', {2} = GetDate(), {3} = {4} WHERE {5} = {6}", DBTablesAndFields.FieldDocumentBomBy, MyMwPdmApi.MyUserName.Replace("'", "''"), DBTablesAndFields.FieldDocumentBomDate, DBTablesAndFields.FieldDocumentBomConfigRev, Localizer.ConfigRevField, Localizer.UidField, asmUid));
      string cmdStr = stringBuilder.ToString();
      flag = DBConnection.ExecuteCommand(cmdStr);
      if (flag)
      {
        // The revision row is stamped only when the assembly has a current rev; otherwise the
        // result of the first update is returned.
        string documentValue = DBConnection.GetDocumentValue(asmUid, Localizer.RevField);
        if (documentValue != "")
        {
          cmdStr = string.Format("UPDATE {0} SET {1} = '{2}', {3} = GETDATE() WHERE {4} = {5} AND {6} = '{7}'", Localizer.RevTable, DBTablesAndFields.FieldRevisionsBomBy, MyMwPdmApi.MyUserName.Replace("'", "''"), DBTablesAndFields.FieldRevisionsBomDate, Localizer.DocUidField, asmUid, Localizer.RevField, documentValue.Replace("'", "''"));
          flag = DBConnection.ExecuteCommand(cmdStr);
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + flag.ToString());
      return flag;
    }

    private static bool UpdateDaldeRioBom(string tableName, long processId)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + processId.ToString());
      bool flag = false;
      // Reads the top-level assembly id from this process's BOM rows that were pushed to the ERP.
      string cmdStr = "SELECT " + DBTablesAndFields.FieldTopLevelAsm + " FROM " + tableName + " WHERE " + DBTablesAndFields.FieldBomProcessId + " = " + processId.ToString() + " AND " + DBTablesAndFields.FieldBomPushsedToErp + " = 1";
      string topLevelAsm = DBConnection.GetValue(cmdStr);
      // With no pushed row the method returns true and changes nothing; an id with no matching
      // type 'A' document returns false.
      if (topLevelAsm != "")
      {
        // The assembly is found by its id text, single quotes doubled, among type 'A' documents
        // only.
        cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.TField + " = 'A' AND " + Localizer.IdField + " = '" + topLevelAsm.Replace("'", "''") + "'";
        string asmUid = DBConnection.GetValue(cmdStr);
        if (asmUid != "")
        {
          StringBuilder stringBuilder = new StringBuilder("");
          stringBuilder.Append("UPDATE " + Localizer.DocTable + " SET ");
          // From here the updates match UpdateBomFlag: BOM rev by state, user, date and config
          // rev, then the revision row for the current rev.
          if (DBConnection.GetDocumentValue(System.Convert.ToInt64(asmUid), Localizer.StateField).ToUpper() == Localizer.NewState.ToUpper())
            stringBuilder.Append(DBTablesAndFields.FieldDocumentBomRev + " = '" + Localizer.NewState.Replace("'", "''") + "',");
          else
            stringBuilder.Append(DBTablesAndFields.FieldDocumentBomRev + " = " + Localizer.RevField + ",");
          stringBuilder.Append(" " + DBTablesAndFields.FieldDocumentBomBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentBomDate + " = GetDate(), " + DBTablesAndFields.FieldDocumentBomConfigRev + " = " + Localizer.ConfigRevField + " WHERE " + Localizer.UidField + " = " + asmUid);
          cmdStr = stringBuilder.ToString();
          flag = DBConnection.ExecuteCommand(cmdStr);
          if (flag)
          {
            string documentValue = DBConnection.GetDocumentValue(System.Convert.ToInt64(asmUid), Localizer.RevField);
            if (documentValue != "")
            {
              cmdStr = "UPDATE " + Localizer.RevTable + " SET " + DBTablesAndFields.FieldRevisionsBomBy + " = '" + MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldRevisionsBomDate + " = GETDATE() WHERE " + Localizer.DocUidField + " = " + asmUid + " AND " + Localizer.RevField + " = '" + documentValue.Replace("'", "''") + "'";
              flag = DBConnection.ExecuteCommand(cmdStr);
            }
          }
        }
      }
      else
        flag = true;
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), tableName + "|" + processId.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool IsUidInErp(long uid)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), (uid.ToString() ?? ""));
      bool flag = false;
      // A stored item master rev alone is enough for the document to count as in the ERP.
      string cmdStr = string.Format("SELECT {0} FROM {1} WHERE {2} = {3} AND {4} IS NOT NULL", Localizer.UidField, Localizer.DocTable, Localizer.UidField, uid, DBTablesAndFields.FieldDocumentItemMasterRev);
      if (DBConnection.GetValue(cmdStr) != "")
      {
        flag = true;
      }
      else
      {
        // Without a stored rev, a document matching the components filter in the BOM options also
        // counts as in the ERP; an empty filter adds nothing.
        if (!string.IsNullOrEmpty(ApplicationShared.GlobalSettings.BomOptions.SqlFilterAllowedComponents) && !string.IsNullOrWhiteSpace(ApplicationShared.GlobalSettings.BomOptions.SqlFilterAllowedComponents) && DBConnection.DocsMatchFilter(uid.ToString(), ApplicationShared.GlobalSettings.BomOptions.SqlFilterAllowedComponents))
          flag = true;
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), uid.ToString() + "|" + flag.ToString());
      return flag;
    }

    internal static bool IsIdInErp(string id)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), (id ?? ""));
      bool flag = false;
      // Matches on the id field with quotes doubled; any document with that id and a stored item
      // master rev counts. id must not be null, because Replace is called on it.
      string cmdStr = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.IdField + " = '" + id.Replace("'", "''") + "' AND " + DBTablesAndFields.FieldDocumentItemMasterRev + " IS NOT NULL";
      if (DBConnection.GetValue(cmdStr) != "")
        flag = true;
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), id + "|" + flag.ToString());
      return flag;
    }

    internal static void SetThisImage(Image im, string file)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), file);
      // A blank path or a missing file clears the image; failures on either path are logged and
      // not thrown.
      if (string.IsNullOrEmpty(file) || string.IsNullOrWhiteSpace(file) || !File.Exists(file))
      {
        Log.WriteDebug("File is empty or does not exist: " + file, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        try
        {
          im.Source = null;
        }
        catch (Exception ex)
        {
          Log.WriteError(ex, "Unable to set the image to nothing", "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        }
      }
      else
      {
        Log.WriteDebug("File exists: " + file, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        try
        {
          BitmapImage bitmapImage = new BitmapImage();
          bitmapImage.BeginInit();
          // UriKind.Absolute makes a relative path throw UriFormatException, which is caught and
          // logged, leaving the image with its previous source.
          bitmapImage.UriSource = new Uri(file, UriKind.Absolute);
          bitmapImage.EndInit();
          im.Source = bitmapImage;
        }
        catch (Exception ex)
        {
          Log.WriteError(ex, "Unable to set the image to " + file, "MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
        }
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), file);
    }

    public static bool ApplicationChecksAtStartup(out string errMsg)
    {
      Log.TraceStart("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString());
      // Nothing below changes flag or errMsg, so this method returns true with an empty message in
      // every case.
      bool flag = true;
      errMsg = "";
      // Logging levels are taken from the user options first, so the rest of startup is logged at
      // the chosen levels.
      if (ApplicationShared.MyOptions.LogDebugAndTrace)
        Log.EnableDebugAndTraceLogging();
      else
        Log.DisableDebugAndTraceLogging();
      if (ApplicationShared.MyOptions.LogWarningsAndInfo)
        Log.EnableInfoAndWarningLogging();
      else
        Log.DisableInfoAndWarningLogging();
      // Reading the type here runs installed-application detection at startup, and for the type
      // tested next, reading ErpIntegration also creates the integrator.
      EnumIntegrations enumIntegrations = ApplicationShared.ErpIntegrationType;
      if (enumIntegrations == EnumIntegrations.CadLink)
      {
        CadLinkIntegration cadLinkIntegration = (CadLinkIntegration) ApplicationShared.ErpIntegration;
      }
      Log.TraceEnd("MW_ERP_Integration.ApplicationShared", MethodBase.GetCurrentMethod().ToString(), flag.ToString() + "|" + errMsg);
      return flag;
    }

    private static string EventLogItemMasterCmd
    {
      get
      {
        // The prefix is built once, with the user name and translated description current at first
        // use, and reused afterwards. It inserts one event per item master row of the process
        // whose ERP pushed flag is 1. State and rev come from the joined document and the date
        // from the row's completed column.
        if (string.IsNullOrEmpty(ApplicationShared.eventLogItemMasterCmd) || string.IsNullOrWhiteSpace(ApplicationShared.eventLogItemMasterCmd))
          ApplicationShared.eventLogItemMasterCmd = string.Format("\r\n                    INSERT INTO {0}\r\n                      ({1}, {2}, {3}, \r\n                        {4}, {5}, \r\n                      {6}, {7}, {8}) \r\n                      SELECT I.{9}, D.{10}, D.{11},\r\n                    '{12}', \r\n                     I. {13}, {14}, '{15}', \r\n                        I.{16} \r\n                      FROM {17} AS I\r\n                        INNER JOIN {18} AS D\r\n                        ON D.{19} = I.{20}\r\n                      WHERE I.{21} = 1 AND I.{22} = ", DBTablesAndFields.EventLogTableName, DBTablesAndFields.EventDocUidField, DBTablesAndFields.EventStateField, DBTablesAndFields.EventRevField, DBTablesAndFields.EventUserNameField, DBTablesAndFields.EventDateField, DBTablesAndFields.EventTypeField, DBTablesAndFields.EventDescriptionField, DBTablesAndFields.EventProcessId, DBTablesAndFields.FieldItemMasterModelUid, Localizer.StateField, Localizer.RevField, MyMwPdmApi.MyUserName.Replace("'", "''"), DBTablesAndFields.FieldItemMasterCompleted, (int) EventLogViewer.EventTypes.ItemMaster, ApplicationShared.MyLocalizer.TranslateThis("PUSHED ITEM MASTER INFORMATION").Replace("'", "''"), DBTablesAndFields.FieldItemMasterProcessId, DBTablesAndFields.TableItemMaster, Localizer.DocTable, Localizer.UidField, DBTablesAndFields.FieldItemMasterModelUid, DBTablesAndFields.FieldItemMasterPushsedToErp, DBTablesAndFields.FieldItemMasterProcessId);
        return ApplicationShared.eventLogItemMasterCmd;
      }
    }

    internal static void AddItemMasterEventToEventLog(long processId)
    {
      // The process id goes directly after the trailing equals sign of the cached prefix.
      string cmdStr = ApplicationShared.EventLogItemMasterCmd + processId.ToString();
      DBConnection.ExecuteCommand(cmdStr);
    }

    internal static void AddBOMEventToEventLog(long asmUid, string bomTableName, long processId)
    {
      // The assembly id is needed to find its top-level row in the BOM table and to label the
      // component events.
      string asmId = DBConnection.GetDocumentValue(asmUid, Localizer.IdField);
      string completedCmd = string.Format("\r\n                  SELECT {0} FROM {1} \r\n                  WHERE {2} = '{3}' \r\n                  AND {4} = {5} \r\n                  AND {6} = 1", DBTablesAndFields.FieldBomCompleted, bomTableName, DBTablesAndFields.FieldTopLevelAsm, asmId.Replace("'", "''"), DBTablesAndFields.FieldBomProcessId, processId, DBTablesAndFields.FieldBomPushsedToErp);
      // The completed value of the pushed top-level row becomes the event date; when it is empty
      // no event is written at all.
      string completedDate = DBConnection.GetValue(completedCmd, false);
      if (completedDate == "")
        return;
      string state = DBConnection.GetDocumentValue(asmUid, Localizer.StateField);
      string revision = DBConnection.GetDocumentValue(asmUid, Localizer.RevField);
      // One event for the assembly itself; component events are added only if this insert
      // succeeds.
      string asmEventCmd = string.Format("\r\n                  INSERT INTO {0} \r\n                  ({1}, {2}, {3},\r\n                    {4}, {5}, \r\n                  {6}, {7},  \r\n                  {8}, {9}) \r\n                  VALUES \r\n                  ({10}, '{11}', '{12}',\r\n                    '{13}', '{14}', \r\n                  {15}, '{16}', {17}, '{18}')", DBTablesAndFields.EventLogTableName, DBTablesAndFields.EventDocUidField, DBTablesAndFields.EventStateField, DBTablesAndFields.EventRevField, DBTablesAndFields.EventUserNameField, DBTablesAndFields.EventDateField, DBTablesAndFields.EventTypeField, DBTablesAndFields.EventDescriptionField, DBTablesAndFields.EventProcessId, DBTablesAndFields.EventBomTableField, asmUid, state.Replace("'", "''"), revision.Replace("'", "''"), MyMwPdmApi.MyUserName.Replace("'", "''"), completedDate.Replace("'", "''"), (int) EventLogViewer.EventTypes.BOM, ApplicationShared.MyLocalizer.TranslateThis("PUSHED BOM INFORMATION").Replace("'", "''"), processId, bomTableName.Replace("'", "''"));
      if (!DBConnection.ExecuteCommand(asmEventCmd))
        return;
      // Component rows are read from the BOM table's DOC_ prefixed UID column and joined to the
      // document table. The assembly ID is added to the description in brackets.
      string componentEventsCmd = string.Format("\r\n                     INSERT INTO {0} \r\n                      ({1}, {2}, {3},\r\n                    {4}, {5}, \r\n                  {6}, {7},  \r\n                  {8}, {9}) \r\n                      SELECT B.DOC_{10}, D.{11}, D.{12},\r\n                    '{13}', \r\n                      B.{14}, {15}, '{16} ({17})', \r\n                      B.{18}, '{19}' \r\n                      FROM {20} AS B\r\n                    INNER JOIN {26} AS D\r\n                    ON B.DOC_{21} = D.{22}\r\n                      WHERE B.{23} = 1 \r\n                      AND B.{24} = {25}", DBTablesAndFields.EventLogTableName, DBTablesAndFields.EventDocUidField, DBTablesAndFields.EventStateField, DBTablesAndFields.EventRevField, DBTablesAndFields.EventUserNameField, DBTablesAndFields.EventDateField, DBTablesAndFields.EventTypeField, DBTablesAndFields.EventDescriptionField, DBTablesAndFields.EventProcessId, DBTablesAndFields.EventBomTableField, Localizer.UidField, Localizer.StateField, Localizer.RevField, MyMwPdmApi.MyUserName.Replace("'", "''"), DBTablesAndFields.FieldBomCompleted, (int) EventLogViewer.EventTypes.BomComponent, ApplicationShared.MyLocalizer.TranslateThis("COMPONENT IN BOM").Replace("'", "''"), asmId.Replace("'", "''"), DBTablesAndFields.FieldBomProcessId, bomTableName.Replace("'", "''"), bomTableName, Localizer.UidField, Localizer.UidField, DBTablesAndFields.FieldBomPushsedToErp, DBTablesAndFields.FieldBomProcessId, processId, Localizer.DocTable);
      // Component events are limited to this process's rows with pushed flag 1, take each row's
      // own completed value as date and record the BOM table name; the result of this insert is
      // not checked.
      DBConnection.ExecuteCommand(componentEventsCmd);
    }

    internal static void AddSetFlagEventToEventLog(string docUids, int flagType)
    {
      string flagDescription = "";
      // Flag types 0, 1 and 2 map to the three synch states; any other value leaves the
      // description empty while the flag type number is still stored.
      switch (flagType)
      {
        case 0:
          flagDescription = ApplicationShared.MyLocalizer.TranslateThis("Synched (This Revision)").Replace("'", "''");
          break;
        case 1:
          flagDescription = ApplicationShared.MyLocalizer.TranslateThis("Synched (Previous Revision)").Replace("'", "''");
          break;
        case 2:
          flagDescription = ApplicationShared.MyLocalizer.TranslateThis("Never Synched").Replace("'", "''");
          break;
      }
      // The uid text is parsed and rejoined, so only numeric entries reach the IN list: 4, x,9
      // becomes 4,9.
      string uidList = docUids == null ? "" : ApplicationShared.ConvertListInt64ToString(ApplicationShared.ConvertStringToListInt64(docUids));
      // Inserts one event per listed document with its current state and rev, the fixed text FLAG
      // SET as description, GetDate() as date, and the flag type and description in their own
      // columns.
      string cmdStr = string.Format("\r\n                    INSERT INTO {0} \r\n                      ({1}, {2}, {3}, \r\n                  {4}, {5}, \r\n                {6}, {7},\r\n                  {8}, {9}) \r\n                    SELECT {10}, '{11}', \r\n                    GetDate(), {12}, 'FLAG SET', {13}, {14}, {15}, '{16}' \r\n                    FROM {17} WHERE {18} IN ({19})", DBTablesAndFields.EventLogTableName, DBTablesAndFields.EventDocUidField, DBTablesAndFields.EventUserNameField, DBTablesAndFields.EventDateField, DBTablesAndFields.EventTypeField, DBTablesAndFields.EventDescriptionField, DBTablesAndFields.EventStateField, DBTablesAndFields.EventRevField, DBTablesAndFields.EventFlagTypeField, DBTablesAndFields.EventFlagDescField, Localizer.UidField, MyMwPdmApi.MyUserName.Replace("'", "''"), (int) EventLogViewer.EventTypes.Flag, Localizer.StateField, Localizer.RevField, flagType, flagDescription, Localizer.DocTable, Localizer.UidField, uidList);
      DBConnection.ExecuteCommand(cmdStr);
    }
  }
}
