/*
 * Hosts the event log view model in a window built from stacked grids: loading, main, comparison,
 * single-event viewer and a wait overlay. Moving between screens means showing, fading or hiding
 * those grids. When the window loads, a BackgroundWorker builds the view model off the UI thread,
 * and its completion sets the title and makes the window its own DataContext. The view model
 * signals comparison and viewer requests through events. Each request shows the wait overlay and
 * starts a worker that pauses briefly, then posts the view model's load method to the UI
 * dispatcher. CSV exports write their file on a worker, and two flags record which grid the export
 * came from so that grid is faded and restored.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace MW_ERP_Integration.EventLogViewer
{  
  public partial class EventLogWindow : Window, INotifyPropertyChanged
  {
    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    internal void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    public EventLogViewerVM ViewModelMain { get; set;}
    public string WindowTitle { get; set; }
    public string CloseText { get; set; }
    /// <summary>
    /// One worker per job. RunWorkerAsync throws while its worker is still busy, so each worker
    /// runs only one job at a time.
    /// </summary>
    private BackgroundWorker BackgroundLoad = new BackgroundWorker();
    private BackgroundWorker BackgroundExport = new BackgroundWorker();
    private BackgroundWorker BackgroundCompare = new BackgroundWorker();
    private BackgroundWorker BackgroundViewer = new BackgroundWorker();
    private long Uid;
    /// <summary>
    /// Set by the export menu handlers before exporting, and used to pick the grid to fade and
    /// restore. Both flags are cleared when an export completes or the file prompt returns an empty
    /// name. With neither set, the main grid is used.
    /// </summary>
    private bool ExportFromCompare = false;
    private bool ExportFromView = false;

    /// <summary>
    /// Only wires up the workers and sets static localized texts; loading waits for the Loaded
    /// event.
    /// </summary>
    public EventLogWindow(long uid)
    {
      InitializeComponent();
      this.Uid = uid;
      
      this.BackgroundLoad.DoWork += BackgroundLoad_DoWork;
      this.BackgroundLoad.RunWorkerCompleted += BackgroundLoad_RunWorkerCompleted;
      this.BackgroundExport.DoWork += BackgroundExport_DoWork;
      this.BackgroundExport.RunWorkerCompleted += BackgroundExport_RunWorkerCompleted;
      this.BackgroundCompare.DoWork += BackgroundCompare_DoWork;
      this.BackgroundCompare.RunWorkerCompleted += BackgroundCompare_RunWorkerCompleted;
      this.BackgroundViewer.DoWork += BackgroundViewer_DoWork;
      this.BackgroundViewer.RunWorkerCompleted += BackgroundViewer_RunWorkerCompleted;

      
      lblLoadingTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Loading");
      lblLoadingMsg.Text = ApplicationShared.MyLocalizer.TranslateThis("Please wait...");
      mnuExportOne.Header = ApplicationShared.MyLocalizer.TranslateThis("Export To CSV");
      mnuExportTwo.Header = ApplicationShared.MyLocalizer.TranslateThis("Export To CSV");      
      lblKey.Text = ApplicationShared.MyLocalizer.TranslateThis("Key");
      lblUnique.Text = ApplicationShared.MyLocalizer.TranslateThis("Unique BOM_POSITION Items: Green");
      lblModified.Text = ApplicationShared.MyLocalizer.TranslateThis("Modified BOM_POSITION Items: Yellow");
      lblItemsOne.Text = " " + ApplicationShared.MyLocalizer.TranslateThis("Items") + ")";
      lblItemsTwo.Text = " " + ApplicationShared.MyLocalizer.TranslateThis("Items") + ")";
    }

    private void BackgroundViewer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      HideWaitGrid();
      ShowViewerGrid();
    }

    private void BackgroundViewer_DoWork(object sender, DoWorkEventArgs e)
    {
      // While the worker sleeps, the UI thread stays free to draw the wait overlay. LoadViewer is
      // then posted to the dispatcher, so the view model's query runs on the UI thread, not on the
      // worker.
      System.Threading.Thread.Sleep(500);
      this.Dispatcher.BeginInvoke(new Action(this.LoadViewer));
    }
    private void LoadViewer()
    {
      this.ViewModelMain.LoadViewEvent();
    }

    private void BackgroundLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A view model that could not be built is reported, and the window closes.
      if (e.Error != null)
      {
        SharedCode.Log.WriteError(e.Error, "Unable to load the event log", "EventLogViewer", "BackgroundLoad_RunWorkerCompleted");
        MessageBox.Show(e.Error.Message);
        Close();
        return;
      }
      // WindowTitle and CloseText raise no PropertyChanged, so they are filled before DataContext
      // is set, when bindings first read them.
      this.WindowTitle = ApplicationShared.MyLocalizer.TranslateThis("Events For") + " " + SharedCode.DBConnection.GetDocumentValue(this.Uid, SharedCode.Localizer.IdField) + " (" + SharedCode.DBConnection.GetDocumentValue(this.Uid, SharedCode.Localizer.Description) + ")";
      this.CloseText = ApplicationShared.MyLocalizer.TranslateThis("Close");
      this.viewer.ExportGrid += Viewer_ExportGrid;
      this.DataContext = this;
      HideLoadGrid();
      ShowMainGrid();
    }

    private void BackgroundCompare_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      HideWaitGrid();
      ShowComparisonGrid();
    }

    private void BackgroundCompare_DoWork(object sender, DoWorkEventArgs e)
    {      
      // Follows the same pattern as the viewer worker: a half-second pause, then LoadCompareTables
      // runs on the UI thread through the dispatcher.
      System.Threading.Thread.Sleep(500);
      this.Dispatcher.BeginInvoke(new Action(this.LoadCompareTbls));
    }
    private void LoadCompareTbls()
    {
      this.ViewModelMain.LoadCompareTables();
    }

    /// <summary>
    /// The viewer control raises this with the file name and CSV text already filled in. This
    /// handler sets no export flag, and flags are cleared after every export or cancelled prompt,
    /// so normally the main grid is faded.
    /// </summary>
    private void Viewer_ExportGrid(object sender, ExportGridToCsv e)
    {
      expGrid = e;
      if (ExportFromCompare)
      {
        FadeComparisionGrid();
      }
      else if (ExportFromView)
      {
        FadeViewerGrid();
      }
      else
      {
        FadeMainGrid();        
      }
      ShowWaitGrid(ApplicationShared.MyLocalizer.TranslateThis("Exporting Grid"), ApplicationShared.MyLocalizer.TranslateThis("Please wait..."));    
      BackgroundExport.RunWorkerAsync();
    }

    private void BackgroundExport_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      HideWaitGrid();
      if (ExportFromCompare)
      {
        ShowComparisonGrid();
      }
      else if (ExportFromView)
      {
        ShowViewerGrid();
      }
      else
      {
        ShowMainGrid();
      }
      ExportFromCompare = false;
      ExportFromView = false;
    }

    /// <summary>
    /// Passes the export from the UI thread to the export worker: it is assigned before
    /// RunWorkerAsync and read in DoWork.
    /// </summary>
    ExportGridToCsv expGrid;
    private void BackgroundExport_DoWork(object sender, DoWorkEventArgs e)
    {
      this.ExportThisDataGrid(expGrid.FileName, expGrid.CsvData);
    }

    /// <summary>
    /// Overwrites the file (append is false), then opens its folder through Process.Start. Any
    /// exception is logged and swallowed, so the export worker completes without an error and the
    /// screen is restored either way.
    /// </summary>
    public void ExportThisDataGrid(string fn, string csvText)
    {
      try
      {
        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fn, false))
        {
          sw.Write(csvText);
          sw.Close();
        }
        System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(fn));
      }
      catch (Exception ex)
      {
        SharedCode.Log.WriteError(ex, "Unable to create CSV", "EventLogViewer", "ExportDataGridToCSV");
      }
    }    

    private void ExportDataGridToCSV(DataGrid dg)
    {     
      // An empty name means no file was chosen. Then nothing is exported and the flags set by the
      // caller are reset.
      string fileName = Logic.PromptUserToSaveAFile();
      if (fileName != "")
      {
        // The grid is copied to CSV here on the UI thread; only the file write runs on the worker.
        var csvData = Logic.CopyAsCsvHandler(dg);
        expGrid = new ExportGridToCsv(fileName, csvData);
        if (ExportFromCompare)
        {
          FadeComparisionGrid();
        }
        else if (ExportFromView)
        {
          FadeViewerGrid();
        }
        else
        {
          FadeMainGrid();          
        }
        ShowWaitGrid(ApplicationShared.MyLocalizer.TranslateThis("Exporting Grid"), ApplicationShared.MyLocalizer.TranslateThis("Please wait..."));
        BackgroundExport.RunWorkerAsync();
      }
      else
      {
        ExportFromCompare = false;
        ExportFromView = false;
      }
    }

    private void BackgroundLoad_DoWork(object sender, DoWorkEventArgs e)
    {
      // Runs on the worker thread, so the view model's list queries run off the UI thread, and an
      // exception from them reaches RunWorkerCompleted as e.Error. The handlers can be attached
      // after construction because the constructor raises neither event.
      ViewModelMain = new EventLogViewerVM(Uid);
      ViewModelMain.ShowComparison += this.ShowComparison;
      ViewModelMain.ShowViewer += this.ShowViewer;
    }

    private void ShowViewer(object sender, EventArgs e)
    {
      FadeMainGrid();
      ShowWaitGrid(ApplicationShared.MyLocalizer.TranslateThis("Retrieving BOMs"), ApplicationShared.MyLocalizer.TranslateThis("Please wait..."));
      BackgroundViewer.RunWorkerAsync();
    }

    /// <summary>
    /// Runs on whichever thread called CompareTables. The wait title depends only on event one's
    /// type.
    /// </summary>
    private void ShowComparison(object sender, EventArgs e)
    {
      FadeMainGrid();
      if (ViewModelMain.TypeForEventOne == (int)EventTypes.ItemMaster)
      {
        ShowWaitGrid(ApplicationShared.MyLocalizer.TranslateThis("Retrieving Item Master Records"), ApplicationShared.MyLocalizer.TranslateThis("Please wait..."));
      }
      else
      {
        ShowWaitGrid(ApplicationShared.MyLocalizer.TranslateThis("Retrieving BOMs"), ApplicationShared.MyLocalizer.TranslateThis("Please wait..."));
      }
      System.Threading.Thread.Sleep(500);
      BackgroundCompare.RunWorkerAsync();
    }
    

    private void HideLoadGrid()
    {
      gridBackground.IsEnabled = false;
      gridBackground.Visibility = Visibility.Hidden;      
    }

    private void ShowWaitGrid(string title, string msg)
    {
      titleWait.Text = title;
      msgWait.Text = msg;
      gridWait.IsEnabled = true;
      gridWait.Visibility = Visibility.Visible;
    }

    private void HideWaitGrid()
    {
      gridWait.IsEnabled = false;
      gridWait.Visibility = Visibility.Hidden;
    }

    private void HideMainGrid()
    {
      gridMain.IsEnabled = false;
      gridMain.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// A faded grid stays in view at half opacity behind the wait overlay but takes no input,
    /// unlike a hidden grid.
    /// </summary>
    private void FadeMainGrid()
    {
      gridMain.IsEnabled = false;
      gridMain.Visibility = Visibility.Visible;
      gridMain.Opacity = 0.5;
    }

    private void ShowMainGrid()
    {
      gridMain.IsEnabled = true;
      gridMain.Visibility = Visibility.Visible;
      gridMain.Opacity = 1;
    }

    private void ShowComparisonGrid()
    {
      // The colour key appears only for a BOM-to-BOM comparison, the one case in which the two
      // tables are marked against each other.
      if (ViewModelMain.TypeForEventOne == (int)EventTypes.BOM && ViewModelMain.TypeForEventTwo == (int)EventTypes.BOM)
      {
        gridKey.Visibility = Visibility.Visible;
      }
      else
      {
        gridKey.Visibility = Visibility.Hidden;
      }
      
      gridCompare.IsEnabled = true;
      gridCompare.Visibility = Visibility.Visible;
      gridCompare.Opacity = 1;
    }

    private void FadeComparisionGrid()
    {
      gridCompare.IsEnabled = false;
      gridCompare.Visibility = Visibility.Visible;
      gridCompare.Opacity = 0.5;
    }

    private void HideComparisonGrid()
    {
      gridCompare.IsEnabled = false;
      gridCompare.Visibility = Visibility.Hidden;
    }

    private void ShowViewerGrid()
    {
      gridView.IsEnabled = true;
      gridView.Visibility = Visibility.Visible;
      gridView.Opacity = 1;
    }

    private void FadeViewerGrid()
    {
      gridView.IsEnabled = false;
      gridView.Visibility = Visibility.Visible;
      gridView.Opacity = 0.5;
    }

    private void HideViewerGrid()
    {
      gridView.IsEnabled = false;
      gridView.Visibility = Visibility.Hidden;
    }

    private void ComparisonClose_Click(object sender, RoutedEventArgs e)
    {
      HideComparisonGrid();
      ShowMainGrid();
    }

    private void EventLogWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // The position is restored here and saved again by EventLogWindow_Close.
      SharedCode.WinPositions.LoadWindowPosition(this);
      BackgroundLoad.RunWorkerAsync();
    }

    private void ExportGridOne_Click(object sender, RoutedEventArgs e)
    {
      ExportFromCompare = true;
      ExportDataGridToCSV(gridOne);
    }

    private void ExportGridTwo_Click(object sender, RoutedEventArgs e)
    {
      ExportFromCompare = true;
      ExportDataGridToCSV(gridTwo);
    }

    private void EventLogWindow_Close(object sender, EventArgs e)
    {
      SharedCode.WinPositions.SaveWindowPosition(this);
    }

    private void mnuExportView_Click(object sender, RoutedEventArgs e)
    {
      ExportFromView = true;
      ExportDataGridToCSV(gridViewEvent);
    }

    private void ViewerClose(object sender, RoutedEventArgs e)
    {
      HideViewerGrid();
      ShowMainGrid();
    }

    /// <summary>
    /// Keeps the two comparison grids scrolled together by copying a scroll in one grid to the
    /// other's ScrollViewer. That ScrollViewer is read by reflection from the non-public
    /// InternalScrollHost property, using the sender's type, since both grids are DataGrids.
    /// </summary>
    private void CompareScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (sender == gridOne)
      {
        ScrollViewer gridTwoScrollViewer = null;      
        Type type = gridOne.GetType();
        // If the property cannot be read or yields null, the exception is swallowed and the other
        // grid simply does not follow. The other grid's own ScrollChanged then copies back offsets
        // this grid already has.
        try
        {          
          gridTwoScrollViewer = type.InvokeMember("InternalScrollHost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, gridTwo, null) as ScrollViewer;
          gridTwoScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
          gridTwoScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }
        catch (Exception)
        {
        }
      }
      else
      {
        ScrollViewer gridOneScrollViewer = null;        
        Type type = gridTwo.GetType();
        try
        {          
          gridOneScrollViewer = type.InvokeMember("InternalScrollHost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, gridOne, null) as ScrollViewer;
          gridOneScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
          gridOneScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
