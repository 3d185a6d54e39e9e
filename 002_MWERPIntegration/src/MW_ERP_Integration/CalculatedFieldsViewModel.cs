/*
 * Builds the list of editable columns for the item master from SQL Server catalog views and marks
 * each one as a Regular column with a default or as a Computed column. The view model subscribes
 * to each field's IHaveChanged and ConfirmDelete events. It turns them into its own IHaveChanges
 * flag and its own ConfirmDelete event, with SelectedField set to the field that asked.
 * CmdAddField only raises AddField; the listener creates the field and passes it to
 * AddFieldToCollection. Removal goes through RemoveFieldFromCollection so that the handlers are
 * detached. LoadFields is called after construction to fill Fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

#nullable disable
namespace MW_ERP_Integration
{
  public class CalculatedFieldsViewModel : INotifyPropertyChanged
  {
    private string addFieldLabel = "";
    /// <summary>
    /// Table whose column defaults and computed definitions are read; column names come from the
    /// item master view, and the two are matched by column name.
    /// </summary>
    private string tblName = DBTablesAndFields.TableItemMaster;
    private CalculatedFieldsViewModel.tableType TblType = CalculatedFieldsViewModel.tableType.itemMaster;
    private CalculatedField selectedField = null;
    private bool iHaveChanges = false;
    private System.Collections.ObjectModel.ObservableCollection<CalculatedField> fields;
    private RelayCommand cmdAddField;

    public string AddFieldLabel
    {
      get
      {
        // The translation is cached on first read; an empty string counts as not yet loaded.
        if (this.addFieldLabel == "")
          this.addFieldLabel = ApplicationShared.MyLocalizer.TranslateThis("Add Field");
        return this.addFieldLabel;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void ChangeProperty(string propName)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    public System.Collections.ObjectModel.ObservableCollection<CalculatedField> Fields
    {
      get => this.fields;
      set
      {
        this.fields = value;
        this.ChangeProperty(nameof (Fields));
      }
    }

    public CalculatedField SelectedField
    {
      get => this.selectedField;
      // Raises no PropertyChanged; it is set from Cf_ConfirmDelete just before ConfirmDelete so
      // the listener can read it.
      set => this.selectedField = value;
    }

    public bool IHaveChanges
    {
      get => this.iHaveChanges;
      set
      {
        if (this.iHaveChanges == value)
          return;
        this.iHaveChanges = value;
        // Same rule as on the field: only a false-to-true change raises IHaveChanged.
        if (!this.iHaveChanges)
          return;
        this.OnIHaveChanged();
      }
    }

    public event EventHandler<EventArgs> IHaveChanged;

    private void OnIHaveChanged()
    {
      EventHandler<EventArgs> iHaveChanged = this.IHaveChanged;
      if (iHaveChanged == null)
        return;
      iHaveChanged(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs> ConfirmDelete;

    private void OnConfirmDelete()
    {
      EventHandler<EventArgs> confirmDelete = this.ConfirmDelete;
      if (confirmDelete == null)
        return;
      confirmDelete(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs> AddField;

    private void OnAddField()
    {
      EventHandler<EventArgs> addField = this.AddField;
      if (addField == null)
        return;
      addField(this, EventArgs.Empty);
    }

    public RelayCommand CmdAddField => this.cmdAddField ?? (this.cmdAddField = new RelayCommand(new Action(this.OnAddField)));

    public CalculatedFieldsViewModel(CalculatedFieldsViewModel.tableType tType)
    {
      this.TblType = tType;
      // Assigns the backing field so no PropertyChanged is raised during construction.
      this.fields = new System.Collections.ObjectModel.ObservableCollection<CalculatedField>();
    }

    internal void LoadFields()
    {
      string SQLText = "";
      // Skips columns starting with DOC_ or REV_ ("[_]" makes the underscore literal in LIKE) and
      // the fixed bookkeeping columns, then orders the rest by name.
      if (this.TblType == CalculatedFieldsViewModel.tableType.itemMaster)
        SQLText = "SELECT C.COLUMN_NAME, C.DATA_TYPE, C.CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS AS C INNER JOIN INFORMATION_SCHEMA.COLUMNS AS V ON C.COLUMN_NAME = V.COLUMN_NAME WHERE C.TABLE_NAME LIKE '" + DBTablesAndFields.ViewItemMaster + "' AND V.TABLE_NAME = '" + DBTablesAndFields.ViewItemMaster + "' AND C.COLUMN_NAME NOT LIKE 'DOC[_]%' AND C.COLUMN_NAME NOT LIKE 'REV[_]%' AND C.COLUMN_NAME NOT IN ('" + DBTablesAndFields.FieldItemMasterPartNumber + "', '" + DBTablesAndFields.FieldItemMasterRowUid + "', '" + DBTablesAndFields.FieldItemMasterModelUid + "', '" + DBTablesAndFields.FieldItemMasterDrawingUid + "', '" + DBTablesAndFields.FieldItemMasterProcessId + "', '" + DBTablesAndFields.FieldItemMasterCompleted + "', '" + DBTablesAndFields.FieldItemMasterPushsedToErp + "', '" + DBTablesAndFields.FieldItemMasterPushsedToMW + "') ORDER BY C.COLUMN_NAME";
      DataTable dt = SharedCode.DBConnection.GetDataTable(SQLText);
      foreach (DataRow row in dt.Rows)
      {
        string columnName = row[0].ToString();
        CalculatedField calculatedField = new CalculatedField(columnName);
        calculatedField.DataType = row[1].ToString();
        calculatedField.Length = row[2].ToString();
        // Doubling single quotes lets the name sit inside the quoted literals of the next two
        // queries.
        string safeColumnName = columnName.Replace("'", "''");
        string columnDefault = SharedCode.DBConnection.GetValue("SELECT CAST(COLUMN_DEFAULT AS VARCHAR(5000)) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + this.tblName + "' AND COLUMN_NAME = '" + safeColumnName + "'");
        // An empty result is taken to mean the column has no default.
        if (columnDefault != "")
        {
          calculatedField.FType = CalculatedFieldType.Regular;
          string defaultValue = this.TrimCalculatedValue(columnDefault, true);
          calculatedField.OriginalUniversalValue = defaultValue;
          calculatedField.UniversalValue = defaultValue;
        }
        // Checked after the default, so a computed column ends up Computed, and its FType setter
        // disables UniversalEnabled.
        string definition = SharedCode.DBConnection.GetValue("SELECT CAST(definition AS VARCHAR(5000)) FROM SYS.computed_columns WHERE OBJECT_ID = OBJECT_ID('DBO." + this.tblName + "') AND NAME = '" + safeColumnName + "'");
        if (definition != "")
        {
          definition = this.TrimCalculatedValue(definition, false);
          calculatedField.FType = CalculatedFieldType.Computed;
          calculatedField.CalculatedValue = definition;
          string isPersisted = SharedCode.DBConnection.GetValue("SELECT is_persisted FROM SYS.computed_columns WHERE OBJECT_ID = OBJECT_ID('DBO." + this.tblName + "') AND NAME = '" + safeColumnName + "'");
          // Accepts "1", "TRUE" or "T" in any letter case as persisted.
          if (isPersisted.ToUpper() == "1" || isPersisted.ToUpper() == "TRUE" || isPersisted.ToUpper() == "T")
            calculatedField.Persisted = true;
        }
        this.Fields.Add(calculatedField);
        // The setters above marked the field changed; resetting after adding re-arms IHaveChanged.
        // Handlers are attached only after this, so loading never marks the view model changed.
        calculatedField.IHaveChanges = false;
        calculatedField.IHaveChanged += new EventHandler<EventArgs>(this.Cf_IHaveChanged);
        calculatedField.ConfirmDelete += new EventHandler<EventArgs>(this.Cf_ConfirmDelete);
      }
    }

    internal void AddFieldToCollection(CalculatedField cf)
    {
      this.Fields.Add(cf);
      cf.IHaveChanged += new EventHandler<EventArgs>(this.Cf_IHaveChanged);
      cf.ConfirmDelete += new EventHandler<EventArgs>(this.Cf_ConfirmDelete);
      // Replacing the collection with a name-sorted copy raises PropertyChanged for Fields, so
      // bound lists reload in order; handlers stay attached to the field objects.
      this.Fields = new System.Collections.ObjectModel.ObservableCollection<CalculatedField>(this.Fields.OrderBy<CalculatedField, string>(x => x.Name));
    }

    internal void RemoveFieldFromCollection(CalculatedField cf)
    {
      // A new delegate for the same method and target compares equal, so this detaches the handler
      // added on load or add.
      cf.IHaveChanged -= new EventHandler<EventArgs>(this.Cf_IHaveChanged);
      cf.ConfirmDelete -= new EventHandler<EventArgs>(this.Cf_ConfirmDelete);
      this.Fields.Remove(cf);
    }

    private void Cf_ConfirmDelete(object sender, EventArgs e)
    {
      this.SelectedField = (CalculatedField) sender;
      this.OnConfirmDelete();
    }

    /// <summary>
    /// Any field edit marks the whole view model changed; later edits raise nothing until
    /// IHaveChanges is reset.
    /// </summary>
    private void Cf_IHaveChanged(object sender, EventArgs e) => this.IHaveChanges = true;

    /// <summary>
    /// Defaults lose all outer parentheses, then a leading N' or ', then a trailing '. For example,
    /// "(N'abc')" becomes "abc", "((0))" becomes "0" and "(getdate())" becomes "getdate()".
    /// Computed definitions lose one outer pair only, so "([A]+[B])" becomes "[A]+[B]".
    /// </summary>
    private string TrimCalculatedValue(string value, bool isDefault)
    {
      string calculatedValue = value;
      if (isDefault)
      {
        // Math.Max keeps content when there are fewer closing than opening parentheses: "((a)"
        // leaves "a)" with 2 removed, 2 - 2 = 0, and the TrimEnd length 1 wins, giving "a".
        string withoutOpening = calculatedValue.TrimStart('(');
        // As many closing parentheses go as opening ones went, so a call keeps its own "()".
        string trimmed = withoutOpening.Substring(0, Math.Max(withoutOpening.TrimEnd(')').Length, withoutOpening.Length - (calculatedValue.Length - withoutOpening.Length)));
        // N' (a Unicode string literal) is checked first, so a following check for a plain ' does
        // not leave the N behind.
        if (trimmed.StartsWith("N'"))
          trimmed = trimmed.Substring(2);
        if (trimmed.StartsWith("'"))
          trimmed = trimmed.Substring(1);
        if (trimmed.EndsWith("'"))
          trimmed = trimmed.Substring(0, trimmed.Length - 1);
        calculatedValue = trimmed;
      }
      else
      {
        // Each end is checked on its own, and at most one character is removed from each.
        if (calculatedValue.StartsWith("("))
          calculatedValue = calculatedValue.Substring(1);
        if (calculatedValue.EndsWith(")"))
          calculatedValue = calculatedValue.Substring(0, calculatedValue.Length - 1);
      }
      return calculatedValue;
    }

    public enum tableType
    {
      itemMaster,
      bom,
    }
  }
}
