/*
 * Compares a document's BOM with a parameter file on a background worker and shows the result in
 * this WPF window. The constructor wires grid size events, localizes the title and hooks up the
 * worker, and the Loaded handler starts it. DoWork stores the result flag, error texts and three
 * result tables in shared fields. The completed handler then hides the starting panel and shows
 * either a message panel or the results grids. Each grid's height passes through its height
 * property into CheckHeight, which enlarges the window to fit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MW_ERP_Integration.BOM
{
	/// <summary>
	/// Shows Comparison between Output TABLE and BOM file
	/// </summary>
    public partial class BomChecker : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed by ref to Logic.CheckPreviousBOM, which can report progress through it.
        /// </summary>
        BackgroundWorker BackgroundThread = new BackgroundWorker();
        private string progressMessage = "";
        private readonly long DocUid;
        private readonly string BomParFile;
        /// <summary>
        /// Starts true and is overwritten by the result of CheckPreviousBOM in DoWork.
        /// </summary>
        private bool checkOk = true;
        private string errMsg = "";
        private string errTitle = "";
        /// <summary>
        /// These three tables stay null until DoWork fills them, and the completed handler reads
        /// their Rows when checkOk is true.
        /// </summary>
        private System.Data.DataTable modifiedItems = null;
        private System.Data.DataTable newItems = null;
		private System.Data.DataTable removedItems = null;

		public event PropertyChangedEventHandler PropertyChanged;
		internal void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) { handler(this, new PropertyChangedEventArgs(name)); }
		}
		/// <summary>
		/// NaN means no size reported yet. Because NaN never equals anything, the first assignment
		/// always raises the change. Until all three grids have reported, CheckHeight's sum stays
		/// NaN and the window is not resized.
		/// </summary>
		private double hGridModified = Double.NaN;
		/// <summary>
		/// Height of MODIFIED grid
		/// </summary>
		public double HGridModified
		{
			get { return hGridModified; }
			set
			{
				if (!(hGridModified == value))
				{
					hGridModified = value;
					OnPropertyChanged("HGridModified");
					CheckHeight();
				}
			}
		}
		private double hGridNew = Double.NaN;
		/// <summary>
		/// Height of NEW ITEMS grid
		/// </summary>
		public double HGridNew
		{
			get { return hGridNew; }
			set
			{
				if (!(hGridNew == value))
				{
					hGridNew = value;
					OnPropertyChanged("HGridNew");
					CheckHeight();
				}
			}
		}
		private double hGridRemoved = Double.NaN;
		/// <summary>
		/// Height of REMOVED ITEMS grid
		/// </summary>
		public double HGridRemoved
		{
			get { return hGridRemoved; }
			set
			{
				if (!(hGridRemoved == value))
				{
					hGridRemoved = value;
					OnPropertyChanged("HGridRemoved");
					CheckHeight();
				}
			}
		}


		public BomChecker(long docUid, string parFile)
        {
            InitializeComponent();
            // Each grid's actual rendered height is pushed into its property, and that property
            // calls CheckHeight.
            gridModified.SizeChanged += (s, e) => HGridModified = e.NewSize.Height;
            gridNew.SizeChanged += (s, e) => HGridNew = e.NewSize.Height;
            gridRemvoed.SizeChanged += (s, e) => HGridRemoved = e.NewSize.Height;
            DocUid = docUid;
             BomParFile = parFile;
            // Lets the XAML bind to the height properties on this window.
            DataContext = this;
            // Needs DocUid already set, because the title is looked up from it.
            LocalizeMe();
            // BACKGROUND THREAD
            BackgroundThread.WorkerReportsProgress = true;
            // WorkerReportsProgress must be true, otherwise ReportProgress calls on this worker
            // fail and ProgressChanged never fires.
            BackgroundThread.DoWork += BackgroundThread_DoWork; ;
            BackgroundThread.ProgressChanged += BackgroundThread_ProgressChanged;
            BackgroundThread.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
        }

        /// <summary>
        /// Ignores the event arguments and shows whatever text the check last wrote into
        /// progressMessage, which is shared by ref.
        /// </summary>
        private void BackgroundThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lblSpinner.Text = progressMessage;
        }


        /// <summary>
        /// Raised after DoWork ends, on the thread that started the worker, so UI controls can be
        /// touched here. A successful check with all three tables empty counts as up to date.
        /// </summary>
        private void BackgroundThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideBeginGrid();
            if (checkOk)
            {
                if(modifiedItems.Rows.Count == 0 && newItems.Rows.Count == 0 && removedItems.Rows.Count == 0)
                {
                   
                    ShowMessageGrid(ApplicationShared.MyLocalizer.TranslateThis("Up To Date"), ApplicationShared.MyLocalizer.TranslateThis("Current BOM and most recently uploaded BOM are synched."));
                }
                else
                {
                    ShowModifiedGrid();
                }
            }
            else
            {
                // An exception in the check is logged and its message shown.
                if (e.Error != null)
                {
                    SharedCode.Log.WriteError(e.Error, "Unable to check the BOM", GetType().FullName, "BackgroundThread_RunWorkerCompleted");
                    errTitle = ApplicationShared.MyLocalizer.TranslateThis("ERROR");
                    errMsg = e.Error.Message;
                }
                // When the check returned false without throwing, the title and message come from
                // CheckPreviousBOM's out values.
                ShowMessageGrid(errTitle, errMsg);
            }
        }

        private void BackgroundThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // The out and ref arguments write straight into this window's fields from the worker
            // thread. They are read only after completion.
            checkOk = Logic.CheckPreviousBOM(DocUid, BomParFile, out errTitle, out errMsg, out modifiedItems, out newItems, out removedItems, ref BackgroundThread, ref progressMessage);
        }

        private void LocalizeMe()
        {
            string docName = SharedCode.DBConnection.GetDocumentValue(DocUid, SharedCode.Localizer.IdField);
            this.Title = docName + " " + ApplicationShared.MyLocalizer.TranslateThis("BOM Comparison");
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Loading: Please wait...");
        }

        private void HideBeginGrid()
        {
            gridBegin.IsEnabled = false;
            gridBegin.Visibility = Visibility.Hidden;
        }

        private void ShowMessageGrid(string msgTitle, string msgMessage)
        {
            lblMsgTitle.Text = msgTitle;
            lblMsgMsg.Text = msgMessage;
            gridMessage.Visibility = Visibility.Visible;
            gridMessage.IsEnabled = true;

        }

        private void BomChecker_Loaded(object sender, RoutedEventArgs e)
        {
            // The window starts at 250, and CheckHeight grows it once the grids report their
            // sizes.
            this.Height = 250; // this is to start out small just incase nothing in the grids
            BackgroundThread.RunWorkerAsync();
        }

        /// <summary>
        /// Each table with rows is bound to its grid. An empty table's grid is hidden and disabled
        /// instead.
        /// </summary>
        private void ShowModifiedGrid()
        {
            lblTitleModified.Text = ApplicationShared.MyLocalizer.TranslateThis("RESULTS");
			 // MODIFIED
			if (modifiedItems.Rows.Count > 0)
            {
                lblModified.Text = ApplicationShared.MyLocalizer.TranslateThis("Modified BOM_POSITION Items");
                gridDataModified.ItemsSource = modifiedItems.DefaultView;
            }
            else
            {
                gridModified.IsEnabled = false;
                gridModified.Visibility = Visibility.Hidden;
            }
			// NEW
			if (newItems.Rows.Count > 0)
            {
                lblNew.Text = ApplicationShared.MyLocalizer.TranslateThis("New BOM_POSITION Items");
                gridDataNew.ItemsSource = newItems.DefaultView;
            }
            else
            {
                gridNew.IsEnabled = false;
                gridNew.Visibility = Visibility.Hidden;
            }
			// REMOVED
			if (removedItems.Rows.Count > 0)
            {
                lblRemoved.Text = ApplicationShared.MyLocalizer.TranslateThis("Removed BOM_POSITION Items");
				gridDataRemoved.ItemsSource = removedItems.DefaultView;
            }
            else
            {
                gridRemvoed.IsEnabled = false;
                gridRemvoed.Visibility = Visibility.Hidden;
            }
			// ALL MODIFIED GRID
            gridAllModified.IsEnabled = true;
            gridAllModified.Visibility = Visibility.Visible;
        }

		private void CheckHeight()
		{
			// The 20 adds margin. For example, 300 + 150 + 100 + 20 = 570 exceeds 250, so Height
			// becomes 570. A sum of 200 leaves the height unchanged.
			double heightNeeded = HGridModified + HGridNew + HGridRemoved + 20;
			if (heightNeeded > 250)
			{
				this.Height = heightNeeded;
			}
		}

	} // END OF CLASS
}
