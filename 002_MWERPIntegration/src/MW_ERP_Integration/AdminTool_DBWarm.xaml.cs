/*
 * A WPF window in which an administrator edits DBWarm rights for each group and each user: push
 * Item Master, push BOM, the legacy Item Master flag and three synch flags. On load, a background
 * worker reads every group and user ID except those tied to DBWORKS ADMIN and wraps each one in a
 * DBWarmRights object. Back on the UI thread, the window builds list labels and selects the first
 * entry of each list, and the SelectedGroup and SelectedUser setters then copy that entry's rights
 * into the checkboxes. Checkbox handlers write each click straight into the selected DBWarmRights,
 * mark the window dirty and enable Apply, while the InUpdateGroup and InUpdateUser flags mute
 * those handlers during programmatic refreshes. Apply or OK runs a second worker that saves every
 * changed entry, and its completion closes the window, returns to editing or shows an error
 * overlay. A close with unsaved edits is held back behind a confirmation overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MW_ERP_Integration
{
    /// <summary>
    /// Interaction logic for AdminTool_DBWarm.xaml
    /// </summary>
    partial class AdminTool_DBWarm : System.Windows.Window
    {
        /// <summary>
        /// Reads group and user IDs off the UI thread. Its DoWork and RunWorkerCompleted handlers
        /// are attached in Window_Loaded, which also starts it.
        /// </summary>
        System.ComponentModel.BackgroundWorker BackgroundLoad = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Runs SaveSettingsInternally off the UI thread. Its handlers are attached only in
        /// Window_Loaded, so SaveSettings must not run before the window has loaded.
        /// </summary>
        System.ComponentModel.BackgroundWorker BackgroundSave = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Set true as the last step of BackgroundLoad_Completed, once the lists and checkboxes are
        /// filled.
        /// </summary>
        bool iLoaded = false;

        /// <summary>
        /// Result of the latest save. SaveSettings resets it to true, the worker thread sets it
        /// false on any failure, and BackgroundSave_Completed reads it on the UI thread.
        /// </summary>
        bool SaveOk = false;
        /// <summary>
        /// True when the save was started by OK, so a successful save also closes the window. Apply
        /// sets it false so the window stays open.
        /// </summary>
        bool OkHit = false;
        /// <summary>
        /// Localized text naming the IDs that failed to save. It is built on the worker thread and
        /// shown in the message overlay after completion.
        /// </summary>
        string SaveErrorMsg = "";


        /// <summary>
        /// One DBWarmRights per group ID, in query order. The checkbox handlers edit these objects
        /// in place, and SaveSettingsInternally later saves the ones marked as changed.
        /// </summary>
        List<DBWarmRights> AllGroups = new List<DBWarmRights>();
        /// <summary>
        /// One DBWarmRights per user ID, in the full-name order the query returns. The lstUsers
        /// labels wrap these same objects, so edits made through the checkboxes land here.
        /// </summary>
        List<DBWarmRights> AllUsers = new List<DBWarmRights>();
        /// <summary>
        /// While true, the group checkbox handlers ignore Checked and Unchecked, because IsChecked
        /// is being set from stored rights rather than by a click.
        /// </summary>
        bool InUpdateGroup = false;
        /// <summary>
        /// Plays the same role as InUpdateGroup for the user checkboxes, including the use-group
        /// checkbox.
        /// </summary>
        bool InUpdateUser = false;


        /// <summary>
        /// Backing fields of SelectedGroup and SelectedUser. Both are null until the first
        /// selection, and the setters never set them back to null.
        /// </summary>
        DBWarmRights _selectedGroup = null;
        DBWarmRights _selectedUser = null;


        /// <summary>
        /// InitializeComponent builds the XAML controls. Data loading waits for the Loaded event,
        /// handled in Window_Loaded.
        /// </summary>
        public AdminTool_DBWarm()
        {
            InitializeComponent();
        }

        #region Save Options and Background Save
        /// <summary>
        /// Starts an asynchronous save. It resets the result fields, swaps the main grid for the
        /// spinner grid and starts BackgroundSave. Because the main grid is hidden and disabled, no
        /// checkbox can edit AllGroups or AllUsers while the worker reads them, and neither Apply
        /// nor OK can start the worker again while it is busy, which BackgroundWorker would reject
        /// with an InvalidOperationException.
        /// </summary>
        private void SaveSettings()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // The result starts optimistic, and only SaveSettingsInternally can turn it false. The
            // message is cleared so that text from an earlier failed save is never shown again.
            SaveOk = true;
            SaveErrorMsg = "";
            HideMainGrid();
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Saving: Please wait...");
            ShowBeginGrid();
            BackgroundSave.RunWorkerAsync();
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Runs on the BackgroundSave thread. It walks both lists, calls SaveRights on every entry
        /// whose ThisChanged is true and records the ID of each entry whose SaveRights returns
        /// false. A failure does not stop the loop, so every changed entry gets a save attempt, and
        /// unchanged entries are skipped entirely. It touches no controls and reports back only
        /// through SaveOk and SaveErrorMsg.
        /// </summary>
        private void SaveSettingsInternally()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // Group and user failures are tracked separately so the message heading can say which
            // of the two lists failed.
            bool WasInternallySavedGroup = true;
            System.Text.StringBuilder MsgGroup = new System.Text.StringBuilder("");

            bool WasInternallySavedUser = true;
            System.Text.StringBuilder MsgUser = new System.Text.StringBuilder("");


            foreach (DBWarmRights src in AllGroups)
            {
                if (src.ThisChanged)
                {
                    bool InternalSave = src.SaveRights();
                    if (!InternalSave)
                    {
                        WasInternallySavedGroup = false;
                        // The first failed ID is appended bare and each later one gets a leading
                        // newline. For failures on ENG and then QA, the text becomes ENG, newline,
                        // QA, with no blank line before or after.
                        if (MsgGroup.ToString() == "")
                        {
                            MsgGroup.Append(src.MyId);
                        }
                        else
                        {
                            MsgGroup.Append(System.Environment.NewLine + src.MyId);
                        }
                    }
                }
            }

            // The same pass over users, collecting failed IDs into MsgUser with the same newline
            // rule.
            foreach (DBWarmRights src in AllUsers)
            {
                if (src.ThisChanged)
                {
                    bool InternalSave = src.SaveRights();
                    if (!InternalSave)
                    {
                        WasInternallySavedUser = false;
                        if (MsgUser.ToString() == "")
                        {
                            MsgUser.Append(src.MyId);
                        }
                        else
                        {
                            MsgUser.Append(System.Environment.NewLine + src.MyId);
                        }
                    }
                }
            }


            // With no failures, SaveOk stays true and SaveErrorMsg stays empty, which
            // BackgroundSave_Completed treats as success.
            if (!WasInternallySavedGroup || !WasInternallySavedUser)
            {
                SaveOk = false;

                // All three cases share one layout: heading, blank line, failed IDs, blank line,
                // log hint. When both lists had failures, the group IDs and user IDs appear as two
                // blocks separated by a blank line.
                if (!WasInternallySavedGroup && !WasInternallySavedUser)
                {
                    SaveErrorMsg = ApplicationShared.MyLocalizer.TranslateThis("The following Groups and Users were unable to be saved:") + System.Environment.NewLine + System.Environment.NewLine + MsgGroup.ToString() + System.Environment.NewLine + System.Environment.NewLine + MsgUser.ToString() + System.Environment.NewLine + System.Environment.NewLine + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more information.");
                }
                else if (!WasInternallySavedGroup)
                {
                    // Example: a failed group ENG with no user failures gives the groups heading,
                    // a blank line, ENG, a blank line, then the hint to check the log.
                    SaveErrorMsg = ApplicationShared.MyLocalizer.TranslateThis("The following Groups were unable to be saved:") + System.Environment.NewLine + System.Environment.NewLine + MsgGroup.ToString() + System.Environment.NewLine + System.Environment.NewLine + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more information.");
                }
                else if (!WasInternallySavedUser)
                {
                    SaveErrorMsg = ApplicationShared.MyLocalizer.TranslateThis("The following Users were unable to be saved:") + System.Environment.NewLine + System.Environment.NewLine + MsgUser.ToString() + System.Environment.NewLine + System.Environment.NewLine + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more information.");
                }
            }


            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// DoWork handler. It runs on a thread-pool thread, so nothing it calls may touch WPF
        /// controls.
        /// </summary>
        private void BackgroundSave_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            SaveSettingsInternally();
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Runs on the UI thread once the save worker ends. There are three outcomes. A successful
        /// OK closes the window. A successful Apply restores the main grid and disables Apply. Any
        /// failure restores the grid, fades it and shows SaveErrorMsg, leaving Apply enabled and
        /// OptionHasChanged true so that a later close still prompts.
        /// </summary>
        private void BackgroundSave_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            if(SaveOk && OkHit)
            {
                //Close the window, we're done.
                OptionHasChanged = false;
                // OptionHasChanged was cleared just before this call, so Window_Closing lets the
                // close through without the unsaved-changes prompt.
                Close();
            }
            else
            {
                // Labels are refreshed on both the success and failure paths, because some entries
                // may have saved even when others failed.
                UpdateUiAfterSave();


                // The spinner grid is swapped back for the main grid before the success or failure
                // handling below adjusts it further.
                HideBeginGrid();
                ShowMainGrid();

                if(SaveOk)
                {
                    // Disabling Apply also changes what OK does: with Apply disabled, btnOK_Click
                    // closes at once instead of saving again.
                    btnApply.IsEnabled = false;
                    OptionHasChanged = false;
                }    
                else
                {
                    // The grid is faded before the message appears, so it stays visible but
                    // disabled at half opacity behind the error until btnMsgOk restores it.
                    FadeMainGrid();
                    ShowMessage(ApplicationShared.MyLocalizer.TranslateThis("ERROR SAVING"), SaveErrorMsg);
                }
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Asks every label in both lists to refresh its bold text after a save, and user labels
        /// also refresh their icon. The casts to GroupRightsLabel hold because LoadUi adds only
        /// such labels to the lists.
        /// </summary>
        private void UpdateUiAfterSave()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            foreach (GroupRightsLabel lbl in lstGroups.Items)
            {
                lbl.ResetBoldText();
            }

            foreach (GroupRightsLabel lbl in lstUsers.Items)
            {
                lbl.ResetBoldText();
                lbl.UpdateIcon();
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion

        #region Selected Group
        /// <summary>
        /// The group whose rights the group checkboxes show and edit. The setter ignores null and
        /// re-fills the checkboxes only when the new ID differs, ignoring case, from the current
        /// one. For example, selecting ENG while eng is current leaves the checkboxes untouched.
        /// </summary>
        private DBWarmRights SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                bool DoIt = false;
                if (value != null)
                {
                    if (_selectedGroup == null)
                    {
                        DoIt = true;
                    }
                    else
                    {
                        // Upper-casing both sides makes the comparison case-insensitive, matching
                        // how GetRights compares IDs.
                        if (_selectedGroup.MyId.ToUpper() != value.MyId.ToUpper())
                        {
                            DoIt = true;
                        }
                    }

                    if (DoIt)
                    {
                        // The field is assigned before the refresh because
                        // UpdateGroupRightsBySelectedGroup reads the new group through the getter.
                        _selectedGroup = value;

                        UpdateGroupRightsBySelectedGroup();
                    }
                }
            }
        }
        #endregion

        #region Selected User
        /// <summary>
        /// Follows the same rules as SelectedGroup and drives the user checkboxes through
        /// UpdateUserRightsBySelectedUser.
        /// </summary>
        private DBWarmRights SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                bool DoIt = false;
                if (value != null)
                {
                    if (_selectedUser == null)
                    {
                        DoIt = true;
                    }
                    else
                    {
                        if (_selectedUser.MyId.ToUpper() != value.MyId.ToUpper())
                        {
                            DoIt = true;
                        }
                    }

                    if (DoIt)
                    {
                        // The field is assigned before the refresh because
                        // UpdateUserRightsBySelectedUser reads the new user through the getter.
                        _selectedUser = value;

                        UpdateUserRightsBySelectedUser();
                    }
                }
            }
        }
        #endregion

        #region lstGroups Changed Selection
        /// <summary>
        /// Passes the selected label's DBWarmRights to the setter. When the selection clears to
        /// null, the previous group stays selected and its checkboxes stay live.
        /// </summary>
        private void lstGroups_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            if (lstGroups.SelectedItem != null)
            {
                GroupRightsLabel lbl = (GroupRightsLabel)lstGroups.SelectedItem;

                SelectedGroup = lbl.MyDBWarmRights;
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion

        #region lstUsers Changed Selection
        /// <summary>
        /// The user-list counterpart. A cleared selection likewise leaves the previous user in
        /// SelectedUser.
        /// </summary>
        private void lstUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            if (lstUsers.SelectedItem != null)
            {
                GroupRightsLabel lbl = (GroupRightsLabel)lstUsers.SelectedItem;

                SelectedUser = lbl.MyDBWarmRights;
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion


        #region Update Group Rights
        /// <summary>
        /// Copies the selected group's rights into the six group checkboxes. InUpdateGroup stays
        /// raised for the whole method because each IsChecked change fires Checked or Unchecked.
        /// Without it, those handlers would write back into the group, mark the window dirty and
        /// enable Apply merely because a group was selected. The flag must be cleared at the end,
        /// or every later click would be ignored.
        /// </summary>
        private void UpdateGroupRightsBySelectedGroup()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            InUpdateGroup = true;
            if (SelectedGroup != null)
            {
                // With a group present, the three top-level boxes are always enabled and all six
                // are shown. The synch boxes are enabled only through the legacy-flag branch
                // below.
                checkGroupIM.IsEnabled = true;
                checkGroupBOM.IsEnabled = true;
                checkGroupLegacyIM.IsEnabled = true;
                

                checkGroupIM.Visibility = System.Windows.Visibility.Visible;
                checkGroupBOM.Visibility = System.Windows.Visibility.Visible;
                checkGroupLegacyIM.Visibility = System.Windows.Visibility.Visible;
                checkGroupSynched.Visibility = System.Windows.Visibility.Visible;
                checkGroupSynchedPreviously.Visibility = System.Windows.Visibility.Visible;
                checkGroupNotSynched.Visibility = System.Windows.Visibility.Visible;


                if (SelectedGroup.AllowPushItemMaster)
                {
                    checkGroupIM.IsChecked = true;
                }
                else
                {
                    checkGroupIM.IsChecked = false;
                }

                if (SelectedGroup.AllowPushBom)
                {
                    checkGroupBOM.IsChecked = true;
                }
                else
                {
                    checkGroupBOM.IsChecked = false;
                }

                // The three synch boxes are editable only while the legacy flag is allowed. When
                // it is off, they stay visible and keep their stored values but are greyed out.
                // The LegacyIM click handlers apply the same rule.
                if (SelectedGroup.AllowItemMasterLegacyFlag)
                {
                    checkGroupLegacyIM.IsChecked = true;

                    checkGroupSynched.IsEnabled = true;
                    checkGroupSynchedPreviously.IsEnabled = true;
                    checkGroupNotSynched.IsEnabled = true;
                }
                else
                {
                    checkGroupLegacyIM.IsChecked = false;

                    checkGroupSynched.IsEnabled = false;
                    checkGroupSynchedPreviously.IsEnabled = false;
                    checkGroupNotSynched.IsEnabled = false;
                }

                // Synch values are loaded whether or not their boxes are enabled, so turning the
                // legacy flag back on shows them unchanged.
                if (SelectedGroup.AllowSynchFlag)
                {
                    checkGroupSynched.IsChecked = true;
                }
                else
                {
                    checkGroupSynched.IsChecked = false;
                }

                if (SelectedGroup.AllowSynchPrevRevFlag)
                {
                    checkGroupSynchedPreviously.IsChecked = true;
                }
                else
                {
                    checkGroupSynchedPreviously.IsChecked = false;
                }

                if (SelectedGroup.AllowNoSynchFlag)
                {
                    checkGroupNotSynched.IsChecked = true;
                }
                else
                {
                    checkGroupNotSynched.IsChecked = false;
                }
            }
            else
            {
                // This branch disables and hides all six boxes, leaving no editable control
                // without a group behind it.
                checkGroupIM.IsEnabled = false;
                checkGroupBOM.IsEnabled = false;
                checkGroupLegacyIM.IsEnabled = false;
                checkGroupSynched.IsEnabled = false;
                checkGroupSynchedPreviously.IsEnabled = false;
                checkGroupNotSynched.IsEnabled = false;

                checkGroupIM.Visibility = System.Windows.Visibility.Hidden;
                checkGroupBOM.Visibility = System.Windows.Visibility.Hidden;
                checkGroupLegacyIM.Visibility = System.Windows.Visibility.Hidden;
                checkGroupSynched.Visibility = System.Windows.Visibility.Hidden;
                checkGroupSynchedPreviously.Visibility = System.Windows.Visibility.Hidden;
                checkGroupNotSynched.Visibility = System.Windows.Visibility.Hidden;
            }
            InUpdateGroup = false;
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion

        #region Update User Rights
        /// <summary>
        /// The user counterpart of UpdateGroupRightsBySelectedGroup. It adds the use-group checkbox
        /// and is guarded by InUpdateUser for the same reason. The use-group handlers also call it,
        /// to redraw after that setting changes.
        /// </summary>
        private void UpdateUserRightsBySelectedUser()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            InUpdateUser = true;
            if (SelectedUser != null)
            {
                // The caption is built here rather than in LocalizeThis because it includes the
                // selected user's group, for example "Use Group Rights (ENG)".
                checkUserUseGroup.Content = ApplicationShared.MyLocalizer.TranslateThis("Use Group Rights") + " (" + SelectedUser.MyGroup + ")";

                checkUserUseGroup.IsEnabled = true;

                checkUserUseGroup.Visibility = System.Windows.Visibility.Visible;
                checkUserIM.Visibility = System.Windows.Visibility.Visible;
                checkUserBOM.Visibility = System.Windows.Visibility.Visible;
                checkUserLegacyIM.Visibility = System.Windows.Visibility.Visible;
                checkUserSynched.Visibility = System.Windows.Visibility.Visible;
                checkUserSynchedPreviously.Visibility = System.Windows.Visibility.Visible;
                checkUserNotSynched.Visibility = System.Windows.Visibility.Visible;
                


                // Group rights override the user's own rights. When they are in use, every
                // individual checkbox is disabled and shows the group's rights; the user's own are
                // kept in SelectedUser and shown again when group rights are unticked.
                if (!SelectedUser.UseGroupRights)
                {
                    checkUserUseGroup.IsChecked = false;
                    checkUserIM.IsEnabled = true;
                    checkUserBOM.IsEnabled = true;
                    checkUserLegacyIM.IsEnabled = true;

                    // With the user's own rights in effect, the synch boxes follow the legacy flag
                    // exactly as on the group tab.
                    if (SelectedUser.AllowItemMasterLegacyFlag)
                    {
                        checkUserSynched.IsEnabled = true;
                        checkUserSynchedPreviously.IsEnabled = true;
                        checkUserNotSynched.IsEnabled = true;
                    }
                    else
                    {
                        checkUserSynched.IsEnabled = false;
                        checkUserSynchedPreviously.IsEnabled = false;
                        checkUserNotSynched.IsEnabled = false;
                    }

                    
                }
                else
                {
                    checkUserUseGroup.IsChecked = true;
                    checkUserIM.IsEnabled = false;
                    checkUserBOM.IsEnabled = false;
                    checkUserLegacyIM.IsEnabled = false;
                    checkUserSynched.IsEnabled = false;
                    checkUserSynchedPreviously.IsEnabled = false;
                    checkUserNotSynched.IsEnabled = false;
                }

                // Checked states are set after the enabled states in both branches, always from
                // SelectedUser's own properties.
                if (SelectedUser.AllowPushItemMaster)
                {
                    checkUserIM.IsChecked = true;
                }
                else
                {
                    checkUserIM.IsChecked = false;
                }

                if (SelectedUser.AllowPushBom)
                {
                    checkUserBOM.IsChecked = true;
                }
                else
                {
                    checkUserBOM.IsChecked = false;
                }

                if (SelectedUser.AllowItemMasterLegacyFlag)
                {
                    checkUserLegacyIM.IsChecked = true;
                }
                else
                {
                    checkUserLegacyIM.IsChecked = false;
                }

                if (SelectedUser.AllowSynchFlag)
                {
                    checkUserSynched.IsChecked = true;
                }
                else
                {
                    checkUserSynched.IsChecked = false;
                }

                if (SelectedUser.AllowSynchPrevRevFlag)
                {
                    checkUserSynchedPreviously.IsChecked = true;
                }
                else
                {
                    checkUserSynchedPreviously.IsChecked = false;
                }

                if (SelectedUser.AllowNoSynchFlag)
                {
                    checkUserNotSynched.IsChecked = true;
                }
                else
                {
                    checkUserNotSynched.IsChecked = false;
                }
            }
            else
            {
                // With no user, every user checkbox is disabled and hidden, use-group included.
                checkUserUseGroup.IsEnabled = false;
                checkUserIM.IsEnabled = false;
                checkUserBOM.IsEnabled = false;
                checkUserLegacyIM.IsEnabled = false;
                checkUserSynched.IsEnabled = false;
                checkUserSynchedPreviously.IsEnabled = false;
                checkUserNotSynched.IsEnabled = false;


                checkUserUseGroup.Visibility = System.Windows.Visibility.Hidden;
                checkUserIM.Visibility = System.Windows.Visibility.Hidden;
                checkUserBOM.Visibility = System.Windows.Visibility.Hidden;
                checkUserLegacyIM.Visibility = System.Windows.Visibility.Hidden;
                checkUserSynched.Visibility = System.Windows.Visibility.Hidden;
                checkUserSynchedPreviously.Visibility = System.Windows.Visibility.Hidden;
                checkUserNotSynched.Visibility = System.Windows.Visibility.Hidden;
            }
            // Clearing the flag re-arms the user handlers. It must happen on every path, including
            // when this runs from inside a use-group handler.
            InUpdateUser = false;
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion


        #region Get User and Group Rights
        /// <summary>
        /// Finds a user's DBWarmRights by ID in AllUsers through GetRights, wrapped in trace
        /// logging. It returns null when no user matches.
        /// </summary>
        private DBWarmRights GetUserRights(string id)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), id);
            DBWarmRights result = GetRights(DBWarmRights.RightTypes.User, id);
            if (result == null)
            {
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), id + "|NULL");
            }
            else
            {
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), id + "|NULL");
            }
            return result;
        }

        /// <summary>
        /// Finds a group's DBWarmRights by ID in AllGroups through GetRights, wrapped in trace
        /// logging. It returns null when no group matches.
        /// </summary>
        private DBWarmRights GetGroupRights(string id)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), id);
            DBWarmRights result = GetRights(DBWarmRights.RightTypes.Group, id);
            if (result == null)
            {
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), id + "|NULL");
            }
            else
            {
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), id + "|NULL");
            }
            return result;
        }


        /// <summary>
        /// A linear search of AllGroups or AllUsers, chosen by rType; any value other than Group
        /// selects users. IDs match case-insensitively through ToUpper, so "eng" finds "ENG". The
        /// first match wins, and null comes back when nothing matches or the list is empty. id must
        /// not be null, since id.ToUpper() would throw.
        /// </summary>
        private DBWarmRights GetRights(DBWarmRights.RightTypes rType, string id)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), rType.ToString() + "|" + id);

            DBWarmRights result = null;

            List<DBWarmRights> GroupOrUser = null;
            if(rType == DBWarmRights.RightTypes.Group)
            {
                GroupOrUser = AllGroups;
            }
            else
            {
                GroupOrUser = AllUsers;
            }

            foreach (DBWarmRights dbWarmRights in GroupOrUser)
            {
                if(dbWarmRights.MyId.ToUpper() == id.ToUpper())
                {
                    result = dbWarmRights;
                    break;
                }
            }

            if (result == null)
            {
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), rType.ToString() + "|" + id + "|NULL");
            }
            else
            {
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), rType.ToString() + "|" + id + "|NULL");
            }
            return result;
        }
        #endregion


        #region Load Event and Background Load
        /// <summary>
        /// Restores the saved window position, localizes the title and spinner text, attaches both
        /// workers' handlers and starts the load. The handlers are attached before RunWorkerAsync
        /// so the completion event cannot be missed.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            

            Title = ApplicationShared.MyLocalizer.TranslateThis("ERP Integration Settings: DBWarm");


            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Loading: Please wait...");
            
            BackgroundLoad.DoWork += new System.ComponentModel.DoWorkEventHandler(BackgroundLoad_DoWork);
            BackgroundLoad.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BackgroundLoad_Completed);
            
            BackgroundSave.DoWork += new System.ComponentModel.DoWorkEventHandler(BackgroundSave_DoWork);
            BackgroundSave.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BackgroundSave_Completed);


            // The spinner grid stays up until BackgroundLoad_Completed swaps in the main grid.
            BackgroundLoad.RunWorkerAsync();

        }

        /// <summary>
        /// Runs on a worker thread and only fills AllGroups, then AllUsers. The controls are built
        /// afterwards on the UI thread in BackgroundLoad_Completed.
        /// </summary>
        private void BackgroundLoad_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            LoadAllGroups();
            LoadAllUsers();
        }

        /// <summary>
        /// UI-thread completion of the load. It builds the list labels, translates the static text
        /// and then replaces the spinner with the main grid.
        /// </summary>
        private void BackgroundLoad_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            LoadUi();
            LocalizeThis();

            HideBeginGrid();
            ShowMainGrid();

            // Setting Topmost and then clearing it raises the window above others once, without
            // leaving it always on top.
            Topmost = true;
            Topmost = false;

            // Marks that both lists and the UI are populated.
            iLoaded = true;
        }

        /// <summary>
        /// Fetches every group ID except DBWORKS ADMIN, sorted by ID, and appends a Group-type
        /// DBWarmRights to AllGroups for each one.
        /// </summary>
        private void LoadAllGroups()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            string sql = "SELECT GROUP_ID FROM DBWARM WHERE GROUP_ID <> 'DBWORKS ADMIN' ORDER BY GROUP_ID";
            List<string> temp = SharedCode.DBConnection.GetAllValues(sql);
            foreach (string s in temp)
            {
                DBWarmRights rights = new DBWarmRights(DBWarmRights.RightTypes.Group, s);
                AllGroups.Add(rights);
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Fetches user IDs from DBWORKS_USERS, skipping users whose group is DBWORKS ADMIN, sorted
        /// by full name, and appends a User-type DBWarmRights to AllUsers for each one.
        /// </summary>
        private void LoadAllUsers()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            string sql = "SELECT USER_ID FROM DBWORKS_USERS WHERE GROUP_ID <> 'DBWORKS ADMIN' ORDER BY FULLNAME";
            List<string> temp = SharedCode.DBConnection.GetAllValues(sql);
            foreach (string s in temp)
            {
                DBWarmRights rights = new DBWarmRights(DBWarmRights.RightTypes.User, s);
                AllUsers.Add(rights);
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Adds one GroupRightsLabel per rights object, in list order, with the ID stored in Tag.
        /// Setting SelectedIndex to 0 raises SelectionChanged, which runs the setter and fills the
        /// checkboxes for the first group and first user. If a list is empty, nothing is selected
        /// and that tab's checkboxes keep their XAML state.
        /// </summary>
        private void LoadUi()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            foreach (DBWarmRights rights in AllGroups)
            {
                GroupRightsLabel lbl = new GroupRightsLabel(rights);
                lbl.Tag = rights.MyId;
                lstGroups.Items.Add(lbl);
            }

            foreach (DBWarmRights rights in AllUsers)
            {
                GroupRightsLabel lbl = new GroupRightsLabel(rights);
                lbl.Tag = rights.MyId;
                lstUsers.Items.Add(lbl);
            }

            if (lstGroups.Items.Count > 0)
            {
                lstGroups.SelectedIndex = 0;
            }

            if (lstUsers.Items.Count > 0)
            {
                lstUsers.SelectedIndex = 0;
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Sets translated text on the tabs, checkboxes, buttons and overlays. The use-group
        /// caption is left out because UpdateUserRightsBySelectedUser rebuilds it for each user.
        /// </summary>
        private void LocalizeThis()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            tabGroups.Header = ApplicationShared.MyLocalizer.TranslateThis("Groups");
            checkGroupIM.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Pushing Item Master Data to ERP");
            checkGroupBOM.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Pushing BOM Data to ERP");
            checkGroupLegacyIM.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Manually Setting the Item Master Flag (for Legacy Data)");
            checkGroupSynched.Content = ApplicationShared.MyLocalizer.TranslateThis("Synched (This Revision)");
            checkGroupSynchedPreviously.Content = ApplicationShared.MyLocalizer.TranslateThis("Synched (Previous Revision)");
            checkGroupNotSynched.Content = ApplicationShared.MyLocalizer.TranslateThis("Never Synched");


            tabUsers.Header = ApplicationShared.MyLocalizer.TranslateThis("Users");
            checkUserIM.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Pushing Item Master Data to ERP");
            checkUserBOM.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Pushing BOM Data to ERP");
            checkUserLegacyIM.Content = ApplicationShared.MyLocalizer.TranslateThis("Allow Manually Setting the Item Master Flag (for Legacy Data)");
            checkUserSynched.Content = ApplicationShared.MyLocalizer.TranslateThis("Synched (This Revision)");
            checkUserSynchedPreviously.Content = ApplicationShared.MyLocalizer.TranslateThis("Synched (Previous Revision)");
            checkUserNotSynched.Content = ApplicationShared.MyLocalizer.TranslateThis("Never Synched");


            btnApply.Content = ApplicationShared.MyLocalizer.TranslateThis("Apply");
            btnOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            btnCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");

            btnMsgOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");


            lblUnsavedChangesTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Unsaved Changes");
            lblUnsavedChangesMessage.Text = ApplicationShared.MyLocalizer.TranslateThis("Some changes have not been saved.") + System.Environment.NewLine + System.Environment.NewLine + ApplicationShared.MyLocalizer.TranslateThis("Would you like to close without saving?");
            btnUnsavedChangesClose.Content = ApplicationShared.MyLocalizer.TranslateThis("Close Without Saving");
            btnUnsavedChangesCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel Close");


            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion


        #region Buttons
        //Apply
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Clearing OkHit makes a successful save return to editing instead of closing.
            OkHit = false;
            SaveSettings();
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        //OK
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // An enabled Apply button means there is something to save. In that case OK saves and
            // the window closes from BackgroundSave_Completed; otherwise the window closes at
            // once.
            if (btnApply.IsEnabled)
            {
                OkHit = true;
                SaveSettings();
            }
            else
            {
                Close();
            }

            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        //Message Within Window OK
        private void btnMsgOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Dismisses the error overlay and restores the main grid to full opacity, with OK and
            // Cancel again taking Enter and Esc.
            HideMessage();
            ShowMainGrid();
        }
        //Cancel
        bool CancelClicked = false;
        /// <summary>
        /// Setting CancelClicked before Close makes Window_Closing skip the unsaved-changes prompt,
        /// so unsaved edits are dropped.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            CancelClicked = true;
            Close();
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        //Cancel Close
        private void btnUnsavedChangesCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Returns to editing without closing. OptionHasChanged stays true, so the next close
            // prompts again.
            HideUnsavedChangesGrid();
            ShowMainGrid();
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        //Close Anyway
        private void btnUnsavedChangesClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Uses the same bypass as Cancel: the flag lets this Close pass Window_Closing while
            // edits are still unsaved.
            CancelClicked = true;
            Close();
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }
        #endregion


        #region Show and Hide Grids
        //Unsaved Changes
        private void ShowUnsavedChangesGrid()
        {
            // Shows the unsaved-changes overlay. While it is up, Enter closes without saving and
            // Esc cancels the close.
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            gridUnsavedChanges.IsEnabled = true;
            gridUnsavedChanges.Visibility = System.Windows.Visibility.Visible;

            btnUnsavedChangesClose.IsDefault = true;
            btnUnsavedChangesCancel.IsCancel = true;

            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        private void HideUnsavedChangesGrid()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // The keyboard roles are cleared so that ShowMainGrid can hand Enter and Esc back to
            // OK and Cancel.
            gridUnsavedChanges.IsEnabled = false;
            gridUnsavedChanges.Visibility = System.Windows.Visibility.Hidden;

            btnUnsavedChangesClose.IsDefault = false;
            btnUnsavedChangesCancel.IsCancel = false;

            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }


        //Main
        private void ShowMainGrid()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Full opacity undoes FadeMainGrid. OK takes Enter and Cancel takes Esc.
            gridMain.IsEnabled = true;
            gridMain.Visibility = System.Windows.Visibility.Visible;
            gridMain.Opacity = 1.0;

            btnOk.IsDefault = true;
            btnCancel.IsCancel = true;
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        private void FadeMainGrid()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            // Fading keeps the main grid visible but disabled behind a message or prompt. It also
            // removes the default role from OK and the cancel role from Cancel so Enter and Esc
            // reach the overlay.
            gridMain.IsEnabled = false;
            gridMain.Visibility = System.Windows.Visibility.Visible;
            gridMain.Opacity = 0.5;

            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        private void HideMainGrid()
        {
            // Used while the spinner is shown. Opacity is reset to 1 so a later ShowMainGrid
            // starts clean, and OK and Cancel lose their keyboard roles.
            gridMain.IsEnabled = false;
            gridMain.Visibility = System.Windows.Visibility.Hidden;
            gridMain.Opacity = 1.0;

            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
        }

        //Begin
        private void HideBeginGrid()
        {
            // Hides and disables the spinner grid that SaveSettings and the initial load display.
            gridBegin.IsEnabled = false;
            gridBegin.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowBeginGrid()
        {
            gridBegin.IsEnabled = true;
            gridBegin.Visibility = System.Windows.Visibility.Visible;
        }

        //Message
        private void ShowMessage(string title, string message)
        {
            // Fills the message overlay and shows it above the faded main grid.
            lblMsgTitle.Text = title;
            lblMsgMessage.Text = message;


            gridMsg.IsEnabled = true;
            gridMsg.Visibility = System.Windows.Visibility.Visible;

            // btnMsgOk is both the default and the cancel button, so either Enter or Esc dismisses
            // the message.
            btnMsgOk.IsDefault = true;
            btnMsgOk.IsCancel = true;
        }

        private void HideMessage()
        {
            // Hands the keyboard roles back before hiding the overlay. btnMsgOk_Click then
            // restores them to OK and Cancel through ShowMainGrid.
            btnMsgOk.IsDefault = false;
            btnMsgOk.IsCancel = false;

            gridMsg.IsEnabled = false;
            gridMsg.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Becomes true on any checkbox edit and is cleared only by a successful save. While it is
        /// true, Window_Closing prompts before closing.
        /// </summary>
        bool OptionHasChanged = false;
        /// <summary>
        /// Called by every checkbox handler after it edits rights. It enables Apply
        /// unconditionally, with no comparison against the stored values.
        /// </summary>
        private void PossiblyEnableApplyButton()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            OptionHasChanged = true;
            btnApply.IsEnabled = true;
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        #region Checkbox Checked/UnChecked
        /// <summary>
        /// The pattern shared by every group checkbox handler below. A programmatic refresh marked
        /// by InUpdateGroup is skipped. Otherwise the new value is written into SelectedGroup, the
        /// window is marked dirty and the selected label is refreshed.
        /// </summary>
        private void checkGroupIM_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowPushItemMaster = true;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupIM_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowPushItemMaster = false;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }


        /// <summary>
        /// Same pattern as the other group handlers, acting on the group's BOM push right.
        /// </summary>
        private void checkGroupBOM_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowPushBom = true;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupBOM_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowPushBom = false;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }


        /// <summary>
        /// Besides storing the flag, this enables the three group synch boxes, matching the rule in
        /// UpdateGroupRightsBySelectedGroup.
        /// </summary>
        private void checkGroupLegacyIM_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowItemMasterLegacyFlag = true;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();

                checkGroupSynched.IsEnabled = true;
                checkGroupSynchedPreviously.IsEnabled = true;
                checkGroupNotSynched.IsEnabled = true;
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Disables the three group synch boxes again. Their checked values and stored flags stay
        /// as they were.
        /// </summary>
        private void checkGroupLegacyIM_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowItemMasterLegacyFlag = false;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();

                checkGroupSynched.IsEnabled = false;
                checkGroupSynchedPreviously.IsEnabled = false;
                checkGroupNotSynched.IsEnabled = false;
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }




        /// <summary>
        /// Turns on group rights for the user and then redraws. The redraw raises InUpdateUser
        /// itself, so the checkbox changes it makes do not re-enter these handlers.
        /// </summary>
        private void checkUserUseGroup_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.UseGroupRights = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();

                // The checkboxes now show the group's rights, greyed out.
                UpdateUserRightsBySelectedUser();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        /// <summary>
        /// Turns group rights off for the user, then redraws through the same guarded refresh.
        /// </summary>
        private void checkUserUseGroup_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.UseGroupRights = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();

                // The checkboxes show the user's own rights again, enabled as they allow.
                UpdateUserRightsBySelectedUser();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// The pattern shared by every user checkbox handler below. A refresh marked by
        /// InUpdateUser is skipped. Otherwise the value is written into SelectedUser, the window is
        /// marked dirty and the selected user label is refreshed.
        /// </summary>
        private void checkUserIM_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowPushItemMaster = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserIM_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowPushItemMaster = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }
        
        /// <summary>
        /// Same user-handler pattern, acting on the user's BOM push right.
        /// </summary>
        private void checkUserBOM_Checked(object sender, RoutedEventArgs e)
        {
            if(!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowPushBom = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserBOM_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowPushBom = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }


        /// <summary>
        /// Besides storing the flag, this enables the three user synch boxes. It is reachable only
        /// while the user's own rights are in effect, because the redraw disables this box whenever
        /// group rights are used.
        /// </summary>
        private void checkUserLegacyIM_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowItemMasterLegacyFlag = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();

                checkUserSynched.IsEnabled = true;
                checkUserSynchedPreviously.IsEnabled = true;
                checkUserNotSynched.IsEnabled = true;
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Disables the three user synch boxes. Their checked values and stored flags are kept.
        /// </summary>
        private void checkUserLegacyIM_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowItemMasterLegacyFlag = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();

                checkUserSynched.IsEnabled = false;
                checkUserSynchedPreviously.IsEnabled = false;
                checkUserNotSynched.IsEnabled = false;
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Refreshes the bold text of the selected group label after an edit. It does nothing when
        /// the list has no selection.
        /// </summary>
        private void SelectedGroupChanged()
        {
            if (lstGroups.SelectedItem != null)
            {
                GroupRightsLabel lbl = (GroupRightsLabel)lstGroups.SelectedItem;
                lbl.ResetBoldText();
            }
        }

        /// <summary>
        /// The user-list counterpart of SelectedGroupChanged.
        /// </summary>
        private void SelectedUserChanged()
        {
            if (lstUsers.SelectedItem != null)
            {
                GroupRightsLabel lbl = (GroupRightsLabel)lstUsers.SelectedItem;
                lbl.ResetBoldText();
            }
        }

        /// <summary>
        /// The three user synch handlers follow the common pattern. Their boxes are enabled only
        /// while the legacy flag is on and group rights are off.
        /// </summary>
        private void checkUserSynched_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowSynchFlag = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserSynched_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowSynchFlag = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserSynchedPreviously_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowSynchPrevRevFlag = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserSynchedPreviously_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowSynchPrevRevFlag = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserNotSynched_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowNoSynchFlag = true;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkUserNotSynched_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateUser)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedUser.AllowNoSynchFlag = false;
                PossiblyEnableApplyButton();
                SelectedUserChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }


        /// <summary>
        /// The three group synch handlers follow the common pattern. Their boxes are enabled only
        /// while the group's legacy flag is on.
        /// </summary>
        private void checkGroupSynched_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowSynchFlag = true;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupSynched_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowSynchFlag = false;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupSynchedPreviously_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowSynchPrevRevFlag = true;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupSynchedPreviously_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowSynchPrevRevFlag = false;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupNotSynched_Checked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowNoSynchFlag = true;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        private void checkGroupNotSynched_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!InUpdateGroup)
            {
                SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                SelectedGroup.AllowNoSynchFlag = false;
                PossiblyEnableApplyButton();
                SelectedGroupChanged();
                SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
        }

        #endregion

        #region Prompt on Cancel if Unsaved Changes
        /// <summary>
        /// Intercepts every close that did not come from Cancel or Close Without Saving, including
        /// the title-bar close button. With unsaved edits, it cancels the close, fades the main
        /// grid and shows the prompt; otherwise the close proceeds.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!(CancelClicked))
            {
                if (OptionHasChanged)
                {
                    FadeMainGrid();
                    ShowUnsavedChangesGrid();
                    e.Cancel = true;
                }
            }
        }
        #endregion

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Stores the window position, which Window_Loaded restores the next time the window
            // opens.
            SharedCode.WinPositions.SaveWindowPosition(this);
        }
    }
}
