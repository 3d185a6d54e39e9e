using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static SharedCode;

namespace MW_ERP_Integration
{
	/// <summary>
	/// Interaction logic for ItemMasterLinkWindow.xaml
	/// </summary>
	internal partial class ItemMasterLinkWindow : Window
	{
		#region CTOR
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="UidList">The list of the Uids to process, in the format US|123456|UK|789012</param>
		public ItemMasterLinkWindow(string UidList)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), UidList);

			InitializeComponent();

			// This must be set before anything reads InitialUids. That getter parses the string
			// once and caches the result, so a later assignment would be ignored.
			InitalUidList = UidList;

			// set up the background

			BackgroundThread.WorkerReportsProgress = true;
			BackgroundThread.WorkerSupportsCancellation = true;
			BackgroundThread.DoWork += new DoWorkEventHandler(BackgroundThread_DoWork);
			BackgroundThread.ProgressChanged += new ProgressChangedEventHandler(BackgroundThread_UpdateProgress);
			BackgroundThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_Completed);

			BackgroundGatherUids.DoWork += new DoWorkEventHandler(BackgroundGatherUids_DoWork);
			BackgroundGatherUids.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundGatherUids_Completed);
			BackgroundGatherUids.WorkerSupportsCancellation = true;

			BackgroundUpdateMW.DoWork += new DoWorkEventHandler(BackgroundUpdateMw_DoWork);
			BackgroundUpdateMW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundUpdateMw_Completed);

			msgTitle = ApplicationShared.MyLocalizer.TranslateThis("Gathering List of Records...");
			msg = ApplicationShared.MyLocalizer.TranslateThis("Please wait...");
			count = 0;
			// This is the first read of InitialUids, which parses InitalUidList here and caches
			// the list.
			total = InitialUids.Count;

			LocalizeMe();
			UpdateUi();

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), UidList);
		}
		#endregion

		#region Properties
	
		/// <summary>
		/// The item master prg text (format is [current of total])
		/// </summary>
		private string PrgLabel
		{
			get
			{
				if (string.IsNullOrEmpty(_prgLabel) || string.IsNullOrWhiteSpace(_prgLabel))
				{
					// This is a template, not a display value. UpdateUi swaps 000000 for the
					// current count and 999999 for the total.
					_prgLabel = ApplicationShared.MyLocalizer.TranslateThis("000000 of 999999");
				}
				return _prgLabel;
			}
		}

		/// <summary>
		/// List of Uids to process
		/// </summary>
		private List<long> InitialUids
		{
			get
			{
				if (_initialUids == null)
				{
					_initialUids = ApplicationShared.ConvertStringToListInt64(InitalUidList);
				}
				return _initialUids;
			}
		}
		#endregion

		/// <summary>
		/// Progress label (xx of xx)
		/// </summary>
		private string _prgLabel;

		/// <summary>
		/// The list of initial Uids
		/// </summary>
		private List<long> _initialUids;

		/// <summary>
		/// Should we wait for ERP Link to return?
		/// </summary>
		// ReSharper disable once InconsistentNaming
		private bool WaitForReturn = true;

		/// <summary>
		/// Used to know if we need to wait to close the program until IXTADOR is updated
		/// </summary>
		private bool updatingDaldeRio = false;

		/// <summary>
		/// Was the update to IXTADOR ok?
		/// </summary>
		private bool updateMwOk = false;

		#region Background Workers and Variables

		/// <summary>
		/// Background thread for gathering Uids
		/// </summary>
		BackgroundWorker BackgroundGatherUids = new BackgroundWorker();

		/// <summary>
		/// Background thread variable for inserting into database
		/// </summary>
		BackgroundWorker BackgroundThread = new BackgroundWorker();

		/// <summary>
		/// Background thread for updating the DaldeRio Item Master
		/// </summary>
		BackgroundWorker BackgroundUpdateMW = new BackgroundWorker();

		/// <summary>
		/// Message dialog
		/// </summary>
		string DialogMessage = "";

		/// <summary>
		/// Initial UIDs being passed in
		/// </summary>
		readonly string InitalUidList = "";

		/// <summary>
		/// Flag for if the user wants to cancel or has logically cancelled
		/// </summary>
		bool cancelChecked = false;

		/// <summary>
		/// The list of the Uids to process
		/// </summary>
		List<long> UidsToProcess = new List<long>();

		/// <summary>
		/// Full insert statement for all records
		/// </summary>
		StringBuilder FullInsertStatement = new StringBuilder("");

		/// <summary>
		/// The process id in the table
		/// </summary>
		long DbProcessId = 0;

		/// <summary>
		/// A list of Uids already checked for when walking the tree
		/// </summary>
		List<long> CheckedUids = new List<long>();

		/// <summary>
		/// Title of any message shown to the user
		/// </summary>
		string msgTitle = "";

		/// <summary>
		/// Message to show to the user
		/// </summary>
		string msg = "";

		/// <summary>
		/// The current record count
		/// </summary>
		int count = 1;

		/// <summary>
		/// The total number of records to process
		/// </summary>
		int total = 100;

		/// <summary>
		/// Did the user want to cancel?
		/// </summary>
		bool userCanceled = false;

		/// <summary>
		/// Show a message?
		/// </summary>
		bool ShowMessage = false;

		/// <summary>
		/// The title of the message to show
		/// </summary>
		string ShowMessageTitle = "";

		/// <summary>
		/// The message text
		/// </summary>
		string ShowMessageMessage = "";

		/// <summary>
		/// The current layout (tree) level when walking assemblies
		/// </summary>
		int TreeLevel = 0;

		/// <summary>
		/// The database process id
		/// </summary>
		long ProcessId = 0;
		#endregion

		/// <summary>
		/// Localize the text of all controls
		/// </summary>
		private void LocalizeMe()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			Title = ApplicationShared.MyLocalizer.TranslateThis("IXTADOR ERP Integration: Item Master");
			lblWait.Text = ApplicationShared.MyLocalizer.TranslateThis("Waiting...");
			lblTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Gathering List of Records...");
			lblMessage.Text = ApplicationShared.MyLocalizer.TranslateThis("Processing Part Number");
			lblPrg.Text = PrgLabel;
			btnCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
			btnCancelWait.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
			btnMsgOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
			lblNotAllowed.Text = ApplicationShared.MyLocalizer.TranslateThis("Not Allowed");
			lblNoPermissions.Text = ApplicationShared.MyLocalizer.TranslateThis("The Administrator has not granted you permission to use this tool.");
			btnOkNotAllowed.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
			lblConfirmCloseTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Confirm Close");
			lblConfirmClose.Text = ApplicationShared.MyLocalizer.TranslateThis("Closing this dialog will prevent DaldeRio PDM from updating the flag indicating if items have been pushed to the ERP.");
			lblConfirmClose2.Text = ApplicationShared.MyLocalizer.TranslateThis("Are you sure you want to close?");
			btnOkConfirmClose.Content = ApplicationShared.MyLocalizer.TranslateThis("Yes - Close");
			btnOkCancelClose.Content = ApplicationShared.MyLocalizer.TranslateThis("No - Wait");

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		#region Wait for Return
		/// <summary>
		/// Update the UI
		/// </summary>
		private void UpdateUi()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			lblTitle.Text = msgTitle;
			lblMessage.Text = msg;

			// 99999 is a marker set once every staging statement has run. It replaces the "x of y"
			// text with "Please wait..." and fills the bar.
			if (count == 99999)
			{
				lblPrg.Text = ApplicationShared.MyLocalizer.TranslateThis("Please wait...");
				prgBar.Value = 100;
			}
			else
			{
				// The translated template must keep the digit runs 000000 and 999999. Otherwise
				// these replacements find nothing and the raw template is shown.
				string prgLine = PrgLabel;
				prgLine = prgLine.Replace("000000", count.ToString());
				prgLine = prgLine.Replace("999999", total.ToString());
				lblPrg.Text = prgLine;

				// Integer arithmetic runs before the result is stored in the double, so count 3 of
				// total 9 shows 33, not 33.3. A total of 0 shows 0 rather than dividing by zero.
				double percentage = total > 0 ? count * 100 / total : 0;
				prgBar.Value = percentage;
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Wait for the IM Integration module to return the data
		/// </summary>
		private void WaitForErpLinkReturn()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// While this is true, the Closing handler refuses to close the window. It must be
			// reset at the end of the method or the window can never close.
			updatingDaldeRio = true;

			// The table is polled once a second. Cancel is only seen between polls, so it can take
			// a second or more to take effect.
			while (!ApplicationShared.ProcessIsFinished(DBTablesAndFields.TableItemMaster, ProcessId, false))
			{
				if (cancelChecked)
				{
					break;
				}

				System.Threading.Thread.Sleep(1000);
			}

			// After a cancel, the pushed flags are not updated. BackgroundUpdateMw_Completed then
			// asks the user whether to close anyway.
			if (!cancelChecked)
			{
				updateMwOk = ApplicationShared.UpdateDaldeRio(DBTablesAndFields.TableItemMaster, ProcessId, false);

				if (updateMwOk)
				{
					SharedCode.MyMwPdmApi.RefreshBrowser();
				}
			}

			updatingDaldeRio = false;

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Go do the wait-for-return work
		/// </summary>
		private void BackgroundUpdateMw_DoWork(object sender, DoWorkEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			WaitForErpLinkReturn();

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Wait-for-return task completed
		/// </summary>
		private void BackgroundUpdateMw_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// Cancel takes precedence over the result. updateMwOk keeps its value from an earlier
			// run, but it is only read when there was no cancel.
			if (cancelChecked)
			{
				HideWaitGrid();
				ShowConfirmCloseGrid();
			}
			else if (updateMwOk)
			{
				Close();
			}
			else
			{
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Error Updating DaldeRio PDM");
				ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to update DaldeRio PDM.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

				HideWaitGrid();
				ShowEndMessage();
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		#endregion
		
		#region Gather All Uids

		/// <summary>
		/// Go walk and build the list of Uids
		/// </summary>
		private void BackgroundGatherUids_DoWork(object sender, DoWorkEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			LoadUidsToProcess();

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Walk and build list of Uids is complete, start inserts
		/// </summary>
		private void BackgroundGatherUids_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// A failed walk is shown, and no insert starts from a partial list. Inserts only start
			// if no cancel happened during gathering. Otherwise the window closes without touching
			// the database.
			if (e.Error != null)
			{
				Log.WriteError(e.Error, "Unable to gather the documents to process", this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
				ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
				ShowEndMessage();
			}
			else if (userCanceled == false && BackgroundThread.CancellationPending == false)
			{
				Spinner.Visibility = Visibility.Hidden;
				prgBar.Visibility = Visibility.Visible;
				btnCancel.Visibility = Visibility.Visible;
				lblPrg.Visibility = Visibility.Visible;

				// This runs on the UI thread in the completed handler, so the progress controls
				// become visible before the insert worker reports anything.
				BackgroundThread.RunWorkerAsync();
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Go load the list of the uids to process
		/// </summary>
		private void LoadUidsToProcess()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// The new logic replaces UidsToProcess through the out parameter. The legacy branch
			// instead adds to it one document at a time while walking the tree.
			if (ItemMasterLogic.ShouldUseNewLogic())
			{
				ItemMasterLogic.RetrieveUidsToProcess(InitialUids, out UidsToProcess);
			}
			else
			{
				foreach (long uid in InitialUids)
				{
					if (userCanceled || BackgroundThread.CancellationPending)
					{
						break;
					}

					// Depth is counted from each selected document, so every root starts at level
					// 0.
					TreeLevel = 0;
					CheckThisUid(uid);
				}
			}
			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}
		#endregion

		#region Main Process
		/// <summary>
		/// Background thread to process the list of uids and gather all the data to be stored
		/// </summary>
		private void BackgroundThread_DoWork(object sender, DoWorkEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			if (userCanceled == false && BackgroundThread.CancellationPending == false)
			{
				if (UidsToProcess.Count > 0)
				{
					NewLogic_InsertRecords();
				}
				else
				{
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("No Records To Process");
					ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("None of the selected records are allowed to be processed at this time.");
					ShowMessage = true;
				}
			}

			Log.WriteDebug("ShowMessage end of dowork: " + ShowMessage.ToString(), this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Used new logic to insert records into the database
		/// </summary>
		private void NewLogic_InsertRecords()
		{
			// The bar runs through nine fixed steps, not one step per record. Counts 1 to 8 are
			// reported as each statement runs, giving about 11%, 22% … 88%, and then the 99999
			// marker gives 100%.
			count = 1;
			total = 9;
			msgTitle = ApplicationShared.MyLocalizer.TranslateThis("Passing Information To ERP Integration...");
			BackgroundThread.ReportProgress(count);

			// A zero id means no process id was obtained, so nothing is written to the staging
			// table.
			DbProcessId = ApplicationShared.GetNextProcessIdItemMaster();

			if (DbProcessId == 0)
			{
				ShowMessage = true;
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
				ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
			}
			else
			{
				// ProcessId ties together the staging rows, the push call and the later polling
				// and flag update, so every later step uses this value.
				ProcessId = DbProcessId;

				count++;
				BackgroundThread.ReportProgress(count);

				string sqlInsert = ItemMasterLogic.GetInsertStatement(ProcessId, UidsToProcess);

				// A cancel before the insert leaves the staging table untouched, as in the legacy
				// logic.
				if (userCanceled || BackgroundThread.CancellationPending)
				{
					return;
				}

				// The base rows must exist before the update statements below run, because each
				// update is built for the same ProcessId.
				bool result = DBConnection.ExecuteCommand(sqlInsert);

				if (!result)
				{
					ShowMessage = true;
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
					ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
				}
				else
				{
					count++;
					BackgroundThread.ReportProgress(count);

					//Get this to update the drawing uids
					string sqlDrawingUidsUpdate = ItemMasterLogic.GetUpdateDrawingUidsStatement(ProcessId);
					result = DBConnection.ExecuteCommand(sqlDrawingUidsUpdate);

					if (!result)
					{
						ShowMessage = true;
						ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
						ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
					}
					else
					{
						count++;
						BackgroundThread.ReportProgress(count);

						string sqlDrawingUpdate = ItemMasterLogic.GetUpdateDrawingDocumentFieldsStatement(ProcessId);

						// An empty statement means this step has nothing to do. It is skipped, but
						// the counter still advances so the bar stays at nine steps.
						if (sqlDrawingUpdate != "")
						{
							result = DBConnection.ExecuteCommand(sqlDrawingUpdate);

							if (!result)
							{
								ShowMessage = true;
								ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
								ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

								// Returning leaves ShowMessage set. BackgroundThread_Completed
								// then shows the error, and the push is never invoked.
								return;
							}
						}

						count++;
						BackgroundThread.ReportProgress(count);

						string sqlDrawingRevisionsUpdateFromField = ItemMasterLogic.GetUpdateDrawingRevisionsFieldsStatement(ProcessId);

						if (sqlDrawingRevisionsUpdateFromField != "")
						{
							result = DBConnection.ExecuteCommand(sqlDrawingRevisionsUpdateFromField);

							if (!result)
							{
								ShowMessage = true;
								ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
								ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

								return;
							}
						}

						count++;
						BackgroundThread.ReportProgress(count);

						string sqlModelUpdate = ItemMasterLogic.GetUpdateModelDocumentFieldsStatement(ProcessId);

						if (sqlModelUpdate != "")
						{
							result = DBConnection.ExecuteCommand(sqlModelUpdate);

							if (!result)
							{
								ShowMessage = true;
								ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
								ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

								return;
							}
						}

						count++;
						BackgroundThread.ReportProgress(count);

						string sqlModelRevisionsUpdateFromField = ItemMasterLogic.GetUpdateModelRevisionsFieldsStatement(ProcessId);

						if (sqlModelRevisionsUpdateFromField != "")
						{
							result = DBConnection.ExecuteCommand(sqlModelRevisionsUpdateFromField);

							if (!result)
							{
								ShowMessage = true;
								ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
								ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

								return;
							}
						}

						count++;
						BackgroundThread.ReportProgress(count);

						string sqlModelNoDrawingsUpdate = ItemMasterLogic.GetUpdateModelsNoDrawingDocumentFieldsStatement(ProcessId);

						if (sqlModelNoDrawingsUpdate != "")
						{
							result = DBConnection.ExecuteCommand(sqlModelNoDrawingsUpdate);

							if (!result)
							{
								ShowMessage = true;
								ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
								ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

								return;
							}
						}

						count++;
						BackgroundThread.ReportProgress(count);

						string sqlModelsNoDrawingsRevisionsUpdateFromField = ItemMasterLogic.GetUpdateModelsNoDrawingsRevisionsFieldsStatement(ProcessId);

						if (sqlModelsNoDrawingsRevisionsUpdateFromField != "")
						{
							result = DBConnection.ExecuteCommand(sqlModelsNoDrawingsRevisionsUpdateFromField);

							if (!result)
							{
								ShowMessage = true;
								ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
								ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");

								return;
							}
						}

						// This is reached only when every step succeeded or was skipped.
						count = 99999;
						msg = ApplicationShared.MyLocalizer.TranslateThis("Invoking ERP Integration");
						BackgroundThread.ReportProgress(count);
					}
				}
			}
		}

		/// <summary>
		/// Update the UI during database insert
		/// </summary>
		private void BackgroundThread_UpdateProgress(object sender, ProgressChangedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			UpdateUi();

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// The processing to pass the uids to erp link is complete
		/// </summary>
		private void BackgroundThread_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			Log.WriteDebug("ShowMessage start of completed: " + ShowMessage.ToString(), this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// An exception in the insert worker is shown as a failed insert. ShowMessage covers
			// insert failures and an empty list. In either case the push is not called.
			if (e.Error != null)
			{
				Log.WriteError(e.Error, "Unable to insert the records", this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
				ShowMessage = true;
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
				ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
			}
			if (ShowMessage)
			{
				ShowEndMessage();
			}
			else
			{
				if (userCanceled)
				{
					Close();
				}
				else
				{
					Log.WriteDebug("About to invoke ERP Integration...", this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
					bool result = true;
					string erpLinkResult = "";
					// When no integration object is present, result stays true and the flow
					// carries on as if the push succeeded.
					if (ApplicationShared.ErpIntegration != null)
					{
						result = ApplicationShared.ErpIntegration.InvokeItemMasterPush(ProcessId, out erpLinkResult);
					}

					Log.WriteDebug("After ERP Integration: " + result.ToString(), this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

					if (!result)
					{
						ShowMessage = true;
						ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Error Calling Integration");
						ShowMessageMessage = erpLinkResult;
						ShowEndMessage();
					}
					else
					{
						// This flag starts as true and is not changed anywhere in this class.
						if (WaitForReturn)
						{
							HideMainGrid();
							HideMessageGrid();
							ShowWaitGrid();
							// The main and message grids are hidden first, so that only the wait
							// grid's Cancel button is active while the worker runs.
							BackgroundUpdateMW.RunWorkerAsync();
						}
						else
						{
							ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Item Master Info Passed");
							ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Passed Item Master Info using Process ID") + " " + DbProcessId.ToString();
							ShowEndMessage();
						}
					}
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		#region Uid List Methods

		/// <summary>
		/// Check this Uid to see if it should be added to the list
		/// </summary>
		/// <param name="docUid">The current Uid</param>
		private void CheckThisUid(long docUid)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString());

			// The document is recorded before its children are walked. A sub-assembly that appears
			// under several parents, or in a loop, is then visited only once.
			CheckedUids.Add(docUid);

			long checkUid = docUid;

			bool thisOneIsOk = false;

			if (ApplicationShared.IsOkToPassItemMasterInfo(checkUid, ItemMasterConditions.ItemMasterConditionsType.MainTool))
			{
				AddUidToPassList(checkUid);
				thisOneIsOk = true;
			}

			//check to see if we should add brother configs
			if (ApplicationShared.ConfigsEnabled == true && ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.IncludeBrotherConfigs)
			{
				// Brother configurations are added if they pass the conditions. They are not
				// walked down and not recorded in CheckedUids.
				List<long> brotherUids = ApplicationShared.GetBrotherConfigs(checkUid);

				foreach (long uid in brotherUids)
				{
					if (ApplicationShared.IsOkToPassItemMasterInfo(uid, ItemMasterConditions.ItemMasterConditionsType.MainTool))
					{
						AddUidToPassList(uid);
					}
				}
			}

			//0 = infinite
			//1 = top level only
			//2 = top level and one layer down
			//-1 = don't go deeper
			if (ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel >= 0)
			{
				//check to see if the parent was not ok and that we should still keep going down the tree
				bool goDownTree = false;

				// Unless the setting allows it, a document that fails the conditions stops the
				// walk below it.
				if (thisOneIsOk || ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.KeepWalkingAfterFailedParent)
				{
					if (ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel == 0)
					{
						goDownTree = true;
					}
					else
					{
						// TreeLevel holds the current depth before it is incremented for the
						// children. The root is at 0.
						if (TreeLevel < ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel)
						{
							goDownTree = true;
						}
					}
				}

				if (goDownTree)
				{
					long docModelUid = ApplicationShared.GetModelUidForGroup(docUid);

					// With no model uid, there are no children to walk.
					if (docModelUid > 0)
					{
						// This increment and the decrement below must stay paired around the loop.
						// Otherwise depth limits for later siblings would be wrong.
						TreeLevel++;

						List<long> kids = DBConnection.GetModelChildren(docModelUid);

						foreach (long kid in kids)
						{
							// A document already checked is not recursed into again, so each
							// document is examined at most once.
							if (!AlreadyChecked(kid))
							{
								CheckThisUid(kid);
							}
						}

						TreeLevel--;
					}
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
		}

		/// <summary>
		/// Have we already checked this Uid?
		/// </summary>
		/// <param name="docUid">The Uid to check</param>
		/// <returns>True if the Uid has already been checked, otherwise false</returns>
		private bool AlreadyChecked(long docUid)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString());

			bool found = false;

			foreach (long uid in CheckedUids)
			{
				if (uid == docUid)
				{
					found = true;
					break;
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + found.ToString());
			return found;
		}

		/// <summary>
		/// Legacy logic to pass Uids to erp link
		/// </summary>
		private void PassUidsToErpLink()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			count = 0;
			total = UidsToProcess.Count;
			msgTitle = ApplicationShared.MyLocalizer.TranslateThis("Passing Information To ERP Integration...");

			DbProcessId = ApplicationShared.GetNextProcessIdItemMaster();

			if (DbProcessId > 0)
			{
				ProcessId = DbProcessId;

				foreach (long uid in UidsToProcess)
				{
					if (userCanceled || BackgroundThread.CancellationPending)
					{
						break;
					}

					string partNumber = DBConnection.GetDocumentValue(uid, Localizer.IdField);

					count++;
					msg = ApplicationShared.MyLocalizer.TranslateThis("Processing") + " " + partNumber;

					// Each report refreshes the label through UpdateUi on the UI thread. msg and
					// count are set just before so the update shows this record.
					BackgroundThread.ReportProgress(count);
					System.Threading.Thread.Sleep(500);

					AddInsertStatement(uid);
				}
			

				// The combined statement runs only when nothing was cancelled and at least one
				// document produced an insert.
				if (userCanceled == false && BackgroundThread.CancellationPending == false && FullInsertStatement.ToString() != "")
				{
					//do the insert of all the records
					bool result = DBConnection.ExecuteCommand(FullInsertStatement.ToString());

					Log.WriteDebug("Created IM info in table: " + result.ToString(), this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

					if (result == false)
					{
						ShowMessage = true;
						ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
						ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.")  + "  "  + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
					}

					count = 99999;
					msg = ApplicationShared.MyLocalizer.TranslateThis("Invoking ERP Integration");
					BackgroundThread.ReportProgress(count);

					System.Threading.Thread.Sleep(500);
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		#endregion

		#endregion

		/// <summary>
		/// Cancel button
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Only a flag is set here. The workers check it between documents, so the current step
			// finishes first.
			userCanceled = true;
		}

		/// <summary>
		/// Add the Uid to the pass list
		/// </summary>
		/// <param name="passUid">The Uid</param>
		private void AddUidToPassList(long passUid)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), passUid.ToString());

			bool newUid = true;

			long checkUid = passUid;

			//check for this uid in the pass list already
			if (UidsToProcess.Count > 0)
			{
				foreach (long uid in UidsToProcess)
				{
					if (uid == checkUid)
					{
						newUid = false;
						break;
					}
				}
			}

			if (newUid)
			{
				UidsToProcess.Add(checkUid);
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), passUid.ToString() + "|" + newUid.ToString());
		}

		/// <summary>
		/// Add an insert statement to the full insert statement
		/// </summary>
		/// <param name="docUid">The Uid to use in the insert</param>
		private void AddInsertStatement(long docUid)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString());

			string insertString = ApplicationShared.GetInsertStringItemMaster(docUid, DbProcessId);

			// An empty or whitespace insert string means that document contributes nothing.
			if (!string.IsNullOrEmpty(insertString) && !string.IsNullOrWhiteSpace(insertString))
			{
				//add the string to the total string
				if (FullInsertStatement.ToString() == "")
				{
					FullInsertStatement.Append(insertString);
				}
				else
				{
					FullInsertStatement.Append(" " + insertString);
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString());
		}
		
		/// <summary>
		/// Hide the wait grid
		/// </summary>
		private void HideWaitGrid()
		{
			gridWait.IsEnabled = false;
			gridWait.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Hide the main grid
		/// </summary>
		private void HideMainGrid()
		{
			gridMain.IsEnabled = false;
			gridMain.Visibility = Visibility.Hidden;
			// A hidden grid's default and cancel buttons would still answer Enter and Esc.
			// Clearing them here hands those keys to whichever grid is shown next.
			btnCancel.IsDefault = false;
			btnCancel.IsCancel = false;
		}

		/// <summary>
		/// Hide the message grid
		/// </summary>
		private void HideMessageGrid()
		{
			btnMsgOk.IsDefault = false;
			btnMsgOk.IsCancel = false;
			gridMessage.IsEnabled = false;
			gridMessage.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Show the wait grid
		/// </summary>
		private void ShowWaitGrid()
		{
			gridWait.IsEnabled = true;
			gridWait.Visibility = Visibility.Visible;
			// Esc now reaches the wait Cancel, which only sets cancelChecked. Closing would still
			// be blocked by updatingDaldeRio.
			btnCancelWait.IsCancel = true;
		}

		/// <summary>
		/// Show the end message
		/// </summary>
		private void ShowEndMessage()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			HideMainGrid();

			lblMsgTitle.Text = ShowMessageTitle;
			lblMsgMsg.Text = ShowMessageMessage;

			gridMessage.IsEnabled = true;
			gridMessage.Visibility = Visibility.Visible;
			btnMsgOk.IsDefault = true;
			// Enter or Esc on the message grid closes the window.
			btnMsgOk.IsCancel = true;

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Message dialog OK button
		/// </summary>
		private void btnMsgOk_Click(object sender, RoutedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			//close this window
			Close();

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Restore the window position and start gathering the records if the user is allowed
		/// </summary>
		private void ItemMasterLinkWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			WinPositions.LoadWindowPosition(this);

			// Gathering only starts for permitted users. Otherwise only the not-allowed grid is
			// shown, and no worker runs.
			if (ActionAllowedThisUser())
			{
				// The background work starts from Loaded rather than the constructor, so the
				// window is shown before progress reports arrive.
				BackgroundGatherUids.RunWorkerAsync();
			}
			else
			{
				ShowNotAllowedMessage();
			}

			//without toggling topmost on/off, the window goes behind the cage on loading
			Topmost = true;
			Topmost = false;
			
			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Check to see if the user has closed the dialog
		/// </summary>
		private void ItemMasterLinkWindow_Closing(object sender, CancelEventArgs e)
		{
			// This covers both the title-bar close and Close() calls made from code, so nothing
			// can close the window while the flags are being updated.
			if (updatingDaldeRio)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Is this user allowed to run this tool?
		/// </summary>
		/// <returns></returns>
		private bool ActionAllowedThisUser()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			bool okToRun = false;

			// Check for DBWorks Admin
			if (MyMwPdmApi.MyDbwarmGroup.ToUpper() != "DBWORKS ADMIN")
			{
				DBWarmRights myDbWarmRights = new DBWarmRights(DBWarmRights.RightTypes.User, MyMwPdmApi.MyUserId);

				//check DBWarm security
				if (myDbWarmRights.AllowPushItemMaster)
				{
					okToRun = true;
				}
			}
			else
			{
				okToRun = true;
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), okToRun.ToString());
			return okToRun;
		}

		/// <summary>
		/// Show the not allowed message to the user
		/// </summary>
		private void ShowNotAllowedMessage()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			HideMainGrid();

			gridNotAllowed.IsEnabled = true;
			gridNotAllowed.Visibility = Visibility.Visible;
			btnOkNotAllowed.IsDefault = true;
			btnOkNotAllowed.IsCancel = true;

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// They have acknowledged that they don't have access
		/// </summary>
		private void btnOkNotAllowed_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Save the window position
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			// The position is saved after every close, including a close before any work started.
			WinPositions.SaveWindowPosition(this);
		}

		/// <summary>
		/// Cancel button while waiting
		/// </summary>
		private void btnCancelWait_Click(object sender, RoutedEventArgs e)
		{
			// The polling loop picks this up on its next pass.
			cancelChecked = true;
		}

		#region Confirm Close
		/// <summary>
		/// Show the confirm close window
		/// </summary>
		private void ShowConfirmCloseGrid()
		{
			gridConfirmClose.IsEnabled = true;
			gridConfirmClose.Visibility = Visibility.Visible;
			btnOkConfirmClose.IsDefault = true;
			btnOkCancelClose.IsCancel = true;
		}

		/// <summary>
		/// Hide the confirm close window
		/// </summary>
		private void HideConfirmCloseGrid()
		{
			btnOkConfirmClose.IsDefault = false;
			btnOkCancelClose.IsCancel = false;
			gridConfirmClose.IsEnabled = false;
			gridConfirmClose.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// They really want to close
		/// </summary>
		private void btnOkConfirmClose_Click(object sender, RoutedEventArgs e)
		{
			// By the time this grid is shown, the wait worker has finished and updatingDaldeRio
			// is false, so Closing lets this close through.
			Close();
		}

		/// <summary>
		/// They decided not to close
		/// </summary>
		private void btnCancelClose_Click(object sender, RoutedEventArgs e)
		{
			// The flag has to be cleared before the worker restarts. Otherwise the polling loop
			// would break at once and the worker would go straight back to the confirm grid. The
			// restart polls the same ProcessId again.
			cancelChecked = false;

			HideConfirmCloseGrid();
			ShowWaitGrid();

			BackgroundUpdateMW.RunWorkerAsync();
		}
		#endregion
	}
}
