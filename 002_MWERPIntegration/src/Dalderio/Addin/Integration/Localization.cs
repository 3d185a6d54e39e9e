/*
 * Resolves the names of tables, fields, states and values by asking SharedCode.MyMwPdmApi.LookUp
 * for a localized name, and falls back to the generic name when the answer is null, empty or
 * whitespace. Each property caches its name in its own backing field on first read. The fallback
 * is never empty, so once a read succeeds, later reads return the cached name without another
 * lookup. The four private helpers differ only in how they build the lookup key: NAME_FIELD_
 * before fields, NAME_ and _TABLE around tables, NAME_STATE_ and _STRING around states, and NAME_
 * and _STRING around plain values.
 */
namespace Dalderio.Addin.Integration
{
    internal class Localization
    {
        /// <summary>
        /// Each backing field starts empty, which its property treats as not yet looked up.
        /// </summary>
        private string _docTable = "";
        private string _revTable = "";
        private string _pcTable = "";
        private string _uidField = "";
        private string _docUidField = "";
        private string _childUidField = "";
        private string _parentUidField = "";
        private string _idField = "";
        private string _description = "";
        private string _revField = "";
        private string _stateField = "";
        private string _tField = "";
        private string _checkOutBy = "";
        private string _configurationField = "";
        private string _configRevField = "";
        private string _fileDirectoryField = "";
        private string _fileNameField = "";
        private string _createdByField = "";
        private string _creationDateField = "";
        private string _lastModifiedDate = "";
        private string _lastModifiedBy = "";
        private string _approvedByField = "";
        private string _approvalDateField = "";
        private string _pcIndexField = "";
        private string _makeBuyField = "";
        private string _notesField = "";
        private string _umField = "";
        private string _newState = "";
        private string _checkedOutState = "";
        private string _checkedInState = "";
        private string _releasedState = "";
        private string _obsoleteState = "";
        private string _makeValue = "";
        private string _buyValue = "";
        private string _bomValue = "";
        private string _noBomValue = "";
        private string _bomNoExpandValue = "";
        private string _bomGroupValue = "";

        /// <summary>
        /// Looks up NAME_DOCUMENT_TABLE; a blank answer leaves the name DOCUMENT.
        /// </summary>
        internal string DocTable
        {
            get
            {
                if (string.IsNullOrEmpty(_docTable))
                {
                    _docTable = GetLocalizedTable("DOCUMENT");
                }
                return _docTable;
            }
        }

        /// <summary>
        /// Looks up NAME_REVISIONS_TABLE, falling back to REVISIONS.
        /// </summary>
        internal string RevTable
        {
            get
            {
                if (string.IsNullOrEmpty(_revTable))
                {
                    _revTable = GetLocalizedTable("REVISIONS");
                }
                return _revTable;
            }
        }

        /// <summary>
        /// Looks up NAME_PARENT_CHILD_TABLE, falling back to PARENT_CHILD.
        /// </summary>
        internal string PcTable
        {
            get
            {
                if (string.IsNullOrEmpty(_pcTable))
                {
                    _pcTable = GetLocalizedTable("PARENT_CHILD");
                }
                return _pcTable;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_UNIQUE_ID, falling back to UNIQUE_ID.
        /// </summary>
        internal string UidField
        {
            get
            {
                if (string.IsNullOrEmpty(_uidField))
                {
                    _uidField = GetLocalizedField("UNIQUE_ID");
                }
                return _uidField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_DOCUMENT_UNIQUE_ID, falling back to DOCUMENT_UNIQUE_ID.
        /// </summary>
        internal string DocUidField
        {
            get
            {
                if (string.IsNullOrEmpty(_docUidField))
                {
                    _docUidField = GetLocalizedField("DOCUMENT_UNIQUE_ID");
                }
                return _docUidField;
            }
        }


        /// <summary>
        /// Field key NAME_FIELD_CHILD_UNIQUE_ID, falling back to CHILD_UNIQUE_ID.
        /// </summary>
        internal string ChildUidField
        {
            get
            {
                if (string.IsNullOrEmpty(_childUidField))
                {
                    _childUidField = GetLocalizedField("CHILD_UNIQUE_ID");
                }
                return _childUidField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_PARENT_UNIQUE_ID, falling back to PARENT_UNIQUE_ID.
        /// </summary>
        internal string ParentUidField
        {
            get
            {
                if (string.IsNullOrEmpty(_parentUidField))
                {
                    _parentUidField = GetLocalizedField("PARENT_UNIQUE_ID");
                }
                return _parentUidField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_ID, falling back to ID.
        /// </summary>
        internal string IdField
        {
            get
            {
                if (string.IsNullOrEmpty(_idField))
                {
                    _idField = GetLocalizedField("ID");
                }
                return _idField;
            }
        }

        /// <summary>
        /// Has no Field suffix but is resolved like the other fields: key NAME_FIELD_DESCRIPTION,
        /// fallback DESCRIPTION.
        /// </summary>
        internal string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_description))
                {
                    _description = GetLocalizedField("DESCRIPTION");
                }
                return _description;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_REVISION, falling back to REVISION.
        /// </summary>
        internal string RevField
        {
            get
            {
                if (string.IsNullOrEmpty(_revField))
                {
                    _revField = GetLocalizedField("REVISION");
                }
                return _revField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_STATE, falling back to STATE; the state values themselves come from
        /// the State properties below.
        /// </summary>
        internal string StateField
        {
            get
            {
                if (string.IsNullOrEmpty(_stateField))
                {
                    _stateField = GetLocalizedField("STATE");
                }
                return _stateField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_T, falling back to T.
        /// </summary>
        internal string TField
        {
            get
            {
                if (string.IsNullOrEmpty(_tField))
                {
                    _tField = GetLocalizedField("T");
                }
                return _tField;
            }
        }

        /// <summary>
        /// Also a field name despite lacking the suffix: key NAME_FIELD_CHECK_OUT_BY, fallback
        /// CHECK_OUT_BY.
        /// </summary>
        internal string CheckOutBy
        {
            get
            {
                if (string.IsNullOrEmpty(_checkOutBy))
                {
                    _checkOutBy = GetLocalizedField("CHECK_OUT_BY");
                }
                return _checkOutBy;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_CONFIGURATION, falling back to CONFIGURATION.
        /// </summary>
        internal string ConfigurationField
        {
            get
            {
                if (string.IsNullOrEmpty(_configurationField))
                {
                    _configurationField = GetLocalizedField("CONFIGURATION");
                }
                return _configurationField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_CONFIGURATION_REVISION, falling back to CONFIGURATION_REVISION.
        /// </summary>
        internal string ConfigRevField
        {
            get
            {
                if (string.IsNullOrEmpty(_configRevField))
                {
                    _configRevField = GetLocalizedField("CONFIGURATION_REVISION");
                }
                return _configRevField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_FILE_DIRECTORY, falling back to FILE_DIRECTORY.
        /// </summary>
        internal string FileDirectoryField
        {
            get
            {
                if (string.IsNullOrEmpty(_fileDirectoryField))
                {
                    _fileDirectoryField = GetLocalizedField("FILE_DIRECTORY");
                }
                return _fileDirectoryField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_FILE_NAME, falling back to FILE_NAME.
        /// </summary>
        internal string FileNameField
        {
            get
            {
                if (string.IsNullOrEmpty(_fileNameField))
                {
                    _fileNameField = GetLocalizedField("FILE_NAME");
                }
                return _fileNameField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_CREATED_BY, falling back to CREATED_BY.
        /// </summary>
        internal string CreatedByField
        {
            get
            {
                if (string.IsNullOrEmpty(_createdByField))
                {
                    _createdByField = GetLocalizedField("CREATED_BY");
                }
                return _createdByField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_CREATION_DATE, falling back to CREATION_DATE.
        /// </summary>
        internal string CreationDateField
        {
            get
            {
                if (string.IsNullOrEmpty(_creationDateField))
                {
                    _creationDateField = GetLocalizedField("CREATION_DATE");
                }
                return _creationDateField;
            }
        }

        /// <summary>
        /// A field name, not a date: key NAME_FIELD_LAST_MODIFIED_DATE, fallback
        /// LAST_MODIFIED_DATE.
        /// </summary>
        internal string LastModifiedDate
        {
            get
            {
                if (string.IsNullOrEmpty(_lastModifiedDate))
                {
                    _lastModifiedDate = GetLocalizedField("LAST_MODIFIED_DATE");
                }
                return _lastModifiedDate;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_LAST_MODIFIED_BY, falling back to LAST_MODIFIED_BY.
        /// </summary>
        internal string LastModifiedBy
        {
            get
            {
                if (string.IsNullOrEmpty(_lastModifiedBy))
                {
                    _lastModifiedBy = GetLocalizedField("LAST_MODIFIED_BY");
                }
                return _lastModifiedBy;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_APPROVED_BY, falling back to APPROVED_BY.
        /// </summary>
        internal string ApprovedByField
        {
            get
            {
                if (string.IsNullOrEmpty(_approvedByField))
                {
                    _approvedByField = GetLocalizedField("APPROVED_BY");
                }
                return _approvedByField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_APPROVAL_DATE, falling back to APPROVAL_DATE.
        /// </summary>
        internal string ApprovalDateField
        {
            get
            {
                if (string.IsNullOrEmpty(_approvalDateField))
                {
                    _approvalDateField = GetLocalizedField("APPROVAL_DATE");
                }
                return _approvalDateField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_PARENT_CHILD_INDEX, falling back to PARENT_CHILD_INDEX.
        /// </summary>
        internal string PcIndexField
        {
            get
            {
                if (string.IsNullOrEmpty(_pcIndexField))
                {
                    _pcIndexField = GetLocalizedField("PARENT_CHILD_INDEX");
                }
                return _pcIndexField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_MAKE_BUY, falling back to MAKE_BUY.
        /// </summary>
        internal string MakeBuyField
        {
            get
            {
                if (string.IsNullOrEmpty(_makeBuyField))
                {
                    _makeBuyField = GetLocalizedField("MAKE_BUY");
                }
                return _makeBuyField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_NOTES, falling back to NOTES.
        /// </summary>
        internal string NotesField
        {
            get
            {
                if (string.IsNullOrEmpty(_notesField))
                {
                    _notesField = GetLocalizedField("NOTES");
                }
                return _notesField;
            }
        }

        /// <summary>
        /// Field key NAME_FIELD_UM, falling back to UM.
        /// </summary>
        internal string UmField
        {
            get
            {
                if (string.IsNullOrEmpty(_umField))
                {
                    _umField = GetLocalizedField("UM");
                }
                return _umField;
            }
        }

        /// <summary>
        /// State key NAME_STATE_NEW_STRING, falling back to NEW.
        /// </summary>
        internal string NewState
        {
            get
            {
                if (string.IsNullOrEmpty(_newState))
                {
                    _newState = GetLocalizedState("NEW");
                }
                return _newState;
            }
        }

        /// <summary>
        /// Cached in _checkedOutState and resolved with BEING_MODIFIED, so the key is
        /// NAME_STATE_BEING_MODIFIED_STRING and the fallback is BEING_MODIFIED.
        /// </summary>
        internal string CheckedOutString
        {
            get
            {
                if (string.IsNullOrEmpty(_checkedOutState))
                {
                    _checkedOutState = GetLocalizedState("BEING_MODIFIED");
                }
                return _checkedOutState;
            }
        }

        /// <summary>
        /// State key NAME_STATE_CHECKED_IN_STRING, falling back to CHECKED_IN.
        /// </summary>
        internal string CheckedInState
        {
            get
            {
                if (string.IsNullOrEmpty(_checkedInState))
                {
                    _checkedInState = GetLocalizedState("CHECKED_IN");
                }
                return _checkedInState;
            }
        }

        /// <summary>
        /// State key NAME_STATE_RELEASED_STRING, falling back to RELEASED.
        /// </summary>
        internal string ReleasedState
        {
            get
            {
                if (string.IsNullOrEmpty(_releasedState))
                {
                    _releasedState = GetLocalizedState("RELEASED");
                }
                return _releasedState;
            }
        }

        /// <summary>
        /// State key NAME_STATE_OBSOLETE_STRING, falling back to OBSOLETE.
        /// </summary>
        internal string ObsoleteState
        {
            get
            {
                if (string.IsNullOrEmpty(_obsoleteState))
                {
                    _obsoleteState = GetLocalizedState("OBSOLETE");
                }
                return _obsoleteState;
            }
        }

        /// <summary>
        /// Value key NAME_MAKE_STRING, falling back to MAKE.
        /// </summary>
        internal string MakeValue
        {
            get
            {
                if (string.IsNullOrEmpty(_makeValue))
                {
                    _makeValue = GetLocalizedString("MAKE");
                }
                return _makeValue;
            }
        }

        /// <summary>
        /// Value key NAME_BUY_STRING, falling back to BUY.
        /// </summary>
        internal string BuyValue
        {
            get
            {
                if (string.IsNullOrEmpty(_buyValue))
                {
                    _buyValue = GetLocalizedString("BUY");
                }
                return _buyValue;
            }
        }

        /// <summary>
        /// Value key NAME_BOM_STRING, falling back to BOM.
        /// </summary>
        internal string BomValue
        {
            get
            {
                if (string.IsNullOrEmpty(_bomValue))
                {
                    _bomValue = GetLocalizedString("BOM");
                }
                return _bomValue;
            }
        }

        /// <summary>
        /// Value key NAME_NO_BOM_STRING, falling back to NO_BOM.
        /// </summary>
        internal string NoBomValue
        {
            get
            {
                if (string.IsNullOrEmpty(_noBomValue))
                {
                    _noBomValue = GetLocalizedString("NO_BOM");
                }
                return _noBomValue;
            }
        }

        /// <summary>
        /// Value key NAME_BOM_NO_EXPAND_STRING, falling back to BOM_NO_EXPAND.
        /// </summary>
        internal string BomNoExpandValue
        {
            get
            {
                if (string.IsNullOrEmpty(_bomNoExpandValue))
                {
                    _bomNoExpandValue = GetLocalizedString("BOM_NO_EXPAND");
                }
                return _bomNoExpandValue;
            }
        }

        /// <summary>
        /// Value key NAME_BOM_GROUP_STRING, falling back to BOM_GROUP.
        /// </summary>
        internal string BomGroupValue
        {
            get
            {
                if (string.IsNullOrEmpty(_bomGroupValue))
                {
                    _bomGroupValue = GetLocalizedString("BOM_GROUP");
                }
                return _bomGroupValue;
            }
        }

        /// <summary>
        /// Builds the key by putting NAME_FIELD_ in front, so "STATE" is looked up as
        /// NAME_FIELD_STATE, and returns field itself when the answer is blank.
        /// </summary>
        private string GetLocalizedField(string field)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                field);

            string localized = SharedCode.MyMwPdmApi.LookUp(@"NAME_FIELD_" + field);

            // Replacing a blank answer with the generic name means the caller's backing field is
            // never left empty, so the lookup is not repeated on the next read.
            if (string.IsNullOrEmpty(localized) || string.IsNullOrWhiteSpace(localized))
            {
                localized = field;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                field + @"|" + localized);

            return localized;
        }

        /// <summary>
        /// Wraps the table as NAME_ + table + _TABLE, so PARENT_CHILD becomes
        /// NAME_PARENT_CHILD_TABLE; a blank answer gives back table unchanged.
        /// </summary>
        private string GetLocalizedTable(string table)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                table);

            string localized = SharedCode.MyMwPdmApi.LookUp(@"NAME_" + table + @"_TABLE");

            if (string.IsNullOrEmpty(localized) || string.IsNullOrWhiteSpace(localized))
            {
                localized = table;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                table + @"|" + localized);

            return localized;
        }

        /// <summary>
        /// Wraps the state as NAME_STATE_ + state + _STRING, so RELEASED becomes
        /// NAME_STATE_RELEASED_STRING; a blank answer gives back state unchanged.
        /// </summary>
        private string GetLocalizedState(string state)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                state);

            string localized = SharedCode.MyMwPdmApi.LookUp(@"NAME_STATE_" + state + "_STRING");

            if (string.IsNullOrEmpty(localized) || string.IsNullOrWhiteSpace(localized))
            {
                localized = state;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                state + @"|" + localized);

            return localized;
        }

        /// <summary>
        /// Same pattern as the state lookup but without STATE_: BOM_GROUP becomes
        /// NAME_BOM_GROUP_STRING, and a blank answer gives back str unchanged.
        /// </summary>
        private string GetLocalizedString(string str)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                str);

            string localized = SharedCode.MyMwPdmApi.LookUp(@"NAME_" + str + "_STRING");

            if (string.IsNullOrEmpty(localized) || string.IsNullOrWhiteSpace(localized))
            {
                localized = str;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                str + @"|" + localized);

            return localized;
        }
    }
}
