/*
 * Holds one column's editable settings (kind, type, length, default value, computed expression,
 * persisted flag) and raises PropertyChanged for data binding. Setting FType, UniversalValue,
 * CalculatedValue or UniversalEnabled marks the field changed through IHaveChanges, which raises
 * IHaveChanged only when it goes from false to true. The owner sets IHaveChanges back to false to
 * re-arm that event. CmdDelete only raises ConfirmDelete, and the listener decides what deleting
 * means.
 */
using System;
using System.ComponentModel;

#nullable disable
namespace MW_ERP_Integration
{
  public class CalculatedField : INotifyPropertyChanged
  {
    private string name = "";
    private CalculatedFieldType fType = CalculatedFieldType.Regular;
    private string dataType = "";
    private bool persisted = false;
    private string universalValue = "";
    /// <summary>
    /// Kept beside universalValue so the loaded default can be compared with later edits; setting
    /// it does not mark the field changed.
    /// </summary>
    private string originalUniversalValue = "";
    private string calculatedValue = "";
    private string length = "";
    private bool universalEnabled = true;
    private bool iHaveChanges = false;
    private RelayCommand cmdDelete;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With no subscribers nothing is raised, so a field can be built and filled before anything
    /// binds to it.
    /// </summary>
    private void ChangeProperty(string propName)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    public string Name
    {
      get => this.name;
      set
      {
        this.name = value;
        this.ChangeProperty(nameof (Name));
      }
    }

    public CalculatedFieldType FType
    {
      get => this.fType;
      set
      {
        // Assigning the current type returns early, raising no events and leaving IHaveChanges as
        // it was.
        if (this.fType == value)
          return;
        this.fType = value;
        this.ChangeProperty("FType");
        if (this.fType == CalculatedFieldType.Regular)
          this.UniversalEnabled = true;
        else
          this.UniversalEnabled = false;
        this.IHaveChanges = true;
        // Raised last, so handlers already see the new type and UniversalEnabled.
        this.OnFieldTypeChanged();
      }
    }

    public string DataType
    {
      get => this.dataType;
      set
      {
        this.dataType = value;
        this.ChangeProperty(nameof (DataType));
      }
    }

    public bool Persisted
    {
      get => this.persisted;
      set
      {
        if (this.persisted == value)
          return;
        this.persisted = value;
        this.ChangeProperty(nameof (Persisted));
      }
    }

    public event EventHandler<EventArgs> FieldTypeChanged;

    private void OnFieldTypeChanged()
    {
      EventHandler<EventArgs> fieldTypeChanged = this.FieldTypeChanged;
      if (fieldTypeChanged == null)
        return;
      fieldTypeChanged(this, EventArgs.Empty);
    }

    public string UniversalValue
    {
      get => this.universalValue;
      set
      {
        this.universalValue = value;
        this.ChangeProperty(nameof (UniversalValue));
        // There is no equality check, so assigning the same text still marks the field changed.
        this.IHaveChanges = true;
      }
    }

    public string OriginalUniversalValue
    {
      get => this.originalUniversalValue;
      set
      {
        this.originalUniversalValue = value;
        this.ChangeProperty(nameof (OriginalUniversalValue));
      }
    }

    public string CalculatedValue
    {
      get => this.calculatedValue;
      set
      {
        this.calculatedValue = value;
        this.ChangeProperty(nameof (CalculatedValue));
        this.IHaveChanges = true;
      }
    }

    public string Length
    {
      get => this.length;
      set
      {
        this.length = value;
        this.ChangeProperty(nameof (Length));
      }
    }

    public bool UniversalEnabled
    {
      get => this.universalEnabled;
      set
      {
        if (this.universalEnabled == value)
          return;
        this.universalEnabled = value;
        this.ChangeProperty(nameof (UniversalEnabled));
        this.IHaveChanges = true;
      }
    }

    public bool IHaveChanges
    {
      get => this.iHaveChanges;
      set
      {
        if (this.iHaveChanges == value)
          return;
        this.iHaveChanges = value;
        // Setting false clears the flag without raising anything, so the next true raises
        // IHaveChanged again.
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

    /// <summary>
    /// Created on first read and reused after that, so bindings always get the same command
    /// instance.
    /// </summary>
    public RelayCommand CmdDelete => this.cmdDelete ?? (this.cmdDelete = new RelayCommand(new Action(this.OnConfirmDelete)));

    /// <summary>
    /// Assigns the backing field directly, so construction raises no PropertyChanged.
    /// </summary>
    public CalculatedField(string _name) => this.name = _name;
  }
}
