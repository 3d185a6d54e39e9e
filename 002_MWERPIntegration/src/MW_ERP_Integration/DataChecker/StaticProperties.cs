/*
 * Builds, on first use, the SQL fragments that the item master data checks need, and keeps them in
 * static fields for the rest of the process. Four field lists are drawn from
 * ApplicationShared.GlobalSettings.IMSettings.Fields and split by table (doc or rev) and by
 * primary document (model or drawing). Four filter getters join each list's QueryFilter text with
 * OR. Four "starter" SELECTs join the item master table to the doc table, and for revs to the rev
 * table as well. Settings must be loaded before the first read, because later changes to them are
 * not picked up.
 */
using MW_ERP_Integration.DataChecker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MW_ERP_Integration.DataChecker
{
    /// <summary>
    /// Holds only static caches, so every caller shares the same lists and strings, and nothing
    /// here resets them.
    /// </summary>
    static class StaticProperties
    {
        /// <summary>
        /// Each of these stays null until its getter first runs. After that it holds the same list
        /// instance, which may be empty.
        /// </summary>
        private static List<ItemMasterDocField> itemMasterModelDocFields;
        private static List<ItemMasterDocField> itemMasterDrawingDocFields;
        private static List<ItemMasterRevField> itemMasterModelRevFields;
        private static List<ItemMasterRevField> itemMasterDrawingRevFields;
        /// <summary>
        /// OR-joined filter text, built from the matching field list. It stays null or empty until
        /// first read.
        /// </summary>
        private static string itemMasterModelFilter;
        private static string itemMasterDrawingFilter;
        private static string itemMasterModelRevFilter;
        private static string itemMasterDrawingRevFilter;
        /// <summary>
        /// Cached SELECT text. The doc starters join the item master table to the doc table only,
        /// and the rev starters also join the rev table.
        /// </summary>
        private static string itemMasterModelDocStarter;
        private static string itemMasterDrawingDocStarter;
        private static string itemMasterModelRevStarter;
        private static string itemMasterDrawingRevStarter;
        /// <summary>
        /// Cached child-uid SELECT over the parent-child table.
        /// </summary>
        private static string parentChildUnion;

        public static List<ItemMasterDocField> ItemMasterModelDocFields
        {
            get
            {
                // The null check alone guards the build, so a list that comes out empty is still
                // cached and is not rebuilt on later reads.
                if (itemMasterModelDocFields == null)
                {
                    itemMasterModelDocFields = new List<ItemMasterDocField>();
                    foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
                    {
                        // Both names are upper-cased, so a field matches the doc table however its
                        // table name is cased in settings.
                        if (field.Table.ToUpper() == SharedCode.Localizer.DocTable.ToUpper())
                        {
                            // Only Model fields go here. Drawing_or_Parent fields on the same
                            // table go to ItemMasterDrawingDocFields, so each doc-table field
                            // lands in at most one of the two lists.
                            if (field.PrimaryDoc == PrimaryDocumentType.Model)
                            {
                                // Only field.Field is passed on. Table and PrimaryDoc are used to
                                // sort the fields into lists and are not kept.
                                itemMasterModelDocFields.Add(new ItemMasterDocField(field.Field));
                            }
                        }
                    }
                }
                return itemMasterModelDocFields;
            }
        }

        public static List<ItemMasterDocField> ItemMasterDrawingDocFields
        {
            get
            {
                if (itemMasterDrawingDocFields == null)
                {
                    itemMasterDrawingDocFields = new List<ItemMasterDocField>();
                    foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
                    {
                        if (field.Table.ToUpper() == SharedCode.Localizer.DocTable.ToUpper())
                        {
                            // This is the same scan as the model getter above, except that it
                            // keeps Drawing_or_Parent fields.
                            if (field.PrimaryDoc == PrimaryDocumentType.Drawing_or_Parent)
                            {
                                itemMasterDrawingDocFields.Add(new ItemMasterDocField(field.Field));
                            }
                        }
                    }
                }
                return itemMasterDrawingDocFields;
            }
        }

        public static List<ItemMasterRevField> ItemMasterModelRevFields
        {
            get
            {
                if (itemMasterModelRevFields == null)
                {
                    itemMasterModelRevFields = new List<ItemMasterRevField>();
                    foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
                    {
                        // Same rule as the doc lists, but the field must match RevTable instead of
                        // DocTable.
                        if (field.Table.ToUpper() == SharedCode.Localizer.RevTable.ToUpper())
                        {
                            if (field.PrimaryDoc == PrimaryDocumentType.Model)
                            {
                                itemMasterModelRevFields.Add(new ItemMasterRevField(field.Field));
                            }
                        }
                    }
                }
                return itemMasterModelRevFields;
            }
        }

        public static List<ItemMasterRevField> ItemMasterDrawingRevFields
        {
            get
            {
                if (itemMasterDrawingRevFields == null)
                {
                    itemMasterDrawingRevFields = new List<ItemMasterRevField>();
                    foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
                    {
                        if (field.Table.ToUpper() == SharedCode.Localizer.RevTable.ToUpper())
                        {
                            // Drawing_or_Parent rev fields only, the counterpart of
                            // ItemMasterModelRevFields.
                            if (field.PrimaryDoc == PrimaryDocumentType.Drawing_or_Parent)
                            {
                                itemMasterDrawingRevFields.Add(new ItemMasterRevField(field.Field));
                            }
                        }
                    }
                }
                return itemMasterDrawingRevFields;
            }
        }

        public static string ItemMasterModelFilter
        {
            get
            {
                // The cache test is IsNullOrEmpty, not null. With no model doc fields the result
                // is "", so the string is rebuilt on every read; the list it reads is already
                // cached, so the rebuild is cheap.
                if (string.IsNullOrEmpty(itemMasterModelFilter))
                {
                    StringBuilder filter = new StringBuilder("");
                    foreach (ItemMasterDocField field in StaticProperties.ItemMasterModelDocFields)
                    {
                        // The text so far decides the separator: the first field gets no leading
                        // OR. Example: QueryFilter values "x=1" and "y=2" give "(x=1) OR (y=2)".
                        if (filter.ToString() == "")
                        {
                            // Each filter is wrapped in parentheses, so an AND inside one field's
                            // filter cannot bind across the OR.
                            filter.Append("(" + field.QueryFilter + ")");
                        }
                        else
                        {
                            filter.Append(" OR (" + field.QueryFilter + ")");
                        }
                    }
                    // A single field gives just "(x=1)". No fields give "", which is not cached.
                    itemMasterModelFilter = filter.ToString();
                }
                return itemMasterModelFilter;
            }
        }

        public static string ItemMasterDrawingFilter
        {
            get
            {
                // Same build as ItemMasterModelFilter, but fed from ItemMasterDrawingDocFields.
                if (string.IsNullOrEmpty(itemMasterDrawingFilter))
                {
                    StringBuilder filter = new StringBuilder("");
                    foreach (ItemMasterDocField field in StaticProperties.ItemMasterDrawingDocFields)
                    {
                        if (filter.ToString() == "")
                        {
                            filter.Append("(" + field.QueryFilter + ")");
                        }
                        else
                        {
                            filter.Append(" OR (" + field.QueryFilter + ")");
                        }
                    }
                    itemMasterDrawingFilter = filter.ToString();
                }
                return itemMasterDrawingFilter;
            }
        }

        public static string ItemMasterModelRevFilter
        {
            get
            {
                // Same OR join, over the model rev fields. It is empty, and so rebuilt on each
                // read, when no rev fields are marked Model.
                if (string.IsNullOrEmpty(itemMasterModelRevFilter))
                {
                    StringBuilder filter = new StringBuilder("");
                    foreach (ItemMasterRevField field in StaticProperties.ItemMasterModelRevFields)
                    {
                        if (filter.ToString() == "")
                        {
                            filter.Append("(" + field.QueryFilter + ")");
                        }
                        else
                        {
                            filter.Append(" OR (" + field.QueryFilter + ")");
                        }
                    }
                    itemMasterModelRevFilter = filter.ToString();
                }
                return itemMasterModelRevFilter;
            }
        }

        public static string ItemMasterDrawingRevFilter
        {
            get
            {
                // Same OR join, over the drawing rev fields.
                if (string.IsNullOrEmpty(itemMasterDrawingRevFilter))
                {
                    StringBuilder filter = new StringBuilder("");
                    foreach (ItemMasterRevField field in StaticProperties.ItemMasterDrawingRevFields)
                    {
                        if (filter.ToString() == "")
                        {
                            filter.Append("(" + field.QueryFilter + ")");
                        }
                        else
                        {
                            filter.Append(" OR (" + field.QueryFilter + ")");
                        }
                    }
                    itemMasterDrawingRevFilter = filter.ToString();
                }
                return itemMasterDrawingRevFilter;
            }
        }

        public static string ItemMasterModelDocStarter
        {
            get
            {
                if (string.IsNullOrEmpty(itemMasterModelDocStarter))
                {
                    // Joins doc rows D to item master rows E on the model uid. The correlated MAX
                    // subquery keeps, for each model uid, only the E row with the highest process
                    // id, so older process rows are left out. The text ends without a WHERE
                    // clause.
                    itemMasterModelDocStarter = "SELECT E." + DBTablesAndFields.FieldItemMasterModelUid + " FROM " + DBTablesAndFields.TableItemMaster + " AS E INNER JOIN " + SharedCode.Localizer.DocTable + " AS D ON D." + SharedCode.Localizer.UidField + " = E." + DBTablesAndFields.FieldItemMasterModelUid + " AND E." + DBTablesAndFields.FieldItemMasterProcessId + " = (SELECT MAX(" + DBTablesAndFields.FieldItemMasterProcessId + ") FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + DBTablesAndFields.FieldItemMasterModelUid + " = E." + DBTablesAndFields.FieldItemMasterModelUid + ")";
                }
                return itemMasterModelDocStarter;
            }
        }

        public static string ItemMasterDrawingDocStarter
        {
            get
            {
                if (string.IsNullOrEmpty(itemMasterDrawingDocStarter))
                {
                    // This differs from the model starter only in the join: D is matched to E's
                    // drawing uid. The select column and the latest-process subquery are still
                    // keyed on the model uid, so results come back as model uids.
                    itemMasterDrawingDocStarter = "SELECT E." + DBTablesAndFields.FieldItemMasterModelUid + " FROM " + DBTablesAndFields.TableItemMaster + " AS E INNER JOIN " + SharedCode.Localizer.DocTable + " AS D ON D." + SharedCode.Localizer.UidField + " = E." + DBTablesAndFields.FieldItemMasterDrawingUid + " AND E." + DBTablesAndFields.FieldItemMasterProcessId + " = (SELECT MAX(" + DBTablesAndFields.FieldItemMasterProcessId + ") FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + DBTablesAndFields.FieldItemMasterModelUid + " = E." + DBTablesAndFields.FieldItemMasterModelUid + ")";
                }
                return itemMasterDrawingDocStarter;
            }
        }

        public static string ItemMasterModelRevStarter
        {
            get
            {
                if (string.IsNullOrEmpty(itemMasterModelRevStarter))
                {
                    // This is the model doc starter with one more join, R on R's doc uid equal to
                    // D's uid. The result then has one row per revision of the model document.
                    itemMasterModelRevStarter = "SELECT E." + DBTablesAndFields.FieldItemMasterModelUid + " FROM " + DBTablesAndFields.TableItemMaster + " AS E INNER JOIN " + SharedCode.Localizer.DocTable + " AS D ON D." + SharedCode.Localizer.UidField + " = E." + DBTablesAndFields.FieldItemMasterModelUid + " AND E." + DBTablesAndFields.FieldItemMasterProcessId + " = (SELECT MAX(" + DBTablesAndFields.FieldItemMasterProcessId + ") FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + DBTablesAndFields.FieldItemMasterModelUid + " = E." + DBTablesAndFields.FieldItemMasterModelUid + ") INNER JOIN " + SharedCode.Localizer.RevTable + " AS R ON D." + SharedCode.Localizer.UidField + " = R." + SharedCode.Localizer.DocUidField;
                }
                return itemMasterModelRevStarter;
            }
        }

        public static string ItemMasterDrawingRevStarter
        {
            get
            {
                if (string.IsNullOrEmpty(itemMasterDrawingRevStarter))
                {
                    // This is the drawing doc starter with the same rev join added. It returns the
                    // model uid of each item master row once for every revision of its drawing
                    // document.
                    itemMasterDrawingRevStarter = "SELECT E." + DBTablesAndFields.FieldItemMasterModelUid + " FROM " + DBTablesAndFields.TableItemMaster + " AS E INNER JOIN " + SharedCode.Localizer.DocTable + " AS D ON D." + SharedCode.Localizer.UidField + " = E." + DBTablesAndFields.FieldItemMasterDrawingUid + " AND E." + DBTablesAndFields.FieldItemMasterProcessId + " = (SELECT MAX(" + DBTablesAndFields.FieldItemMasterProcessId + ") FROM " + DBTablesAndFields.TableItemMaster + " WHERE " + DBTablesAndFields.FieldItemMasterModelUid + " = E." + DBTablesAndFields.FieldItemMasterModelUid + ") INNER JOIN " + SharedCode.Localizer.RevTable + " AS R ON D." + SharedCode.Localizer.UidField + " = R." + SharedCode.Localizer.DocUidField;
                }
                return itemMasterDrawingRevStarter;
            }
        }

        public static string ParentChildUnion
        {
            get
            {
                if (string.IsNullOrEmpty(parentChildUnion))
                {
                    // Returns child uids from parent-child rows whose child document has type 'A'
                    // or 'P', whose parent document has type 'D', and whose index field equals 1.
                    // The doc table is joined twice, as C for the child and P for the parent.
                    parentChildUnion = "SELECT PC." + SharedCode.Localizer.ChildUidField + " FROM " + SharedCode.Localizer.PcTable + " AS PC INNER JOIN " + SharedCode.Localizer.DocTable + " AS C ON PC." + SharedCode.Localizer.ChildUidField + " = C." + SharedCode.Localizer.UidField + " INNER JOIN " + SharedCode.Localizer.DocTable + " AS P ON PC." + SharedCode.Localizer.ParentUidField + " = P." + SharedCode.Localizer.UidField + " WHERE C." + SharedCode.Localizer.TField + " IN ('A', 'P') AND P." + SharedCode.Localizer.TField + " = 'D' AND PC." + SharedCode.Localizer.PcIndexField + " = 1";
                }
                return parentChildUnion;
            }
        }
    }
}
