/*
 * Shows a modal progress window while a worker thread asks Logic.GetModifiedItems which pushed
 * item master records for a document and its descendants no longer match current data. Loading the
 * window starts the worker. On completion the window closes itself if changed documents were
 * found. Otherwise it stays open and shows either an up-to-date notice or an error. Callers read
 * AllOk and ModifiedDocuments after ShowDialog returns.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MW_ERP_Integration.DataChecker
{
    public partial class CheckDataItemMaster : Window
    {
        private long DocUid;
        private BackgroundWorker BackgroundLoad = new BackgroundWorker();
        /// <summary>
        /// Stays the initial empty list unless the check succeeds with at least one changed
        /// document, so callers can test Count without a null check.
        /// </summary>
        public List<long> ModifiedDocuments = new List<long>();
        /// <summary>
        /// Stays false if the worker throws, because the assignment in DoWork is then never
        /// reached.
        /// </summary>
        public bool AllOk = false;

        private string ErrorMessage;

        public CheckDataItemMaster(long docUid)
        {
            InitializeComponent();

            DocUid = docUid;
            BackgroundLoad.DoWork += BackgroundLoad_DoWork;
            BackgroundLoad.RunWorkerCompleted += BackgroundLoad_RunWorkerCompleted;

            lblLoadingTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Checking Data");
            lblLoadingMsg.Text = ApplicationShared.MyLocalizer.TranslateThis("Please wait...");
        }

        private void BackgroundLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The window closes only here, so the caller can act on the list; the other outcomes
            // keep the window open so the user can read the message.
            if (AllOk && ModifiedDocuments.Count > 0)
            {
                Close();
            }
            else if (AllOk)
            {
                string title = ApplicationShared.MyLocalizer.TranslateThis("COMPLETE");
                ErrorMessage = ApplicationShared.MyLocalizer.TranslateThis("All Item Master Data Up To Date");
                HideLoadGrid();
                ShowMessageGrid(title, ErrorMessage);
            }
            else
            {
                // An exception in the check is logged and its message shown.
                if (e.Error != null)
                {
                    SharedCode.Log.WriteError(e.Error, "Unable to check item master data", GetType().FullName, "BackgroundLoad_RunWorkerCompleted");
                    ErrorMessage = e.Error.Message;
                }
                string title = ApplicationShared.MyLocalizer.TranslateThis("ERROR");
                HideLoadGrid();
                ShowMessageGrid(title, ErrorMessage);
            }
        }

        private void ShowMessageGrid(string title, string msg)
        {
            lblMessageTitle.Text = title;
            lblMessageMessage.Text = msg;
            gridMessage.IsEnabled = true;
            gridMessage.Visibility = Visibility.Visible;
        }

        private void HideLoadGrid()
        {
            gridBackground.IsEnabled = false;
            gridBackground.Visibility = Visibility.Hidden;
        }

        private void BackgroundLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; ErrorMessage carries the helper's text to the completion
            // handler, which replaces it with the exception message if the worker threw.
            AllOk = Logic.GetModifiedItems(DocUid, out List<long> modifiedDocs, out string errMsg);
            ErrorMessage = errMsg;
            if (AllOk)
            {
                if (modifiedDocs.Count > 0)
                {
                    ModifiedDocuments = modifiedDocs;
                }
            }
        }

        private void CheckDataItemMaster_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            BackgroundLoad.RunWorkerAsync();
        }

        private void CheckDataItemMaster_Closed(object sender, System.EventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }
    }
}
