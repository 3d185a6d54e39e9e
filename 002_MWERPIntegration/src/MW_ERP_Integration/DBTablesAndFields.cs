namespace MW_ERP_Integration
{
    /// <summary>
    /// Names of the add-in's own tables and columns in the host's SQL Server database: the
    /// item-master staging table and its view, the counter table, the event-log table, the BOM
    /// tables' fixed columns, and the columns the add-in adds to DOCUMENT and REVISIONS.
    /// </summary>
    internal static class DBTablesAndFields
    {
        internal const string TableItemMaster = "MW_ERP_ITEM_MASTER";
        internal const string ViewItemMaster = "MW_ERP_ITEM_MASTER_VIEW";
        internal const string TableCounter = "MW_ERP_COUNTER";
        internal const string EventLogTableName = "MW_ERP_EVENT_LOG";

        /// <summary>
        /// PROCESS_ID, PUSHED_TO_ERP and COMPLETED carry the same names as the BOM tables' fixed
        /// columns.
        /// </summary>
        internal const string FieldItemMasterRowUid = "ROW_UNIQUE_ID";
        internal const string FieldItemMasterProcessId = "PROCESS_ID";
        internal const string FieldItemMasterPartNumber = "PART_NUMBER";
        internal const string FieldItemMasterModelUid = "MODEL_UNIQUE_ID";
        internal const string FieldItemMasterDrawingUid = "DRAWING_UNIQUE_ID";
        internal const string FieldItemMasterPushsedToErp = "PUSHED_TO_ERP";
        internal const string FieldItemMasterPushsedToMW = "PUSHED_TO_MW";
        internal const string FieldItemMasterCompleted = "COMPLETED";

        internal const string FieldItemMasterCounter = "ITEM_MASTER_COUNTER";
        internal const string FieldBomCounter = "BOM_COUNTER";

        /// <summary>
        /// EnsureBomTable puts these in every BOM table, before and after the template's own
        /// columns.
        /// </summary>
        internal const string FieldBomProcessId = "PROCESS_ID";
        internal const string FieldBomCompleted = "COMPLETED";
        internal const string FieldBomPushsedToErp = "PUSHED_TO_ERP";
        /// <summary>
        /// Holds the assembly's ID value, not its uid; Check BOM finds earlier pushes by this
        /// value.
        /// </summary>
        internal const string FieldTopLevelAsm = "TOP_LEVEL_ASSEMBLY";

        /// <summary>
        /// DOCUMENT columns. The four names without CONFIG_REV recur below on REVISIONS.
        /// </summary>
        internal const string FieldDocumentItemMasterRev = "MW_ERP_IM_REV";
        internal const string FieldDocumentItemMasterBy = "MW_ERP_IM_BY";
        internal const string FieldDocumentItemMasterDate = "MW_ERP_IM_DATE";
        internal const string FieldDocumentItemMasterConfigRev = "MW_ERP_IM_CONFIG_REV";
        internal const string FieldDocumentBomRev = "MW_ERP_BOM_REV";
        internal const string FieldDocumentBomBy = "MW_ERP_BOM_BY";
        internal const string FieldDocumentBomDate = "MW_ERP_BOM_DATE";
        internal const string FieldDocumentBomConfigRev = "MW_ERP_BOM_CONFIG_REV";

        internal const string FieldRevisionsImBy = "MW_ERP_IM_BY";
        internal const string FieldRevisionsImDate = "MW_ERP_IM_DATE";
        internal const string FieldRevisionsBomBy = "MW_ERP_BOM_BY";
        internal const string FieldRevisionsBomDate = "MW_ERP_BOM_DATE";

        internal const string EventIdField = "EVENT_ID";
        internal const string EventDocUidField = "DOCUMENT_UNIQUE_ID";
        internal const string EventStateField = "STATE";
        internal const string EventRevField = "REVISION";
        internal const string EventUserNameField = "USER_NAME";
        internal const string EventDateField = "EVENT_DATE";
        internal const string EventTypeField = "EVENT_TYPE";
        internal const string EventDescriptionField = "DESCRIPTION";
        internal const string EventProcessId = "PROCESS_ID";
        internal const string EventBomTableField = "BOM_TABLE";
        internal const string EventFlagTypeField = "FLAG_TYPE";
        internal const string EventFlagDescField = "FLAG_DESCRIPTION";
    }
}
