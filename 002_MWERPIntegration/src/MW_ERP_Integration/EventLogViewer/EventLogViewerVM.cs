/*
 * Loads one document's event log into DataTables: one with every event, and one each for item
 * master, BOM, BOM component and flag events. It also prepares tables and labels for comparing two
 * events or viewing a single event. The constructor runs all the list queries at once. Comparing
 * and viewing each take two steps. CompareTables or ViewEvent only stores the chosen ids and types
 * and raises ShowComparison or ShowViewer; the listener then calls LoadCompareTables or
 * LoadViewEvent, which read those stored fields, so the first call must come first.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace MW_ERP_Integration.EventLogViewer
{
  public class EventLogViewerVM : INotifyPropertyChanged
  {
    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for the named property, and does nothing when there is no subscriber.
    /// Names are passed as plain strings, so renaming a property means changing its string here
    /// too.
    /// </summary>
    internal void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    /// <summary>
    /// Set once in the constructor; every list query filters the event log on it.
    /// </summary>
    public long Uid { get; }
    public string AllText { get; set; }
    public string ItemMasterText { get; set; }
    public string BomText { get; set; }
    public string BomComponentText { get; set; }
    public string FlagText { get; set; }

    public System.Data.DataTable AllRecords { get; set; }
    public System.Data.DataTable ItemMasterRecords { get; set; }
    public System.Data.DataTable BOMRecords { get; set; }
    public System.Data.DataTable BomComponentRecords { get; set; }
    public System.Data.DataTable FlagRecords { get; set; }
    public System.Data.DataTable CompareRecordOne { get; set; }
    public System.Data.DataTable CompareRecordTwo { get; set; }
    public string ComparisonOneLabel { get; set; }
    public string ComparisonTwoLabel { get; set; }
    public string ViewerLabel { get; set; }
    public System.Data.DataTable ViewerTable { get; set; }

    /// <summary>
    /// Only a BOM-to-BOM comparison in LoadCompareTables sets these, and only when both BOMCompare
    /// calls finish; otherwise they keep their earlier values.
    /// </summary>
    public int NewItemCount { get; set; }
    public int ModifiedItemCount { get; set; }

    #region Events
    public event EventHandler<EventArgs> ShowComparison;
    private void OnShowComparison()
    {
      // Copying the delegate to a local keeps a handler removed between the null check and the
      // call from turning into a call on null.
      EventHandler<EventArgs> handler = ShowComparison;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs> ShowViewer;
    private void OnShowViewer()
    {
      EventHandler<EventArgs> handler = ShowViewer;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }
    #endregion

    /// <summary>
    /// The constructor runs every list query synchronously, so it returns only after all five
    /// tables are loaded.
    /// </summary>
    public EventLogViewerVM(long docUid)
    {
      Uid = docUid;
      LoadAll();
    }

    private void LoadAll()
    {
      SharedCode.Log.TraceStart("EventLogViewerVM", "LoadAll", Uid.ToString());
      AllText = ApplicationShared.MyLocalizer.TranslateThis("EVENTS");
      ItemMasterText = ApplicationShared.MyLocalizer.TranslateThis("Item Master");
      BomText = ApplicationShared.MyLocalizer.TranslateThis("BOM");
      BomComponentText = ApplicationShared.MyLocalizer.TranslateThis("BOM Component");
      FlagText = ApplicationShared.MyLocalizer.TranslateThis("Flag");

      // Column list shared by the list queries, with a localized alias for each field. Each
      // underscore in an alias is doubled because WPF reads a single underscore in a displayed
      // header as an access-key marker and drops it. The state and revision aliases are prefixed
      // DOC__.
      string columns = DBTablesAndFields.EventDateField + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("EVENT_DATE").Replace("_","__") + "], " + DBTablesAndFields.EventUserNameField + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("USER_NAME").Replace("_", "__") + "], " + DBTablesAndFields.EventDescriptionField + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("EVENT_DESCRIPTION").Replace("_", "__") + "], " + DBTablesAndFields.EventStateField + " AS [DOC__" + SharedCode.Localizer.StateField.Replace("_", "__") + "], " + DBTablesAndFields.EventRevField + " AS [DOC__" + SharedCode.Localizer.RevField.Replace("_", "__") + "]";
      // Adds the flag description and the event id. The all-events and flag queries use this list,
      // while the BOM and BOM component queries append only the event id to columns.
      string allColumns = columns + ", " + DBTablesAndFields.EventFlagDescField + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("FLAG_DESCRIPTION").Replace("_", "__") + "], " + DBTablesAndFields.EventIdField + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("EVENT_ID").Replace("_", "__") + "]";
      
      // Uid is a long, so it goes into the SQL as a plain number. Every query except the item
      // master join reuses this filter; the join writes its own filter against the E alias.
      string whereClause = string.Format("{0} = {1}", DBTablesAndFields.EventDocUidField, Uid);
      // Newest events first. The item master query prefixes this with E. to match its aliased
      // event table. That query joins item master rows on process id and keeps only those whose
      // model uid equals the event's document uid.
      string orderByClause = DBTablesAndFields.EventDateField + " DESC";

      //ALL
      AllRecords = SharedCode.DBConnection.GetDataTable("SELECT " + allColumns + " FROM " + DBTablesAndFields.EventLogTableName
        + " WHERE " + whereClause
        + " ORDER BY " + orderByClause);

      //ITEM MASTER
      this.ItemMasterRecords = SharedCode.DBConnection.GetDataTable(string.Format("SELECT {0}, {1}, E.{2} AS [{3}] FROM {4} AS E INNER JOIN {5} AS I ON E.{6} = I.{7} WHERE I.{8} = E.{9} AND E.{10} = {11} AND E.{12} = {13} ORDER BY E.{14}", CompareEventsQueries.EventLogFields, CompareEventsQueries.ItemMasterFields, 
        DBTablesAndFields.EventIdField, ApplicationShared.MyLocalizer.TranslateThis("EVENT_ID").Replace("_","__"), DBTablesAndFields.EventLogTableName, DBTablesAndFields.TableItemMaster,
        DBTablesAndFields.EventProcessId, DBTablesAndFields.FieldItemMasterProcessId,
        DBTablesAndFields.FieldItemMasterModelUid, DBTablesAndFields.EventDocUidField, DBTablesAndFields.EventDocUidField, Uid,
        DBTablesAndFields.EventTypeField, (int)EventTypes.ItemMaster,
        orderByClause));
      
      //BOM
      this.BOMRecords = SharedCode.DBConnection.GetDataTable(string.Format("SELECT {0}, {1} AS [{2}] FROM {3} WHERE {4} AND {5} = {6} ORDER BY {7}", columns, DBTablesAndFields.EventIdField
        ,ApplicationShared.MyLocalizer.TranslateThis("EVENT_ID").Replace("_", "__"),            
        DBTablesAndFields.EventLogTableName, whereClause, DBTablesAndFields.EventTypeField, (int)EventTypes.BOM, orderByClause));
      
      //BOM Component
      this.BomComponentRecords = SharedCode.DBConnection.GetDataTable(string.Format("SELECT {0}, {1} AS [{2}] FROM {3} WHERE {4} AND {5} = {6} ORDER BY {7}", columns, DBTablesAndFields.EventIdField
        , ApplicationShared.MyLocalizer.TranslateThis("EVENT_ID").Replace("_", "__"),
        DBTablesAndFields.EventLogTableName, whereClause, DBTablesAndFields.EventTypeField, (int)EventTypes.BomComponent, orderByClause));

      //FLAGS        
      this.FlagRecords = SharedCode.DBConnection.GetDataTable(string.Format("SELECT {0} FROM {1} WHERE {2} AND {3} = {4} ORDER BY {5}", allColumns, DBTablesAndFields.EventLogTableName, whereClause, DBTablesAndFields.EventTypeField, (int)EventTypes.Flag, orderByClause));

      // Raised only after every text and table has been assigned. These properties have plain
      // setters, so a later assignment reaches bindings only with a matching call like these.
      OnPropertyChanged("AllText");
      OnPropertyChanged("ItemMasterText");
      OnPropertyChanged("BomText");
      OnPropertyChanged("BomComponentText");
      OnPropertyChanged("FlagText");
      OnPropertyChanged("AllRecords");
      OnPropertyChanged("ItemMasterRecords");
      OnPropertyChanged("BOMRecords");
      OnPropertyChanged("BomComponentRecords");
      OnPropertyChanged("FlagRecords");
      SharedCode.Log.TraceEnd("EventLogViewerVM", "LoadAll", Uid.ToString());
    }

    /// <summary>
    /// Written by CompareTables and read later by LoadCompareTables and by the window, which uses
    /// the types to choose its wait message and whether to show the BOM key.
    /// </summary>
    public long IdForEventOne = 0;
    public int TypeForEventOne = 0;
    public long IdForEventTwo = 0;
    public int TypeForEventTwo = 0;
    /// <summary>
    /// Loads no data. It only records both events and raises ShowComparison, whose listener must
    /// then call LoadCompareTables.
    /// </summary>
    public void CompareTables(long eventIdOne, int eventTypeOne, long eventIdTwo, int eventTypeTwo)
    {
      SharedCode.Log.TraceStart("EventLogViewerVM", "CompareTables", eventIdOne.ToString() + "," + eventIdTwo.ToString());
      IdForEventOne = eventIdOne; IdForEventTwo = eventIdTwo;
      TypeForEventOne = eventTypeOne; TypeForEventTwo = eventTypeTwo;     
      SharedCode.Log.TraceEnd("EventLogViewerVM", "CompareTables", eventIdOne.ToString() + "," + eventIdTwo.ToString());
      OnShowComparison();
    }

    /// <summary>
    /// Only when both stored types are BOM are the two tables built by BOMCompare, each marked
    /// against the other. Any other pair, including BOM against a non-BOM type, loads each event's
    /// table through CompareEventsQueries with that event's own type. Labels are built in both
    /// cases.
    /// </summary>
    public void LoadCompareTables()
    {
      if (this.TypeForEventOne == (int)EventTypes.BOM && this.TypeForEventTwo == (int)EventTypes.BOM)
      {
        //BOM/BOM COMPARISON
        this.CompareRecordOne = null;
        // Both compare tables are cleared first, so a failed BOM comparison leaves them null
        // instead of showing an earlier pair.
        this.CompareRecordTwo = null;
        
        //Event One
        System.Data.DataTable bomTableOne = null;
        int missingItemsInTableOne = 0;
        int modifiedItemsInTableOne = 0;
        string errMsg = "";
        // GetBomCompareTable is called twice with the ids swapped, so each side's table is marked
        // against the other. The second call overwrites errMsg, and only the results of the two
        // calls are used.
        bool finishedBomOne = BOMCompare.GetBomCompareTable(IdForEventOne, IdForEventTwo, out bomTableOne, out missingItemsInTableOne, out modifiedItemsInTableOne, out errMsg);

        //Event Two
        System.Data.DataTable bomTableTwo = null;
        int missingItemsInTableTwo = 0;
        int modifiedItemsInTableTwo = 0;
        
        bool finishedBomTwo = BOMCompare.GetBomCompareTable(IdForEventTwo, IdForEventOne, out bomTableTwo, out missingItemsInTableTwo, out modifiedItemsInTableTwo, out errMsg);
        
        // Results are used only when both calls finished. NewItemCount adds both sides, so 3
        // missing in table one and 2 in table two give 5; ModifiedItemCount comes from the first
        // call alone.
        if (finishedBomOne && finishedBomTwo)
        {
          this.CompareRecordOne = bomTableOne;
          this.CompareRecordTwo = bomTableTwo;
          this.NewItemCount = missingItemsInTableOne + missingItemsInTableTwo;
          this.ModifiedItemCount = modifiedItemsInTableOne;
          OnPropertyChanged("NewItemCount");
          OnPropertyChanged("ModifiedItemCount");
        }
      }
      else
      {
        //NON-BOM/BOM COMPARISON
        this.CompareRecordOne = CompareEventsQueries.GetDataTable(IdForEventOne, TypeForEventOne);
        this.CompareRecordTwo = CompareEventsQueries.GetDataTable(IdForEventTwo, TypeForEventTwo);
      }

      // Each label reads "EVENT ONE: description (date - user) (state field: state, rev field:
      // rev)", and only the EVENT ONE or EVENT TWO prefix is translated here.
      var eventLabelOne = CompareEventsQueries.GetEventLabel(this.IdForEventOne);
      var eventLabelTwo = CompareEventsQueries.GetEventLabel(this.IdForEventTwo);
      this.ComparisonOneLabel = ApplicationShared.MyLocalizer.TranslateThis("EVENT ONE") + ": " + eventLabelOne.Description + " (" + eventLabelOne.Date + " - " + eventLabelOne.User + ") (" + SharedCode.Localizer.StateField + ": " + eventLabelOne.State + ", " + SharedCode.Localizer.RevField + ": " + eventLabelOne.Rev + ")";
      this.ComparisonTwoLabel = ApplicationShared.MyLocalizer.TranslateThis("EVENT TWO") + ": " + eventLabelTwo.Description + " (" + eventLabelTwo.Date + " - " + eventLabelTwo.User + ") (" + SharedCode.Localizer.StateField + ": " + eventLabelTwo.State + ", " + SharedCode.Localizer.RevField + ": " + eventLabelTwo.Rev + ")";
      OnPropertyChanged("CompareRecordOne");
      OnPropertyChanged("CompareRecordTwo");
      OnPropertyChanged("ComparisonOneLabel");
      OnPropertyChanged("ComparisonTwoLabel");
    }

    public long IdForEventViewer = 0;
    public int TypeForEventViewer = 0;
    /// <summary>
    /// Follows the same two steps as CompareTables: it stores the event and raises ShowViewer,
    /// whose listener must then call LoadViewEvent.
    /// </summary>
    public void ViewEvent(long eventId, int eventType)
    {
      this.IdForEventViewer = eventId;
      this.TypeForEventViewer = eventType;
      OnShowViewer();
    }

    public void LoadViewEvent()
    {
      // Uses the same query helper as non-BOM comparisons, and builds a label in the same format
      // without the EVENT ONE prefix.
      this.ViewerTable = CompareEventsQueries.GetDataTable(this.IdForEventViewer, this.TypeForEventViewer);

      var eventLabel = CompareEventsQueries.GetEventLabel(this.IdForEventViewer);
      this.ViewerLabel = eventLabel.Description + " (" + eventLabel.Date + " - " + eventLabel.User + ") (" + SharedCode.Localizer.StateField + ": " + eventLabel.State + ", " + SharedCode.Localizer.RevField + ": " + eventLabel.Rev + ")";
      OnPropertyChanged("ViewerTable");
      OnPropertyChanged("ViewerLabel");
    }
  }
}
