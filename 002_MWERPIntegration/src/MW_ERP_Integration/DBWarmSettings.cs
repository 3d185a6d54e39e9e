namespace MW_ERP_Integration
{
    /// <summary>
    /// Where DBWarmRights keeps the ERP rights: the host's group table DBWARM (one row per GROUP_ID)
    /// and user table DBWORKS_USERS (one row per USER_ID, with the user's GROUP_ID), each with the
    /// add-in's own bit columns for the six rights. Users also have the switch that makes them use
    /// their group's rights instead of their own.
    /// </summary>
    internal class DBWarmSettings
    {
        internal string GroupTable => "DBWARM";
        internal string UserTable => "DBWORKS_USERS";
        internal string GroupIdField => "GROUP_ID";
        internal string UserIdField => "USER_ID";

        internal string FieldPushItemMaster => "MW_ERP_PUSH_ITEM_MASTER";
        internal string FieldPushBom => "MW_ERP_PUSH_BOM";
        internal string FieldItemMasterLegacyFlag => "MW_ERP_IM_LEGACY_FLAG";
        internal string FieldSynchFlag => "MW_ERP_SYNCH_FLAG";
        internal string FieldSynchPrevRevFlag => "MW_ERP_SYNCH_PREV_REV_FLAG";
        internal string FieldNoSynchFlag => "MW_ERP_NO_SYNCH_FLAG";

        /// <summary>
        /// Only on DBWORKS_USERS.
        /// </summary>
        internal string FieldUseGroupRights => "MW_ERP_USE_GROUP_RIGHTS";

        /// <summary>
        /// The six right columns, in the order DBWarmRights reads and writes them.
        /// </summary>
        internal string[] RightFields => new string[] { FieldPushItemMaster, FieldPushBom, FieldItemMasterLegacyFlag, FieldSynchFlag, FieldSynchPrevRevFlag, FieldNoSynchFlag };
    }
}
