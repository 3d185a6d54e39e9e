/*
 * Holds the export settings for one database column and turns them into SQL text, XML and
 * notifications for an admin window. Table and Field name the column. UpdateValue wraps the column
 * in an alias prefix, UPPER or LOWER, LEFT and FORMAT as the settings ask, while GetCreationInfo
 * reads INFORMATION_SCHEMA to produce a type declaration for it. SetDefaultMaxLength queries the
 * column's character length, which bounds MaxLength and decides whether a length or a date format
 * can be set. Property setters report through ChangeProperty, which raises PropertyChanged and
 * asks the attached AdminTool_ItemMasterExport to recheck its Apply button, except while the
 * Cloning flag is set. ToXmlElement and LoadXmlElement save and restore the settings, and Clone
 * copies them with notifications held back.
 */
using System;
using GARVAREN;
using static SharedCode;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Ink;


//************************************************** Admin Windows *******************************************************
namespace MW_ERP_Integration
{
    //============================================================
    // Admin Tool Shared
    //============================================================
    #region Admin Tool
    internal class ItemMasterFieldToExport : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Table
        {
            get { return _table; }
            set
            {
                _table = value;
                ChangeProperty("Table");
            }
        }

        public string Field
        {
            get { return _field; }
            set
            {
                _field = value;
                ChangeProperty("Field");
            }
        }

        private string _updateValue = null;
        /// <summary>
        /// Builds the SQL expression that reads this column on first read only. The result is kept
        /// in _updateValue and returned unchanged afterwards. The steps nest in order: alias
        /// prefix, case function, LEFT, then FORMAT. For example, Field PartNo on the document
        /// table with CaseType Upper, length enabled and MaxLength 20 gives LEFT(UPPER(D.PartNo),
        /// 20).
        /// </summary>
        public string UpdateValue
        {
            get
            {
                if (_updateValue == null)
                {
                    _updateValue = Field;

                    // Table names are compared without regard to case. A table that is neither the
                    // document nor the revision table gets no alias prefix.
                    if (Table.ToUpper() == SharedCode.Localizer.DocTable.ToUpper())
                    {
                        _updateValue = "D." + _updateValue;
                    }

                    else if (Table.ToUpper() == SharedCode.Localizer.RevTable.ToUpper())
                    {
                        _updateValue = "R." + _updateValue;
                    }

                    // CaseType Any, or any other text, leaves the column unchanged.
                    if (CaseType.ToUpper() == "UPPER")
                    {
                        _updateValue = "UPPER(" + _updateValue + ")";
                    }

                    else if (CaseType.ToUpper() == "LOWER")
                    {
                        _updateValue = "LOWER(" + _updateValue + ")";
                    }

                    // MaxLenEnabled is false for columns with no character length, so LEFT is
                    // applied only to character columns. A MaxLength of 0 adds nothing.
                    if (MaxLenEnabled)
                    {
                        if (MaxLength > 0)
                        {
                            _updateValue = "LEFT(" + _updateValue + ", " + MaxLength.ToString() + ")";
                        }
                    }

                    if (AllowSettingDateTimeFormat)
                    {
                        if (!String.IsNullOrEmpty(DateTimeFormat) && !String.IsNullOrWhiteSpace(DateTimeFormat))
                        {
                            // Single quotes in the format are doubled so it stays one SQL string
                            // literal. For example, format yyyy-MM-dd on revision column Created
                            // gives FORMAT(R.Created, 'yyyy-MM-dd').
                            _updateValue = "FORMAT(" + _updateValue + ", '" + DateTimeFormat.Replace("'", "''") + "')";
                        }
                    }
                }

                return _updateValue;
            }
        }

        private string _convertedFieldName = null;
        /// <summary>
        /// Output column name: Field with DOC_ or REV_ prefixed for the document or revision table,
        /// e.g. DOC_Description. It is computed once and kept, while GetConvertedFieldName
        /// recomputes the same name on each call.
        /// </summary>
        public string ConvertedFieldName
        {
            get
            {
                if (_convertedFieldName == null)
                {
                    _convertedFieldName = Field;
                    if (Table.ToUpper() == SharedCode.Localizer.DocTable.ToUpper())
                    {
                        _convertedFieldName = "DOC_" + _convertedFieldName;
                    }

                    else if (Table.ToUpper() == SharedCode.Localizer.RevTable.ToUpper())
                    {
                        _convertedFieldName = "REV_" + _convertedFieldName;
                    }
                }
                
                return _convertedFieldName;
            }
        }

        /// <summary>
        /// Window told to recheck its Apply button on every reported change. It is null until set
        /// by the three-argument constructor or SetAdminWindow, and while it is null, changes only
        /// raise PropertyChanged.
        /// </summary>
        private AdminTool_ItemMasterExport MyAdminWindow = null;
        /// <summary>
        /// While true, ChangeProperty raises nothing. Clone sets it on both the source and the
        /// copy.
        /// </summary>
        internal bool Cloning = false;

        /// <summary>
        /// Defaults used by the parameterless constructor, which does no database lookup of its
        /// own.
        /// </summary>
        private string _table = SharedCode.Localizer.DocTable;
        private string _field = SharedCode.Localizer.Description;
        /// <summary>
        /// Read-only list exposed through DtFormats, taken from ApplicationShared.DateTimeFormats
        /// when the object is created.
        /// </summary>
        private List<string> _dtFormats = ApplicationShared.DateTimeFormats;
        public List<string> DtFormats { get { return _dtFormats; } }

        /// <summary>
        /// The two texts here are the only ones the PrimaryDocDesc setter maps to a
        /// PrimaryDocumentType.
        /// </summary>
        private List<string> _primaryDocTypes = new List<string>() { "Model", "Drawing/Parent" };
        public List<string> PrimaryDocTypes
        {
            get { return _primaryDocTypes; }
            set
            {
                _primaryDocTypes = value;
                ChangeProperty("PrimaryDocTypes");
            }
        }

        /// <summary>
        /// These match the three values LoadXmlElement accepts for the Case element and that
        /// UpdateValue tests for without regard to case.
        /// </summary>
        private List<string> _caseTypes = new List<string>() { "Any", "Upper", "Lower" };
        public List<string> CaseTypes
        {
            get { return _caseTypes; }
            set
            {
                _caseTypes = value;
                ChangeProperty("CaseTypes");
            }
        }

        private string _caseType = "Any";
        public string CaseType
        {
            get { return _caseType; }
            set
            {
                _caseType = value;
                ChangeProperty("CaseType");
            }
        }

        private string _primaryDocDesc = "Model";
        /// <summary>
        /// Kept in step with PrimaryDoc: setting one sets the other, and the inequality checks in
        /// both setters end the round trip. Setting Drawing/Parent stores the text and sets
        /// PrimaryDoc, which notifies PrimaryDoc and calls back here with an equal value that
        /// returns at once; then PrimaryDocDesc is notified. Any other text is stored without
        /// changing PrimaryDoc or notifying.
        /// </summary>
        public string PrimaryDocDesc
        {
            get { return _primaryDocDesc; }
            set
            {
                if (_primaryDocDesc != value)
                {
                    _primaryDocDesc = value;
                    switch (value)
                    {
                        case "Drawing/Parent":
                            PrimaryDoc = PrimaryDocumentType.Drawing_or_Parent;
                            ChangeProperty("PrimaryDocDesc");
                            break;

                        case "Model":
                            PrimaryDoc = PrimaryDocumentType.Model;
                            ChangeProperty("PrimaryDocDesc");
                            break;

                    }
                }
            }
        }

        private PrimaryDocumentType _primaryDoc = PrimaryDocumentType.Model;
        /// <summary>
        /// Writing the enum sets PrimaryDocDesc through its setter, so both sides and their
        /// notifications follow. An enum value with no case here changes only _primaryDoc.
        /// </summary>
        public PrimaryDocumentType PrimaryDoc
        {
            get { return _primaryDoc; }
            set
            {
                if (_primaryDoc != value)
                {
                    _primaryDoc = value;
                    ChangeProperty("PrimaryDoc");
                    switch (value)
                    {
                        case PrimaryDocumentType.Model:
                            PrimaryDocDesc = "Model";
                            break;

                        case PrimaryDocumentType.Drawing_or_Parent:
                            PrimaryDocDesc = "Drawing/Parent";
                            break;
                    }
                }
            }
        }

        private int _maxLength = 0;
        /// <summary>
        /// Accepts a value only when it differs from the current one, is above zero and is at most
        /// DefaultMaxLength, whose first read may query the database. All other values are dropped
        /// silently, so 0 can never be stored through this setter. Within that range, anything
        /// above 8000 is stored as 8000.
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                if (value != _maxLength)
                {
                    if (value > 0)
                    {
                        if (value <= DefaultMaxLength)
                        {
                            if (value <= 8000)
                            {
                                _maxLength = value;

                                // Bold marks a length shorter than the column allows. With a
                                // column length of 255, a value of 50 is stored and shown bold,
                                // 255 is shown normal, and 300 is dropped.
                                if (_maxLength < _defaultMaxLength)
                                {
                                    MaxLenFontWeight = FontWeights.Bold;
                                }

                                else
                                {
                                    MaxLenFontWeight = FontWeights.Normal;
                                }
                            }

                            else
                            {
                                // Reached only when the column length itself exceeds 8000, as for
                                // a max column read as Int32.MaxValue. For example, 10000 is
                                // stored as 8000 in normal weight.
                                _maxLength = 8000;
                                MaxLenFontWeight = FontWeights.Normal;
                            }

                            ChangeProperty("MaxLength");
                        }
                    }
                }
            }
        }

        private int _defaultMaxLength = -1;
        /// <summary>
        /// Column's character length from the database. A value of -1 means not yet read, and the
        /// getter then runs SetDefaultMaxLength; 0 means the column has no character length. The
        /// setter neither notifies nor touches MaxLength.
        /// </summary>
        public int DefaultMaxLength
        {
            get
            {
                if (_defaultMaxLength == -1)
                {
                    SetDefaultMaxLength();
                }
                return _defaultMaxLength;
            }
            set
            {
                _defaultMaxLength = value;
            }
        }

        /// <summary>
        /// Set by SetDefaultMaxLength: true for columns with a character length, false otherwise.
        /// UpdateValue and LoadXmlElement apply a length only when it is true.
        /// </summary>
        private bool _maxLenEnabled = true;
        public bool MaxLenEnabled
        {
            get { return _maxLenEnabled; }
            set
            {
                _maxLenEnabled = value;
                ChangeProperty("MaxLenEnabled");
            }
        }

        private string _maxLenTooltip = null;
        /// <summary>
        /// Column length as text for display, or null for columns without a character length. It is
        /// filled only by SetDefaultMaxLength.
        /// </summary>
        public string MaxLenTooltip
        {
            get { return _maxLenTooltip; }
        }

        private FontWeight _maxLenFontWeight = FontWeights.Normal;
        public FontWeight MaxLenFontWeight
        {
            get { return _maxLenFontWeight; }
            set
            {
                _maxLenFontWeight = value;
                ChangeProperty("MaxLenFontWeight");
            }
        }

        private string _dateTimeFormat = "";
        public string DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set
            {
                _dateTimeFormat = value;
                ChangeProperty("DateTimeFormat");
            }
        }

        private bool _allowSettingDateTimeFormat = false;
        /// <summary>
        /// Becomes true only in SetDefaultMaxLength, for a DATETIME or DATE column. UpdateValue
        /// adds FORMAT only then.
        /// </summary>
        public bool AllowSettingDateTimeFormat
        {
            get { return _allowSettingDateTimeFormat; }
        }

        
        /// <summary>
        /// Leaves Table and Field at their defaults and runs no query; DefaultMaxLength is read
        /// from the database on its first read. Clone uses this constructor as a fallback.
        /// </summary>
        internal ItemMasterFieldToExport()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Sets the backing fields directly, so no change is reported, and reads the column length
        /// before the window is attached. The MaxLength change made by SetDefaultMaxLength
        /// therefore cannot touch the window's Apply button.
        /// </summary>
        internal ItemMasterFieldToExport(string tbl, string column, AdminTool_ItemMasterExport AdminWindow)
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            _table = tbl;
            _field = column;
            SetDefaultMaxLength();
            MyAdminWindow = AdminWindow;

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Serializes the settings as a Field element with child elements Table, Column,
        /// PrimaryDoc, Case, MaxLength and DateTimeFormat, in that order, which LoadXmlElement
        /// relies on. Returns null if building fails, after logging the error.
        /// </summary>
        internal XElement ToXmlElement()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            XElement xField = null;
            try
            {
                XElement xTable = new XElement("Table");
                XElement xColumn = new XElement("Column");
                XElement xPrimaryDoc = new XElement("PrimaryDoc");
                XElement xCaseType = new XElement("Case");
                XElement xMaxLength = new XElement("MaxLength");
                XElement xDateTimeFormat = new XElement("DateTimeFormat");

                xTable.Value = Table;
                xColumn.Value = Field;
                // The enum is stored as its integer value, and LoadXmlElement converts it back.
                xPrimaryDoc.Value = ((int)PrimaryDoc).ToString();
                xCaseType.Value = CaseType;
                xMaxLength.Value = MaxLength.ToString();
                xDateTimeFormat.Value = DateTimeFormat;

                xField = new XElement("Field",
                    xTable,
                    xColumn,
                    xPrimaryDoc,
                    xCaseType,
                    xMaxLength,
                    xDateTimeFormat
                    );
            }

            catch (Exception e)
            {
                Log.WriteError(e, "Unable to convert class to XML Element", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            return xField;
        }

        /// <summary>
        /// Restores settings from a Field element such as ToXmlElement writes. Most values go
        /// straight into backing fields, so they raise no notifications; only MaxLength goes
        /// through its setter. Unknown elements are skipped.
        /// </summary>
        internal void LoadXmlElement(XElement xRoot)
        {
            bool bTable = false;
            bool bColumn = false;

            foreach (XElement xRow in xRoot.Elements())
            {
                switch (xRow.Name.ToString())
                {
                    case "Table":
                        _table = xRow.Value;
                        bTable = true;
                        // The column length is queried once Table and Column are both known,
                        // whichever comes second, so that MaxLength, read afterwards, can be
                        // checked against it.
                        if (bTable && bColumn)
                        {
                            SetDefaultMaxLength();
                        }
                        break;

                    case "Column":
                        _field = xRow.Value;
                        bColumn = true;
                        if (bTable && bColumn)
                        {
                            SetDefaultMaxLength();
                        }
                        break;

                    case "PrimaryDoc":
                        // Convert.ToInt32 throws on text that is not a number. A number matching
                        // neither enum value leaves PrimaryDoc as it was.
                        int iPrimaryDocType = Convert.ToInt32(xRow.Value);
                        switch (iPrimaryDocType)
                        {
                            case (int)PrimaryDocumentType.Drawing_or_Parent:
                                _primaryDoc = PrimaryDocumentType.Drawing_or_Parent;
                                _primaryDocDesc = "Drawing/Parent";
                                break;

                            case (int)PrimaryDocumentType.Model:
                                _primaryDoc = PrimaryDocumentType.Model;
                                _primaryDocDesc = "Model";
                                break;
                        }
                        break;

                    case "Case":
                        string sCaseType = xRow.Value;
                        // Matching here is exact, so text such as UPPER is ignored and the current
                        // CaseType stays.
                        switch (sCaseType)
                        {
                            case "Any":
                                _caseType = sCaseType;
                                break;

                            case "Upper":
                                _caseType = sCaseType;
                                break;

                            case "Lower":
                                _caseType = sCaseType;
                                break;
                        }
                        break;

                    case "MaxLength":
                        string sMaxLength = xRow.Value;
                        int iMaxLength = 0;
                        bool bConvert = int.TryParse(sMaxLength, out iMaxLength);
                        // Needs a positive number and a column with a character length. Because
                        // _defaultMaxLength is set only by the Table and Column cases, a MaxLength
                        // element read before both of them finds -1 or an older length. For
                        // example, with a column length of 255, a saved 50 is kept and shown bold,
                        // while 300 is dropped and the column length stays.
                        if (bConvert && iMaxLength > 0 && _maxLenEnabled)
                        {
                            bool bWithinLimit = iMaxLength <= _defaultMaxLength;
                            if (bWithinLimit)
                            {
                                // Goes through the setter, so this raises PropertyChanged and may
                                // notify the window when one is attached.
                                MaxLength = iMaxLength;
                                if (MaxLength < _defaultMaxLength)
                                {
                                    _maxLenFontWeight = FontWeights.Bold;
                                }
                            }
                        }
                        break;

                    case "DateTimeFormat":
                        // A format is kept only when IsValidDateTimeFormat accepts it; otherwise
                        // the current one stays.
                        if (SharedCode.General_Library.IsValidDateTimeFormat(xRow.Value))
                        {
                            _dateTimeFormat = xRow.Value;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same DOC_ or REV_ rule as ConvertedFieldName, but recomputed on each call from the
        /// current Table and Field. For example, Title on the revision table gives REV_Title.
        /// </summary>
        internal String GetConvertedFieldName()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            String sOutput = Field;

            if (Table.ToUpper() == Localizer.DocTable.ToUpper())
            {
                sOutput = "DOC_" + sOutput;
            }

            else if (Table.ToUpper() == Localizer.RevTable.ToUpper())
            {
                sOutput = "REV_" + sOutput;
            }

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), sOutput);
            return sOutput;
        }

        /// <summary>
        /// Builds a SQL column type that can hold this column's values, from its DATA_TYPE and
        /// CHARACTER_MAXIMUM_LENGTH in INFORMATION_SCHEMA. An empty type yields an empty string.
        /// </summary>
        internal string GetCreationInfo()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            string sOutput = "";
            // Table and Field go into string literals through SqlText, which doubles single
            // quotes.
            string sSql = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + SqlText(Table) + "' AND COLUMN_NAME = '" + SqlText(Field) + "'";
            string sType = SharedCode.DBConnection.GetValue(sSql);
            sSql = "SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + SqlText(Table) + "' AND COLUMN_NAME = '" + SqlText(Field) + "'";
            string sLength = SharedCode.DBConnection.GetValue(sSql);

            if (sType != "")
            {
                // Any type containing TEXT, such as text or ntext, is declared as VARCHAR.
                if (sType.ToUpper().Contains("TEXT"))
                {
                    sType = "VARCHAR";
                }

                if (sLength != "")
                {
                    bool bParse;
                    int iVal;
                    bParse = Int32.TryParse(sLength, out iVal);
                    if (bParse)
                    {
                        // Capped at 8000. For example, nvarchar(200) gives nvarchar(200), and text
                        // with length 2147483647 gives VARCHAR(8000). A max column reports -1 and
                        // stays a max column.
                        if (iVal > 8000)
                        {
                            iVal = 8000;
                        }
                        sOutput = sType + "(" + (iVal == -1 ? "MAX" : iVal.ToString()) + ")";
                    }
                    else
                    {
                        // A length that is not a number falls back to 100.
                        sOutput = sType + "(100)";
                    }
                }

                else if (sType.ToUpper() == "DATETIME" || sType.ToUpper() == "DATE")
                {
                    // Date columns with no reported length are declared as VARCHAR(100).
                    sOutput = "VARCHAR(100)";
                }

                else if (sType.ToUpper() == "DECIMAL" || sType.ToUpper() == "NUMERIC")
                {
                    // Precision and scale are kept, so the fractions are not rounded away.
                    sOutput = sType + "(" + SharedCode.DBConnection.GetValue("SELECT CONCAT(NUMERIC_PRECISION, ',', NUMERIC_SCALE) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND COLUMN_NAME = @column",
                        new Dictionary<string, object> { { "@table", Table }, { "@column", Field } }) + ")";
                }

                else
                {
                    // Other types, e.g. int, are used as DATA_TYPE returns them, with no size.
                    sOutput = sType;
                }
            }

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), sOutput);
            return sOutput;
        }

        /// <summary>
        /// Attaches or replaces the window notified by ChangeProperty. Passing null stops those
        /// calls.
        /// </summary>
        internal void SetAdminWindow(AdminTool_ItemMasterExport aWindow)
        {
            MyAdminWindow = aWindow;
        }

        /// <summary>
        /// Single path for change reports: raises PropertyChanged with the given name, then asks
        /// the window to recheck its Apply button. Both are skipped while Cloning is true.
        /// </summary>
        private void ChangeProperty(string propName)
        {
            if (!Cloning)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }

                if (MyAdminWindow != null)
                {
                    MyAdminWindow.PossiblyEnableApplyButton();
                }
            }
        }

        /// <summary>
        /// Returns a copy, with notifications held back on both objects during the copy.
        /// MemberwiseClone makes a shallow copy, so the option lists, the admin window, the cached
        /// UpdateValue and ConvertedFieldName, and the Cloning flag, already true, are carried
        /// over. If that fails, a new instance is filled through the property setters instead.
        /// </summary>
        public object Clone()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), Table + "|" + Field);
            // Set before MemberwiseClone so the copy starts with Cloning true as well.
            Cloning = true;

            ItemMasterFieldToExport TargetClass = null;
            try
            {
                TargetClass = (ItemMasterFieldToExport)this.MemberwiseClone();
            }

            catch (Exception e)
            {
                Log.WriteError(e, "MemberwiseClose error", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            if (TargetClass == null)
            {
                try
                {
                    TargetClass = new ItemMasterFieldToExport();
                }

                catch (Exception e)
                {
                    Log.WriteError(e, "new ItemMasterFieldToExport error", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }

                if (TargetClass != null)
                {
                    TargetClass.Cloning = true;
                    try
                    {
                        TargetClass.Table = string.Copy(Table);
                        TargetClass.Field = string.Copy(Field);
                        // The column length is read for the new Table and Field before MaxLength
                        // is assigned, since the MaxLength setter checks values against it.
                        TargetClass.SetDefaultMaxLength();
                        TargetClass.MaxLength = MaxLength;
                        // Also sets PrimaryDocDesc, through the PrimaryDoc setter.
                        TargetClass.PrimaryDoc = PrimaryDoc;
                    }

                    catch (Exception e)
                    {
                        Log.WriteError(e, "General copy error", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                    }
                }
            }

            // Runs on both paths, assigning the string settings again as new copies.
            // PrimaryDocDesc goes through its setter, which also sets PrimaryDoc.
            if (TargetClass != null)
            {
                TargetClass.Cloning = true;
                try
                {
                    TargetClass.Table = string.Copy(Table);
                    TargetClass.Field = string.Copy(Field);
                    TargetClass.PrimaryDocDesc = string.Copy(PrimaryDocDesc);
                    TargetClass.CaseType = string.Copy(CaseType);
                    TargetClass.DateTimeFormat = string.Copy(DateTimeFormat);
                }

                catch (Exception e)
                {
                    Log.WriteError(e, "String.Copy error", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
            }

            // Notifications resume on both objects. On the MemberwiseClone path the copy shares
            // the source's window; on the fallback path it has none until SetAdminWindow is
            // called.
            Cloning = false;
            TargetClass.Cloning = false;
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), Table + "|" + Field);
            return TargetClass;
        }

        /// <summary>
        /// Reads the column's CHARACTER_MAXIMUM_LENGTH and sets the length limit, the tooltip, and
        /// whether a length may be set; for date columns it also sets whether a format may be set.
        /// It then moves MaxLength to the column length through the setter, e.g. 255 for a
        /// 255-character column and 8000 for a max column.
        /// </summary>
        private void SetDefaultMaxLength()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), Table + "|" + Field);
            string sSql = "SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + SqlText(Table) + "' AND COLUMN_NAME = '" + SqlText(Field) + "'";
            string sMaxLength = SharedCode.DBConnection.GetValue(sSql);

            // A non-empty length marks a character column. Int32.Parse throws on non-numeric text.
            // A max column reports -1, the mark of a length not yet read, so it is taken as
            // unlimited.
            if (!String.IsNullOrEmpty(sMaxLength) && !String.IsNullOrWhiteSpace(sMaxLength))
            {
                _defaultMaxLength = sMaxLength == "-1" ? Int32.MaxValue : Int32.Parse(sMaxLength);
                _maxLenEnabled = true;
                _maxLenTooltip = _defaultMaxLength.ToString();
            }

            else
            {
                // No character length: the limit becomes 0 and length is disabled. The MaxLength =
                // 0 below is then dropped by the setter, so MaxLength keeps its current value.
                _defaultMaxLength = 0;
                _maxLenEnabled = false;
                _maxLenTooltip = null;

                // The data type is read into the same variable to see whether a date format may be
                // set; only DATETIME and DATE switch it on.
                sSql = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + SqlText(Table) + "' AND COLUMN_NAME = '" + SqlText(Field) + "'";
                sMaxLength = SharedCode.DBConnection.GetValue(sSql);
                if (sMaxLength.ToUpper() == "DATETIME" || sMaxLength.ToUpper() == "DATE")
                {
                    _allowSettingDateTimeFormat = true;
                }
            }

            MaxLength = _defaultMaxLength;
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), Table + "|" + Field);
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a SQL string literal, e.g. Part's becomes
        /// Part''s. Null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
    #endregion Admin Tool
}
