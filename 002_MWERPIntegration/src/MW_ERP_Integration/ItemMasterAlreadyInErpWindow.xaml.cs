/*
 * Lets the user set a manual Item Master flag on a comma-separated list of document uids, then
 * writes it to the document and revision tables. On load, ActionAllowedThisUser fills AllowedFlags
 * from the user's group and rights. More than one allowed flag shows a selection grid; exactly one
 * goes straight to a confirmation grid; none shows a not-allowed grid. Choosing a flag sets
 * SelectedFlag and starts a BackgroundWorker, which runs ProcessDocUidList on a worker thread.
 * That method reports stage text through the shared PrgMsg field and leaves Errors, EndTitle and
 * EndMsg set. The completion handler then either closes the window or shows those values in the
 * message grid.
 */
using GARVAREN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MW_ERP_Integration
{
    /// <summary>
    /// Interaction logic for ItemMasterAlreadyInErpWindow.xaml
    /// </summary>
    internal partial class ItemMasterAlreadyInErpWindow : Window
    {
        /// <summary>
        /// The three flags a user can set by hand. Their numeric values 0, 1 and 2 are passed as
        /// ints to the event log, so reordering the members changes what gets logged.
        /// </summary>
        private enum FlagTypes
        {
            Synched,
            OutOfDate,
            NotSynched
        }

        /// <summary>
        /// Filled only by ActionAllowedThisUser, always in the order Synched, OutOfDate,
        /// NotSynched. Its count decides between the selection grid and the confirmation grid.
        /// </summary>
        private List<FlagTypes> AllowedFlags = new List<FlagTypes>();
        /// <summary>
        /// Null until the user picks a flag. It is set by ShowConfirmGrid or btnOkFlag_Click before
        /// the worker starts, and the worker only reads it.
        /// </summary>
        private FlagTypes? SelectedFlag = null;
        /// <summary>
        /// Created on the UI thread, so its ProgressChanged and RunWorkerCompleted handlers run
        /// back on the UI thread while DoWork runs on a pool thread.
        /// </summary>
        private BackgroundWorker BackgroundLoad = new BackgroundWorker();
        /// <summary>
        /// Raw comma-separated uid list from the caller, split and parsed only inside
        /// ProcessDocUidList.
        /// </summary>
        private string DocUids = "";
        /// <summary>
        /// Counts every entry of the split list, including entries that fail to parse.
        /// </summary>
        private int totalDocs = 0;
        /// <summary>
        /// Set by the worker or the completion handler; true keeps the window open with a message,
        /// false closes it silently.
        /// </summary>
        private bool Errors = false;
        /// <summary>
        /// Default success texts, overwritten by whichever failure branch applies; they are shown
        /// only when Errors is true.
        /// </summary>
        private string EndTitle = ApplicationShared.MyLocalizer.TranslateThis("All Documents Updated");
        private string EndMsg = ApplicationShared.MyLocalizer.TranslateThis("All selected documents have been updated.");
        /// <summary>
        /// Written on the worker thread just before each ReportProgress call and read on the UI
        /// thread by UpdateUi.
        /// </summary>
        private string PrgMsg = "";
        /// <summary>
        /// Uids that passed the compliance check. Being in this list does not mean the database
        /// write succeeded.
        /// </summary>
        private List<long> DocsUpdated = new List<long>();
        /// <summary>
        /// Uids that parsed but failed the compliance check; unparsable entries land in neither
        /// list.
        /// </summary>
        private List<long> DocsNotUpdated = new List<long>();

        /// <summary>
        /// Only wires the worker's handlers and stores the uid list; nothing runs until an OK
        /// button starts the worker.
        /// </summary>
        public ItemMasterAlreadyInErpWindow(string uidList)
        {
            InitializeComponent();
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Running Checks: Please wait...");
            BackgroundLoad.WorkerReportsProgress = true;
            BackgroundLoad.DoWork += BackgroundLoad_DoWork;
            BackgroundLoad.RunWorkerCompleted += BackgroundLoad_Completed;
            BackgroundLoad.ProgressChanged += BackgroundLoad_UpdateProgress;
            DocUids = uidList;
        }
        #region Background Load

        /// <summary>
        /// Runs on a pool thread, so it must not touch controls; an exception thrown here reaches
        /// the completion handler as e.Error.
        /// </summary>
        private void BackgroundLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            ProcessDocUidList();
        }

        /// <summary>
        /// Runs on the UI thread after ProcessDocUidList finishes or throws.
        /// </summary>
        private void BackgroundLoad_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (DocsUpdated.Count > 0)
            {
                // Refreshes whenever at least one document passed the check, even if the later
                // database write failed.
                SharedCode.MyMwPdmApi.RefreshBrowser();
            }
            // An exception in the worker is logged and shown; the window does not close as done.
            if (e.Error != null)
            {
                SharedCode.Log.WriteError(e.Error, "Unable to set the flag", GetType().FullName, "BackgroundLoad_Completed");
                Errors = true;
                EndTitle = ApplicationShared.MyLocalizer.TranslateThis("ERROR");
                EndMsg = e.Error.Message;
            }
            if (Errors)
            {
                HideBeginGrid();
                ShowMessageGrid(EndTitle, EndMsg);
                // Setting Topmost on and straight off brings the window in front of other windows
                // without leaving it pinned there.
                this.Topmost = true;
                this.Topmost = false;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress(0); the percentage is ignored and only
        /// PrgMsg is shown.
        /// </summary>
        private void BackgroundLoad_UpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            UpdateUi();
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Works in three stages: it checks every uid, then updates the document table, then the
        /// revision table. Finally it picks the result message. Each later stage runs only if the
        /// one before succeeded.
        /// </summary>
        private void ProcessDocUidList()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool DocsUpdatedOk = false;
            bool RevsUpdatedOk = false;
            // Maps SelectedFlag to the condition type used by the compliance check; any value
            // other than OutOfDate or NotSynched, null included, keeps ManualFlag_Synched.
            ItemMasterConditions.ItemMasterConditionsType manualFlagType = ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched;
            if (SelectedFlag == FlagTypes.OutOfDate)
            {
                manualFlagType = ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate;
            }
            else if (SelectedFlag == FlagTypes.NotSynched)
            {
                manualFlagType = ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched;
            }
            // Example: "12,abc,40" splits into three entries, so totalDocs is 3. "abc" fails to
            // parse and is skipped without being counted as not updated. An empty list still
            // yields one empty entry, so totalDocs is 1.
            string[] SelectedUids = DocUids.Split(',');
            totalDocs = SelectedUids.Count();
            foreach (string uidStr in SelectedUids)
            {
                bool success = false;
                long longUid = 0;
                success = long.TryParse(uidStr, out longUid);
                if (success == true)
                {
                    // Each uid is checked one at a time against the rules for the chosen flag; the
                    // result only sorts it into one of the two lists.
                    if (ApplicationShared.IsOkToPassItemMasterInfo(longUid, manualFlagType) == true)
                    {
                        SharedCode.Log.WriteDebug("About to add to docs updated: " + longUid.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        DocsUpdated.Add(longUid);
                        SharedCode.Log.WriteDebug("After add to docs updated: " + longUid.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    }
                    else
                    {
                        SharedCode.Log.WriteDebug("About to add to docs NOT updated: " + longUid.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        DocsNotUpdated.Add(longUid);
                        SharedCode.Log.WriteDebug("After add to docs NOT updated: " + longUid.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    }
                }
            }

            SharedCode.Log.WriteDebug("Docs To Update: " + DocsUpdated.Count.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // With no compliant documents, both database stages are skipped, and DocsUpdatedOk and
            // RevsUpdatedOk stay false.
            if (DocsUpdated.Count > 0)
            {
                PrgMsg = ApplicationShared.MyLocalizer.TranslateThis("Updating") + " " + SharedCode.Localizer.DocTable;
                BackgroundLoad.ReportProgress(0);
                // The worker pauses half a second after each progress report so the new stage text
                // stays on screen before work continues.
                Thread.Sleep(500);
                StringBuilder allUids = new StringBuilder("");
                // Joins the compliant uids with commas for the IN clauses below; for example, [12,
                // 40] becomes "12,40" and then "IN (12,40)".
                foreach (long uid in DocsUpdated)
                {
                    if (allUids.ToString() == "")
                    {
                        allUids.Append(uid.ToString());
                    }
                    else
                    {
                        allUids.Append("," + uid.ToString());
                    }
                }
                SharedCode.Log.WriteDebug("allUids: " + allUids.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                // Single quotes in the user name are doubled so the name fits inside a quoted SQL
                // string literal.
                string myUser = SharedCode.MyMwPdmApi.MyUserName.Replace("'", "''");
                StringBuilder sbSql = new StringBuilder("");
                string mySql = "";
                sbSql.Append("UPDATE " + SharedCode.Localizer.DocTable + " SET ");
                // Builds the SET clause for the document table; each case writes the item master
                // revision, the config revision, who set it and when.
                switch (SelectedFlag)
                {
                    case FlagTypes.Synched:
                        // Copies each row's own current revision and config revision into the item
                        // master columns and stamps the user and the server time.
                        sbSql.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = " + SharedCode.Localizer.RevField + ", " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = " + SharedCode.Localizer.ConfigRevField + ",");
                        sbSql.Append(" " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + myUser + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GETDATE()");
                        break;
                    case FlagTypes.OutOfDate:
                        // With configurations off, only the revision column gets the PREVIOUS_REV
                        // marker and the config revision column is left as it was.
                        if (ApplicationShared.ConfigsEnabled == true)
                        {
                            sbSql.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = 'PREVIOUS_REV', " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = 'PREVIOUS_REV',");
                            sbSql.Append(" " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + myUser + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GETDATE()");
                        }
                        else
                        {
                            sbSql.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = 'PREVIOUS_REV',");
                            sbSql.Append(" " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + myUser + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GETDATE()");
                        }
                        break;
                    case FlagTypes.NotSynched:
                        // Clearing all four columns returns the documents to the never-synched
                        // state.
                        sbSql.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = NULL, " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = NULL, " + DBTablesAndFields.FieldDocumentItemMasterBy + " = NULL, " + DBTablesAndFields.FieldDocumentItemMasterDate + " = NULL");
                        break;
                }
                sbSql.Append(" WHERE " + SharedCode.Localizer.UidField + " IN (" + allUids.ToString() + ")");
                // For Synched, documents in the new state are excluded here and handled by the
                // second update below.
                if (SelectedFlag == FlagTypes.Synched)
                {
                    sbSql.Append(" AND " + SharedCode.Localizer.StateField + " <> '" + SharedCode.Localizer.NewState.Replace("'", "''") + "'");
                }
                mySql = sbSql.ToString();
                if (mySql != "")
                {
                    DocsUpdatedOk = SharedCode.DBConnection.ExecuteCommand(mySql);
                    // Documents still in the new state get the new-state text itself as their item
                    // master revision instead of a revision value. This second update's result is
                    // not used for the success flags.
                    if (SelectedFlag == FlagTypes.Synched)
                    {
                        sbSql = new StringBuilder("");
                        sbSql.Append("UPDATE " + SharedCode.Localizer.DocTable + " SET ");
                        sbSql.Append(DBTablesAndFields.FieldDocumentItemMasterRev + " = '" + SharedCode.Localizer.NewState.Replace("'", "''") + "', " + DBTablesAndFields.FieldDocumentItemMasterConfigRev + " = " + SharedCode.Localizer.ConfigRevField + ",");
                        sbSql.Append(" " + DBTablesAndFields.FieldDocumentItemMasterBy + " = '" + myUser + "', " + DBTablesAndFields.FieldDocumentItemMasterDate + " = GETDATE()");
                        sbSql.Append(" WHERE " + SharedCode.Localizer.UidField + " IN (" + allUids.ToString() + ")");
                        sbSql.Append(" AND " + SharedCode.Localizer.StateField + " = '" + SharedCode.Localizer.NewState.Replace("'", "''") + "'");
                        bool WorkInProgressResult = SharedCode.DBConnection.ExecuteCommand(sbSql.ToString());
                    }
                    // The event log entry depends only on the first document-table update and
                    // receives the whole compliant uid list.
                    if (DocsUpdatedOk)
                    {
                        ApplicationShared.AddSetFlagEventToEventLog(allUids.ToString(), (int)SelectedFlag);
                    }
                }
                else
                {
                    DocsUpdatedOk = false;
                }
                // The revision table is touched only after the document table update reports
                // success; RevsUpdatedOk starts true and any failed command below sets it back to
                // false.
                if (DocsUpdatedOk)
                {
                    RevsUpdatedOk = true;
                    PrgMsg = ApplicationShared.MyLocalizer.TranslateThis("Updating") + " " + SharedCode.Localizer.RevTable;
                    BackgroundLoad.ReportProgress(0);
                    Thread.Sleep(500);
                    // For NotSynched, the set-by and date columns are cleared on every revision
                    // row of each document, not just the current one.
                    if (SelectedFlag == FlagTypes.NotSynched)
                    {
                        mySql = "UPDATE " + SharedCode.Localizer.RevTable + " SET " + DBTablesAndFields.FieldRevisionsImBy + " = NULL, " + DBTablesAndFields.FieldRevisionsImDate + " = NULL WHERE " + SharedCode.Localizer.DocUidField + " IN (" + allUids.ToString() + ")";
                        RevsUpdatedOk = SharedCode.DBConnection.ExecuteCommand(mySql);
                    }
                    else
                    {
                        // Re-reads which of the compliant uids exist in the document table, then
                        // handles each one on its own.
                        mySql = "SELECT " + SharedCode.Localizer.UidField + " FROM " + SharedCode.Localizer.DocTable + " WHERE " + SharedCode.Localizer.UidField + " IN (" + allUids.ToString() + ")";
                        List<string> allUidList = SharedCode.DBConnection.GetAllValues(mySql);
                        foreach (string strUid in allUidList)
                        {
                            // Only the revision row matching the document's current revision is
                            // changed; a document with an empty revision is skipped and does not
                            // count as a failure.
                            string docRev = SharedCode.DBConnection.GetDocumentValue(Convert.ToInt64(strUid), SharedCode.Localizer.RevField);
                            if (docRev != "")
                            {
                                mySql = "";
                                switch (SelectedFlag)
                                {
                                    case FlagTypes.Synched:
                                        // Stamps the current user and server time on the revision
                                        // row that is now synched.
                                        mySql = "UPDATE " + SharedCode.Localizer.RevTable + " SET " + DBTablesAndFields.FieldRevisionsImBy + " = '" + SharedCode.MyMwPdmApi.MyUserName.Replace("'", "''") + "', " + DBTablesAndFields.FieldRevisionsImDate + " = GETDATE() WHERE " + SharedCode.Localizer.DocUidField + " = " + strUid + " AND " + SharedCode.Localizer.RevField + " = '" + docRev.Replace("'", "''") + "'";
                                        break;
                                    case FlagTypes.OutOfDate:
                                        // Out of date clears the stamp on the current revision
                                        // row.
                                        mySql = "UPDATE " + SharedCode.Localizer.RevTable + " SET " + DBTablesAndFields.FieldRevisionsImBy + " = NULL, " + DBTablesAndFields.FieldRevisionsImDate + " = NULL WHERE " + SharedCode.Localizer.DocUidField + " = " + strUid + " AND " + SharedCode.Localizer.RevField + " = '" + docRev.Replace("'", "''") + "'";
                                        break;
                                    case FlagTypes.NotSynched:
                                        mySql = "UPDATE " + SharedCode.Localizer.RevTable + " SET " + DBTablesAndFields.FieldRevisionsImBy + " = NULL, " + DBTablesAndFields.FieldRevisionsImDate + " = NULL WHERE " + SharedCode.Localizer.DocUidField + " = " + strUid + " AND " + SharedCode.Localizer.RevField + " = '" + docRev.Replace("'", "''") + "'";
                                        break;
                                }
                                bool success = false;
                                if (mySql != "")
                                {
                                    success = SharedCode.DBConnection.ExecuteCommand(mySql);
                                }
                                // One failed row update marks the whole revision stage as failed,
                                // but the loop still goes on with the remaining documents.
                                if (success == false)
                                {
                                    RevsUpdatedOk = false;
                                }
                            }
                        }
                    }
                }
            }
            // Chooses a single outcome in priority order. The order is no compliant documents,
            // then some non-compliant ones, then a document table failure, then a revision table
            // failure. So a partial compliance failure hides a later database error.
            PrgMsg = ApplicationShared.MyLocalizer.TranslateThis("Finalizing") + " " + SharedCode.Localizer.DocTable;
            BackgroundLoad.ReportProgress(0);
            Thread.Sleep(500);
            if (DocsUpdated.Count == 0)
            {
                Errors = true;
                string msg = ApplicationShared.MyLocalizer.TranslateThis("Unable to Process 000000 of 999999 Documents");
                // Both placeholders get totalDocs. For the empty list case above, the title
                // becomes "Unable to Process 1 of 1 Documents".
                msg = msg.Replace("000000", totalDocs.ToString());
                msg = msg.Replace("999999", totalDocs.ToString());
                EndTitle = msg;
                EndMsg = ApplicationShared.MyLocalizer.TranslateThis("All of the selected documents are not compliant with the rules for manually setting the Item Master flag.");
            }
            else if (DocsNotUpdated.Count > 0)
            {
                Errors = true;
                string msg = ApplicationShared.MyLocalizer.TranslateThis("Unable to Process 000000 of 999999 Documents");
                // Example: 5 uids with 2 non-compliant gives "Unable to Process 2 of 5 Documents".
                msg = msg.Replace("000000", DocsNotUpdated.Count.ToString());
                msg = msg.Replace("999999", totalDocs.ToString());
                EndTitle = msg;
                StringBuilder failedUids = new StringBuilder("");
                foreach (long uid in DocsNotUpdated)
                {
                    if (failedUids.ToString() == "")
                    {
                        failedUids.Append(uid.ToString());
                    }
                    else
                    {
                        failedUids.Append("," + uid.ToString());
                    }
                }
                // Looks up the display ids of the non-compliant documents, sorted by id, so the
                // message lists them one per line.
                string mySql = "SELECT " + SharedCode.Localizer.IdField + " FROM " + SharedCode.Localizer.DocTable + " WHERE " + SharedCode.Localizer.UidField + " IN (" + failedUids.ToString() + ") ORDER BY " + SharedCode.Localizer.IdField;
                List<string> failedNums = SharedCode.DBConnection.GetAllValues(mySql);
                StringBuilder nums = new StringBuilder("");
                foreach (string num in failedNums)
                {
                    if (nums.ToString() == "")
                    {
                        nums.Append(num);
                    }
                    else
                    {
                        nums.Append(Environment.NewLine + num);
                    }
                }
                EndMsg = ApplicationShared.MyLocalizer.TranslateThis("The following documents are not compliant with the rules for manually setting the Item Master flag:") + Environment.NewLine + Environment.NewLine + nums.ToString();
            }
            else if (DocsUpdatedOk == false)
            {
                Errors = true;
                EndTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Process Documents");
                EndMsg = ApplicationShared.MyLocalizer.TranslateThis("There was an error updating the following database table:") + " " + SharedCode.Localizer.DocTable + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
            }
            else if (RevsUpdatedOk == false)
            {
                Errors = true;
                EndTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Process Documents");
                EndMsg = ApplicationShared.MyLocalizer.TranslateThis("There was an error updating the following database table:") + " " + SharedCode.Localizer.RevTable + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Copies the worker's current stage text into the spinner label; it must run on the UI
        /// thread.
        /// </summary>
        private void UpdateUi()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            lblSpinner.Text = PrgMsg;
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }


        
        #endregion

        #region Window

        /// <summary>
        /// Hides and disables the progress grid so its controls stop taking input.
        /// </summary>
        private void HideBeginGrid()
        {
            gridBegin.Visibility = Visibility.Hidden;
            gridBegin.IsEnabled = false;
        }

        /// <summary>
        /// Reuses the spinner label for the given text; later progress updates overwrite it with
        /// PrgMsg.
        /// </summary>
        private void ShowBeginGrid(string msg)
        {
            lblSpinner.Text = msg;
            gridBegin.IsEnabled = true;
            gridBegin.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Used both for the worker's final result and for flag-selection errors, with the title
        /// and body set separately.
        /// </summary>
        private void ShowMessageGrid(string title, string message)
        {
            lblMsgTitle.Text = title;
            lblMsgMsg.Text = message;
            gridMessage.IsEnabled = true;
            gridMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Turns AllowedFlags into three booleans, then hides each option row the user may not set
        /// and loads the icon for each visible one.
        /// </summary>
        private void ShowSelectFlagGrid()
        {
            bool Synched = false;
            bool OutOfDate = false;
            bool NotSynched = false;
            foreach (FlagTypes ft in AllowedFlags)
            {
                switch (ft)
                {
                    case FlagTypes.Synched:
                        Synched = true;
                        break;
                    case FlagTypes.OutOfDate:
                        OutOfDate = true;
                        break;
                    case FlagTypes.NotSynched:
                        NotSynched = true;
                        break;
                }
            }
            if (Synched == false)
            {
                // Hidden, unlike Collapsed, keeps the row's layout space, so the remaining options
                // stay where they are.
                stackThisRev.Visibility = Visibility.Hidden;
            }
            else
            {
                ApplicationShared.SetThisImage(imgThisRev, ApplicationShared.GlobalSettings.VisualCues.ImSynchedImage);
            }
            if (OutOfDate == false)
            {
                stackPreviousRev.Visibility = Visibility.Hidden;
            }
            else
            {
                ApplicationShared.SetThisImage(imgPreviousRev, ApplicationShared.GlobalSettings.VisualCues.ImOutOfDateImage);
            }
            if (NotSynched == false)
            {
                stackNeverSynched.Visibility = Visibility.Hidden;
            }
            else
            {
                // An empty or "-" image setting leaves the never-synched icon unset.
                if (ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage == "" || ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage == "-")
                {
                }
                else
                {
                    ApplicationShared.SetThisImage(imgNeverSynched, ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage);
                }
            }
            gridSelectFlag.IsEnabled = true;
            gridSelectFlag.Visibility = Visibility.Visible;
            // OK stays disabled until lstFlags_SelectionChanged sees a selected item.
            btnOkFlag.IsEnabled = false;
            // Makes Enter trigger OK and Esc trigger Cancel while this grid is showing.
            btnOkFlag.IsDefault = true;
            btnCancelFlag.IsCancel = true;
        }

        /// <summary>
        /// Clears the default and cancel roles so Enter and Esc no longer reach these buttons once
        /// another grid is shown.
        /// </summary>
        private void HideSelectFlagGrid()
        {
            btnOkFlag.IsDefault = false;
            btnCancelFlag.IsCancel = false;
            gridSelectFlag.IsEnabled = false;
            gridSelectFlag.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reached only when AllowedFlags has exactly one entry, so index 0 is the only flag the
        /// user may set; it hides the other two rows.
        /// </summary>
        private void ShowConfirmGrid()
        {
            SelectedFlag = AllowedFlags[0];
            switch (SelectedFlag)
            {
                case FlagTypes.Synched:
                    stackPreviousRevConfirm.Visibility = Visibility.Hidden;
                    stackNeverSynchedConfirm.Visibility = Visibility.Hidden;
                    ApplicationShared.SetThisImage(imgThisRevConfirm, ApplicationShared.GlobalSettings.VisualCues.ImSynchedImage);
                    break;
                case FlagTypes.OutOfDate:
                    stackThisRevConfirm.Visibility = Visibility.Hidden;
                    stackNeverSynchedConfirm.Visibility = Visibility.Hidden;
                    ApplicationShared.SetThisImage(imgPreviousRevConfirm, ApplicationShared.GlobalSettings.VisualCues.ImOutOfDateImage);
                    break;
                case FlagTypes.NotSynched:
                    stackThisRevConfirm.Visibility = Visibility.Hidden;
                    stackPreviousRevConfirm.Visibility = Visibility.Hidden;
                    // Same rule as the selection grid: an empty or "-" setting leaves the icon
                    // blank.
                    if (ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage == "" || ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage == "-")
                    {
                    }
                    else
                    {
                        ApplicationShared.SetThisImage(imgNeverSynchedConfirm, ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage);
                    }
                    break;
            }
            gridConfirm.IsEnabled = true;
            gridConfirm.Visibility = Visibility.Visible;
            btnOkConfirm.IsDefault = true;
            btnCancelConfirm.IsCancel = true;
        }

        private void HideConfirmGrid()
        {
            btnOkConfirm.IsDefault = false;
            btnCancelConfirm.IsCancel = false;
            gridConfirm.IsEnabled = false;
            gridConfirm.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Restores the saved position and applies translations. It then runs the rights check,
        /// which must come before the AllowedFlags count is read.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            LocalizeMe();
            if (ActionAllowedThisUser())
            {
                // A count of one goes to confirmation. A count of zero never gets here, because
                // the rights check then returns false.
                if (AllowedFlags.Count > 1)
                {
                    HideBeginGrid();
                    ShowSelectFlagGrid();
                }
                else
                {
                    HideBeginGrid();
                    ShowConfirmGrid();
                }
            }
            else
            {
                ShowNotAllowedMessage();
            }
        }

        /// <summary>
        /// Fills AllowedFlags as a side effect and returns whether the user may set at least one
        /// flag. Calling it twice would add duplicate entries.
        /// </summary>
        private bool ActionAllowedThisUser()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool output = false;
            // The group name is upper-cased before the comparison, so any casing of the admin
            // group gets all three flags without a rights lookup.
            if (SharedCode.MyMwPdmApi.MyDbwarmGroup.ToUpper() != "DBWORKS ADMIN")
            {
                DBWarmRights rights = new DBWarmRights(DBWarmRights.RightTypes.User, SharedCode.MyMwPdmApi.MyUserId);
                // The legacy flag right gates everything; without it, no flag is added and the
                // result stays false even if the individual rights are granted.
                if (rights.AllowItemMasterLegacyFlag == true)
                {
                    if (rights.AllowSynchFlag == true)
                    {
                        AllowedFlags.Add(FlagTypes.Synched);
                    }
                    if (rights.AllowSynchPrevRevFlag == true)
                    {
                        AllowedFlags.Add(FlagTypes.OutOfDate);
                    }
                    if (rights.AllowNoSynchFlag == true)
                    {
                        AllowedFlags.Add(FlagTypes.NotSynched);
                    }
                    if (AllowedFlags.Count > 0)
                    {
                        output = true;
                    }
                }
            }
            else
            {
                AllowedFlags.Add(FlagTypes.Synched);
                AllowedFlags.Add(FlagTypes.OutOfDate);
                AllowedFlags.Add(FlagTypes.NotSynched);
                output = true;
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), output.ToString());
            return output;
        }

        /// <summary>
        /// Replaces the progress grid with the not-allowed grid; its only button closes the window.
        /// </summary>
        private void ShowNotAllowedMessage()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            HideBeginGrid();
            gridNotAllowed.IsEnabled = true;
            gridNotAllowed.Visibility = Visibility.Visible;
            btnOkNotAllowed.IsDefault = true;
            // The same button is both default and cancel, so Enter and Esc each close the window.
            btnOkNotAllowed.IsCancel = true;
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void btnOkNotAllowed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Keeps OK enabled only while a list entry is selected.
        /// </summary>
        private void lstFlags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstFlags.SelectedItem == null)
            {
                btnOkFlag.IsEnabled = false;
            }
            else
            {
                btnOkFlag.IsEnabled = true;
            }
        }

        /// <summary>
        /// SelectedFlag was already set by ShowConfirmGrid, so the worker can start straight away.
        /// </summary>
        private void btnOkConfirm_Click(object sender, RoutedEventArgs e)
        {
            HideConfirmGrid();
            ShowBeginGrid(ApplicationShared.MyLocalizer.TranslateThis("Checking records.  Please wait..."));
            BackgroundLoad.RunWorkerAsync();
        }

        private void btnCancelConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnCancelFlag_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets every visible caption through the localizer; it runs once on load, before any grid
        /// is shown.
        /// </summary>
        private void LocalizeMe()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            lblConfirm.Text = ApplicationShared.MyLocalizer.TranslateThis("Set selected records to the following flag?");
            lblConfirmSynched.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched");
            lblConfirmOutOfDate.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched");
            lblConfirmSynched2.Text = "(" + ApplicationShared.MyLocalizer.TranslateThis("This Revision") + ")";
            lblConfirmOutOfDate2.Text = "(" + ApplicationShared.MyLocalizer.TranslateThis("Previous Revision") + ")";
            lblConfirmNeverSynched.Text = ApplicationShared.MyLocalizer.TranslateThis("Never Synched");
            lblSelect.Text = ApplicationShared.MyLocalizer.TranslateThis("Which flag should be set?");
            lblSelectSynched.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched");
            lblSelectOutOfDate.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched");
            lblSelectSynched2.Text = "(" + ApplicationShared.MyLocalizer.TranslateThis("This Revision") + ")";
            lblSelectOutOfDate2.Text = "(" + ApplicationShared.MyLocalizer.TranslateThis("Previous Revision") + ")";
            lblSelectNeverSynched.Text = ApplicationShared.MyLocalizer.TranslateThis("Never Synched");
            btnOkConfirm.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            btnCancelConfirm.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
            btnOkFlag.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            btnCancelFlag.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
            lblNotAllowed.Text = ApplicationShared.MyLocalizer.TranslateThis("Not Allowed");
            lblNoPermissions.Text = ApplicationShared.MyLocalizer.TranslateThis("The Administrator has not granted you permission to use this tool.");
            btnOkNotAllowed.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Works out the flag by comparing the selected list entry by reference against the three
        /// option rows, then starts the worker.
        /// </summary>
        private void btnOkFlag_Click(object sender, RoutedEventArgs e)
        {
            if (lstFlags.SelectedItem == null)
            {
                HideSelectFlagGrid();
                ShowMessageGrid(ApplicationShared.MyLocalizer.TranslateThis("ERROR"), ApplicationShared.MyLocalizer.TranslateThis("Unable to determine selected flag."));
            }
            else
            {
                StackPanel lBox = null;
                try
                {
                    // The list entries are expected to be the StackPanel rows themselves. A failed
                    // cast is logged and ends in the same error message as no selection.
                    lBox = (StackPanel)lstFlags.SelectedItem;
                }
                catch (Exception Ex)
                {
                    SharedCode.Log.WriteError(Ex, "Unable to convert selected flag to StackPanel", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    lBox = null;
                }
                if (lBox != null)
                {
                    // Reference equality: only the exact row instances from the window's layout
                    // match.
                    if (lBox == stackThisRev)
                    {
                        SelectedFlag = FlagTypes.Synched;
                        HideSelectFlagGrid();
                        ShowBeginGrid(ApplicationShared.MyLocalizer.TranslateThis("Checking records.  Please wait..."));
                        BackgroundLoad.RunWorkerAsync();
                    }
                    else if (lBox == stackPreviousRev)
                    {
                        SelectedFlag = FlagTypes.OutOfDate;
                        HideSelectFlagGrid();
                        ShowBeginGrid(ApplicationShared.MyLocalizer.TranslateThis("Checking records.  Please wait..."));
                        BackgroundLoad.RunWorkerAsync();
                    }
                    else if (lBox == stackNeverSynched)
                    {
                        SelectedFlag = FlagTypes.NotSynched;
                        HideSelectFlagGrid();
                        ShowBeginGrid(ApplicationShared.MyLocalizer.TranslateThis("Checking records.  Please wait..."));
                        BackgroundLoad.RunWorkerAsync();
                    }
                    else
                    {
                        HideSelectFlagGrid();
                        ShowMessageGrid(ApplicationShared.MyLocalizer.TranslateThis("ERROR"), ApplicationShared.MyLocalizer.TranslateThis("Unable to determine selected flag."));
                    }
                }
                else
                {
                    HideSelectFlagGrid();
                    ShowMessageGrid(ApplicationShared.MyLocalizer.TranslateThis("ERROR"), ApplicationShared.MyLocalizer.TranslateThis("Unable to determine selected flag."));
                }
            }
        }

        /// <summary>
        /// Saves the position whichever way the window closes, so the next LoadWindowPosition
        /// restores it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }




        #endregion
    }
}
