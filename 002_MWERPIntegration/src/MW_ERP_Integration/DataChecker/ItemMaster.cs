/*
 * Finds item master records that were pushed to the ERP but whose stored values no longer match
 * current document or revision data. The two field classes turn a configured field name into an
 * SQL condition that compares a prefixed ERP column with the source column. Logic.GetModifiedItems
 * collects the document and its descendants into a comma-separated uid list, builds up to four
 * queries from it, runs each one and merges the returned document uids without duplicates.
 * CheckItemMasterData shows the checking window and passes any changed documents to
 * CreateWorkingSet.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace MW_ERP_Integration.DataChecker
{
    public class ItemMasterDocField
    {
        private string docFieldName;
        private string erpFieldName;
        private string queryFilter;

        public string DocFieldName
        {
            get { return docFieldName; }
        }

        public string ErpFieldName
        {
            get
            {
                // Derived from the field name on first read and then cached: "Description" gives
                // "DOC_Description".
                if (String.IsNullOrEmpty(erpFieldName))
                {
                    erpFieldName = "DOC_" + DocFieldName;
                }
                return erpFieldName;
            }
        }

        public string QueryFilter
        {
            get 
            {
                if (String.IsNullOrEmpty(queryFilter))
                {
                    // Matches rows where the two columns differ or exactly one of them is NULL,
                    // because a plain <> yields unknown when either side is NULL; two NULLs count
                    // as equal. For "Description" this gives (E.DOC_Description <> D.Description)
                    // OR (E.DOC_Description IS NULL AND D.Description IS NOT NULL) OR the reverse.
                    // The enclosing query must alias the ERP table as E and the document table as
                    // D.
                    queryFilter = "(E." + ErpFieldName + " <> D." + DocFieldName + ") OR (E." + ErpFieldName + " IS NULL AND D." + DocFieldName + " IS NOT NULL) OR (E." + ErpFieldName + " IS NOT NULL AND D." + DocFieldName + " IS NULL)";
                }
                return queryFilter;
            }
        }

        public ItemMasterDocField(string fieldname)
        {
            docFieldName = fieldname;
        }
    }

    public class ItemMasterRevField
    {
        private string revFieldName;
        private string erpFieldName;
        private string queryFilter;

        public string RevFieldName
        {
            get { return revFieldName; }
        }

        public string ErpFieldName
        {
            get
            {
                if (String.IsNullOrEmpty(erpFieldName))
                {
                    // Same scheme as the document field but with a REV_ prefix: "Material" gives
                    // "REV_Material".
                    erpFieldName = "REV_" + RevFieldName;
                }
                return erpFieldName;
            }
        }

        public string QueryFilter
        {
            get
            {
                if (String.IsNullOrEmpty(queryFilter))
                {
                    // Same NULL-aware difference test, compared against the revision row aliased
                    // R.
                    queryFilter = "(E." + ErpFieldName + " <> R." + RevFieldName + ") OR (E." + ErpFieldName + " IS NULL AND R." + RevFieldName + " IS NOT NULL) OR (E." + ErpFieldName + " IS NOT NULL AND R." + RevFieldName + " IS NULL)";
                }
                return queryFilter;
            }
        }

        public ItemMasterRevField(string fieldname)
        {
            revFieldName = fieldname;
        }
    }

    public static class Logic
    {
        // **********************************************************************
        // PUBLIC METHODS, USED BY INTEGRATION

        public static void CheckItemMasterData(long docUid)
        {
            // ShowDialog blocks until the window closes, and the window closes itself only after a
            // check that found changes.
            CheckDataItemMaster windowDialog = new CheckDataItemMaster(docUid);
            windowDialog.ShowDialog();
            if (windowDialog.AllOk && windowDialog.ModifiedDocuments.Count > 0)
            {
                SharedCode.MyMwPdmApi.CreateWorkingSet(windowDialog.ModifiedDocuments);
            }
        }

        // ------------------------------
        // PUBLIC QUERY GENERATORS

        public static bool GetModifiedItems(long docUid, out List<long> modifiedDocs, out string errMsg)
        {
            // Each stage runs only if the earlier ones succeeded. errMsg comes from the first
            // stage that fails, or is replaced by a generic message when any query fails.
            bool allOk = true;
            modifiedDocs = new List<long>();
            errMsg = "";

            string allDescendants = "";
            // Without this stored procedure the descendant lookup cannot run, so the check stops
            // before any query.
            if (!ApplicationShared.DBProcedureExists("GetAllDescendants"))
            {
                allOk = false;
                errMsg = ApplicationShared.MyLocalizer.TranslateThis("Database procedures must be installed before using this functionality.");
            }
            if (allOk)
            {
                allDescendants = GetAllDescendants(docUid);
                // An empty string means the procedure call returned no table or no rows, and
                // either case stops the check.
                if (allDescendants == "")
                {
                    allOk = false;
                    errMsg = ApplicationShared.MyLocalizer.TranslateThis("Unable to determine descendants.");
                }
            }
            // Appends the root document so it is checked too: descendants "12,15" of document 10
            // give "12,15,10".
            allDescendants = allDescendants + "," + docUid.ToString();

            if (allOk)
            {
                // Each builder returns an empty string when no fields of its kind are configured,
                // and that query is then skipped.
                string modelDocQuery = GetModelDocQuery(allDescendants);
                string drawingDocQuery = GetDrawingDocQuery(allDescendants);
                string modelRevQuery = GetModelRevQuery(allDescendants);
                string drawingRevQuery = GetDrawingRevQuery(allDescendants);

                if (modelDocQuery != "")
                {
                    // A failed query sets the result to false, but the remaining queries still
                    // run, so modifiedDocs may hold a partial list.
                    bool addedOk = AddModifiedDocs(modelDocQuery, ref modifiedDocs);
                    if (!addedOk)
                    {
                        allOk = false;
                    }
                }
                if (drawingDocQuery != "")
                {
                    bool addedOk = AddModifiedDocs(drawingDocQuery, ref modifiedDocs);
                    if (!addedOk)
                    {
                        allOk = false;
                    }
                }
                if (modelRevQuery != "")
                {
                    bool addedOk = AddModifiedDocs(modelRevQuery, ref modifiedDocs);
                    if (!addedOk)
                    {
                        allOk = false;
                    }
                }
                if (drawingRevQuery != "")
                {
                    bool addedOk = AddModifiedDocs(drawingRevQuery, ref modifiedDocs);
                    if (!addedOk)
                    {
                        allOk = false;
                    }
                }
                if (!allOk)
                {
                    errMsg = ApplicationShared.MyLocalizer.TranslateThis("Error querying database.  Please see the log for more details.");
                }
            }

            return allOk;
        }

        /// <summary>
        /// Reads the first column of each row as a document uid and adds it only if not already
        /// present, so a document found by several queries appears once. A null table returns
        /// false. A DBNull in the first column becomes an empty string, which long.Parse rejects by
        /// throwing.
        /// </summary>
        private static bool AddModifiedDocs(string query, ref List<long> modifiedDocs)
        {
            bool allOk = true;
            DataTable dt = SharedCode.DBConnection.GetDataTable(query);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    long docUid = long.Parse(dr[0].ToString());
                    if (!modifiedDocs.Contains(docUid))
                    {
                        modifiedDocs.Add(docUid);
                    }
                }
            }
            else
            {
                allOk = false;
            }

            return allOk;
        }

        public static string GetAllDescendants(long docUid)
        {
            string allDescendants = "";
            // A configured level of zero or less means no limit, expressed as 9999; a setting of 3
            // for document 42 runs "EXEC GetAllDescendants 42, 3".
            int treeLevel = 9999;
            if (ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel > 0)
            {
                treeLevel = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel;
            }
            DataTable dt = SharedCode.DBConnection.GetDataTable(String.Format("EXEC GetAllDescendants {0}, {1}", docUid, treeLevel));
            if (dt != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder("");
                foreach (DataRow dr in dt.Rows)
                {
                    string docUidStr = dr[0].ToString();
                    // Joins the uids with commas and no leading comma: rows 5, 7 and 9 give
                    // "5,7,9".
                    if (sb.ToString() == "")
                    {
                        sb.Append(docUidStr);
                    }
                    else
                    {
                        sb.Append("," + docUidStr);
                    }
                }
                allDescendants = sb.ToString();
            }

            return allDescendants;
        }

        /// <summary>
        /// Limits results to records flagged as pushed to the ERP whose model uid is in the
        /// comma-separated list and that match the configured model filter.
        /// </summary>
        public static string GetModelDocQuery(string docUids)
        {
            string query = "";
            if (StaticProperties.ItemMasterModelDocFields.Count > 0)
            {
                query = StaticProperties.ItemMasterModelDocStarter +
                        " WHERE E." + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1" +
                        " AND E." + DBTablesAndFields.FieldItemMasterModelUid + " IN (" + docUids + ")" +
                        " AND (" + StaticProperties.ItemMasterModelFilter + ")";
            }
            return query;
        }

        /// <summary>
        /// The second half of the UNION applies the drawing filter to the model-side starter and
        /// excludes model uids returned by the ParentChildUnion subquery; UNION also drops rows
        /// that appear in both halves.
        /// </summary>
        public static string GetDrawingDocQuery(string docUids)
        {
            string query = "";
            if (StaticProperties.ItemMasterDrawingDocFields.Count > 0)
            {
                query = StaticProperties.ItemMasterDrawingDocStarter +
                        " WHERE E." + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1" +
                        " AND E." + DBTablesAndFields.FieldItemMasterModelUid + " IN (" + docUids + ")" +
                        " AND (" + StaticProperties.ItemMasterDrawingFilter + ")" +
                        " UNION " + StaticProperties.ItemMasterModelDocStarter +
                        " WHERE E." + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1" +
                        " AND E." + DBTablesAndFields.FieldItemMasterModelUid + " IN (" + docUids + ")" +
                        " AND (" + StaticProperties.ItemMasterDrawingFilter + ")" +
                        " AND (E." + DBTablesAndFields.FieldItemMasterModelUid + " NOT IN (" + StaticProperties.ParentChildUnion + "))";
            }
            return query;
        }

        /// <summary>
        /// Adds a match on the revision field between the document alias D and the revision alias
        /// R, so each document is compared only with the revision row whose revision value it
        /// carries.
        /// </summary>
        public static string GetModelRevQuery(string docUids)
        {
            string query = "";
            if (StaticProperties.ItemMasterModelRevFields.Count > 0)
            {
                query = StaticProperties.ItemMasterModelRevStarter +
                        " WHERE D." + SharedCode.Localizer.RevField + " = R." + SharedCode.Localizer.RevField +
                        " AND E." + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1" +
                        " AND E." + DBTablesAndFields.FieldItemMasterModelUid + " IN (" + docUids + ")" +
                        " AND (" + StaticProperties.ItemMasterModelRevFilter + ")";

            }
            return query;
        }

        /// <summary>
        /// Combines the drawing and model revision starters the same way GetDrawingDocQuery does,
        /// with the revision match in each half.
        /// </summary>
        public static string GetDrawingRevQuery(string docUids)
        {
            string query = "";
            if (StaticProperties.ItemMasterDrawingRevFields.Count > 0)
            {
                query = StaticProperties.ItemMasterDrawingRevStarter +
                        " WHERE D." + SharedCode.Localizer.RevField + " = R." + SharedCode.Localizer.RevField +
                        " AND E." + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1" +
                        " AND E." + DBTablesAndFields.FieldItemMasterModelUid + " IN (" + docUids + ")" +
                        " AND (" + StaticProperties.ItemMasterDrawingRevFilter + ")" +
                        " UNION " + StaticProperties.ItemMasterModelRevStarter +
                        " WHERE D." + SharedCode.Localizer.RevField + " = R." + SharedCode.Localizer.RevField +
                        " AND E." + DBTablesAndFields.FieldItemMasterPushsedToErp + " = 1" +
                        " AND E." + DBTablesAndFields.FieldItemMasterModelUid + " IN (" + docUids + ")" +
                        " AND (" + StaticProperties.ItemMasterDrawingRevFilter + ")" +
                        " AND (E." + DBTablesAndFields.FieldItemMasterModelUid + " NOT IN (" + StaticProperties.ParentChildUnion + "))";
            }
            return query;
        }
    }
}
