/*
 * Edits one ItemMasterConditions object through a WPF user control hosted by an
 * AdminTool_ItemMasterExport window. On the first Loaded event the control translates its labels
 * and hides or disables options that the revision scheme, workflow and generic-extension settings
 * do not support. It then copies the stored conditions into the controls. After that, each user
 * change calls the parent's PossiblyEnableApplyButton, and the internal check methods report
 * whether enough states, MAKE_BUY values and revisions are chosen. SaveSettingsInternally writes
 * the controls back into the same conditions object in place, while the iLoaded flag keeps every
 * handler inert until loading has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace MW_ERP_Integration
{
    internal partial class ItemMasterCondtionsUI : UserControl
    {
        /// <summary>
        /// The conditions object being edited. It is assigned only in the constructor, and
        /// SaveSettingsInternally changes its fields in place, so anyone holding the same reference
        /// sees the saved values.
        /// </summary>
        private ItemMasterConditions _myConditions;
        internal ItemMasterConditions MyConditions
        {
            get { return _myConditions; }
        }

        /// <summary>
        /// Owning window. Each change handler calls its PossiblyEnableApplyButton, but only after
        /// the control has finished loading.
        /// </summary>
        private AdminTool_ItemMasterExport _myParentWindow;
        internal AdminTool_ItemMasterExport MyParentWindow
        {
            get { return _myParentWindow; }
        }

        /// <summary>
        /// Stays false until LoadUi has run on the first Loaded event. Every handler tests it, so
        /// the Checked, Unchecked, TextChanged and SelectionChanged events that LoadOptions raises
        /// while filling the controls neither toggle dependent controls nor enable the parent's
        /// Apply button.
        /// </summary>
        private bool iLoaded = false;

        /// <summary>
        /// In WPF, radio buttons with the same GroupName are mutually exclusive across the whole
        /// window. The conditions type is appended to each group name so that controls built for
        /// different types keep separate selections. Two instances built for the same type would
        /// still share their groups.
        /// </summary>
        public ItemMasterCondtionsUI(ItemMasterConditions tConditions, AdminTool_ItemMasterExport tParent)
        {
            InitializeComponent();
            _myConditions = tConditions;
            _myParentWindow = tParent;

            string iTypeText = MyConditions.MyType.ToString();
            rdoGroupsOfRevs.GroupName = "AllowedRevisions" + iTypeText;
            rdoSpecificRevs.GroupName = "AllowedRevisions" + iTypeText;
            rdoConfigGroupsOfRevs.GroupName = "AllowedConfigRevs" + iTypeText;
            rdoConfigSpecifcRevs.GroupName = "AllowedConfigRevs" + iTypeText;
            rdoWalkEntireTree.GroupName = "TreeLevel" + iTypeText;
            rdoWalkTreeXLevels.GroupName = "TreeLevel" + iTypeText;
            rdoDoNotWalkTree.GroupName = "TreeLevel" + iTypeText;
        }

        /// <summary>
        /// Fills the visible texts through the application localizer. The result is later partly
        /// overwritten by ConfigureOptionVisibility, which is why LoadUi calls this method first.
        /// </summary>
        private void LocalizeMe()
        {
            // Entry and exit are traced with the class name and method signature. Most methods in
            // this class bracket their body this way.
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            lblAllowedStates.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed States:");
            lblOnlyWhen.Text = ApplicationShared.MyLocalizer.TranslateThis("Only When:");
            // Underscores are doubled because WPF treats a single underscore in string Content as
            // an access-key marker and would hide it. TextBlock.Text has no such marker, so the
            // label texts are assigned as they are.
            checkNew.Content = SharedCode.Localizer.NewState.Replace("_", "__");
            checkBeingModified.Content = SharedCode.Localizer.CheckedOutString.Replace("_", "__");
            checkCheckedIn.Content = SharedCode.Localizer.CheckedInState.Replace("_", "__");
            checkReleased.Content = SharedCode.Localizer.ReleasedState.Replace("_", "__");
            checkObsolete.Content = SharedCode.Localizer.ObsoleteState.Replace("_", "__");
            checkRequireWorkflow.Content = ApplicationShared.MyLocalizer.TranslateThis("Only from Workflow");

            lblAllowedMakeBuyValues.Text = ApplicationShared.MyLocalizer.TranslateThis("Allowed MAKE_BUY Values:");
            checkMake.Content = SharedCode.Localizer.MakeValue.Replace("_", "__");
            checkBuy.Content = SharedCode.Localizer.BuyValue.Replace("_", "__");
            checkBom.Content = SharedCode.Localizer.BomValue.Replace("_", "__");
            checkNoBom.Content = SharedCode.Localizer.NoBomValue.Replace("_", "__");
            checkBomGroup.Content = SharedCode.Localizer.BomGroupValue.Replace("_", "__");
            checkBomNoExpand.Content = SharedCode.Localizer.BomNoExpandValue.Replace("_", "__");

            lblDeniedGenerics.Text = ApplicationShared.MyLocalizer.TranslateThis("Denied Generic Types:");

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
            checkConfigMinorRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("Minor Release");
            checkConfigMajorRelease.Content = ApplicationShared.MyLocalizer.TranslateThis("Major Release");
            rdoConfigSpecifcRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Specific Revisions");
            txtConfigSpecificRevs.ToolTip = ApplicationShared.MyLocalizer.TranslateThis("Comma separated revisions list: A,B,C,D");

            lblReExport.Text = ApplicationShared.MyLocalizer.TranslateThis("Re-Exporting:");
            checkReExportRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Re-Exporting Same Revision");
            checkConfigReExportRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Re-Exporting Same Configuration Revision");

            lblBrotherConfigs.Text = ApplicationShared.MyLocalizer.TranslateThis("Brother Configurations:");
            checkIncludeBrotherConfigs.Content = ApplicationShared.MyLocalizer.TranslateThis("Include Brother Configurations");

            lblTreeLevel.Text = ApplicationShared.MyLocalizer.TranslateThis("Tree Level:");
            rdoDoNotWalkTree.Content = ApplicationShared.MyLocalizer.TranslateThis("Do Not Walk Tree");
            rdoWalkEntireTree.Content = ApplicationShared.MyLocalizer.TranslateThis("Walk Entire Tree");
            rdoWalkTreeXLevels.Content = ApplicationShared.MyLocalizer.TranslateThis("Walk Tree Up To");
            // Reads after the level combo as "Walk Tree Up To N Levels".
            // comboTreeLevels_SelectionChanged switches this label to the singular form for one
            // level.
            lblWalkTreeLevels.Text = ApplicationShared.MyLocalizer.TranslateThis("Levels");
            lblContinueWalking.Text = ApplicationShared.MyLocalizer.TranslateThis("Continue walking tree even when parent assembly cannot be exported");

            lblSqlFilter.Text = ApplicationShared.MyLocalizer.TranslateThis("Advanced SQL Filter:");

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// The order matters. ConfigureOptionVisibility must follow LocalizeMe because it
        /// overwrites the revision radio texts with "All Revisions". It must precede LoadOptions
        /// because it creates the denied-generic checkboxes that LoadOptions then ticks.
        /// </summary>
        private void LoadUi()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            LocalizeMe();
            ConfigureOptionVisibility();
            LoadOptions();
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Adapts the layout to the feature flags and builds one checkbox per generic extension.
        /// Controls are collapsed or set to zero-height rows rather than removed, so later code can
        /// still address them.
        /// </summary>
        private void ConfigureOptionVisibility()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            // The lifted ! is applied before ??, so a null flag yields null and then false. Only
            // an explicit false hides the pre-release/major/minor checkboxes. In that case the
            // group radio is relabelled to mean every revision, and RevisionsOK accepts the group
            // choice with no checkbox ticked whenever the flag is not true.
            if (!SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
            {
                stackMajorMinorRevs.IsEnabled = false;
                stackMajorMinorRevs.Visibility = System.Windows.Visibility.Collapsed;
                rdoGroupsOfRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("All Revisions");

                stackConfigMajorMinorRevs.IsEnabled = false;
                stackConfigMajorMinorRevs.Visibility = System.Windows.Visibility.Collapsed;
                rdoConfigGroupsOfRevs.Content = ApplicationShared.MyLocalizer.TranslateThis("All Revisions");
            }

            // Uses the same null handling as above. With the configuration column collapsed, the
            // specific-revisions text box is widened over two grid columns to fill the space. The
            // brother-configurations row is also shrunk to zero height.
            if (!SharedCode.RevScheme.ConfigRevsEnabled ?? false)
            {
                stackConfigRevs.IsEnabled = false;
                stackConfigRevs.Visibility = System.Windows.Visibility.Collapsed;
                lblConfigRevs.Visibility = System.Windows.Visibility.Collapsed;
                System.Windows.Controls.Grid.SetColumnSpan(txtSpecificRevs, 2);
                checkConfigReExportRevs.IsEnabled = false;
                checkConfigReExportRevs.Visibility = System.Windows.Visibility.Collapsed;

                checkIncludeBrotherConfigs.IsEnabled = false;
                rowBotherConfigs.Height = new System.Windows.GridLength(0);
            }

            // Uses the same null handling. LoadOptions and checkCheckedIn_Checked re-enable the
            // workflow-only box only when the workflow flag is true.
            if (!ApplicationShared.WorkflowEnabled ?? false)
            {
                checkRequireWorkflow.IsEnabled = false;
                checkRequireWorkflow.Visibility = System.Windows.Visibility.Collapsed;
            }

            // With no generic extensions, the denied list and its label are collapsed and the last
            // grid column is removed, so no empty column remains.
            if (ApplicationShared.GenericExtensions.Count == 0)
            {
                lstDeniedGenerics.IsEnabled = false;
                lblDeniedGenerics.Visibility = System.Windows.Visibility.Collapsed;
                lstDeniedGenerics.Visibility = System.Windows.Visibility.Collapsed;

                gridAllowedRecords.ColumnDefinitions.Remove(colLast);
            }
            else
            {
                // Each checkbox shows its extension in upper case and uses checkChanged for both
                // Checked and Unchecked, so ticking or unticking a denied type marks the settings
                // as changed. LoadOptions and SaveSettingsInternally identify the type only by
                // this upper-case Content text.
                foreach (string iExtension in ApplicationShared.GenericExtensions)
                {
                    CheckBox iCheck = new CheckBox();
                    // FindResource searches this control's resource chain and throws if the key is
                    // not found.
                    iCheck.Style = (Style)this.FindResource("CheckBoxStyle1");
                    iCheck.Checked += new RoutedEventHandler(checkChanged);
                    iCheck.Unchecked += new RoutedEventHandler(checkChanged);
                    iCheck.Content = iExtension.ToUpper();
                    iCheck.VerticalContentAlignment = VerticalAlignment.Center;
                    lstDeniedGenerics.Items.Add(iCheck);
                }
            }

            // Re-export, brother configurations and tree walking apply only to the MainTool
            // conditions type. For every other type these controls are disabled and their rows shrunk
            // to zero height. Their stored values are still written by SaveSettingsInternally.
            if (MyConditions.MyType != ItemMasterConditions.ItemMasterConditionsType.MainTool)
            {
                checkReExportRevs.IsEnabled = false;
                checkConfigReExportRevs.IsEnabled = false;

                checkIncludeBrotherConfigs.IsEnabled = false;

                rdoDoNotWalkTree.IsEnabled = false;
                rdoWalkEntireTree.IsEnabled = false;
                rdoWalkTreeXLevels.IsEnabled = false;
                comboTreeLevels.IsEnabled = false;
                checkKeepWalking.IsEnabled = false;

                // Zero-height rows keep the controls in the tree, so LoadOptions still fills them
                // from the stored conditions even though the user cannot see or change them.
                rowReExporting.Height = new System.Windows.GridLength(0);
                rowBotherConfigs.Height = new System.Windows.GridLength(0);
                rowTreeWalking.Height = new System.Windows.GridLength(0);
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Copies the stored conditions into the controls. Apart from checkKeepWalking, it only
        /// ever sets IsChecked to true, so a box whose flag is false keeps whatever state it
        /// already had. Because iLoaded is still false here, the change handlers do nothing, and
        /// this method sets the dependent IsEnabled states itself.
        /// </summary>
        private void LoadOptions()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // The only-when text is loaded only together with the New state.
            // SaveSettingsInternally clears it whenever New is unchecked.
            if (MyConditions.AllowNewDocs)
            {
                checkNew.IsChecked = true;
                txtNewOnlyWhen.IsEnabled = true;
                txtNewOnlyWhen.Text = MyConditions.AllowNewOnlyWhen;
            }
            else
            {
                txtNewOnlyWhen.IsEnabled = false;
            }

            if (MyConditions.AllowBeingModifiedDocs)
            {
                checkBeingModified.IsChecked = true;
            }

            if (MyConditions.AllowCheckedInDocs)
            {
                checkCheckedIn.IsChecked = true;
                // The workflow-only box becomes usable only when Checked In is allowed and
                // workflow is explicitly enabled. A stored RequireWorkflow value without both
                // conditions is not shown.
                if (ApplicationShared.WorkflowEnabled ?? false)
                {
                    checkRequireWorkflow.IsEnabled = true;
                    if (MyConditions.RequireWorkflow)
                    {
                        checkRequireWorkflow.IsChecked = true;
                    }
                }
            }

            if (MyConditions.AllowReleasedDocs)
            {
                checkReleased.IsChecked = true;
            }

            if (MyConditions.AllowObsoleteDocs)
            {
                checkObsolete.IsChecked = true;
            }

            if (MyConditions.AllowMakeDocs)
            {
                checkMake.IsChecked = true;
            }

            if (MyConditions.AllowBuyDocs)
            {
                checkBuy.IsChecked = true;
            }

            if (MyConditions.AllowBomDocs)
            {
                checkBom.IsChecked = true;
            }

            if (MyConditions.AllowNoBomDocs)
            {
                checkNoBom.IsChecked = true;
            }

            if (MyConditions.AllowBomGroupDocs)
            {
                checkBomGroup.IsChecked = true;
            }

            if (MyConditions.AllowBomNoExpandDocs)
            {
                checkBomNoExpand.IsChecked = true;
            }

            // Matching ignores case because both sides are upper-cased; for example, a stored
            // "abc" ticks the box showing "ABC". Stored names that have no checkbox are ignored
            // here. They are dropped on the next save, because SaveSettingsInternally rebuilds the
            // list from the checkboxes alone.
            foreach (CheckBox iCheck in lstDeniedGenerics.Items)
            {
                string iCheckContent = iCheck.Content.ToString();
                bool itHappens = false;
                foreach (string iGenericExtension in MyConditions.ExcludedGenerics)
                {
                    if (iCheckContent.ToUpper() == iGenericExtension.ToUpper())
                    {
                        itHappens = true;
                        break;
                    }
                }
                if (itHappens)
                {
                    iCheck.IsChecked = true;
                }
            }

            // A stored specific list takes priority over the group flags, which are read only when
            // AllowSpecificRevs is false. Under the advanced scheme, the group checkboxes are
            // disabled while the specific radio is selected, matching rdoSpecificRevs_Checked.
            if (MyConditions.AllowSpecificRevs)
            {
                rdoSpecificRevs.IsChecked = true;
                txtSpecificRevs.IsEnabled = true;
                txtSpecificRevs.Text = MyConditions.SpecificRevsAllowed;
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                {
                    stackMajorMinorRevs.IsEnabled = false;
                }
            }
            else
            {
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                {
                    if (MyConditions.AllowPreReleaseRevs)
                    {
                        checkPreRelease.IsChecked = true;
                    }

                    if (MyConditions.AllowMajorReleaseRevs)
                    {
                        checkMajorRelease.IsChecked = true;
                    }

                    if (MyConditions.AllowMinorReleaseRevs)
                    {
                        checkMinorRelease.IsChecked = true;
                    }
                }
            }

            // Configuration revisions are loaded only when that flag is true. Otherwise their
            // stored values are not shown, and SaveSettingsInternally clears them on save.
            if (SharedCode.RevScheme.ConfigRevsEnabled ?? false)
            {
                if (MyConditions.AllowConfigSpecificReleaseRevs)
                {
                    rdoConfigSpecifcRevs.IsChecked = true;
                    txtConfigSpecificRevs.IsEnabled = true;
                    txtConfigSpecificRevs.Text = MyConditions.SpecificConfigRevsAllowed;
                    if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                    {
                        stackConfigMajorMinorRevs.IsEnabled = false;
                    }
                }
                else
                {
                    if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                    {
                        if (MyConditions.AllowConfigPreReleaseRevs)
                        {
                            checkConfigPreRelease.IsChecked = true;
                        }

                        if (MyConditions.AllowConfigMajorReleaseRevs)
                        {
                            checkConfigMajorRelease.IsChecked = true;
                        }

                        if (MyConditions.AllowConfigMinorReleaseRevs)
                        {
                            checkConfigMinorRelease.IsChecked = true;
                        }
                    }
                }
            }

            if (MyConditions.ReExportSameRevOk)
            {
                checkReExportRevs.IsChecked = true;
            }

            // Config re-export is ticked only with configuration revisions enabled. Brother
            // configurations depend on ConfigsEnabled, which is a different flag from the
            // ConfigRevsEnabled that collapses their row in ConfigureOptionVisibility.
            // SaveSettingsInternally applies the same two flags when saving.
            if ((SharedCode.RevScheme.ConfigRevsEnabled ?? false) && MyConditions.ReExportSameConfigRevOk)
            {
                checkConfigReExportRevs.IsChecked = true;
            }

            if ((ApplicationShared.ConfigsEnabled ?? false) && MyConditions.IncludeBrotherConfigs)
            {
                checkIncludeBrotherConfigs.IsChecked = true;
            }

            // TreeLevel encodes the walk: -1 means do not walk, 0 means the entire tree, and N > 0
            // means up to N levels. The combo index is N - 1, so TreeLevel 3 selects index 2, and
            // SaveSettingsInternally adds the 1 back. A level of 21 or more checks the radio but
            // leaves the combo selection untouched. Values below -1 match no branch, so no tree
            // radio is set.
            if (MyConditions.TreeLevel == -1)
            {
                rdoDoNotWalkTree.IsChecked = true;
                // Keep-walking only matters when a walk happens, so it is disabled when the tree
                // is not walked.
                comboTreeLevels.IsEnabled = false;
                checkKeepWalking.IsEnabled = false;
            }
            else if (MyConditions.TreeLevel == 0)
            {
                rdoWalkEntireTree.IsChecked = true;
                comboTreeLevels.IsEnabled = false;
                checkKeepWalking.IsEnabled = true;
            }
            else if (MyConditions.TreeLevel > 0)
            {
                rdoWalkTreeXLevels.IsChecked = true;
                comboTreeLevels.IsEnabled = true;
                checkKeepWalking.IsEnabled = true;
                if (MyConditions.TreeLevel < 21)
                {
                    comboTreeLevels.SelectedIndex = MyConditions.TreeLevel - 1;
                }
            }
            // Unlike the other flags, this box is set both ways and regardless of the tree choice
            // above.
            if (MyConditions.KeepWalkingAfterFailedParent)
            {
                checkKeepWalking.IsChecked = true;
            }
            else
            {
                checkKeepWalking.IsChecked = false;
            }

            // Copied verbatim; SaveSettingsInternally stores the text back untrimmed.
            txtSqlFilter.Text = MyConditions.SqlFilter;

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control leaves and re-enters
        /// the visual tree. The flag makes LoadUi run only the first time, so generic checkboxes
        /// are not added twice and user edits are not overwritten by the stored values. The flag is
        /// set after LoadUi so that the handlers stay inert during loading.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (!iLoaded)
            {
                LoadUi();
                iLoaded = true;
            }
        }

        /// <summary>
        /// Shared Checked/Unchecked handler for the denied-generic checkboxes. It only reports a
        /// possible change to the parent once loading has finished.
        /// </summary>
        private void checkChanged(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Text-edit handler. Like checkChanged, it ignores the text that LoadOptions puts into the
        /// boxes.
        /// </summary>
        private void txtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Choosing groups of revisions disables the specific-revisions text box and, under the
        /// advanced scheme, re-enables the group checkboxes. The text box keeps its text, but
        /// SaveSettingsInternally stores an empty list while this radio is selected.
        /// </summary>
        private void rdoGroupsOfRevs_Checked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                txtSpecificRevs.IsEnabled = false;
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                {
                    stackMajorMinorRevs.IsEnabled = true;
                }
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Mirrors rdoGroupsOfRevs_Checked: the text box becomes editable and the group checkboxes
        /// are disabled. Under the advanced scheme their ticks stay visible, yet
        /// SaveSettingsInternally saves all three flags as false while the specific radio is
        /// selected.
        /// </summary>
        private void rdoSpecificRevs_Checked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                txtSpecificRevs.IsEnabled = true;
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                {
                    stackMajorMinorRevs.IsEnabled = false;
                }
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Performs the same switch as rdoGroupsOfRevs_Checked, applied to the
        /// configuration-revision controls.
        /// </summary>
        private void rdoConfigsGroupsOfRevs_Checked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                txtConfigSpecificRevs.IsEnabled = false;
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                    {
                    stackConfigMajorMinorRevs.IsEnabled = true;
                }
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Performs the same switch as rdoSpecificRevs_Checked, applied to the
        /// configuration-revision controls.
        /// </summary>
        private void rdoConfigsSpecificRevs_Checked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                txtConfigSpecificRevs.IsEnabled = true;
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                {
                    stackConfigMajorMinorRevs.IsEnabled = false;
                }              
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// When the tree is not walked, the level count and keep-walking option have no meaning.
        /// The combo is disabled, and keep-walking is cleared and disabled; SaveSettingsInternally
        /// would store it as false anyway.
        /// </summary>
        private void rdoDoNotWalkTree_Checked(object sender, RoutedEventArgs e)
        {
            if (iLoaded)
            {
                comboTreeLevels.IsEnabled = false;
                checkKeepWalking.IsChecked = false;
                checkKeepWalking.IsEnabled = false;
                MyParentWindow.PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// Walking the entire tree has no level limit, so only the combo is disabled. Keep-walking
        /// stays available.
        /// </summary>
        private void rdoWalkEntireTree_Checked(object sender, RoutedEventArgs e)
        {
            if (iLoaded)
            {
                comboTreeLevels.IsEnabled = false;
                checkKeepWalking.IsEnabled = true;
                MyParentWindow.PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// A limited walk needs both the level combo and the keep-walking option.
        /// </summary>
        private void rdoWalkTreeXLevels_Checked(object sender, RoutedEventArgs e)
        {
            if (iLoaded)
            {
                comboTreeLevels.IsEnabled = true;
                checkKeepWalking.IsEnabled = true;
                MyParentWindow.PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// Index 0 stands for one level, so the label switches to the singular form; every other
        /// index uses the plural.
        /// </summary>
        private void comboTreeLevels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (iLoaded)
            {
                if (comboTreeLevels.SelectedIndex == 0)
                {
                    lblWalkTreeLevels.Text = ApplicationShared.MyLocalizer.TranslateThis("Level");
                }
                else
                {
                    lblWalkTreeLevels.Text = ApplicationShared.MyLocalizer.TranslateThis("Levels");
                }
                MyParentWindow.PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// Checked and Unchecked have separate handlers here, but both only report a possible
        /// change to the parent.
        /// </summary>
        private void checkKeepWalking_Checked(object sender, RoutedEventArgs e)
        {
            if (iLoaded)
            {
                MyParentWindow.PossiblyEnableApplyButton();
            }
        }

        private void checkKeepWalking_UnChecked(object sender, RoutedEventArgs e)
        {
            if (iLoaded)
            {
                MyParentWindow.PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// Ticking Checked In re-enables the workflow-only box when workflow is on, but does not
        /// tick it.
        /// </summary>
        private void checkCheckedIn_Checked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                if (ApplicationShared.WorkflowEnabled ?? false)
                {
                    checkRequireWorkflow.IsEnabled = true;
                }
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Requiring workflow only applies to checked-in documents, so unticking Checked In clears
        /// and disables that box. With workflow off the box is left alone, and
        /// SaveSettingsInternally stores RequireWorkflow as false in both cases.
        /// </summary>
        private void checkCheckedIn_UnChecked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                if (ApplicationShared.WorkflowEnabled ?? false)
                {
                    checkRequireWorkflow.IsChecked = false;
                    checkRequireWorkflow.IsEnabled = false;
                }
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Allowing New documents makes the only-when condition editable.
        /// </summary>
        private void checkNew_Checked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                txtNewOnlyWhen.IsEnabled = true;
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// The text box is disabled but keeps its text. SaveSettingsInternally stores an empty
        /// only-when value while New is unchecked.
        /// </summary>
        private void checkNew_UnChecked(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (iLoaded)
            {
                txtNewOnlyWhen.IsEnabled = false;
                MyParentWindow.PossiblyEnableApplyButton();
            }
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Returns true when any of the five document-state boxes is ticked. IsChecked is a
        /// nullable bool, and ?? false counts an indeterminate box as unticked. The result is also
        /// written to the exit trace.
        /// </summary>
        internal bool AtLeastOneStateChecked()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool functionReturnValue = false;

            if (((checkNew.IsChecked ?? false) == true) || ((checkBeingModified.IsChecked ?? false) == true) || ((checkCheckedIn.IsChecked ?? false) == true) || ((checkReleased.IsChecked ?? false) == true) || ((checkObsolete.IsChecked ?? false) == true))
            {
                functionReturnValue = true;
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());
            return functionReturnValue;
        }

        /// <summary>
        /// Applies the same test to the six MAKE_BUY boxes and returns false only when none of them
        /// is ticked.
        /// </summary>
        internal bool AtLeastOneMakeBuyChecked()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool functionReturnValue = false;

            if (((checkMake.IsChecked ?? false) == true) || ((checkBuy.IsChecked ?? false) == true) ||((checkBom.IsChecked ?? false) == true) || ((checkNoBom.IsChecked ?? false) == true) ||((checkBomGroup.IsChecked ?? false) == true) || ((checkBomNoExpand.IsChecked ?? false) == true))
            {
                functionReturnValue = true;
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());
            return functionReturnValue;
        }

        /// <summary>
        /// With the specific radio selected, the text must contain a non-whitespace character:
        /// "A,B" passes, while "" and "   " fail, and the list format itself is not checked.
        /// Otherwise, under the advanced scheme, at least one of pre-release, major or minor must
        /// be ticked. Without the advanced scheme the group choice means all revisions and always
        /// passes.
        /// </summary>
        internal bool RevisionsOK()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool functionReturnValue = false;

            if ((rdoSpecificRevs.IsChecked ?? false) == true)
            {
                string iRevs = txtSpecificRevs.Text;
                if (!(string.IsNullOrEmpty(iRevs) || string.IsNullOrWhiteSpace(iRevs)))
                {
                    functionReturnValue = true;
                }
            }
            else
            {
                if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                {
                    if (((checkPreRelease.IsChecked ?? false) == true) || ((checkMajorRelease.IsChecked ?? false) == true) || ((checkMinorRelease.IsChecked ?? false) == true))
                    {
                        functionReturnValue = true;
                    }
                }
                else
                {
                    functionReturnValue = true;
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());
            return functionReturnValue;
        }

        /// <summary>
        /// Applies the same rules as RevisionsOK to configuration revisions. When configuration
        /// revisions are not enabled (false or null), there is nothing to choose and the result is
        /// true.
        /// </summary>
        internal bool ConfigRevisionsOk()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool functionReturnValue = false;

            if (SharedCode.RevScheme.ConfigRevsEnabled ?? false)
            {
                if ((rdoConfigSpecifcRevs.IsChecked ?? false) == true)
                {
                    string iRevs = txtConfigSpecificRevs.Text;
                    if (!(string.IsNullOrEmpty(iRevs) || string.IsNullOrWhiteSpace(iRevs)))
                    {
                        functionReturnValue = true;
                    }
                }
                else
                {
                    if (SharedCode.RevScheme.AdvRevSchemeEnabled ?? false)
                    {
                        if (((checkConfigPreRelease.IsChecked ?? false) == true) || ((checkConfigMajorRelease.IsChecked ?? false) == true) || ((checkConfigMinorRelease.IsChecked ?? false) == true))
                        {
                            functionReturnValue = true;
                        }
                    }
                    else
                    {
                        functionReturnValue = true;
                    }
                }
            }
            else
            {
                functionReturnValue = true;
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());
            return functionReturnValue;
        }

        /// <summary>
        /// Writes the controls back into MyConditions, overwriting fields rather than merging them.
        /// Where a feature flag is not true, the dependent fields are forced to false or empty,
        /// whatever the hidden controls hold. This method does no validation itself; the check
        /// methods above are separate calls.
        /// </summary>
        internal void SaveSettingsInternally()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            if ((checkNew.IsChecked ?? false) == true)
            {
                MyConditions.AllowNewDocs = true;
                // The only-when text is trimmed, so "  x  " is saved as "x". It is emptied when
                // New is unchecked, so leftover text in the disabled box is not stored.
                MyConditions.AllowNewOnlyWhen = txtNewOnlyWhen.Text.Trim();
            }
            else
            {
                MyConditions.AllowNewDocs = false;
                MyConditions.AllowNewOnlyWhen = "";
            }

            if ((checkBeingModified.IsChecked ?? false) == true)
            {
                MyConditions.AllowBeingModifiedDocs = true;
            }
            else
            {
                MyConditions.AllowBeingModifiedDocs = false;
            }

            if ((checkCheckedIn.IsChecked ?? false) == true)
            {
                MyConditions.AllowCheckedInDocs = true;
                // RequireWorkflow becomes true only when workflow is on, Checked In is ticked and
                // the workflow box is ticked; every other combination saves false.
                if ((ApplicationShared.WorkflowEnabled ?? false) == true && (checkRequireWorkflow.IsChecked ?? false) == true)
                {
                    MyConditions.RequireWorkflow = true;
                }
                else
                {
                    MyConditions.RequireWorkflow = false;
                }
            }
            else
            {
                MyConditions.AllowCheckedInDocs = false;
                MyConditions.RequireWorkflow = false;
            }

            if ((checkReleased.IsChecked ?? false) == true)
            {
                MyConditions.AllowReleasedDocs = true;
            }
            else
            {
                MyConditions.AllowReleasedDocs = false;
            }

            if ((checkObsolete.IsChecked ?? false) == true)
            {
                MyConditions.AllowObsoleteDocs = true;
            }
            else
            {
                MyConditions.AllowObsoleteDocs = false;
            }

            if ((checkMake.IsChecked ?? false) == true)
            {
                MyConditions.AllowMakeDocs = true;
            }
            else
            {
                MyConditions.AllowMakeDocs = false;
            }

            if ((checkBuy.IsChecked ?? false) == true)
            {
                MyConditions.AllowBuyDocs = true;
            }
            else
            {
                MyConditions.AllowBuyDocs = false;
            }

            if ((checkBom.IsChecked ?? false) == true)
            {
                MyConditions.AllowBomDocs = true;
            }
            else
            {
                MyConditions.AllowBomDocs = false;
            }

            if ((checkNoBom.IsChecked ?? false) == true)
            {
                MyConditions.AllowNoBomDocs = true;
            }
            else
            {
                MyConditions.AllowNoBomDocs = false;
            }

            if ((checkBomGroup.IsChecked ?? false) == true)
            {
                MyConditions.AllowBomGroupDocs = true;
            }
            else
            {
                MyConditions.AllowBomGroupDocs = false;
            }

            if ((checkBomNoExpand.IsChecked ?? false) == true)
            {
                MyConditions.AllowBomNoExpandDocs = true;
            }
            else
            {
                MyConditions.AllowBomNoExpandDocs = false;
            }

            // The list is cleared and rebuilt from the ticked boxes only, storing their upper-case
            // Content. Any previously stored name that has no checkbox is lost.
            MyConditions.ExcludedGenerics.Clear();
            foreach (CheckBox iCheck in lstDeniedGenerics.Items)
            {
                if ((iCheck.IsChecked ?? false) == true)
                {
                    string iCheckContent = iCheck.Content.ToString();
                    MyConditions.ExcludedGenerics.Add(iCheckContent);
                }
            }

            // Under the advanced scheme, the specific list and the three group flags exclude each
            // other. Selecting specific clears all three flags, and selecting groups empties the
            // list. The specific text is stored untrimmed, unlike the only-when text.
            if ((SharedCode.RevScheme.AdvRevSchemeEnabled ?? false) == true)
            {
                if ((rdoSpecificRevs.IsChecked ?? false) == true)
                {
                    MyConditions.AllowPreReleaseRevs = false;
                    MyConditions.AllowMajorReleaseRevs = false;
                    MyConditions.AllowMinorReleaseRevs = false;
                    MyConditions.AllowSpecificRevs = true;
                    MyConditions.SpecificRevsAllowed = txtSpecificRevs.Text;
                }
                else
                {
                    MyConditions.AllowSpecificRevs = false;
                    MyConditions.SpecificRevsAllowed = "";

                    if ((checkPreRelease.IsChecked ?? false) == true)
                    {
                        MyConditions.AllowPreReleaseRevs = true;
                    }
                    else
                    {
                        MyConditions.AllowPreReleaseRevs = false;
                    }

                    if ((checkMajorRelease.IsChecked ?? false) == true)
                    {
                        MyConditions.AllowMajorReleaseRevs = true;
                    }
                    else
                    {
                        MyConditions.AllowMajorReleaseRevs = false;
                    }

                    if ((checkMinorRelease.IsChecked ?? false) == true)
                    {
                        MyConditions.AllowMinorReleaseRevs = true;
                    }
                    else
                    {
                        MyConditions.AllowMinorReleaseRevs = false;
                    }
                }
            }
            else
            {
                // Without the advanced scheme the group flags are always false, so the group radio
                // with no flags set encodes all revisions.
                MyConditions.AllowPreReleaseRevs = false;
                MyConditions.AllowMajorReleaseRevs = false;
                MyConditions.AllowMinorReleaseRevs = false;

                if ((rdoSpecificRevs.IsChecked ?? false) == true)
                {
                    MyConditions.AllowSpecificRevs = true;
                    MyConditions.SpecificRevsAllowed = txtSpecificRevs.Text;
                }
                else
                {
                    MyConditions.AllowSpecificRevs = false;
                    MyConditions.SpecificRevsAllowed = "";
                }
            }

            // Configuration revisions follow the same rules. When their flag is not true, every
            // configuration flag is cleared and the list emptied.
            if ((SharedCode.RevScheme.ConfigRevsEnabled ?? false) == true)
            {
                if ((SharedCode.RevScheme.AdvRevSchemeEnabled ?? false) == true)
                {
                    if ((rdoConfigSpecifcRevs.IsChecked ?? false) == true)
                    {
                        MyConditions.AllowConfigPreReleaseRevs = false;
                        MyConditions.AllowConfigMajorReleaseRevs = false;
                        MyConditions.AllowConfigMinorReleaseRevs = false;
                        MyConditions.AllowConfigSpecificReleaseRevs = true;
                        MyConditions.SpecificConfigRevsAllowed = txtConfigSpecificRevs.Text;
                    }
                    else
                    {
                        MyConditions.AllowConfigSpecificReleaseRevs = false;
                        MyConditions.SpecificConfigRevsAllowed = "";

                        if ((checkConfigPreRelease.IsChecked ?? false) == true)
                        {
                            MyConditions.AllowConfigPreReleaseRevs = true;
                        }
                        else
                        {
                            MyConditions.AllowConfigPreReleaseRevs = false;
                        }

                        if ((checkConfigMajorRelease.IsChecked ?? false) == true)
                        {
                            MyConditions.AllowConfigMajorReleaseRevs = true;
                        }
                        else
                        {
                            MyConditions.AllowConfigMajorReleaseRevs = false;
                        }

                        if ((checkConfigMinorRelease.IsChecked ?? false) == true)
                        {
                            MyConditions.AllowConfigMinorReleaseRevs = true;
                        }
                        else
                        {
                            MyConditions.AllowConfigMinorReleaseRevs = false;
                        }
                    }
                }
                else
                {
                    MyConditions.AllowConfigPreReleaseRevs = false;
                    MyConditions.AllowConfigMajorReleaseRevs = false;
                    MyConditions.AllowConfigMinorReleaseRevs = false;
                    if ((rdoConfigSpecifcRevs.IsChecked ?? false) == true)
                    {
                        MyConditions.AllowConfigSpecificReleaseRevs = true;
                        MyConditions.SpecificConfigRevsAllowed = txtConfigSpecificRevs.Text;
                    }
                    else
                    {
                        MyConditions.AllowConfigSpecificReleaseRevs = false;
                        MyConditions.SpecificConfigRevsAllowed = "";
                    }
                }
            }
            else
            {
                MyConditions.AllowConfigPreReleaseRevs = false;
                MyConditions.AllowConfigMajorReleaseRevs = false;
                MyConditions.AllowConfigMinorReleaseRevs = false;
                MyConditions.AllowConfigSpecificReleaseRevs = false;
                MyConditions.SpecificConfigRevsAllowed = "";
            }

            // Brother configurations depend on ConfigsEnabled; when that flag is not true, false
            // is stored even if the box is ticked.
            if ((ApplicationShared.ConfigsEnabled ?? false) == true)
            {
                if ((checkIncludeBrotherConfigs.IsChecked ?? false) == true)
                {
                    MyConditions.IncludeBrotherConfigs = true;
                }
                else
                {
                    MyConditions.IncludeBrotherConfigs = false;
                }
            }
            else
            {
                MyConditions.IncludeBrotherConfigs = false;
            }

            if ((checkReExportRevs.IsChecked ?? false) == true)
            {
                MyConditions.ReExportSameRevOk = true;
            }
            else
            {
                MyConditions.ReExportSameRevOk = false;
            }

            // Config re-export is stored as true only when configuration revisions are enabled and
            // the box is ticked.
            if (((SharedCode.RevScheme.ConfigRevsEnabled ?? false) == true) && ((checkConfigReExportRevs.IsChecked ?? false) == true))
            {
                MyConditions.ReExportSameConfigRevOk = true;
            }
            else
            {
                MyConditions.ReExportSameConfigRevOk = false;
            }

            // This is reset first so that only the two walking choices can turn it on. Choosing Do
            // Not Walk therefore always saves false.
            MyConditions.KeepWalkingAfterFailedParent = false;

            // Applies the reverse of the mapping in LoadOptions: -1 for no walk, 0 for the entire
            // tree, otherwise the combo index plus 1, so index 4 saves 5 levels. If no tree radio
            // is checked, TreeLevel keeps its previous value.
            if ((rdoDoNotWalkTree.IsChecked ?? false) == true)
            {
                MyConditions.TreeLevel = -1;
            }
            else if ((rdoWalkEntireTree.IsChecked ?? false) == true)
            {
                MyConditions.TreeLevel = 0;
                if ((checkKeepWalking.IsChecked ?? false) == true)
                {
                    MyConditions.KeepWalkingAfterFailedParent = true;
                }
            }
            else if ((rdoWalkTreeXLevels.IsChecked ?? false) == true)
            {
                MyConditions.TreeLevel = comboTreeLevels.SelectedIndex + 1;
                if ((checkKeepWalking.IsChecked ?? false) == true)
                {
                    MyConditions.KeepWalkingAfterFailedParent = true;
                }
            }
            // Stored exactly as typed, without trimming; an empty box saves an empty filter.
            MyConditions.SqlFilter = txtSqlFilter.Text;
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
    }
}
