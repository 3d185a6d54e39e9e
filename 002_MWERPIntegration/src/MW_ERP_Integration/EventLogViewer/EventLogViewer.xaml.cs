using System;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace MW_ERP_Integration.EventLogViewer
{
  /// <summary>
  /// The event log's tabs over the view model's record tables. One selected event can be viewed,
  /// two can be compared, and the shown grid can be exported to CSV through ExportGrid, which the
  /// window writes.
  /// </summary>
  public partial class EventLogViewer : UserControl
  {
    public event EventHandler<ExportGridToCsv> ExportGrid;
    private void OnExportGrid(ExportGridToCsv e)
    {
      EventHandler<ExportGridToCsv> handler = ExportGrid;
      if (handler != null)
        handler(this, e);
    }

    private EventLogViewerVM ViewModel
    {
      get { return this.DataContext as EventLogViewerVM; }
    }

    public EventLogViewer()
    {
      InitializeComponent();
      mnuExport.Header = ApplicationShared.MyLocalizer.TranslateThis("Export To CSV");
      btnView.Content = ApplicationShared.MyLocalizer.TranslateThis("View Event");
      btnCompare.Content = ApplicationShared.MyLocalizer.TranslateThis("Compare Events");
    }

    /// <summary>
    /// The grid of the selected tab.
    /// </summary>
    private DataGrid CurrentGrid()
    {
      TabItem tab = tabEvents.SelectedItem as TabItem;
      return tab == null ? null : tab.Content as DataGrid;
    }

    /// <summary>
    /// Viewing needs one selected event and comparing two; the buttons are enabled only then. A
    /// grid's selection change also bubbles up to the tab control, which only runs this again.
    /// </summary>
    private void Selection_Changed(object sender, SelectionChangedEventArgs e)
    {
      DataGrid grid = CurrentGrid();
      int selected = grid == null ? 0 : grid.SelectedItems.Count;
      btnView.IsEnabled = selected == 1;
      btnCompare.IsEnabled = selected == 2;
    }

    /// <summary>
    /// Every record table ends with the event id under the translated EVENT_ID alias.
    /// </summary>
    private static string EventIdColumn
    {
      get { return ApplicationShared.MyLocalizer.TranslateThis("EVENT_ID").Replace("_", "__"); }
    }

    private static long EventId(DataRowView row)
    {
      return Convert.ToInt64(row[EventIdColumn]);
    }

    /// <summary>
    /// The all-events table has no type column, so an event's type is that of the typed table
    /// that lists it. An event found in none gives 0, which matches no event type.
    /// </summary>
    private int EventTypeOf(long eventId)
    {
      if (ContainsEvent(ViewModel.ItemMasterRecords, eventId))
        return (int)EventTypes.ItemMaster;
      if (ContainsEvent(ViewModel.BOMRecords, eventId))
        return (int)EventTypes.BOM;
      if (ContainsEvent(ViewModel.BomComponentRecords, eventId))
        return (int)EventTypes.BomComponent;
      if (ContainsEvent(ViewModel.FlagRecords, eventId))
        return (int)EventTypes.Flag;
      return 0;
    }

    private static bool ContainsEvent(DataTable records, long eventId)
    {
      if (records != null)
      {
        string idColumn = EventIdColumn;
        foreach (DataRow dr in records.Rows)
        {
          if (Convert.ToInt64(dr[idColumn]) == eventId)
            return true;
        }
      }
      return false;
    }

    private void btnView_Click(object sender, RoutedEventArgs e)
    {
      SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
      long eventId = EventId((DataRowView)CurrentGrid().SelectedItems[0]);
      ViewModel.ViewEvent(eventId, EventTypeOf(eventId));
      SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
    }

    /// <summary>
    /// Event one is the earlier of the two. The record tables are read newest first, so that is
    /// the one with the higher row index, however the user has sorted the grid.
    /// </summary>
    private void btnCompare_Click(object sender, RoutedEventArgs e)
    {
      SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
      DataGrid grid = CurrentGrid();
      DataRowView rowOne = (DataRowView)grid.SelectedItems[0];
      DataRowView rowTwo = (DataRowView)grid.SelectedItems[1];
      if (rowOne.Row.Table.Rows.IndexOf(rowOne.Row) < rowTwo.Row.Table.Rows.IndexOf(rowTwo.Row))
      {
        DataRowView later = rowOne;
        rowOne = rowTwo;
        rowTwo = later;
      }
      long eventIdOne = EventId(rowOne);
      long eventIdTwo = EventId(rowTwo);
      ViewModel.CompareTables(eventIdOne, EventTypeOf(eventIdOne), eventIdTwo, EventTypeOf(eventIdTwo));
      SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
    }

    /// <summary>
    /// Exports the grid of the selected tab. A cancelled save prompt exports nothing.
    /// </summary>
    private void mnuExport_Click(object sender, RoutedEventArgs e)
    {
      string fileName = Logic.PromptUserToSaveAFile();
      if (fileName != "")
      {
        OnExportGrid(new ExportGridToCsv(fileName, Logic.CopyAsCsvHandler(CurrentGrid())));
      }
    }
  }
}
