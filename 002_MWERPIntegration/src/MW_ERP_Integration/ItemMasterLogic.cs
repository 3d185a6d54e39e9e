/*
 * Builds and caches the SQL conditions and statements that choose which documents go into an item
 * master export and then fill in one export batch. Each filter property reads the main item master
 * conditions once and stores its text in a static field. ImFilter ANDs the non-empty filters
 * together, and the uid retrieval methods test documents against that combined filter, either
 * walking descendants through stored procedures or checking only the given uids. For a chosen
 * batch, GetInsertStatement creates rows tagged with a process id, GetUpdateDrawingUidsStatement
 * links each row to a drawing, and the field update statements copy configured document and
 * revision values from the drawing or the model. Every cache is filled on first use and nothing in
 * this class resets it, so settings changed after that point are not seen here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GARVAREN;
using System.Data;
using System.Data.OleDb;
using static SharedCode;

namespace MW_ERP_Integration
{
    public static class ItemMasterLogic
    {
        /// <summary>
        /// Null until ProceduresExist is first read. After that it holds whether both stored
        /// procedures were found, so the database lookup runs once per process.
        /// </summary>
        private static bool? _proceduresExist;
        /// <summary>
        /// Each filter string below is null until its property is first read and then holds the
        /// built SQL condition. The condition is an empty string when it restricts nothing; the
        /// empty string, not null, is what stops it from being rebuilt.
        /// </summary>
        private static string _imFilter;
        private static string _stateFilter;
        private static string _makeBuyFilter;
        private static string _typeFilter;
        private static string _revFilter;
        private static string _configRevsFilter;
        private static string _workflowFilter;
        private static string _reExportRevFilter;
        private static string _reExportConfigRevFilter;

        /// <summary>
        /// These two lists split the configured export fields by whether their primary document is
        /// the drawing or parent. Because one list uses == and the other !=, every field lands in
        /// exactly one of them.
        /// </summary>
        private static List<ItemMasterFieldToExport> _fieldsDrivenByDrawings;
        private static List<ItemMasterFieldToExport> _fieldsDrivenByModels;

        /// <summary>
        /// The drawing-driven fields split by target table. The list holds the fields whose Table
        /// matches the document table, and the string is their comma-separated SET clause. The
        /// revision pair below does the same for the revision table.
        /// </summary>
        private static List<ItemMasterFieldToExport> _documentFieldsDrivenByDrawings;
        private static string _docFieldsDrivenByDrawings;
        private static List<ItemMasterFieldToExport> _revisionFieldsDrivenByDrawings;
        private static string _revFieldsDrivenByDrawings;

        /// <summary>
        /// The same document and revision split as above, for the model-driven fields.
        /// </summary>
        private static List<ItemMasterFieldToExport> _documentFieldsDrivenByModels;
        private static string _docFieldsDrivenByModels;
        private static List<ItemMasterFieldToExport> _revisionFieldsDrivenByModels;
        private static string _revFieldsDrivenByModels;

        private static bool? ProceduresExist
        {
            get
            {
                // Checked only once. Both procedures must exist for the stored-procedure path to
                // be chosen; if either is missing, the cached answer is false.
                if (!_proceduresExist.HasValue)
                {
                    if (ApplicationShared.DBProcedureExists("GetAllDescendants") && ApplicationShared.DBProcedureExists("TraverseDownTreeInner"))
                    {
                        _proceduresExist = true;
                    }
                    else
                    {
                        _proceduresExist = false;
                    }
                }
                return _proceduresExist;
            }
        }

        public static string ImFilter
        {
            get
            {
                // Built on first read. The list order sets the clause order. Each non-empty filter
                // is wrapped in parentheses and joined with AND, so filters with a top-level OR
                // (type, revision, re-export) still combine correctly. Example: a state filter S
                // and a type filter T give "(S) AND (T)".
                if (_imFilter == null)
                {
                    List<string> filters = new List<string>();
                        filters.Add(StateFilter);
                        filters.Add(MakeBuyFilter);
                        filters.Add(TypeFilter);
                        filters.Add(RevFilter);
                        filters.Add(ConfigRevsFilter);
                        filters.Add(WorkflowFilter);
                        filters.Add(ReExportRevFilter);
                        filters.Add(ReExportConfigRevFilter);
                        // The user-defined SQL from the main conditions goes in verbatim, after
                        // all the generated filters, and is wrapped in parentheses like them.
                        filters.Add(ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.SqlFilter);

                    StringBuilder sb = new StringBuilder("");
                    foreach (string filter in filters)
                    {
                        // Empty and whitespace-only entries are skipped, so a filter that built to
                        // an empty string adds no stray AND.
                        if (!string.IsNullOrEmpty(filter) && !string.IsNullOrWhiteSpace(filter))
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("(" + filter + ")");
                            }
                            else
                            {
                                sb.Append(" AND (" + filter + ")");
                            }
                        }
                    }
                    _imFilter = sb.ToString();
                }
                return _imFilter;
            }
        }

        private static string StateFilter
        {
            get
            {
                if (_stateFilter == null)
                {
                    // Set to empty before the checks, so that when all states are allowed the
                    // empty result is cached and no state condition is added.
                    _stateFilter = "";
                    ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                    // Each allowed state adds a quoted literal to one comma list. Embedded
                    // apostrophes are doubled, so each localized state name stays a single SQL
                    // string literal.
                    if (!masterConds.AllStatesAllowed())
                    {
                        StringBuilder sb = new StringBuilder("");
                        if (masterConds.AllowCheckedInDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.CheckedInState.Replace("'", "''") + "'");
                            }
                            else
                            {
                                sb.Append(",'" + Localizer.CheckedInState.Replace("'", "''") + "'");
                            }
                        }
                        if (masterConds.AllowBeingModifiedDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.CheckedOutString.Replace("'", "''") + "'");
                            }
                            else
                            {
                                sb.Append(",'" + Localizer.CheckedOutString.Replace("'", "''") + "'");
                            }
                        }
                        if (masterConds.AllowReleasedDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.ReleasedState.Replace("'", "''") + "'");
                            }
                            else
                            {
                                sb.Append(",'" + Localizer.ReleasedState.Replace("'", "''") + "'");
                            }
                        }
                        if (masterConds.AllowObsoleteDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.ObsoleteState.Replace("'", "''") + "'");
                            }
                            else
                            {
                                sb.Append(",'" + Localizer.ObsoleteState.Replace("'", "''") + "'");
                            }
                        }
                        // New documents have three outcomes. If allowed with no extra condition,
                        // the new state simply joins the IN list. If allowed with
                        // AllowNewOnlyWhen, new documents pass only when that SQL condition also
                        // holds. If not allowed, only the other states are listed. Example:
                        // checked-in and released allowed with condition C gives "(State IN
                        // ('ci','rel') OR (State = 'new' AND (C)))".
                        if (masterConds.AllowNewDocs && (string.IsNullOrEmpty(masterConds.AllowNewOnlyWhen) || string.IsNullOrWhiteSpace(masterConds.AllowNewOnlyWhen)))
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.NewState.Replace("'", "''") + "'");
                            }
                            else
                            {
                                sb.Append(",'" + Localizer.NewState.Replace("'", "''") + "'");
                            }
                            _stateFilter = String.Format("{0} IN ({1})", Localizer.StateField, sb);
                        }
                        else if (masterConds.AllowNewDocs)
                        {
                            // When no other state was allowed, the filter is only the new-state
                            // test with its condition, and there is no IN list.
                            if (sb.ToString() != "")
                            {
                                _stateFilter = String.Format("({0} IN ({1}) OR ({2} = '{3}' AND ({4})))", Localizer.StateField, sb, Localizer.StateField, Localizer.NewState.Replace("'", "''"), masterConds.AllowNewOnlyWhen);
                            }
                            else
                            {
                                _stateFilter = Localizer.StateField + " = '" + Localizer.NewState.Replace("'", "''") + "' AND (" + masterConds.AllowNewOnlyWhen + ")";
                            }
                        }
                        else
                        {
                            _stateFilter = String.Format("{0} IN ({1})", Localizer.StateField, sb);
                        }
                    }
                }
                return _stateFilter;
            }
        }

        private static string MakeBuyFilter
        {
            get
            {
                if (_makeBuyFilter == null)
                {
                    _makeBuyFilter = "";
                    ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                    // No condition is added when every make/buy value is allowed. Otherwise each
                    // allowed flag adds its localized value to one IN list on the make/buy field.
                    // Example: make and buy allowed gives "MakeBuy IN ('m', 'b')".
                    if (!masterConds.AllMakeBuyAllowed())
                    {
                        StringBuilder sb = new StringBuilder("");
                        if (masterConds.AllowMakeDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.MakeValue + "'");
                            }
                            else
                            {
                                sb.Append(", '" + Localizer.MakeValue + "'");
                            }
                        }
                        if (masterConds.AllowBuyDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.BuyValue + "'");
                            }
                            else
                            {
                                sb.Append(", '" + Localizer.BuyValue + "'");
                            }
                        }
                        if (masterConds.AllowBomDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.BomValue + "'");
                            }
                            else
                            {
                                sb.Append(", '" + Localizer.BomValue + "'");
                            }
                        }
                        if (masterConds.AllowNoBomDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.NoBomValue + "'");
                            }
                            else
                            {
                                sb.Append(", '" + Localizer.NoBomValue + "'");
                            }
                        }
                        if (masterConds.AllowBomGroupDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.BomGroupValue + "'");
                            }
                            else
                            {
                                sb.Append(", '" + Localizer.BomGroupValue + "'");
                            }
                        }
                        if (masterConds.AllowBomNoExpandDocs)
                        {
                            if (sb.ToString() == "")
                            {
                                sb.Append("'" + Localizer.BomNoExpandValue + "'");
                            }
                            else
                            {
                                sb.Append(", '" + Localizer.BomNoExpandValue + "'");
                            }
                        }

                        _makeBuyFilter = Localizer.MakeBuyField + " IN (" + sb.ToString() + ")";
                    }
                }
                return _makeBuyFilter;
            }
        }

        private static string TypeFilter
        {
            get
            {
                if (_typeFilter == null)
                {
                    _typeFilter = "";
                    ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                    // Unlike the other filters this one is never empty, so only documents of type
                    // 'A', 'P' or 'G' pass ImFilter. Excluded generics narrow only the 'G' rows.
                    // Example: generics "x" and "y" give "T IN ('A', 'P') OR (T = 'G' AND F NOT
                    // LIKE '%x' AND F NOT LIKE '%y')".
                    if (masterConds.ExcludedGenerics.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder("");
                        foreach (string generic in masterConds.ExcludedGenerics)
                        {
                            // The pattern has a leading % only, so it drops file names that end
                            // with the listed text. Apostrophes are doubled to keep it one
                            // literal. LIKE wildcard characters inside the text are not escaped
                            // and still act as wildcards.
                            string filter = Localizer.FileNameField + " NOT LIKE '%" + generic.Replace("'", "''") + "'";
                            if (sb.ToString() == "")
                            {
                                sb.Append(filter);
                            }
                            else
                            {
                                sb.Append(" AND " + filter);
                            }
                        }

                        _typeFilter = Localizer.TField + " IN ('A', 'P') OR (" + Localizer.TField + " = 'G' AND " + sb.ToString() + ")";
                    }
                    else
                    {
                        _typeFilter = Localizer.TField + " IN ('A', 'P', 'G')";
                    }
                }
                return _typeFilter;
            }
        }

        private static string RevFilter
        {
            get
            {
                if (_revFilter == null)
                {
                    _revFilter = "";
                    ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;
                    
                    // Specific revisions take priority over the advanced scheme. The
                    // comma-separated setting becomes a list of literals, for example "A,B" gives
                    // "Rev IN ('A', 'B')"; text around the commas is not trimmed. With neither
                    // specific revisions nor the advanced scheme, no revision condition is added.
                    if (!masterConds.AllRevsAllowed())
                    {
                        if (masterConds.AllowSpecificRevs)
                        {
                            _revFilter = Localizer.RevField + " IN ('" + masterConds.SpecificRevsAllowed.Replace("'", "''").Replace(",", "', '") + "')";
                        }
                        else if(RevScheme.AdvRevSchemeEnabled==true)
                        {
                            StringBuilder sb = new StringBuilder("");
                            // Minor-release mode works by exclusion: a revision passes unless it
                            // is in a disallowed major or pre-release list, and the exclusions are
                            // ANDed. Example: majors not allowed with list [1, 2] and pre-releases
                            // allowed gives "Rev NOT IN ('1', '2')". An empty list adds nothing.
                            if (masterConds.AllowMinorReleaseRevs && RevScheme.MinorReleaseEnabled)
                            {
                                if (!masterConds.AllowMajorReleaseRevs && RevScheme.MajorReleaseRevList.Count > 0)
                                {
                                    string majorRevsExclude = Localizer.RevField + " NOT IN ('" + string.Join("', '", RevScheme.MajorReleaseRevList) + "')";
                                    if (sb.ToString() == "")
                                    {
                                        sb.Append(majorRevsExclude);
                                    }
                                    else
                                    {
                                        sb.Append(" AND " + majorRevsExclude);
                                    }
                                }
                                if (!masterConds.AllowPreReleaseRevs && RevScheme.PreReleaseRevList.Count > 0)
                                {
                                    string preRevsExclude = Localizer.RevField + " NOT IN ('" + string.Join("', '", RevScheme.PreReleaseRevList) + "')";
                                    if (sb.ToString() == "")
                                    {
                                        sb.Append(preRevsExclude);
                                    }
                                    else
                                    {
                                        sb.Append(" AND " + preRevsExclude);
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise revisions pass by inclusion: each allowed and enabled
                                // pre-release or major list becomes an IN test, and the tests are
                                // ORed. If neither applies the result stays empty, so no revision
                                // restriction is added even though not all revisions are allowed.
                                if (masterConds.AllowPreReleaseRevs && RevScheme.PreReleaseEnabled && RevScheme.PreReleaseRevList.Count > 0)
                                {
                                    string prerevsIn = Localizer.RevField + " IN ('" + string.Join("', '", RevScheme.PreReleaseRevList) + "')";
                                    if (sb.ToString() == "")
                                    {
                                        sb.Append(prerevsIn);
                                    }
                                    else
                                    {
                                        sb.Append(" OR " + prerevsIn);
                                    }
                                }
                                if (masterConds.AllowMajorReleaseRevs && RevScheme.MajorReleaseEnabled && RevScheme.MajorReleaseRevList.Count > 0)
                                {
                                    string majorRevsIn = Localizer.RevField + " IN ('" + string.Join("', '", RevScheme.MajorReleaseRevList) + "')";
                                    if (sb.ToString() == "")
                                    {
                                        sb.Append(majorRevsIn);
                                    }
                                    else
                                    {
                                        sb.Append(" OR " + majorRevsIn);
                                    }
                                }
                            }
                            _revFilter = sb.ToString();
                        }
                    }
                }
                return _revFilter;
            }
        }

        private static string ConfigRevsFilter
        {
            get
            {
                if (_configRevsFilter == null)
                {
                    _configRevsFilter = "";
                    // Applies the same rules as RevFilter to the configuration revision field,
                    // using the config-specific flags and setting. It is built only when
                    // configuration revisions are enabled and otherwise stays empty. It reuses the
                    // same major and pre-release revision lists as document revisions.
                    if (RevScheme.ConfigRevsEnabled==true)
                    {
                        ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                        if (!masterConds.AllConfigRevsAllowed())
                        {
                            if (masterConds.AllowConfigSpecificReleaseRevs)
                            {
                                _configRevsFilter = Localizer.ConfigRevField + " IN ('" + masterConds.SpecificConfigRevsAllowed.Replace("'", "''").Replace(",", "', '") + "')";
                            }
                            else if (RevScheme.AdvRevSchemeEnabled == true)
                            {
                                StringBuilder sb = new StringBuilder("");
                                if (masterConds.AllowConfigMinorReleaseRevs && RevScheme.MinorReleaseEnabled)
                                {
                                    if (!masterConds.AllowConfigMajorReleaseRevs && RevScheme.MajorReleaseRevList.Count > 0)
                                    {
                                        string majorRevsExclude = Localizer.ConfigRevField + " NOT IN ('" + string.Join("', '", RevScheme.MajorReleaseRevList) + "')";
                                        if (sb.ToString() == "")
                                        {
                                            sb.Append(majorRevsExclude);
                                        }
                                        else
                                        {
                                            sb.Append(" AND " + majorRevsExclude);
                                        }
                                    }
                                    if (!masterConds.AllowConfigPreReleaseRevs && RevScheme.PreReleaseRevList.Count > 0)
                                    {
                                        string preRevsExclude = Localizer.ConfigRevField + " NOT IN ('" + string.Join("', '", RevScheme.PreReleaseRevList) + "')";
                                        if (sb.ToString() == "")
                                        {
                                            sb.Append(preRevsExclude);
                                        }
                                        else
                                        {
                                            sb.Append(" AND " + preRevsExclude);
                                        }
                                    }
                                }
                                else
                                {
                                    if (masterConds.AllowConfigPreReleaseRevs && RevScheme.PreReleaseEnabled && RevScheme.PreReleaseRevList.Count > 0)
                                    {
                                        string prerevsIn = Localizer.ConfigRevField + " IN ('" + string.Join("', '", RevScheme.PreReleaseRevList) + "')";
                                        if (sb.ToString() == "")
                                        {
                                            sb.Append(prerevsIn);
                                        }
                                        else
                                        {
                                            sb.Append(" OR " + prerevsIn);
                                        }
                                    }
                                    if (masterConds.AllowConfigMajorReleaseRevs && RevScheme.MajorReleaseEnabled && RevScheme.MajorReleaseRevList.Count > 0)
                                    {
                                        string majorRevsIn = Localizer.ConfigRevField + " IN ('" + string.Join("', '", RevScheme.MajorReleaseRevList) + "')";
                                        if (sb.ToString() == "")
                                        {
                                            sb.Append(majorRevsIn);
                                        }
                                        else
                                        {
                                            sb.Append(" OR " + majorRevsIn);
                                        }
                                    }
                                }
                                _configRevsFilter = sb.ToString();
                            }
                        }
                    }
                }

                return _configRevsFilter;
            }
        }

        private static string WorkflowFilter
        {
            get
            {
                if (_workflowFilter == null)
                {
                    _workflowFilter = "";
                    ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                    // Built only when workflow is enabled, checked-in documents are allowed and a
                    // workflow is required; otherwise it is empty. Because it is ANDed with the
                    // other filters, once active it applies to every candidate document, not only
                    // to checked-in ones.
                    if (ApplicationShared.WorkflowEnabled==true && masterConds.AllowCheckedInDocs && masterConds.RequireWorkflow)
                    {
                        // With the DBW_EC table present, a document must be linked through
                        // DBW_EC_DOCUMENTS to an EC of type 'IR' or 'ECN' whose DBW_WORKFLOW row
                        // has PROCESS_STATE_INDEX of zero or more. Without that table, the
                        // document uid is matched directly against DBW_WORKFLOW.UNIQUE_ID with the
                        // same index test.
                        if (SharedCode.DBConnection.TableExists("DBW_EC"))
                        {
                            _workflowFilter = Localizer.UidField + " IN (SELECT DOCUMENT_UNIQUE_ID FROM DBW_EC_DOCUMENTS WHERE EC_UNIQUE_ID IN (SELECT EC_UNIQUE_ID FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0 AND EC_UNIQUE_ID IN (SELECT EC_UNIQUE_ID FROM DBW_EC WHERE EC_TYPE IN ('IR', 'ECN'))))";
                        }
                        else
                        {
                            _workflowFilter = Localizer.UidField + " IN (SELECT UNIQUE_ID FROM DBW_WORKFLOW WHERE PROCESS_STATE_INDEX >= 0)";
                        }
                    }
                }
                return _workflowFilter;
            }
        }

        /// <summary>
        /// When re-exporting the same revision is not allowed, a document passes only if it has no
        /// stored revision yet, or its revision differs from the revision last stored for it in the
        /// item master. This is a column-to-column comparison, not a literal.
        /// </summary>
        private static string ReExportRevFilter
        {
            get
            {
                if (_reExportRevFilter == null)
                {
                    _reExportRevFilter = "";
                    ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                    // Empty when the settings allow the same revision to be exported again.
                    if (!masterConds.ReExportSameRevOk)
                    {
                        _reExportRevFilter = DBTablesAndFields.FieldDocumentItemMasterRev + " IS NULL OR NOT " + Localizer.RevField + " = " + DBTablesAndFields.FieldDocumentItemMasterRev;
                    }
                }
                return _reExportRevFilter;
            }
        }

        private static string ReExportConfigRevFilter
        {
            get
            {
                if (_reExportConfigRevFilter == null)
                {
                    _reExportConfigRevFilter = "";
                    // Built only when configuration revisions are enabled and re-exporting the
                    // same configuration revision is not allowed; in every other case it adds
                    // nothing.
                    if (RevScheme.ConfigRevsEnabled == true)
                    {
                        ItemMasterConditions masterConds = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain;

                        if (!masterConds.ReExportSameConfigRevOk)
                        {
                            // The IS NULL branch is needed because comparing a stored NULL with =
                            // yields unknown, and NOT of unknown would reject a document that was
                            // never exported.
                            _reExportConfigRevFilter = DBTablesAndFields.FieldDocumentItemMasterConfigRev + " IS NULL OR NOT " + Localizer.ConfigRevField + " = " + DBTablesAndFields.FieldDocumentItemMasterConfigRev;
                        }
                    }
                }
                return _reExportConfigRevFilter;
            }
        }

        private static List<ItemMasterFieldToExport> FieldsDrivenByDrawings
        {
            get
            {
                if (_fieldsDrivenByDrawings == null)
                {
                    _fieldsDrivenByDrawings = new List<ItemMasterFieldToExport>();
                    // Keeps the fields whose primary document is the drawing or parent, in the
                    // order of the settings list. FieldsDrivenByModels takes every other field.
                    foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
                    {
                        if (field.PrimaryDoc == PrimaryDocumentType.Drawing_or_Parent)
                        {
                            _fieldsDrivenByDrawings.Add(field);
                        }
                    }
                }
                return _fieldsDrivenByDrawings;
            }
        }

        private static List<ItemMasterFieldToExport> FieldsDrivenByModels
        {
            get
            {
                if (_fieldsDrivenByModels == null)
                {
                    _fieldsDrivenByModels = new List<ItemMasterFieldToExport>();
                    foreach (ItemMasterFieldToExport field in ApplicationShared.GlobalSettings.IMSettings.Fields)
                    {
                        if (field.PrimaryDoc != PrimaryDocumentType.Drawing_or_Parent)
                        {
                            _fieldsDrivenByModels.Add(field);
                        }
                    }
                }
                return _fieldsDrivenByModels;
            }
        }

        private static List<ItemMasterFieldToExport> DocumentFieldsDrivenByDrawings
        {
            get
            {
                if (_documentFieldsDrivenByDrawings == null)
                {
                    _documentFieldsDrivenByDrawings = new List<ItemMasterFieldToExport>();
                    foreach (ItemMasterFieldToExport field in FieldsDrivenByDrawings)
                    {
                        // Table names are compared case-insensitively through ToUpper. A field
                        // whose table matches neither the document table nor the revision table is
                        // in neither sub-list, so none of the update statements below write it.
                        if (field.Table.ToUpper() == Localizer.DocTable.ToUpper())
                        {
                            _documentFieldsDrivenByDrawings.Add(field);
                        }
                    }
                }
                return _documentFieldsDrivenByDrawings;
            }
        }

        private static string DocFieldsDrivenByDrawings
        {
            get
            {
                if (_docFieldsDrivenByDrawings == null)
                {
                    _docFieldsDrivenByDrawings = "";
                    // The SET clause pairs each converted column name with its update value, and
                    // both go in verbatim, e.g. "ColA = exprA, ColB = exprB". Each value must be
                    // valid in the FROM scope of the update that uses it, where D is the document
                    // row.
                    if (DocumentFieldsDrivenByDrawings.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder("");
                        foreach (ItemMasterFieldToExport field in DocumentFieldsDrivenByDrawings)
                        {
                            string pair = field.ConvertedFieldName + " = " + field.UpdateValue;
                            if (sb.ToString() == "")
                            {
                                sb.Append(pair);
                            }
                            else
                            {
                                sb.Append(", " + pair);
                            }
                        }
                        _docFieldsDrivenByDrawings = sb.ToString();
                    }
                }
                return _docFieldsDrivenByDrawings;
            }
        }

        private static List<ItemMasterFieldToExport> RevisionFieldsDrivenByDrawings
        {
            get
            {
                if (_revisionFieldsDrivenByDrawings == null)
                {
                    _revisionFieldsDrivenByDrawings = new List<ItemMasterFieldToExport>();
                    foreach (ItemMasterFieldToExport field in FieldsDrivenByDrawings)
                    {
                        if (field.Table.ToUpper() == Localizer.RevTable.ToUpper())
                        {
                            _revisionFieldsDrivenByDrawings.Add(field);
                        }
                    }
                }
                return _revisionFieldsDrivenByDrawings;
            }
        }

        private static string RevFieldsDrivenByDrawings
        {
            get
            {
                if (_revFieldsDrivenByDrawings == null)
                {
                    _revFieldsDrivenByDrawings = "";
                    // Built the same way for the revision-table fields. These clauses run in
                    // statements that also join the matching revision row as R.
                    if (RevisionFieldsDrivenByDrawings.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder("");
                        foreach (ItemMasterFieldToExport field in RevisionFieldsDrivenByDrawings)
                        {
                            string pair = field.ConvertedFieldName + " = " + field.UpdateValue;
                            if (sb.ToString() == "")
                            {
                                sb.Append(pair);
                            }
                            else
                            {
                                sb.Append(", " + pair);
                            }
                        }
                        _revFieldsDrivenByDrawings = sb.ToString();
                    }
                }
                return _revFieldsDrivenByDrawings;
            }
        }

        private static List<ItemMasterFieldToExport> DocumentFieldsDrivenByModels
        {
            get
            {
                if (_documentFieldsDrivenByModels == null)
                {
                    _documentFieldsDrivenByModels = new List<ItemMasterFieldToExport>();
                    foreach (ItemMasterFieldToExport field in FieldsDrivenByModels)
                    {
                        if (field.Table.ToUpper() == Localizer.DocTable.ToUpper())
                        {
                            _documentFieldsDrivenByModels.Add(field);
                        }
                    }
                }
                return _documentFieldsDrivenByModels;
            }
        }

        private static string DocFieldsDrivenByModels
        {
            get
            {
                if (_docFieldsDrivenByModels == null)
                {
                    _docFieldsDrivenByModels = "";
                    // Model-driven counterpart of DocFieldsDrivenByDrawings; it is used only by
                    // GetUpdateModelDocumentFieldsStatement.
                    if (DocumentFieldsDrivenByModels.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder("");
                        foreach (ItemMasterFieldToExport field in DocumentFieldsDrivenByModels)
                        {
                            string pair = field.ConvertedFieldName + " = " + field.UpdateValue;
                            if (sb.ToString() == "")
                            {
                                sb.Append(pair);
                            }
                            else
                            {
                                sb.Append(", " + pair);
                            }
                        }
                        _docFieldsDrivenByModels = sb.ToString();
                    }
                }
                return _docFieldsDrivenByModels;
            }
        }

        private static List<ItemMasterFieldToExport> RevisionFieldsDrivenByModels
        {
            get
            {
                if (_revisionFieldsDrivenByModels == null)
                {
                    _revisionFieldsDrivenByModels = new List<ItemMasterFieldToExport>();
                    foreach (ItemMasterFieldToExport field in FieldsDrivenByModels)
                    {
                        if (field.Table.ToUpper() == Localizer.RevTable.ToUpper())
                        {
                            _revisionFieldsDrivenByModels.Add(field);
                        }
                    }
                }
                return _revisionFieldsDrivenByModels;
            }
        }

        private static string RevFieldsDrivenByModels
        {
            get
            {
                if (_revFieldsDrivenByModels == null)
                {
                    _revFieldsDrivenByModels = "";
                    // Model-driven counterpart of RevFieldsDrivenByDrawings; it is used only by
                    // GetUpdateModelRevisionsFieldsStatement.
                    if (RevisionFieldsDrivenByModels.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder("");
                        foreach (ItemMasterFieldToExport field in RevisionFieldsDrivenByModels)
                        {
                            string pair = field.ConvertedFieldName + " = " + field.UpdateValue;
                            if (sb.ToString() == "")
                            {
                                sb.Append(pair);
                            }
                            else
                            {
                                sb.Append(", " + pair);
                            }
                        }
                        _revFieldsDrivenByModels = sb.ToString();
                    }
                }
                return _revFieldsDrivenByModels;
            }
        }

        /// <summary>
        /// Builds one item master row per requested document, all tagged with processId, so later
        /// update statements can find this batch by that id. The two trailing '0' literals fill the
        /// ERP and IXTADOR pushed flags. The uids are joined into an IN list, so at least one is
        /// expected.
        /// </summary>
        public static string GetInsertStatement(long processId, List<long> uids)
        {
            // Each matched document row becomes one item master row: the part number comes from
            // the document's id field and the model uid from its uid. Rows are selected in
            // descending type order, then by id. The process id is written as a quoted literal.
            // The drawing uid is not set here; GetUpdateDrawingUidsStatement fills it afterwards.
            string sql = String.Format(@"INSERT INTO {0} 
                    ({1}, {2}, 
                    {3}, {4}, 
                    {5}) 
                    SELECT '{6}', {7}, {8}, '0', '0' 
                    FROM {9} WHERE {10} IN ({11}) 
                    ORDER BY {12} DESC, {13}",
                    DBTablesAndFields.TableItemMaster, DBTablesAndFields.FieldItemMasterProcessId, DBTablesAndFields.FieldItemMasterPartNumber,
                    DBTablesAndFields.FieldItemMasterModelUid, DBTablesAndFields.FieldItemMasterPushsedToErp,
                    DBTablesAndFields.FieldItemMasterPushsedToMW, processId, Localizer.IdField, Localizer.UidField, Localizer.DocTable,
                    Localizer.UidField, string.Join(",", uids), Localizer.TField, Localizer.IdField);
            return sql;
        }

        public static string GetUpdateDrawingUidsStatement(long processId)
        {
            // For each row of the batch, M is the model document, PC the parent-child links where
            // M is the child, and D the parent document. Only parents of type 'D' linked with
            // index 0 count, and that parent's uid becomes the row's drawing uid. Rows without
            // such a parent are left untouched. This must run after the insert and before every
            // statement that joins on or tests the drawing uid.
            string sql = String.Format(@"
            UPDATE {0} 
            SET {1} = D.{2} 
            FROM {3} AS D 
            INNER JOIN {4} AS PC 
            ON D.{5} = PC.{6} 
            INNER JOIN {7} AS M 
            ON PC.{8} = M.{9} 
            INNER JOIN {10} AS I 
            ON I.{11} = M.{12} 
            WHERE D.{13} = 'D' AND PC.{14} = 0 
            AND I.{15} = {16}
            ",
                DBTablesAndFields.TableItemMaster, DBTablesAndFields.FieldItemMasterDrawingUid, Localizer.UidField, Localizer.DocTable,
                Localizer.PcTable, Localizer.UidField, Localizer.ParentUidField, Localizer.DocTable, Localizer.ChildUidField, Localizer.UidField,
                DBTablesAndFields.TableItemMaster, DBTablesAndFields.FieldItemMasterModelUid, Localizer.UidField, Localizer.TField, Localizer.PcIndexField,
                DBTablesAndFields.FieldItemMasterProcessId, processId);
            return sql;
        }

        public static string GetUpdateDrawingDocumentFieldsStatement(long processId)
        {
            string sql = "";
            // Returns an empty string when no drawing-driven document fields are configured, so
            // callers must not run it in that case. The inner join on the drawing uid leaves rows
            // without a drawing unchanged; GetUpdateModelsNoDrawingDocumentFieldsStatement covers
            // those rows.
            if (DocumentFieldsDrivenByDrawings.Count > 0)
            {
                sql = String.Format(@"UPDATE {0} SET {1} FROM {2} AS D 
                INNER JOIN {3} AS I ON I.{4} = D.{5} 
                WHERE I.{6} = {7}",
                DBTablesAndFields.TableItemMaster, DocFieldsDrivenByDrawings, Localizer.DocTable, DBTablesAndFields.TableItemMaster,
                DBTablesAndFields.FieldItemMasterDrawingUid, Localizer.UidField, DBTablesAndFields.FieldItemMasterProcessId, processId);
            }
            return sql;
        }

        public static string GetUpdateDrawingRevisionsFieldsStatement(long processId)
        {
            string sql = "";
            if (RevisionFieldsDrivenByDrawings.Count > 0)
            {
                // R is limited to the revision row that belongs to the drawing and has the same
                // revision value as the drawing's current revision. The revision fields therefore
                // come from that single row.
                sql = String.Format(@"UPDATE {0} SET {1} FROM {2} AS D 
                INNER JOIN {3} AS I ON I.{4} = D.{5} 
                INNER JOIN {6} AS R ON D.{7} = R.{8} 
                WHERE I.{9} = {10} 
                AND D.{11} = R.{12}",
                DBTablesAndFields.TableItemMaster, RevFieldsDrivenByDrawings, Localizer.DocTable, DBTablesAndFields.TableItemMaster,
                DBTablesAndFields.FieldItemMasterDrawingUid, Localizer.UidField, Localizer.RevTable, Localizer.UidField, Localizer.DocUidField,
                DBTablesAndFields.FieldItemMasterProcessId, processId, Localizer.RevField, Localizer.RevField);
            }
            return sql;
        }

        public static string GetUpdateModelDocumentFieldsStatement(long processId)
        {
            string sql = "";
            if (DocumentFieldsDrivenByModels.Count > 0)
            {
                // Like the drawing variant, but joined on the model uid, so every batch row whose
                // model document exists gets the model-driven document fields.
                sql = String.Format(@"UPDATE {0} SET {1} FROM {2} AS D 
                INNER JOIN {3} AS I ON I.{4} = D.{5} 
                WHERE I.{6} = {7}",
                DBTablesAndFields.TableItemMaster, DocFieldsDrivenByModels, Localizer.DocTable, DBTablesAndFields.TableItemMaster,
                DBTablesAndFields.FieldItemMasterModelUid, Localizer.UidField, DBTablesAndFields.FieldItemMasterProcessId, processId);
            }
            return sql;
        }

        public static string GetUpdateModelRevisionsFieldsStatement(long processId)
        {
            string sql = "";
            if (RevisionFieldsDrivenByModels.Count > 0)
            {
                // Model counterpart of the drawing revision update. It again uses only the
                // revision row equal to the model's current revision.
                sql = String.Format(@"UPDATE {0} SET {1} FROM {2} AS D 
                INNER JOIN {3} AS I ON I.{4} = D.{5} 
                INNER JOIN {6} AS R ON D.{7} = R.{8} 
                WHERE I.{9} = {10} 
                AND D.{11} = R.{12}",
                DBTablesAndFields.TableItemMaster, RevFieldsDrivenByModels, Localizer.DocTable, DBTablesAndFields.TableItemMaster,
                DBTablesAndFields.FieldItemMasterModelUid, Localizer.UidField, Localizer.RevTable, Localizer.UidField, Localizer.DocUidField,
                DBTablesAndFields.FieldItemMasterProcessId, processId, Localizer.RevField, Localizer.RevField);
            }
            return sql;
        }

        public static string GetUpdateModelsNoDrawingDocumentFieldsStatement(long processId)
        {
            string sql = "";
            // Fallback for rows whose drawing uid is still NULL: the drawing-driven document
            // fields are taken from the model document instead, so those columns still get values.
            // It depends on GetUpdateDrawingUidsStatement having run first; run before it, every
            // row of the batch would match.
            if (DocumentFieldsDrivenByDrawings.Count > 0)
            {
                sql = String.Format(@"UPDATE {0} SET {1} FROM {2} AS D 
                INNER JOIN {3} AS I ON I.{4} = D.{5} 
                WHERE I.{6} = {7} AND I.{8} IS NULL",
                DBTablesAndFields.TableItemMaster, DocFieldsDrivenByDrawings, Localizer.DocTable, DBTablesAndFields.TableItemMaster,
                DBTablesAndFields.FieldItemMasterModelUid, Localizer.UidField, DBTablesAndFields.FieldItemMasterProcessId, processId,
                DBTablesAndFields.FieldItemMasterDrawingUid);
            }
            return sql;
        }

        public static string GetUpdateModelsNoDrawingsRevisionsFieldsStatement(long processId)
        {
            string sql = "";
            // Revision-table counterpart of the fallback above. It is gated on the same
            // drawing-driven revision field list whose SET clause it applies, and it joins through
            // the model uid.
            if (RevisionFieldsDrivenByDrawings.Count > 0)
            {
                sql = String.Format(@"UPDATE {0} SET {1} FROM {2} AS D 
                INNER JOIN {3} AS I ON I.{4} = D.{5} 
                INNER JOIN {6} AS R ON D.{7} = R.{8} 
                WHERE I.{9} = {10} 
                AND D.{11} = R.{12} AND I.{13} IS NULL",
                DBTablesAndFields.TableItemMaster, RevFieldsDrivenByDrawings, Localizer.DocTable, DBTablesAndFields.TableItemMaster,
                DBTablesAndFields.FieldItemMasterModelUid, Localizer.UidField, Localizer.RevTable, Localizer.UidField, Localizer.DocUidField,
                DBTablesAndFields.FieldItemMasterProcessId, processId, Localizer.RevField, Localizer.RevField, DBTablesAndFields.FieldItemMasterDrawingUid);
            }
            return sql;
        }

        /// <summary>
        /// Returns true when the stored-procedure path applies or the tree level is negative, and
        /// false only when the procedures are missing and the tree level is zero or more. Example:
        /// procedures present and TreeLevel -1 give false from the first test and true from the
        /// second.
        /// </summary>
        internal static bool ShouldUseNewLogic()
        {
            if (ShouldUseStoredProcedure())
            {
                return true;
            }
            else if (ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first call triggers the one-time procedure lookup. A negative tree level turns the
        /// procedures off even when both exist, so RetrieveUidsToProcess then checks only the
        /// initial uids.
        /// </summary>
        internal static bool ShouldUseStoredProcedure()
        {
            bool useProcedure = false;
            if (ProceduresExist == true)
            {
                if (!(ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel < 0))
                {
                    useProcedure = true;
                }
            }

            return useProcedure;
        }

        public static void RetrieveUidsToProcessUsingProcedures(List<long> InitialUids, out List<long> UidsToProcess)
        {
            // The output list is created fresh. A starting uid is added before its descendants,
            // and each uid appears at most once across all starting points.
            UidsToProcess = new List<long>();

            // A tree level of zero or less is passed to the procedure as 9999 levels, and a
            // positive level is passed unchanged. Example: TreeLevel 3 gives "EXEC
            // dbo.GetAllDescendants uid, 3".
            int levels = 9999;
            if (ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel > 0)
            {
                levels = ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.TreeLevel;
            }

            foreach (long uid in InitialUids)
            {
                bool checkForChildren = true;
                // An empty result means the starting document fails ImFilter or does not exist, so
                // it is not added. Its descendants are still examined only when
                // KeepWalkingAfterFailedParent is set.
                string initialCheck = DBConnection.GetValue("SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " = " + uid.ToString() + " AND (" + ItemMasterLogic.ImFilter + ")");

                if (initialCheck == "" && !ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.KeepWalkingAfterFailedParent)
                {
                    checkForChildren = false;
                }
                else if (initialCheck != "" && !UidsToProcess.Contains(uid))
                {
                    UidsToProcess.Add(uid);
                }

                if (checkForChildren)
                {
                    // The first column of each returned row is read as a descendant uid, and
                    // long.Parse throws if a value is not a whole number. All descendants are then
                    // checked against ImFilter in one query, which returns the failing uids as
                    // strings.
                    DataTable dt = DBConnection.GetDataTable(string.Format("EXEC dbo.GetAllDescendants {0}, {1}", uid, levels));
                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder("");
                            List<long> descendants = new List<long>();
                            foreach (DataRow row in dt.Rows)
                            {
                                string tempUid = row[0].ToString();
                                descendants.Add(long.Parse(tempUid));
                                if (sb.ToString() == "")
                                {
                                    sb.Append(tempUid);
                                }
                                else
                                {
                                    sb.Append(", " + tempUid);
                                }
                            }
                            string uidsToCheck = sb.ToString();
                            string sql = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + uidsToCheck + ") AND NOT (" + ItemMasterLogic.ImFilter + ")";
                            List<string> badUids = DBConnection.GetAllValues(sql);
                            // When every descendant passes, all of them are added in returned
                            // order, skipping any already collected from an earlier starting uid.
                            if (badUids.Count == 0)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    long nextUid = long.Parse(row[0].ToString());
                                    if (!UidsToProcess.Contains(nextUid))
                                    {
                                        UidsToProcess.Add(nextUid);
                                    }
                                }
                            }
                            else if (ApplicationShared.GlobalSettings.IMSettings.ConditionsMain.KeepWalkingAfterFailedParent)
                            {
                                // When walking continues past failures, only the failing
                                // descendants themselves are dropped; their passing children are
                                // still added. The match uses the string form returned by the
                                // query.
                                foreach (DataRow row in dt.Rows)
                                {
                                    long nextUid = long.Parse(row[0].ToString());
                                    if (!badUids.Contains(nextUid.ToString()))
                                    {
                                        if (!UidsToProcess.Contains(nextUid))
                                        {
                                            UidsToProcess.Add(nextUid);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //need to figure out which children of the culled objects are ok, then keep dependencies from that
                                sql = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + uidsToCheck + ") AND (" + ItemMasterLogic.ImFilter + ")";
                                // Start from every passing descendant. Then, for each failing one,
                                // CheckChildren removes children that have no parent left in this
                                // list, recursively, so a failing document also removes the
                                // subtree that depends only on it.
                                List<string> preferredLevelUids = DBConnection.GetAllValues(sql);
                                foreach (string lvl1 in badUids)
                                {
                                    CheckChildren(lvl1, ref preferredLevelUids);
                                }
                                // The surviving passing descendants are added in query order. Each
                                // is parsed back to long and skipped if already present.
                                foreach (string okUid in preferredLevelUids)
                                {
                                    if (!UidsToProcess.Contains(long.Parse(okUid)))
                                    {
                                        UidsToProcess.Add(long.Parse(okUid));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks down from uid through the parent-child table. A child with at least one parent
        /// still in okList is kept and its subtree is not visited; otherwise it is removed and its
        /// own children are checked the same way. Because okList shrinks during the walk, a parent
        /// removed earlier no longer counts. Example: failing B has child C with parents B and G; C
        /// stays only if G is in okList.
        /// </summary>
        private static void CheckChildren(string uid, ref List<string> okList)
        {
            List<string> childrenUids = DBConnection.GetAllValues("SELECT DISTINCT(" + Localizer.ChildUidField + ") FROM " + Localizer.PcTable + " WHERE " + Localizer.ParentUidField + " = " + uid);
            foreach (string child in childrenUids)
            {
                // The child's parents are queried separately, so the check considers every link of
                // the child, not only the link through uid.
                List<string> parentUids = DBConnection.GetAllValues("SELECT DISTINCT(" + Localizer.ParentUidField + ") FROM " + Localizer.PcTable + " WHERE " + Localizer.ChildUidField + " = " + child);
                bool dependencyMet = false;
                foreach (string parent in parentUids)
                {
                    if (okList.Contains(parent))
                    {
                        dependencyMet = true;
                        break;
                    }
                }
                if (dependencyMet)
                {
                    continue;
                }

                if (okList.Contains(child))
                {
                    okList.Remove(child);
                }
                CheckChildren(child, ref okList);
            }
        }

        /// <summary>
        /// Checks only the given uids and does not walk descendants. One query finds the uids that
        /// fail ImFilter, and the rest are kept in input order.
        /// </summary>
        public static void RetrieveUidsToProcessNoProcedures(List<long> InitialUids, out List<long> UidsToProcess)
        {
            UidsToProcess = new List<long>();
            StringBuilder sbUids = new StringBuilder("");
            // The initial uids are joined with commas into one IN list, e.g. [5, 9] gives "5,9".
            foreach (long uid in InitialUids)
            {
                if (sbUids.ToString() == "")
                {
                    sbUids.Append(uid.ToString());
                }
                else
                {
                    sbUids.Append("," + uid.ToString());
                }
            }
            string uidsToCheck = sbUids.ToString();
            string sql = "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " WHERE " + Localizer.UidField + " IN (" + uidsToCheck + ") AND NOT (" + ItemMasterLogic.ImFilter + ")";
            List<string> badUids = DBConnection.GetAllValues(sql);
            if (badUids.Count == 0)
            {
                // When nothing fails, the caller's own list instance is returned, so a change
                // through either reference shows in both, and duplicates in the input are kept.
                // The filtered branch builds a new list and drops duplicates.
                UidsToProcess = InitialUids;
            }
            else
            {
                foreach (long uid in InitialUids)
                {
                    if (!badUids.Contains(uid.ToString()))
                    {
                        if (!UidsToProcess.Contains(uid))
                        {
                            UidsToProcess.Add(uid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the descendant walk when ShouldUseStoredProcedure is true; otherwise it checks only
        /// the initial uids.
        /// </summary>
        public static void RetrieveUidsToProcess(List<long> InitialUids, out List<long> UidsToProcess)
        {
            if (ItemMasterLogic.ShouldUseStoredProcedure())
            {
                ItemMasterLogic.RetrieveUidsToProcessUsingProcedures(InitialUids, out UidsToProcess);
            }
            else
            {
                ItemMasterLogic.RetrieveUidsToProcessNoProcedures(InitialUids, out UidsToProcess);
            }
        }

        /// <summary>
        /// Returns the document's "ID" value for the given uid, read through the shared
        /// connection's GetDocumentValue.
        /// </summary>
        public static string GetDocId(long uid)
        {
            return SharedCode.DBConnection.GetDocumentValue(uid, "ID");
        }
    }
}
