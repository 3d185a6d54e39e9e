using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using static SharedCode;

namespace MW_ERP_Integration
{
    /// <summary>
    /// One DBWarm group's or user's ERP rights: pushing item-master and BOM data, and setting the
    /// item-master flag by hand (legacy data) to each of its three values. The constructor loads them
    /// from the columns that DBWarmSettings names; a user keeps its own rights and its group's beside
    /// them, and while it uses group rights the Allow getters answer the group's, so they are always
    /// the rights that apply. Every setter changes the entry's own rights and marks it changed, and
    /// SaveRights writes them back.
    /// </summary>
    internal class DBWarmRights
    {
        internal enum RightTypes
        {
            User,
            Group,
        }

        private bool _allowPushItemMaster = false;
        private bool _allowPushBom = false;
        private bool _allowItemMasterLegacyFlag = false;
        private bool _allowSynchFlag = false;
        private bool _allowSynchPrevRevFlag = false;
        private bool _allowNoSynchFlag = false;
        private bool _useGroupRights = false;
        private bool[] _groupRights = new bool[6];

        internal RightTypes MyType { get; }

        /// <summary>
        /// GROUP_ID for a group, USER_ID for a user.
        /// </summary>
        internal string MyId { get; }

        /// <summary>
        /// The group itself for a group, the user's GROUP_ID for a user (empty when the user is not
        /// found).
        /// </summary>
        internal string MyGroup { get; private set; } = "";

        /// <summary>
        /// Set by every setter, cleared by a successful SaveRights.
        /// </summary>
        internal bool ThisChanged { get; private set; } = false;

        internal bool AllowPushItemMaster
        {
            get { return _useGroupRights ? _groupRights[0] : _allowPushItemMaster; }
            set { _allowPushItemMaster = value; ThisChanged = true; }
        }

        internal bool AllowPushBom
        {
            get { return _useGroupRights ? _groupRights[1] : _allowPushBom; }
            set { _allowPushBom = value; ThisChanged = true; }
        }

        internal bool AllowItemMasterLegacyFlag
        {
            get { return _useGroupRights ? _groupRights[2] : _allowItemMasterLegacyFlag; }
            set { _allowItemMasterLegacyFlag = value; ThisChanged = true; }
        }

        internal bool AllowSynchFlag
        {
            get { return _useGroupRights ? _groupRights[3] : _allowSynchFlag; }
            set { _allowSynchFlag = value; ThisChanged = true; }
        }

        internal bool AllowSynchPrevRevFlag
        {
            get { return _useGroupRights ? _groupRights[4] : _allowSynchPrevRevFlag; }
            set { _allowSynchPrevRevFlag = value; ThisChanged = true; }
        }

        internal bool AllowNoSynchFlag
        {
            get { return _useGroupRights ? _groupRights[5] : _allowNoSynchFlag; }
            set { _allowNoSynchFlag = value; ThisChanged = true; }
        }

        /// <summary>
        /// Users only; always false for a group.
        /// </summary>
        internal bool UseGroupRights
        {
            get { return _useGroupRights; }
            set { _useGroupRights = value; ThisChanged = true; }
        }

        internal DBWarmRights(RightTypes rType, string id)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rType.ToString() + "|" + id);
            MyType = rType;
            MyId = id;
            LoadRights();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rType.ToString() + "|" + id);
        }

        /// <summary>
        /// A group is read from its DBWARM row. A user is read from its DBWORKS_USERS row joined to
        /// its group's DBWARM row; the user's columns give its own rights, the group's columns the
        /// group rights beside them.
        /// A missing row, or a NULL column, leaves the right off.
        /// </summary>
        private void LoadRights()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MyId);
            DBWarmSettings st = ApplicationShared.GlobalSettings.DBWSettings;
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "@id", MyId } };
            string[] rightFields = st.RightFields;
            string sql;
            if (MyType == RightTypes.Group)
            {
                MyGroup = MyId;
                sql = "SELECT " + string.Join(", ", rightFields) + " FROM " + st.GroupTable + " WHERE " + st.GroupIdField + " = @id";
            }
            else
            {
                // U_ and G_ aliases keep the user's and the group's columns apart in one row.
                List<string> cols = new List<string>() { "U." + st.GroupIdField + " AS GROUP_ID", "U." + st.FieldUseGroupRights + " AS USE_GROUP_RIGHTS" };
                foreach (string f in rightFields)
                {
                    cols.Add("U." + f + " AS U_" + f);
                    cols.Add("G." + f + " AS G_" + f);
                }
                sql = "SELECT " + string.Join(", ", cols) + " FROM " + st.UserTable + " AS U LEFT JOIN " + st.GroupTable + " AS G ON G." + st.GroupIdField + " = U." + st.GroupIdField + " WHERE U." + st.UserIdField + " = @id";
            }

            DataTable dt = DBConnection.GetDataTable(sql, parameters);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                string prefix = "";
                if (MyType == RightTypes.User)
                {
                    MyGroup = row["GROUP_ID"] == DBNull.Value ? "" : row["GROUP_ID"].ToString();
                    _useGroupRights = ReadBool(row, "USE_GROUP_RIGHTS");
                    prefix = "U_";
                    for (int i = 0; i < rightFields.Length; i++)
                    {
                        _groupRights[i] = ReadBool(row, "G_" + rightFields[i]);
                    }
                }
                _allowPushItemMaster = ReadBool(row, prefix + rightFields[0]);
                _allowPushBom = ReadBool(row, prefix + rightFields[1]);
                _allowItemMasterLegacyFlag = ReadBool(row, prefix + rightFields[2]);
                _allowSynchFlag = ReadBool(row, prefix + rightFields[3]);
                _allowSynchPrevRevFlag = ReadBool(row, prefix + rightFields[4]);
                _allowNoSynchFlag = ReadBool(row, prefix + rightFields[5]);
            }
            else
            {
                Log.WriteWarn("No DBWarm rights found for " + MyType.ToString() + " " + MyId, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MyId);
        }

        private static bool ReadBool(DataRow row, string column)
        {
            object value = row[column];
            if (value == null || value == DBNull.Value)
            {
                return false;
            }
            if (value is bool b)
            {
                return b;
            }
            return General_Library.StringMeansTrue(value.ToString().Trim());
        }

        /// <summary>
        /// Writes the six rights (and, for a user, the use-group-rights switch) to this entry's row.
        /// A user's own rights are written, whether or not it uses group rights.
        /// </summary>
        internal bool SaveRights()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MyId);
            DBWarmSettings st = ApplicationShared.GlobalSettings.DBWSettings;
            string[] rightFields = st.RightFields;
            bool[] values = new bool[] { _allowPushItemMaster, _allowPushBom, _allowItemMasterLegacyFlag, _allowSynchFlag, _allowSynchPrevRevFlag, _allowNoSynchFlag };

            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "@id", MyId } };
            List<string> sets = new List<string>();
            for (int i = 0; i < rightFields.Length; i++)
            {
                sets.Add(rightFields[i] + " = @r" + i.ToString());
                parameters.Add("@r" + i.ToString(), values[i]);
            }

            string sql;
            if (MyType == RightTypes.Group)
            {
                sql = "UPDATE " + st.GroupTable + " SET " + string.Join(", ", sets) + " WHERE " + st.GroupIdField + " = @id";
            }
            else
            {
                sets.Add(st.FieldUseGroupRights + " = @useGroup");
                parameters.Add("@useGroup", _useGroupRights);
                sql = "UPDATE " + st.UserTable + " SET " + string.Join(", ", sets) + " WHERE " + st.UserIdField + " = @id";
            }

            bool saved = DBConnection.ExecuteCommand(sql, parameters);
            if (saved)
            {
                ThisChanged = false;
            }
            else
            {
                Log.WriteError("Unable to save the DBWarm rights of " + MyType.ToString() + " " + MyId, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MyId + "|" + saved.ToString());
            return saved;
        }
    }
}
