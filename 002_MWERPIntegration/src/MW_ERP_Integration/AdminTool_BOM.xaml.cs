/*
 * Edits the shared BOM options object in three phases, with full-window grids standing in for
 * dialogs. On load, a worker thread lists the template files and the document table's columns, and
 * on completion the UI is built from them and from the stored options. Only after that is iLoaded
 * set, so change handlers start tracking edits. Every edit re-runs the validity checks that enable
 * or disable Apply. Saving copies the controls into the shared object on the UI thread, a second
 * worker writes it with SaveMe, and the completion handler either closes the window (after OK) or
 * shows the error. The begin, main, message and unsaved-changes grids are swapped in and out, and
 * the Enter and Esc buttons move with whichever grid is in front.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using static SharedCode;

namespace MW_ERP_Integration {
    /// <summary>
    /// Interaction logic for AdminTool_BOM.xaml: edits ApplicationShared.GlobalSettings.BomOptions -
    /// the states, MAKE_BUY values, revisions, configuration revisions, re-export and SQL filter
    /// rules, the allowed BOM templates (DBWBOM_&lt;name&gt;.TXT under PAR_DIR) with the main one,
    /// the shared BOM folder as the client and the server see it, and the top-level assembly's
    /// custom fields. Apply/OK save with BomSettings.SaveMe.
    /// </summary>
    internal partial class AdminTool_BOM : Window {
        /// <summary>
        /// Its DoWork fills templateNames and docColumns, which are read only in its completion
        /// handler, after the work has finished.
        /// </summary>
        private BackgroundWorker BackgroundLoad = new BackgroundWorker();
        /// <summary>
        /// Its DoWork only writes the file; the controls are read earlier, on the UI thread, by
        /// SaveSettingsInternally.
        /// </summary>
        private BackgroundWorker BackgroundSave = new BackgroundWorker();

        /// <summary>
        /// False while LoadUi assigns the stored values, so the Checked and TextChanged events that
        /// those assignments raise are not counted as user edits.
        /// </summary>
        private bool iLoaded = false;
        /// <summary>
        /// Set on the save worker thread and read by BackgroundSave_Completed, which runs only
        /// after the worker has finished.
        /// </summary>
        private bool SaveOk = false;
        /// <summary>
        /// Tells the save completion handler to close the window after a successful save. Apply
        /// sets it false and OK sets it true.
        /// </summary>
        private bool OkHit = false;
        /// <summary>
        /// Passed by reference to SaveMe so that it can return the failure text shown in the error
        /// grid.
        /// </summary>
        private string SaveErrorMsg = "";
        /// <summary>
        /// Set by any edit after loading, even one that is later reverted. Cleared only by a
        /// successful save, and checked before closing.
        /// </summary>
        private bool OptionHasChanged = false;
        /// <summary>
        /// Lets Window_Closing pass without showing the unsaved-changes prompt.
        /// </summary>
        private bool CancelClicked = false;

        /// <summary>
        /// Template files are named prefix + short name + extension. For example,
        /// DBWBOM_Standard.TXT gives the short name Standard.
        /// </summary>
        private const string TemplatePrefix = "DBWBOM_";
        private const string TemplateExtension = ".TXT";

        /// <summary>
        /// Short names of the template files found, plus any allowed template whose file is gone,
        /// so that it can still be taken off the list.
        /// </summary>
        private List<string> templateNames = new List<string>();
        /// <summary>
        /// Columns of Localizer.DocTable. Each one becomes a checkbox whose Tag holds the column
        /// name.
        /// </summary>
        private List<string> docColumns = new List<string>();
        /// <summary>
        /// Keyed by template short name, ignoring case, to match the case-insensitive name
        /// comparisons used elsewhere in this class.
        /// </summary>
        private Dictionary<string, CheckBox> templateAllowed = new Dictionary<string, CheckBox>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, RadioButton> templateMain = new Dictionary<string, RadioButton>(StringComparer.OrdinalIgnoreCase);

        public AdminTool_BOM() {
            InitializeComponent();
        }

        #region Load
        /// <summary>
        /// The worker handlers are attached here and the load is started at once. The main grid
        /// appears only when loading completes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            WinPositions.LoadWindowPosition(this);

            this.Title = ApplicationShared.MyLocalizer.TranslateThis("ERP Integration Settings: BOM");
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Loading: Please wait...");

            BackgroundLoad.DoWork += BackgroundLoad_DoWork;
            BackgroundLoad.RunWorkerCompleted += BackgroundLoad_Completed;

            BackgroundSave.DoWork += BackgroundSave_DoWork;
            BackgroundSave.RunWorkerCompleted += BackgroundSave_Completed;

            BackgroundLoad.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread: reads the options file, the template files and the document
        /// table's columns.
        /// </summary>
        private void BackgroundLoad_DoWork(object sender, DoWorkEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            BomSettings settings = ApplicationShared.GlobalSettings.BomOptions;
            bool loaded = settings.ILoaded;
            bool? workflow = ApplicationShared.WorkflowEnabled;
            bool? advRevs = RevScheme.AdvRevSchemeEnabled;
            bool? configRevs = RevScheme.ConfigRevsEnabled;

            // If PAR_DIR does not exist, the list holds only the templates already stored as
            // allowed.
            string parDir = MyMwPdmApi.GetOption("PAR_DIR");
            if (Directory.Exists(parDir)) {
                foreach (string file in Directory.GetFiles(parDir)) {
                    string fileName = Path.GetFileName(file);
                    // The prefix and extension are matched case-insensitively, but the short name
                    // keeps the file's own case. The length check skips a bare DBWBOM_.TXT, which
                    // would give an empty name.
                    if (fileName.ToUpper().StartsWith(TemplatePrefix) && fileName.ToUpper().EndsWith(TemplateExtension) && fileName.Length > TemplatePrefix.Length + TemplateExtension.Length) {
                        templateNames.Add(fileName.Substring(TemplatePrefix.Length, fileName.Length - TemplatePrefix.Length - TemplateExtension.Length));
                    }
                }
            }
            // A stored template with no file is added back, so that its checkbox can still be
            // unticked and the template dropped.
            foreach (BomTemplate template in settings.OkBoms) {
                if (!templateNames.Any(n => n.ToUpper() == template.ShortName.ToUpper())) {
                    templateNames.Add(template.ShortName);
                }
            }
            // Sorted ignoring case; this order is used both for the rows built here and for the
            // saved OkBoms list.
            templateNames.Sort(StringComparer.OrdinalIgnoreCase);

            docColumns = AdminToolDatabase.GetTableColumns(Localizer.DocTable);
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void BackgroundLoad_Completed(object sender, RunWorkerCompletedEventArgs e) {
            LoadUi();

            HideBeginGrid();
            ShowMainGrid();

            // Setting Topmost on and then off brings the window to the front without leaving it
            // above other windows.
            Topmost = true;
            Topmost = false;

            // Set last, so everything LoadUi assigned counts as the starting state and not as an
            // edit.
            iLoaded = true;
        }

        private void LoadUi() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            LocalizeMe();
            ConfigureOptionVisibility();
            LoadOptions();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void LocalizeMe() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            tabRules.Header = ApplicationShared.MyLocalizer.TranslateThis("Allowed Assemblies");
            tabTemplates.Header = ApplicationShared.MyLocalizer.TranslateThis("BOM Templates");

            lblAllowedStates.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed States:");
            lblOnlyWhen.Text = ApplicationShared.MyLocalizer.TranslateThis("Only When:");
            // Underscores are doubled so that WPF does not read them as access keys.
            checkNew.Content = Localizer.NewState.Replace("_", "__");
            checkBeingModified.Content = Localizer.CheckedOutString.Replace("_", "__");
            checkCheckedIn.Content = Localizer.CheckedInState.Replace("_", "__");
            checkReleased.Content = Localizer.ReleasedState.Replace("_", "__");
            checkObsolete.Content = Localizer.ObsoleteState.Replace("_", "__");
            checkRequireWorkflow.Content = ApplicationShared.MyLocalizer.TranslateThis("Only from Workflow");

            lblAllowedMakeBuyValues.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed MAKE_BUY Values:");
            checkMake.Content = Localizer.MakeValue.Replace("_", "__");
            checkBuy.Content = Localizer.BuyValue.Replace("_", "__");
            checkBom.Content = Localizer.BomValue.Replace("_", "__");
            checkNoBom.Content = Localizer.NoBomValue.Replace("_", "__");
            checkBomGroup.Content = Localizer.BomGroupValue.Replace("_", "__");
            checkBomNoExpand.Content = Localizer.BomNoExpandValue.Replace("_", "__");

            lblAllowedRevisions.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed Revisions:");
            rdoGroupsOfRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Groups of Revisions");
            checkPreRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("PreRelease");
            checkMajorRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("Major Release");
            checkMinorRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("Minor Release");
            rdoSpecificRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Specific Revisions");
            txtSpecificRevs.ToolTip = ApplicationShared.MyLocalizer.TranslateThis("Comma separated revisions list: A,B,C,D");

            lblConfigRevs.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed Configuration Revisions:");
            rdoConfigGroupsOfRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Groups of Revisions");
            checkConfigPreRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("PreRelease");
            checkConfigMajorRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("Major Release");
            checkConfigMinorRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("Minor Release");
            rdoConfigSpecificRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Specific Revisions");
            txtConfigSpecificRevs.ToolTip = ApplicationShared.MyLocalizer.TranslateThis("Comma separated revisions list: A,B,C,D");

            lblReExport.Text = ApplicationShared.MyLocalizer.TranslateThis("Re-Exporting:");
            checkReExportRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Re-Exporting Same Revision");
            checkConfigReExportRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Re-Exporting Same Configuration Revision");

            lblSqlFilter.Text = ApplicationShared.MyLocalizer.TranslateThis("Advanced SQL Filter:");
            lblSqlFilterComponents.Text = ApplicationShared.MyLocalizer.TranslateThis("Advanced SQL Filter (Allowed Components):");

            lblTemplates.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed BOM Templates (Main):");
            lblSharedPaths.Text = ApplicationShared.MyLocalizer.TranslateThis("Shared BOM Folder:");
            lblLocalPath.Text = ApplicationShared.MyLocalizer.TranslateThis("Client Path:");
            lblServerPath.Text = ApplicationShared.MyLocalizer.TranslateThis("Server Path:");
            lblCustomFields.Text = ApplicationShared.MyLocalizer.TranslateThis("Top Level Assembly Fields:");

            btnApply.Content = ApplicationShared.MyLocalizer.TranslateThis("Apply");
            btnOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            btnCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
            btnMsgOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            lblUnsavedChangesTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Unsaved Changes");
            lblUnsavedChangesMessage.Text = ApplicationShared.MyLocalizer.TranslateThis("Some changes have not been saved.") + Environment.NewLine + Environment.NewLine +
                ApplicationShared.MyLocalizer.TranslateThis("Would you like to close without saving?");
            btnUnsavedChangesClose.Content = ApplicationShared.MyLocalizer.TranslateThis("Close Without Saving");
            btnUnsavedChangesCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel Close");
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Options that the revision scheme or the host's workflow mode make meaningless are hidden;
        /// their controls keep the stored values, so saving leaves those values as they were.
        /// </summary>
        private void ConfigureOptionVisibility() {
            // Without the advanced scheme, the groups option stands for every revision.
            // RevisionsOk accepts it with no group ticked in that case.
            if (!(RevScheme.AdvRevSchemeEnabled ?? false)) {
                stackMajorMinorRevs.Visibility = Visibility.Collapsed;
                rdoGroupsOfRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("All Revisions");
                stackConfigMajorMinorRevs.Visibility = Visibility.Collapsed;
                rdoConfigGroupsOfRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("All Revisions");
            }
            if (!(RevScheme.ConfigRevsEnabled ?? false)) {
                stackConfigRevs.Visibility = Visibility.Collapsed;
                checkConfigReExportRevs.Visibility = Visibility.Collapsed;
            }
            if (!(ApplicationShared.WorkflowEnabled ?? false)) {
                checkRequireWorkflow.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs before iLoaded is set, so the handlers that these assignments raise only set the
        /// dependent controls' enabled state.
        /// </summary>
        private void LoadOptions() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            BomSettings settings = ApplicationShared.GlobalSettings.BomOptions;
            checkNew.IsChecked = settings.AllowNewDocs;
            txtNewOnlyWhen.Text = settings.AllowNewOnlyWhen;
            checkBeingModified.IsChecked = settings.AllowBeingModifiedDocs;
            checkCheckedIn.IsChecked = settings.AllowCheckedInDocs;
            checkRequireWorkflow.IsChecked = settings.RequireWorkflow;
            checkReleased.IsChecked = settings.AllowReleasedDocs;
            checkObsolete.IsChecked = settings.AllowObsoleteDocs;

            checkMake.IsChecked = settings.AllowMakeDocs;
            checkBuy.IsChecked = settings.AllowBuyDocs;
            checkBom.IsChecked = settings.AllowBomDocs;
            checkNoBom.IsChecked = settings.AllowNoBomDocs;
            checkBomGroup.IsChecked = settings.AllowBomGroupDocs;
            checkBomNoExpand.IsChecked = settings.AllowBomNoExpandDocs;

            checkPreRelease.IsChecked = settings.AllowPreReleaseRevs;
            checkMajorRelease.IsChecked = settings.AllowMajorReleaseRevs;
            checkMinorRelease.IsChecked = settings.AllowMinorReleaseRevs;
            txtSpecificRevs.Text = settings.SpecificRevsAllowed;
            // Only the specific option is set from storage. The groups option is never set here,
            // so it keeps whatever checked state the window was created with.
            if (settings.AllowSpecificRevs) {
                rdoSpecificRevs.IsChecked = true;
            }

            checkConfigPreRelease.IsChecked = settings.AllowConfigPreReleaseRevs;
            checkConfigMajorRelease.IsChecked = settings.AllowConfigMajorReleaseRevs;
            checkConfigMinorRelease.IsChecked = settings.AllowConfigMinorReleaseRevs;
            txtConfigSpecificRevs.Text = settings.SpecificConfigRevsAllowed;
            if (settings.AllowConfigSpecificReleaseRevs) {
                rdoConfigSpecificRevs.IsChecked = true;
            }
            // Called directly, so the list boxes and group panels match the radio state even when
            // loading changed no radio.
            EnableRevisionControls();

            checkReExportRevs.IsChecked = settings.ReExportSameRevOk;
            checkConfigReExportRevs.IsChecked = settings.ReExportSameConfigRevOk;

            txtSqlFilter.Text = settings.SqlFilter;
            txtSqlFilterComponents.Text = settings.SqlFilterAllowedComponents;

            foreach (string name in templateNames) {
                // Template rows are matched to stored templates by short name, ignoring case. A
                // row with no stored match starts unticked, and its Main option starts disabled.
                BomTemplate stored = settings.OkBoms.FirstOrDefault(t => t.ShortName.ToUpper() == name.ToUpper());
                CheckBox allowed = new CheckBox() { Content = new TextBlock() { Text = name }, MinWidth = 200, IsChecked = stored != null };
                // All Main options share one group name, so WPF keeps at most one of them checked.
                RadioButton main = new RadioButton() { GroupName = "BomMainTemplate", Content = ApplicationShared.MyLocalizer.TranslateThis("Main"), Margin = new Thickness(12, 2, 2, 2),
                    VerticalContentAlignment = VerticalAlignment.Center, IsChecked = stored != null && stored.UpdateFlag, IsEnabled = stored != null };
                // Handlers are attached after the initial IsChecked values are set, so building
                // the rows raises no change events.
                allowed.Checked += checkTemplate_Changed;
                allowed.Unchecked += checkTemplate_Changed;
                main.Checked += checkChanged;
                templateAllowed[name] = allowed;
                templateMain[name] = main;
                StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal };
                row.Children.Add(allowed);
                row.Children.Add(main);
                stackTemplates.Children.Add(row);
            }

            txtLocalPath.Text = settings.LocalSharedPath;
            txtServerPath.Text = settings.ServerSharedPath;

            // A column is ticked when its name matches a stored custom field, ignoring case.
            // Stored fields that are no longer columns get no checkbox, so they are dropped on the
            // next save.
            foreach (string column in docColumns) {
                CheckBox field = new CheckBox() { Content = new TextBlock() { Text = column }, Tag = column,
                    IsChecked = settings.CustomFieldsAdded.Any(f => f.ToUpper() == column.ToUpper()) };
                field.Checked += checkChanged;
                field.Unchecked += checkChanged;
                lstCustomFields.Items.Add(field);
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        #endregion

        #region Changes
        private void checkChanged(object sender, RoutedEventArgs e) {
            if (iLoaded) {
                PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// Text boxes report edits through here, with the same loading guard as checkChanged.
        /// </summary>
        private void txtChanged(object sender, TextChangedEventArgs e) {
            if (iLoaded) {
                PossiblyEnableApplyButton();
            }
        }

        private void checkNew_Changed(object sender, RoutedEventArgs e) {
            // Runs even during loading, so the condition box is enabled exactly when New is
            // ticked.
            txtNewOnlyWhen.IsEnabled = checkNew.IsChecked ?? false;
            checkChanged(sender, e);
        }

        /// <summary>
        /// "Only from Workflow" applies to checked-in documents only.
        /// </summary>
        private void checkCheckedIn_Changed(object sender, RoutedEventArgs e) {
            // The enabled state follows Checked In at all times. The tick is cleared only after
            // loading, so a stored Only-from-Workflow value is not wiped while the controls are
            // filled in.
            checkRequireWorkflow.IsEnabled = checkCheckedIn.IsChecked ?? false;
            if (iLoaded && !(checkCheckedIn.IsChecked ?? false)) {
                checkRequireWorkflow.IsChecked = false;
            }
            checkChanged(sender, e);
        }

        /// <summary>
        /// Only Checked is needed: in a radio group, choosing one option checks it and unchecks the
        /// other, so one Checked event covers each switch.
        /// </summary>
        private void rdoRevs_Checked(object sender, RoutedEventArgs e) {
            EnableRevisionControls();
            checkChanged(sender, e);
        }

        /// <summary>
        /// The specific list and the revision groups are alternatives, so exactly one of each pair
        /// is enabled. The same rule applies separately to configuration revisions.
        /// </summary>
        private void EnableRevisionControls() {
            bool specific = rdoSpecificRevs.IsChecked ?? false;
            txtSpecificRevs.IsEnabled = specific;
            stackMajorMinorRevs.IsEnabled = !specific;
            bool configSpecific = rdoConfigSpecificRevs.IsChecked ?? false;
            txtConfigSpecificRevs.IsEnabled = configSpecific;
            stackConfigMajorMinorRevs.IsEnabled = !configSpecific;
        }

        /// <summary>
        /// Only an allowed template can be the main one.
        /// </summary>
        private void checkTemplate_Changed(object sender, RoutedEventArgs e) {
            // Every row is recomputed, not just the sender's. Unticking a template clears its Main
            // choice, so no Main may remain; nothing here requires one.
            foreach (KeyValuePair<string, CheckBox> pair in templateAllowed) {
                RadioButton main = templateMain[pair.Key];
                main.IsEnabled = pair.Value.IsChecked ?? false;
                if (!main.IsEnabled) {
                    main.IsChecked = false;
                }
            }
            checkChanged(sender, e);
        }

        /// <summary>
        /// Apply is enabled only while the options would pass BomSettings' configuration checks;
        /// otherwise its tooltip says what is missing.
        /// </summary>
        private void PossiblyEnableApplyButton() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Marked before validation, so an edit that leaves the options invalid still counts as
            // unsaved and makes OK ask before closing.
            OptionHasChanged = true;
            string toolMsg = SettingsProblem();
            // An empty string from SettingsProblem means no problem was found.
            if (toolMsg == "") {
                btnApply.IsEnabled = true;
                btnApply.ToolTip = null;
            } else {
                btnApply.IsEnabled = false;
                btnApply.ToolTip = toolMsg;
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), toolMsg);
        }

        /// <summary>
        /// The checks run in a fixed order and only the first failure is reported. For example,
        /// with no template allowed and no state allowed, only the template message appears.
        /// </summary>
        private string SettingsProblem() {
            bool adv = RevScheme.AdvRevSchemeEnabled ?? false;
            if (!templateAllowed.Values.Any(c => c.IsChecked ?? false)) {
                return ApplicationShared.MyLocalizer.TranslateThis("At least one BOM template must be allowed.");
            }
            if (!((checkNew.IsChecked ?? false) || (checkBeingModified.IsChecked ?? false) || (checkCheckedIn.IsChecked ?? false) || (checkReleased.IsChecked ?? false) || (checkObsolete.IsChecked ?? false))) {
                return ApplicationShared.MyLocalizer.TranslateThis("At least one state must be allowed.");
            }
            if (!((checkMake.IsChecked ?? false) || (checkBuy.IsChecked ?? false) || (checkBom.IsChecked ?? false) || (checkNoBom.IsChecked ?? false) || (checkBomGroup.IsChecked ?? false) || (checkBomNoExpand.IsChecked ?? false))) {
                return ApplicationShared.MyLocalizer.TranslateThis("At least one MAKE_BUY value must be allowed.");
            }
            if (!RevisionsOk(rdoSpecificRevs, txtSpecificRevs, adv, checkPreRelease, checkMajorRelease, checkMinorRelease)) {
                return ApplicationShared.MyLocalizer.TranslateThis("Please choose the allowed revisions.");
            }
            // Configuration revisions are checked only when the scheme enables them; otherwise
            // their hidden controls never block Apply.
            if ((RevScheme.ConfigRevsEnabled ?? false) && !RevisionsOk(rdoConfigSpecificRevs, txtConfigSpecificRevs, adv, checkConfigPreRelease, checkConfigMajorRelease, checkConfigMinorRelease)) {
                return ApplicationShared.MyLocalizer.TranslateThis("Please choose the allowed configuration revisions.");
            }
            return "";
        }

        /// <summary>
        /// Specific revisions need a list; groups under the advanced scheme need one group ticked;
        /// without that scheme, groups means all revisions.
        /// </summary>
        private static bool RevisionsOk(RadioButton specific, TextBox list, bool adv, CheckBox pre, CheckBox major, CheckBox minor) {
            // For example, choosing Specific Revisions with a list of only spaces fails, while
            // choosing groups without the advanced scheme always passes.
            if (specific.IsChecked ?? false) {
                return !string.IsNullOrWhiteSpace(list.Text);
            }
            return !adv || (pre.IsChecked ?? false) || (major.IsChecked ?? false) || (minor.IsChecked ?? false);
        }
        #endregion

        #region Save
        /// <summary>
        /// Copies the controls into BomOptions on the UI thread; the worker then only writes the
        /// file. Choosing specific revisions clears the revision groups, and choosing groups clears
        /// the list, as the item-master conditions do.
        /// </summary>
        private void SaveSettingsInternally() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            BomSettings settings = ApplicationShared.GlobalSettings.BomOptions;
            settings.AllowNewDocs = checkNew.IsChecked ?? false;
            // The condition text is kept only while New is allowed, and is stored trimmed.
            settings.AllowNewOnlyWhen = settings.AllowNewDocs ? txtNewOnlyWhen.Text.Trim() : "";
            settings.AllowBeingModifiedDocs = checkBeingModified.IsChecked ?? false;
            settings.AllowCheckedInDocs = checkCheckedIn.IsChecked ?? false;
            // Requiring workflow is stored only together with Checked In, whatever the hidden or
            // disabled checkbox shows.
            settings.RequireWorkflow = settings.AllowCheckedInDocs && (checkRequireWorkflow.IsChecked ?? false);
            settings.AllowReleasedDocs = checkReleased.IsChecked ?? false;
            settings.AllowObsoleteDocs = checkObsolete.IsChecked ?? false;

            settings.AllowMakeDocs = checkMake.IsChecked ?? false;
            settings.AllowBuyDocs = checkBuy.IsChecked ?? false;
            settings.AllowBomDocs = checkBom.IsChecked ?? false;
            settings.AllowNoBomDocs = checkNoBom.IsChecked ?? false;
            settings.AllowBomGroupDocs = checkBomGroup.IsChecked ?? false;
            settings.AllowBomNoExpandDocs = checkBomNoExpand.IsChecked ?? false;

            bool specific = rdoSpecificRevs.IsChecked ?? false;
            settings.AllowSpecificRevs = specific;
            // The list is stored as typed, without trimming.
            settings.SpecificRevsAllowed = specific ? txtSpecificRevs.Text : "";
            settings.AllowPreReleaseRevs = !specific && (checkPreRelease.IsChecked ?? false);
            settings.AllowMajorReleaseRevs = !specific && (checkMajorRelease.IsChecked ?? false);
            settings.AllowMinorReleaseRevs = !specific && (checkMinorRelease.IsChecked ?? false);

            bool configSpecific = rdoConfigSpecificRevs.IsChecked ?? false;
            settings.AllowConfigSpecificReleaseRevs = configSpecific;
            settings.SpecificConfigRevsAllowed = configSpecific ? txtConfigSpecificRevs.Text : "";
            settings.AllowConfigPreReleaseRevs = !configSpecific && (checkConfigPreRelease.IsChecked ?? false);
            settings.AllowConfigMajorReleaseRevs = !configSpecific && (checkConfigMajorRelease.IsChecked ?? false);
            settings.AllowConfigMinorReleaseRevs = !configSpecific && (checkConfigMinorRelease.IsChecked ?? false);

            settings.ReExportSameRevOk = checkReExportRevs.IsChecked ?? false;
            settings.ReExportSameConfigRevOk = checkConfigReExportRevs.IsChecked ?? false;

            settings.SqlFilter = txtSqlFilter.Text;
            settings.SqlFilterAllowedComponents = txtSqlFilterComponents.Text;

            List<BomTemplate> okBoms = new List<BomTemplate>();
            // Written in templateNames order. Only ticked templates are saved, each with its Main
            // flag as BomTemplate's second argument.
            foreach (string name in templateNames) {
                if (templateAllowed[name].IsChecked ?? false) {
                    okBoms.Add(new BomTemplate(name, templateMain[name].IsChecked ?? false));
                }
            }
            settings.OkBoms = okBoms;

            settings.LocalSharedPath = txtLocalPath.Text.Trim();
            settings.ServerSharedPath = txtServerPath.Text.Trim();

            List<string> customFields = new List<string>();
            // Each item is one of the checkboxes built in LoadOptions; its Tag holds the column
            // name.
            foreach (CheckBox field in lstCustomFields.Items) {
                if (field.IsChecked ?? false) {
                    customFields.Add(field.Tag.ToString());
                }
            }
            settings.CustomFieldsAdded = customFields;
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void SaveSettings() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // The shared options object is changed before the write, so it holds the edited values
            // even if SaveMe then fails.
            SaveSettingsInternally();

            // Reset before each run, so a failure message left over from an earlier attempt is not
            // shown again.
            SaveOk = false;
            SaveErrorMsg = "";
            HideMainGrid();
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Saving: Please wait...");
            ShowBeginGrid();

            // The spinner grid covers the window until BackgroundSave_Completed swaps the main
            // grid back in.
            BackgroundSave.RunWorkerAsync();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Runs on a worker thread; touches no control.
        /// </summary>
        private void BackgroundSave_DoWork(object sender, DoWorkEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Only the stored options are read here; the controls were copied by
            // SaveSettingsInternally before the worker started.
            SaveOk = ApplicationShared.GlobalSettings.BomOptions.SaveMe(ref SaveErrorMsg);
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), SaveOk.ToString());
        }

        private void BackgroundSave_Completed(object sender, RunWorkerCompletedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            HideBeginGrid();
            ShowMainGrid();
            // On success, Apply is disabled and the changes are marked saved, which is also what
            // lets the OK-triggered Close pass Window_Closing.
            if (SaveOk) {
                btnApply.IsEnabled = false;
                OptionHasChanged = false;
                if (OkHit) {
                    Close();
                }
            } else {
                // On failure, the window stays open with every edit in place, and the faded main
                // grid sits behind the error message until its OK is pressed.
                FadeMainGrid();
                ShowMessage(ApplicationShared.MyLocalizer.TranslateThis("ERROR SAVING"), SaveErrorMsg);
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        #endregion

        #region Buttons
        private void btnApply_Click(object sender, RoutedEventArgs e) {
            // Cleared, so that a successful Apply keeps the window open even if an earlier OK save
            // failed.
            OkHit = false;
            SaveSettings();
        }

        /// <summary>
        /// An enabled Apply means changes that can be saved, which OK saves first. Changes that
        /// cannot be saved yet (Apply disabled) ask before closing.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // For example, after a valid edit OK saves and then closes. After an edit that leaves
            // no state ticked, Apply is disabled, so OK shows the prompt instead.
            if (btnApply.IsEnabled) {
                OkHit = true;
                SaveSettings();
            } else if (OptionHasChanged) {
                FadeMainGrid();
                ShowUnsavedChangesGrid();
            } else {
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Set before Close, so Window_Closing lets the window go without prompting.
            CancelClicked = true;
            Close();
        }

        /// <summary>
        /// Returns to the fully enabled main grid after a save error.
        /// </summary>
        private void btnMsgOk_Click(object sender, RoutedEventArgs e) {
            HideMessage();
            ShowMainGrid();
        }

        /// <summary>
        /// Leaves OptionHasChanged set, so a later close prompts again.
        /// </summary>
        private void btnUnsavedChangesCancel_Click(object sender, RoutedEventArgs e) {
            HideUnsavedChangesGrid();
            ShowMainGrid();
        }

        private void btnUnsavedChangesClose_Click(object sender, RoutedEventArgs e) {
            CancelClicked = true;
            Close();
        }
        #endregion

        #region Show and Hide Grids
        /// <summary>
        /// Enter closes without saving and Esc cancels the close, while the prompt is in front.
        /// </summary>
        private void ShowUnsavedChangesGrid() {
            gridUnsavedChanges.IsEnabled = true;
            gridUnsavedChanges.Visibility = Visibility.Visible;
            btnUnsavedChangesClose.IsDefault = true;
            btnUnsavedChangesCancel.IsCancel = true;
        }
        private void HideUnsavedChangesGrid() {
            gridUnsavedChanges.IsEnabled = false;
            gridUnsavedChanges.Visibility = Visibility.Hidden;
            btnUnsavedChangesClose.IsDefault = false;
            btnUnsavedChangesCancel.IsCancel = false;
        }
        private void ShowMainGrid() {
            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 1;
            btnOk.IsDefault = true;
            btnCancel.IsCancel = true;
        }
        /// <summary>
        /// Keeps the main grid visible but disabled behind an overlay, and moves the Enter and Esc
        /// roles off OK and Cancel.
        /// </summary>
        private void FadeMainGrid() {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 0.5;
            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
        }
        /// <summary>
        /// Used while saving; the main grid disappears and its Enter and Esc roles are removed.
        /// </summary>
        private void HideMainGrid() {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Hidden;
            gridMain.Opacity = 1;
            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
        }
        private void HideBeginGrid() {
            gridBegin.IsEnabled = false;
            gridBegin.Visibility = Visibility.Hidden;
        }
        private void ShowBeginGrid() {
            gridBegin.IsEnabled = true;
            gridBegin.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The single button is both default and cancel, so either Enter or Esc dismisses the
        /// message.
        /// </summary>
        private void ShowMessage(string title, string message) {
            lblMsgTitle.Text = title;
            lblMsgMessage.Text = message;
            gridMsg.IsEnabled = true;
            gridMsg.Visibility = Visibility.Visible;
            btnMsgOk.IsDefault = true;
            btnMsgOk.IsCancel = true;
        }
        private void HideMessage() {
            btnMsgOk.IsDefault = false;
            btnMsgOk.IsCancel = false;
            gridMsg.IsEnabled = false;
            gridMsg.Visibility = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Cancel and "Close Without Saving" close at once; any other close with unsaved changes
        /// shows the prompt instead.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            // For example, closing from the title bar after an edit that was never saved cancels
            // the close and shows the prompt. After a successful save, OptionHasChanged is false
            // and the window closes.
            if (!CancelClicked && OptionHasChanged) {
                FadeMainGrid();
                ShowUnsavedChangesGrid();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Pairs with LoadWindowPosition in Window_Loaded.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            WinPositions.SaveWindowPosition(this);
        }
    }
}
