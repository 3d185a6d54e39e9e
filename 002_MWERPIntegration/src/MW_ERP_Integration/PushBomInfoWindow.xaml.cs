using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using MW_ERP_Integration.BOM;
using static SharedCode;

namespace MW_ERP_Integration
{
	/// <summary>
	/// Pushes one assembly's BOM, as written through a BOM template, to the ERP: it checks the
	/// user's rights and the BOM rules, stages the BOM rows in the template's table under a new
	/// process id, invokes the ERP integration, waits for it to finish, and then sets the BOM flags
	/// for what the ERP took (main template only) and logs the push.
	/// </summary>
	internal partial class PushBomInfoWindow : Window
	{
		#region CTOR
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="docUid">The assembly whose BOM is pushed</param>
		/// <param name="parFile">The BOM template file, DBWBOM_&lt;name&gt;.TXT</param>
		public PushBomInfoWindow(long docUid, string parFile)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);

			InitializeComponent();

			DocUid = docUid;
			BomParFile = parFile;

			// set up the background

			BackgroundGatherBom.DoWork += new DoWorkEventHandler(BackgroundGatherBom_DoWork);
			BackgroundGatherBom.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundGatherBom_Completed);

			BackgroundThread.WorkerReportsProgress = true;
			BackgroundThread.WorkerSupportsCancellation = true;
			BackgroundThread.DoWork += new DoWorkEventHandler(BackgroundThread_DoWork);
			BackgroundThread.ProgressChanged += new ProgressChangedEventHandler(BackgroundThread_UpdateProgress);
			BackgroundThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_Completed);

			BackgroundUpdateMW.DoWork += new DoWorkEventHandler(BackgroundUpdateMw_DoWork);
			BackgroundUpdateMW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundUpdateMw_Completed);

			msgTitle = ApplicationShared.MyLocalizer.TranslateThis("Gathering BOM Records...");
			msg = ApplicationShared.MyLocalizer.TranslateThis("Please wait...");

			LocalizeMe();
			UpdateUi();

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);
		}
		#endregion

		#region Variables
		/// <summary>
		/// The assembly and the template file
		/// </summary>
		private readonly long DocUid;
		private readonly string BomParFile;

		/// <summary>
		/// The template's parameters, the BOM rows read from its file, the assembly's ID (the top
		/// level assembly of every row) and its custom top level fields
		/// </summary>
		private BomParameters Bp;
		private DataTable BomRows;
		private string TopLevelAsm = "";
		private Dictionary<string, string> TopLevelValues = new Dictionary<string, string>();

		/// <summary>
		/// Background workers: check and read the BOM, stage the rows, wait for the ERP
		/// </summary>
		BackgroundWorker BackgroundGatherBom = new BackgroundWorker();
		BackgroundWorker BackgroundThread = new BackgroundWorker();
		BackgroundWorker BackgroundUpdateMW = new BackgroundWorker();

		/// <summary>
		/// The process id in the table
		/// </summary>
		long ProcessId = 0;

		/// <summary>
		/// Texts and counts shown while working
		/// </summary>
		string msgTitle = "";
		string msg = "";
		int count = 0;
		int total = 0;
		private string _prgLabel;

		/// <summary>
		/// Did the user cancel the staging, or the wait for the ERP?
		/// </summary>
		bool userCanceled = false;
		bool cancelChecked = false;

		/// <summary>
		/// The end message to show, if any
		/// </summary>
		bool ShowMessage = false;
		string ShowMessageTitle = "";
		string ShowMessageMessage = "";

		/// <summary>
		/// Should we wait for ERP Link to return?
		/// </summary>
		private bool WaitForReturn = true;

		/// <summary>
		/// While true the window cannot close; was the update of the flags ok?
		/// </summary>
		private bool updatingDaldeRio = false;
		private bool updateMwOk = false;
		#endregion

		/// <summary>
		/// The progress text (format is [current of total])
		/// </summary>
		private string PrgLabel
		{
			get
			{
				if (string.IsNullOrEmpty(_prgLabel) || string.IsNullOrWhiteSpace(_prgLabel))
				{
					_prgLabel = ApplicationShared.MyLocalizer.TranslateThis("000000 of 999999");
				}
				return _prgLabel;
			}
		}

		/// <summary>
		/// Localize the text of all controls
		/// </summary>
		private void LocalizeMe()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			Title = ApplicationShared.MyLocalizer.TranslateThis("IXTADOR ERP Integration: BOM");
			lblWait.Text = ApplicationShared.MyLocalizer.TranslateThis("Waiting...");
			lblPrg.Text = PrgLabel;
			btnCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
			btnCancelWait.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
			btnMsgOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
			lblNotAllowed.Text = ApplicationShared.MyLocalizer.TranslateThis("Not Allowed");
			lblNoPermissions.Text = ApplicationShared.MyLocalizer.TranslateThis("The Administrator has not granted you permission to use this tool.");
			btnOkNotAllowed.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
			lblConfirmCloseTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Confirm Close");
			lblConfirmClose.Text = ApplicationShared.MyLocalizer.TranslateThis("Closing this dialog will prevent DaldeRio PDM from updating the flag indicating if the BOM has been pushed to the ERP.");
			lblConfirmClose2.Text = ApplicationShared.MyLocalizer.TranslateThis("Are you sure you want to close?");
			btnOkConfirmClose.Content = ApplicationShared.MyLocalizer.TranslateThis("Yes - Close");
			btnOkCancelClose.Content = ApplicationShared.MyLocalizer.TranslateThis("No - Wait");

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}

		/// <summary>
		/// Update the UI
		/// </summary>
		private void UpdateUi()
		{
			lblTitle.Text = msgTitle;
			lblMessage.Text = msg;

			// 99999 marks that every row is staged.
			if (count == 99999)
			{
				lblPrg.Text = ApplicationShared.MyLocalizer.TranslateThis("Please wait...");
				prgBar.Value = 100;
			}
			else
			{
				lblPrg.Text = PrgLabel.Replace("000000", count.ToString()).Replace("999999", total.ToString());
				prgBar.Value = total > 0 ? count * 100 / total : 0;
			}
		}

		#region Gather the BOM
		/// <summary>
		/// Check the BOM rules and the template, read the BOM file and check its components
		/// </summary>
		private void BackgroundGatherBom_DoWork(object sender, DoWorkEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			string errMsg = "";
			if (!ApplicationShared.IsOkToPassBomInfo(DocUid, ref errMsg))
			{
				ShowMessage = true;
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Push BOM");
				ShowMessageMessage = errMsg;
			}

			if (!ShowMessage)
			{
				Bp = new BomParameters(BomParFile);
				if (!Bp.BomFileOk)
				{
					ShowMessage = true;
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("BOM Template Error");
					ShowMessageMessage = Bp.BomFileError;
				}
			}

			if (!ShowMessage)
			{
				BomRows = Logic.ReadBomFile(DocUid, Bp, out errMsg);
				if (BomRows == null)
				{
					ShowMessage = true;
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Read BOM");
					ShowMessageMessage = errMsg;
				}
				else if (BomRows.Rows.Count == 0)
				{
					ShowMessage = true;
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("No Records To Process");
					ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("The BOM file holds no rows.");
				}
				else
				{
					TopLevelAsm = DBConnection.GetDocumentValue(DocUid, Localizer.IdField);
					TopLevelValues = Logic.GetTopLevelValues(DocUid);
				}
			}

			if (!ShowMessage)
			{
				// Every component must be in the ERP before anything is staged.
				List<string> notInErp = Logic.GetComponentsNotInErp(Bp, BomRows);
				if (notInErp.Count > 0)
				{
					ShowMessage = true;
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Push BOM");
					ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Item Master information for these components must be pushed to the ERP first:") + " " + string.Join(", ", notInErp);
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), ShowMessage.ToString());
		}

		/// <summary>
		/// The BOM is read: show its error, or start staging its rows
		/// </summary>
		private void BackgroundGatherBom_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// An exception while gathering is shown, and nothing is staged.
			if (e.Error != null)
			{
				Log.WriteError(e.Error, "Unable to gather the BOM", this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
				ShowMessage = true;
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Read BOM");
				ShowMessageMessage = e.Error.Message;
			}
			if (ShowMessage)
			{
				ShowEndMessage();
			}
			else if (userCanceled)
			{
				Close();
			}
			else
			{
				Spinner.Visibility = Visibility.Hidden;
				prgBar.Visibility = Visibility.Visible;
				btnCancel.Visibility = Visibility.Visible;
				lblPrg.Visibility = Visibility.Visible;

				BackgroundThread.RunWorkerAsync();
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}
		#endregion

		#region Main Process
		/// <summary>
		/// Stage the BOM rows in the template's table under a new process id
		/// </summary>
		private void BackgroundThread_DoWork(object sender, DoWorkEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			count = 0;
			total = BomRows.Rows.Count;
			msgTitle = ApplicationShared.MyLocalizer.TranslateThis("Passing Information To ERP Integration...");
			BackgroundThread.ReportProgress(count);

			bool result = Logic.EnsureBomTable(Bp, TopLevelValues.Keys);
			if (result)
			{
				ProcessId = ApplicationShared.GetNextProcessIdBom();
				result = ProcessId > 0;
			}

			string positionColumn = Bp.Columns[Bp.BomPosColNumber].ToUpper();
			foreach (DataRow row in BomRows.Rows)
			{
				if (!result || userCanceled || BackgroundThread.CancellationPending)
				{
					break;
				}

				count++;
				msg = ApplicationShared.MyLocalizer.TranslateThis("Processing") + " " + positionColumn + " " + row[positionColumn].ToString();
				BackgroundThread.ReportProgress(count);

				result = Logic.InsertBomRow(Bp.TableName, ProcessId, TopLevelAsm, TopLevelValues, row);
			}

			if (!result)
			{
				ShowMessage = true;
				ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Insert Records");
				ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Unable to insert the records into the staging table.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
			}
			else if (!userCanceled)
			{
				count = 99999;
				msg = ApplicationShared.MyLocalizer.TranslateThis("Invoking ERP Integration");
				BackgroundThread.ReportProgress(count);
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), ProcessId.ToString() + "|" + result.ToString());
		}

		/// <summary>
		/// Update the UI during database insert
		/// </summary>
		private void BackgroundThread_UpdateProgress(object sender, ProgressChangedEventArgs e)
		{
			UpdateUi();
		}

		/// <summary>
		/// The rows are staged: invoke the ERP integration and wait for it
		/// </summary>
		private void BackgroundThread_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			// An exception while staging is shown as a failed insert, and the push is not called.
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
			else if (userCanceled)
			{
				Close();
			}
			else
			{
				bool result = true;
				string erpLinkResult = "";
				// With no integration the flow carries on as if the push succeeded, as for the item
				// master.
				if (ApplicationShared.ErpIntegration != null)
				{
					result = ApplicationShared.ErpIntegration.InvokeBomPush(ProcessId, Bp.TableName, out erpLinkResult);
				}

				Log.WriteDebug("After ERP Integration: " + result.ToString(), this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

				if (!result)
				{
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("Error Calling Integration");
					ShowMessageMessage = erpLinkResult;
					ShowEndMessage();
				}
				else if (WaitForReturn)
				{
					HideMainGrid();
					HideMessageGrid();
					ShowWaitGrid();
					BackgroundUpdateMW.RunWorkerAsync();
				}
				else
				{
					ShowMessageTitle = ApplicationShared.MyLocalizer.TranslateThis("BOM Info Passed");
					ShowMessageMessage = ApplicationShared.MyLocalizer.TranslateThis("Passed BOM Info using Process ID") + " " + ProcessId.ToString();
					ShowEndMessage();
				}
			}

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
		}
		#endregion

		#region Wait for Return
		/// <summary>
		/// Wait for the ERP integration to finish the process, then set the flags and log the push
		/// </summary>
		private void WaitForErpLinkReturn()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			updatingDaldeRio = true;

			while (!ApplicationShared.ProcessIsFinished(Bp.TableName, ProcessId, true))
			{
				if (cancelChecked)
				{
					break;
				}

				System.Threading.Thread.Sleep(1000);
			}

			if (!cancelChecked)
			{
				// Only the main template's pushes set the BOM flags on the document and revision, and
				// only for rows the ERP took.
				updateMwOk = true;
				if (Logic.IsMainTemplate(BomParFile))
				{
					updateMwOk = ApplicationShared.UpdateDaldeRio(Bp.TableName, ProcessId, true);
				}

				ApplicationShared.AddBOMEventToEventLog(DocUid, Bp.TableName, ProcessId);

				if (updateMwOk)
				{
					MyMwPdmApi.RefreshBrowser();
				}
			}

			updatingDaldeRio = false;

			Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), updateMwOk.ToString());
		}

		private void BackgroundUpdateMw_DoWork(object sender, DoWorkEventArgs e)
		{
			WaitForErpLinkReturn();
		}

		/// <summary>
		/// Wait-for-return task completed
		/// </summary>
		private void BackgroundUpdateMw_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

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

		#region Grids
		private void HideWaitGrid()
		{
			gridWait.IsEnabled = false;
			gridWait.Visibility = Visibility.Hidden;
		}

		private void HideMainGrid()
		{
			gridMain.IsEnabled = false;
			gridMain.Visibility = Visibility.Hidden;
			btnCancel.IsDefault = false;
			btnCancel.IsCancel = false;
		}

		private void HideMessageGrid()
		{
			btnMsgOk.IsDefault = false;
			btnMsgOk.IsCancel = false;
			gridMessage.IsEnabled = false;
			gridMessage.Visibility = Visibility.Hidden;
		}

		private void ShowWaitGrid()
		{
			gridWait.IsEnabled = true;
			gridWait.Visibility = Visibility.Visible;
			btnCancelWait.IsCancel = true;
		}

		/// <summary>
		/// Show the end message
		/// </summary>
		private void ShowEndMessage()
		{
			HideMainGrid();

			lblMsgTitle.Text = ShowMessageTitle;
			lblMsgMsg.Text = ShowMessageMessage;

			gridMessage.IsEnabled = true;
			gridMessage.Visibility = Visibility.Visible;
			btnMsgOk.IsDefault = true;
			btnMsgOk.IsCancel = true;
		}

		private void ShowNotAllowedMessage()
		{
			HideMainGrid();

			gridNotAllowed.IsEnabled = true;
			gridNotAllowed.Visibility = Visibility.Visible;
			btnOkNotAllowed.IsDefault = true;
			btnOkNotAllowed.IsCancel = true;
		}

		private void ShowConfirmCloseGrid()
		{
			gridConfirmClose.IsEnabled = true;
			gridConfirmClose.Visibility = Visibility.Visible;
			btnOkConfirmClose.IsDefault = true;
			btnOkCancelClose.IsCancel = true;
		}

		private void HideConfirmCloseGrid()
		{
			btnOkConfirmClose.IsDefault = false;
			btnOkCancelClose.IsCancel = false;
			gridConfirmClose.IsEnabled = false;
			gridConfirmClose.Visibility = Visibility.Hidden;
		}
		#endregion

		#region Window and Buttons
		/// <summary>
		/// Restore the window position and start if the user is allowed
		/// </summary>
		private void PushBomInfoWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			WinPositions.LoadWindowPosition(this);

			if (ActionAllowedThisUser())
			{
				BackgroundGatherBom.RunWorkerAsync();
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
		/// Nothing closes the window while the flags are being updated
		/// </summary>
		private void PushBomInfoWindow_Closing(object sender, CancelEventArgs e)
		{
			if (updatingDaldeRio)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Save the window position
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			WinPositions.SaveWindowPosition(this);
		}

		/// <summary>
		/// Is this user allowed to push BOMs? DBWorks administrators always are.
		/// </summary>
		private bool ActionAllowedThisUser()
		{
			Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

			bool okToRun = false;

			if (MyMwPdmApi.MyDbwarmGroup.ToUpper() != "DBWORKS ADMIN")
			{
				DBWarmRights myDbWarmRights = new DBWarmRights(DBWarmRights.RightTypes.User, MyMwPdmApi.MyUserId);

				if (myDbWarmRights.AllowPushBom)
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

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			userCanceled = true;
		}

		private void btnMsgOk_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnOkNotAllowed_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Cancel button while waiting; the polling loop picks this up on its next pass
		/// </summary>
		private void btnCancelWait_Click(object sender, RoutedEventArgs e)
		{
			cancelChecked = true;
		}

		private void btnOkConfirmClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// They decided not to close: wait for the same process again
		/// </summary>
		private void btnCancelClose_Click(object sender, RoutedEventArgs e)
		{
			cancelChecked = false;

			HideConfirmCloseGrid();
			ShowWaitGrid();

			BackgroundUpdateMW.RunWorkerAsync();
		}
		#endregion
	}
}
