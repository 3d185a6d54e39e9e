/*
 * Holds one named set of item-master export rules and moves it to and from XML. Every flag starts
 * permissive except the specific-revision switches, and the tree level starts at -1.
 * LoadFromXmlElement overwrites only the settings whose elements it finds. ConvertToXElement
 * writes every setting back under a root named after the type, in the same groups the loader
 * reads. The All* methods then test whether each group of document-state, make/buy/BOM or revision
 * flags is fully open, with the revision checks also reading the shared revision-scheme setting.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Collections.Generic;
using System.Xml.Linq;
using static SharedCode;


namespace MW_ERP_Integration
{
    /// <summary>
    /// Each instance is tied to one ItemMasterConditionsType fixed at construction; all other
    /// fields are plain mutable settings with no cross-field checks, except the range filter on
    /// TreeLevel.
    /// </summary>
    internal class ItemMasterConditions
    {
        /// <summary>
        /// The member name, not its number, becomes the XML root element in ConvertToXElement, so
        /// renaming a member changes the element name that gets written.
        /// </summary>
        internal enum ItemMasterConditionsType
        {
            MainTool = 0,
            ManualFlag_Synched = 1,
            ManualFlag_OutOfDate = 2,
            ManualFlag_NotSynched = 3,
        }

        // ---------- states
        private bool _allowNewDocs = true;
        private bool _allowBeingModifiedDocs = true;
        private bool _allowCheckedInDocs = true;
        private bool _allowReleasedDocs = true;
        private bool _allowObsoleteDocs = true;
        /// <summary>
        /// Set only by the constructor, so an instance keeps the same type and XML root name for
        /// its whole life.
        /// </summary>
        private ItemMasterConditionsType _myType;
        internal ItemMasterConditionsType MyType { get { return _myType; } }
        /// <summary>
        /// Gives the enum member's text, for example "ManualFlag_Synched"; ConvertToXElement uses
        /// this as the root element name.
        /// </summary>
        internal string MyName { get { return MyType.ToString(); } }

        /// <summary>
        /// The five document-state flags below are all tested together by AllStatesAllowed; turning
        /// any one off makes that check return false.
        /// </summary>
        internal bool AllowNewDocs { get { return _allowNewDocs; } set { _allowNewDocs = value; } }
        internal bool AllowBeingModifiedDocs { get { return _allowBeingModifiedDocs; } set { _allowBeingModifiedDocs = value; } }
        internal bool AllowCheckedInDocs { get { return _allowCheckedInDocs; } set { _allowCheckedInDocs = value; } }
        internal bool AllowReleasedDocs { get { return _allowReleasedDocs; } set { _allowReleasedDocs = value; } }
        internal bool AllowObsoleteDocs { get { return _allowObsoleteDocs; } set { _allowObsoleteDocs = value; } }

        // ---------- make/buy ok
        private bool _alloMakeDocs = true;
        private bool _allowBuyDocs = true;
        private bool _allowBomDocs = true;
        private bool _allowNoBomDocs = true;
        private bool _allowBomGroupDocs = true;
        private bool _allowBomNoExpandDocs = true;

        /// <summary>
        /// Backed by _alloMakeDocs; the loader and writer both use the "MakeOk" element for this
        /// value.
        /// </summary>
        internal bool AllowMakeDocs { get { return _alloMakeDocs; } set { _alloMakeDocs = value; } }
        internal bool AllowBuyDocs { get { return _allowBuyDocs; } set { _allowBuyDocs = value; } }
        internal bool AllowBomDocs { get { return _allowBomDocs; } set { _allowBomDocs = value; } }
        internal bool AllowNoBomDocs { get { return _allowNoBomDocs; } set { _allowNoBomDocs = value; } }
        internal bool AllowBomGroupDocs { get { return _allowBomGroupDocs; } set { _allowBomGroupDocs = value; } }
        internal bool AllowBomNoExpandDocs { get { return _allowBomNoExpandDocs; } set { _allowBomNoExpandDocs = value; } }

        // ---------- revisions
        private bool _allowPreReleaseRevs = true;
        private bool _allowMajorReleaseRevs = true;
        private bool _allowMinorReleaseRevs = true;
        /// <summary>
        /// Off by default; while it is on, AllRevsAllowed always returns false whatever the
        /// pre-release, major and minor flags say.
        /// </summary>
        private bool _allowSpecificRevs = false;
        /// <summary>
        /// Free text stored and written exactly as given; nothing in this class parses or checks
        /// it.
        /// </summary>
        private string _specificRevsAllowed = "";

        internal bool AllowPreReleaseRevs { get { return _allowPreReleaseRevs; } set { _allowPreReleaseRevs = value; } }
        internal bool AllowMajorReleaseRevs { get { return _allowMajorReleaseRevs; } set { _allowMajorReleaseRevs = value; } }
        internal bool AllowMinorReleaseRevs { get { return _allowMinorReleaseRevs; } set { _allowMinorReleaseRevs = value; } }
        internal bool AllowSpecificRevs { get { return _allowSpecificRevs; } set { _allowSpecificRevs = value; } }
        internal string SpecificRevsAllowed { get { return _specificRevsAllowed; } set { _specificRevsAllowed = value; } }
        // Config Only
        private bool _allowConfigPreReleaseRevs = true;
        /// <summary>
        /// These config-revision settings mirror the item revision ones but are loaded from
        /// ConfigurationRevisionOptions and summarised by AllConfigRevsAllowed.
        /// </summary>
        private bool _allowConfigMajorReleaseRevs = true;
        private bool _allowConfigMinorReleaseRevs = true;
        private bool _allowConfigSpecificReleaseRevs = false;
        private string _specificConfigRevsAllowed = "";

        internal bool AllowConfigPreReleaseRevs { get { return _allowConfigPreReleaseRevs; } set { _allowConfigPreReleaseRevs = value; } }
        internal bool AllowConfigMajorReleaseRevs { get { return _allowConfigMajorReleaseRevs; } set { _allowConfigMajorReleaseRevs = value; } }
        internal bool AllowConfigMinorReleaseRevs { get { return _allowConfigMinorReleaseRevs; } set { _allowConfigMinorReleaseRevs = value; } }
        internal bool AllowConfigSpecificReleaseRevs { get { return _allowConfigSpecificReleaseRevs; } set { _allowConfigSpecificReleaseRevs = value; } }
        internal string SpecificConfigRevsAllowed { get { return _specificConfigRevsAllowed; } set { _specificConfigRevsAllowed = value; } }

        // ---------- re-export
        private bool _reExportSameRevOk = true;
        private bool _reExportSameConfigRevOk = true;

        /// <summary>
        /// Neither re-export flag is part of any All* check; they are only loaded and saved here.
        /// </summary>
        internal bool ReExportSameRevOk { get { return _reExportSameRevOk; } set { _reExportSameRevOk = value; } }
        internal bool ReExportSameConfigRevOk { get { return _reExportSameConfigRevOk; } set { _reExportSameConfigRevOk = value; } }

        // ---------- tree max level
        private int _treeLevel = -1;
        /// <summary>
        /// Empty means no filter; the loader only replaces it with non-blank text, so a blank
        /// SqlFilter element keeps whatever value was already set.
        /// </summary>
        private string _sqlFilter = "";
        private bool _keepWalkingAfterFailedParent = false;
        /// <summary>
        /// -1 is the default and 0 is accepted as its own value; the code gives neither a further
        /// meaning here.
        /// </summary>
        internal int TreeLevel
        {
            get { return _treeLevel; }
            set
            {
                // Accepts -1, 0 or any positive number and silently ignores anything else, so
                // setting -5 leaves the previous level in place. The XML loader does its own range
                // check and does not use this setter.
                if (value == -1 | value == 0 | value > 0) _treeLevel = value;
            }
        }

        internal string SqlFilter
        {
            get { return _sqlFilter; }
            set
            {
                _sqlFilter = value;
            }
        }

        internal bool KeepWalkingAfterFailedParent { get { return _keepWalkingAfterFailedParent; } set { _keepWalkingAfterFailedParent = value; } }

        /// <summary>
        /// Loaded and saved with the state options but not tested by AllStatesAllowed.
        /// </summary>
        private bool _requireWorkflow = false;
        internal bool RequireWorkflow
        {
            get { return _requireWorkflow; }
            set
            {
                _requireWorkflow = value;
            }
        }

        /// <summary>
        /// An empty string counts as unset; AllStatesAllowed returns true only when this is exactly
        /// "", so any text here, even a single space, makes it false.
        /// </summary>
        private string _allowNewOnlyWhen = "";
        internal string AllowNewOnlyWhen
        {
            get { return _allowNewOnlyWhen; }
            set { _allowNewOnlyWhen = value; }
        }

        private bool _includeBrotherConfigs = false;
        internal bool IncludeBrotherConfigs
        {
            get { return _includeBrotherConfigs; }
            set { _includeBrotherConfigs = value; }
        }

        /// <summary>
        /// The loader appends to this list instead of replacing it, so loading twice into the same
        /// object adds the entries twice. The setter swaps in the caller's list object itself.
        /// </summary>
        private List<string> _excludedGenerics = new List<string>();
        internal List<string> ExcludedGenerics { get { return _excludedGenerics; } set { _excludedGenerics = value; } }

        // new object will have Settings
        public ItemMasterConditions(ItemMasterConditionsType cType)
        {
            // Only the type is taken here; every option keeps its field default until
            // LoadFromXmlElement or a setter changes it.
            _myType = cType;
        }

        // load the settings from an existing XML data element
        internal void LoadFromXmlElement(XElement doc)
        {
            // Tracing wraps the whole method and also runs when doc is null, in which case every
            // setting keeps its current value.
            Log.TraceStart(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), MyType.ToString());
            if (doc != null)
            {
                // Only direct children of doc are read, and each is matched by its exact element
                // name; unknown names fall through the switch and are ignored.
                foreach (var xelem in doc.Elements())
                {
                    string elemN = xelem.Name.ToString();
                    switch (elemN)
                    {
                        case "RevisionOptions":
                            foreach(var riv in xelem.Elements())
                            {
                                string rivN = riv.Name.ToString();
                                switch (rivN)
                                {
                                    case "PreReleaseOk":
                                        // Boolean elements are read through
                                        // General_Library.StringMeansTrue, so any text it does not
                                        // treat as true sets the flag to false instead of keeping
                                        // the default.
                                        _allowPreReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "MajorReleaseOk":
                                        _allowMajorReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "MinorReleaseOk":
                                        _allowMinorReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "UseSpecificRevs":
                                        _allowSpecificRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "SpecificRevs":
                                        // Assigned without the blank check used for NewOnlyWhen
                                        // and SqlFilter, so an empty SpecificRevs element clears
                                        // any earlier value.
                                        _specificRevsAllowed = riv.Value;
                                        break;
                                }
                            }
                            break;

                        case "ReExportOptions":
                            foreach(var rto in xelem.Elements())
                            {
                                string rtoN = rto.Name.ToString();
                                switch (rtoN)
                                {
                                    case "ReExportRevsOk":
                                        _reExportSameRevOk = General_Library.StringMeansTrue(rto.Value);
                                        break;
                                    case "ReExportConfigRevsOk":
                                        _reExportSameConfigRevOk = General_Library.StringMeansTrue(rto.Value);
                                        break;
                                }
                            }
                            break;

                        case "StateOptions":
                            foreach (var sos in xelem.Elements())
                            {
                                string sosN = sos.Name.ToString();
                                switch (sosN)
                                {
                                    case "NewOk":
                                        _allowNewDocs = General_Library.StringMeansTrue(sos.Value);
                                        break;
                                    case "NewOnlyWhen":
                                        // A blank or whitespace-only element is skipped, so it
                                        // cannot clear a condition that is already set.
                                        if (!string.IsNullOrEmpty(sos.Value) && !string.IsNullOrWhiteSpace(sos.Value)) _allowNewOnlyWhen = sos.Value;
                                        break;
                                    case "BeingModifiedOk":
                                        _allowBeingModifiedDocs = General_Library.StringMeansTrue(sos.Value);
                                        break;
                                    case "CheckedInOk":
                                        _allowCheckedInDocs = General_Library.StringMeansTrue(sos.Value);
                                        break;
                                    case "ReleasedOk":
                                        _allowReleasedDocs = General_Library.StringMeansTrue(sos.Value);
                                        break;
                                    case "ObsoleteOk":
                                        _allowObsoleteDocs = General_Library.StringMeansTrue(sos.Value);
                                        break;
                                    case "RequireWorkflow":
                                        _requireWorkflow = General_Library.StringMeansTrue(sos.Value);
                                        break;

                                }
                            }
                            break;

                        case "BomOptions":
                            foreach (var bos in xelem.Elements())
                            {
                                string bosN = bos.Name.ToString();
                                switch (bosN)
                                {
                                    case "MakeOk":
                                        _alloMakeDocs = General_Library.StringMeansTrue(bos.Value);
                                        break;
                                    case "BuyOk":
                                        _allowBuyDocs = General_Library.StringMeansTrue(bos.Value);
                                        break;
                                    case "BomOk":
                                        _allowBomDocs = General_Library.StringMeansTrue(bos.Value);
                                        break;
                                    case "NoBomOk":
                                        _allowNoBomDocs = General_Library.StringMeansTrue(bos.Value);
                                        break;
                                    case "BomGroupOk":
                                        _allowBomGroupDocs = General_Library.StringMeansTrue(bos.Value);
                                        break;
                                    case "BomNoExpandOk":
                                        _allowBomNoExpandDocs = General_Library.StringMeansTrue(bos.Value);
                                        break;
                                }
                            }
                            break;

                        case "GenericOptions":
                            foreach (var gos in xelem.Elements())
                            {
                                string gosN = gos.Name.ToString();
                                switch (gosN)
                                {
                                    case "ExcludedGenerics":
                                        // Every child of ExcludedGenerics is taken whatever its
                                        // name; the writer uses "ExcludedGeneric" for each one.
                                        foreach (var gol in gos.Elements())
                                        {
                                            string eg = gol.Value;
                                            // Checking IsNullOrWhiteSpace alone would be enough,
                                            // since it also covers null and empty; blank entries
                                            // are dropped instead of added.
                                            if (!string.IsNullOrEmpty(eg) && !string.IsNullOrWhiteSpace(eg))
                                            {
                                                _excludedGenerics.Add(eg);
                                            }
                                        }
                                        break;
                                }
                            }
                            break;

                        case "ConfigurationRevisionOptions":
                            foreach (var riv in xelem.Elements())
                            {
                                string rivN = riv.Name.ToString();
                                switch (rivN)
                                {
                                    case "ConfigPreReleaseOk":
                                        _allowConfigPreReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "ConfigMajorReleaseOk":
                                        _allowConfigMajorReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "ConfigMinorReleaseOk":
                                        _allowConfigMinorReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "ConfigUseSpecificRevs":
                                        _allowConfigSpecificReleaseRevs = General_Library.StringMeansTrue(riv.Value);
                                        break;
                                    case "ConfigSpecificRevs":
                                        _specificConfigRevsAllowed = riv.Value;
                                        break;
                                }
                            }
                            break;

                        case "SqlFilter":
                            // SqlFilter is a direct child of the root, unlike most options, which
                            // sit inside a group element.
                            if (!string.IsNullOrEmpty(xelem.Value) && !string.IsNullOrWhiteSpace(xelem.Value)) _sqlFilter = xelem.Value;
                            break;
                        case "TreeOptions":
                            foreach (var tree in xelem.Elements())
                            {
                                switch (tree.Name.ToString())
                                {
                                    case "TreeLevel":
                                        if (!string.IsNullOrEmpty(tree.Value) && !string.IsNullOrWhiteSpace(tree.Value))
                                        {
                                            string val = tree.Value;
                                            // -2 is the first value that fails the range test
                                            // below; TryParse sets newLevel to 0 on failure, so
                                            // readOk is what stops text that does not parse.
                                            int newLevel = -2;
                                            bool readOk = Int32.TryParse(val, out newLevel);
                                            // Accepts any whole number from -1 up. For example,
                                            // "3" gives 3 and "-1" gives -1, while "-2" or "abc"
                                            // logs an error and leaves the level unchanged. Values
                                            // are written straight to the field, bypassing the
                                            // TreeLevel setter.
                                            if (readOk && newLevel > -2)
                                            {
                                                _treeLevel = newLevel;
                                            }
                                            else
                                            {
                                                Log.WriteError("Item Master Settings: TreeValue is not acceptable value: " + val, this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString());
                                            }
                                        }
                                        break;
                                    case "KeepWalkingTree":
                                        _keepWalkingAfterFailedParent = General_Library.StringMeansTrue(tree.Value);
                                        break;
                                }
                            }
                            break;

                        case "IncludeBrotherConfigs":
                            // IncludeBrotherConfigs is read as a direct child of the root,
                            // matching where ConvertToXElement places it.
                            _includeBrotherConfigs = General_Library.StringMeansTrue(xelem.Value);
                            break;


                    }
                }
            }
           Log.TraceEnd(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), MyType.ToString());
        }

        internal XElement ConvertToXElement()
        {
            Log.TraceStart(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), MyType.ToString());
            // Stays null if building the tree throws, so callers get null instead of an exception
            // on failure.
            XElement retVal = null;

            // All child elements are built first and given values, then grouped at the end; the
            // group and element names must match the case labels in LoadFromXmlElement or saved
            // settings will not load back.
            try
            {
                // State Options
                XElement newOk = new XElement("NewOk");
                XElement newOnlyWhen = new XElement("NewOnlyWhen");
                XElement beingModOk = new XElement("BeingModifiedOk");
                XElement checkedInOk = new XElement("CheckedInOk");
                XElement relOk = new XElement("ReleasedOk");
                XElement obsOk = new XElement("ObsoleteOk");
                XElement reqWF = new XElement("RequireWorkflow");

                // BOM Options
                XElement makeOk = new XElement("MakeOk");
                XElement buyOk = new XElement("BuyOk");
                XElement bomOk = new XElement("BomOk");
                XElement noBomOk = new XElement("NoBomOk");
                XElement bomGroupOk = new XElement("BomGroupOk");
                XElement bomNoExpandOk = new XElement("BomNoExpandOk");

                // Generic Options
                XElement excludedGen = new XElement("ExcludedGenerics");

                // Revision Options
                XElement preRelOk = new XElement("PreReleaseOk");
                XElement majRelOk = new XElement("MajorReleaseOk");
                XElement minRelOK = new XElement("MinorReleaseOk");
                XElement useSpecRev = new XElement("UseSpecificRevs");
                XElement specRevs = new XElement("SpecificRevs");

                // Config Revision Options
                XElement cfgPreRelOk = new XElement("ConfigPreReleaseOk");
                XElement cfgMajRelOk = new XElement("ConfigMajorReleaseOk");
                XElement cfgMinRelOK = new XElement("ConfigMinorReleaseOk");
                XElement cfgUseSpecRev = new XElement("ConfigUseSpecificRevs");
                XElement cfgSpecRevs = new XElement("ConfigSpecificRevs");

                // Re-Export Options
                XElement reExpRevsOk = new XElement("ReExportRevsOk");
                XElement reExpCfgRevsOk = new XElement("ReExportConfigRevsOk");

                // config inclusions/tree options
                XElement broCfgs = new XElement("IncludeBrotherConfigs");
                XElement tree = new XElement("TreeLevel");
                XElement keepWalking = new XElement("KeepWalkingTree");
                XElement sqlFilter = new XElement("SqlFilter");

                // Convert.ToInt32 turns true into 1 and false into 0, so each flag is written as
                // "1" or "0"; the loader reads these through StringMeansTrue.
                newOk.Value = Convert.ToInt32(AllowNewDocs).ToString();
                newOnlyWhen.Value = AllowNewOnlyWhen;
                beingModOk.Value = Convert.ToInt32(AllowBeingModifiedDocs).ToString();
                checkedInOk.Value = Convert.ToInt32(AllowCheckedInDocs).ToString();
                relOk.Value = Convert.ToInt32(AllowReleasedDocs).ToString();
                obsOk.Value = Convert.ToInt32(AllowObsoleteDocs).ToString();
                reqWF.Value = Convert.ToInt32(RequireWorkflow).ToString();
                makeOk.Value = Convert.ToInt32(AllowMakeDocs).ToString();
                buyOk.Value = Convert.ToInt32(AllowBuyDocs).ToString();
                bomOk.Value = Convert.ToInt32(AllowBomDocs).ToString();
                noBomOk.Value = Convert.ToInt32(AllowNoBomDocs).ToString();
                bomGroupOk.Value = Convert.ToInt32(AllowBomGroupDocs).ToString();
                bomNoExpandOk.Value = Convert.ToInt32(AllowBomNoExpandDocs).ToString();
                // One ExcludedGeneric element per list entry, in list order; an empty list gives
                // an empty ExcludedGenerics element.
                foreach (var item in ExcludedGenerics)
                {
                    XElement g = new XElement("ExcludedGeneric");
                    g.Value = item;
                    excludedGen.Add(g);
                }
                preRelOk.Value = Convert.ToInt32(AllowPreReleaseRevs).ToString();
                majRelOk.Value = Convert.ToInt32(AllowMajorReleaseRevs).ToString();
                minRelOK.Value = Convert.ToInt32(AllowMinorReleaseRevs).ToString();
                useSpecRev.Value = Convert.ToInt32(AllowSpecificRevs).ToString();
                // Assigning null to XElement.Value throws ArgumentNullException, so a null string
                // property ends up in the catch below and the method returns null.
                specRevs.Value = SpecificRevsAllowed;
                cfgPreRelOk.Value = Convert.ToInt32(AllowConfigPreReleaseRevs).ToString();
                cfgMajRelOk.Value = Convert.ToInt32(AllowConfigMajorReleaseRevs).ToString();
                cfgMinRelOK.Value = Convert.ToInt32(AllowConfigMinorReleaseRevs).ToString();
                cfgUseSpecRev.Value = Convert.ToInt32(AllowConfigSpecificReleaseRevs).ToString();
                cfgSpecRevs.Value = SpecificConfigRevsAllowed;
                reExpRevsOk.Value = Convert.ToInt32(ReExportSameRevOk).ToString();
                reExpCfgRevsOk.Value = Convert.ToInt32(ReExportSameConfigRevOk).ToString();
                broCfgs.Value = Convert.ToInt32(IncludeBrotherConfigs).ToString();
                // Written as a signed integer, for example "-1", which the loader accepts because
                // it is greater than -2.
                tree.Value = TreeLevel.ToString();
                keepWalking.Value = Convert.ToInt32(KeepWalkingAfterFailedParent).ToString();
                sqlFilter.Value = SqlFilter;

                // Group order within the root does not affect loading, which matches by name; it
                // only sets the layout of the saved XML.
                XElement xmlStates = new XElement("StateOptions", newOk, newOnlyWhen, beingModOk, checkedInOk, relOk, obsOk, reqWF);
                XElement xmlBoms = new XElement("BomOptions", makeOk, buyOk, bomOk, noBomOk, bomGroupOk, bomNoExpandOk);
                XElement xmlGenerics = new XElement("GenericOptions", excludedGen);
                XElement xmlRevs = new XElement("RevisionOptions", preRelOk, majRelOk, minRelOK, useSpecRev, specRevs);
                XElement xmlCfgRevs = new XElement("ConfigurationRevisionOptions", cfgPreRelOk, cfgMajRelOk, cfgMinRelOK, cfgUseSpecRev, cfgSpecRevs);
                XElement xmlTree = new XElement("TreeOptions", tree, keepWalking);
                XElement xmlReExport = new XElement("ReExportOptions", reExpRevsOk, reExpCfgRevsOk);

                // Example: a MainTool instance gives a root element named MainTool holding the
                // seven groups, with IncludeBrotherConfigs and SqlFilter as direct children.
                retVal = new XElement(MyName, xmlStates, xmlBoms, xmlGenerics, xmlRevs, xmlCfgRevs, xmlReExport, broCfgs, xmlTree, sqlFilter);
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown; retVal is still null because the
                // assignment above it never ran.
                Log.WriteError(ex, "Unable to convert class to XML Element", this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), MyType.ToString());
            return retVal;
        }

        // =====================================================================================================
        // true if all states are allowed.
        internal bool AllStatesAllowed()
        {
            Log.TraceStart(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString());
            bool retVal = false;
            // Requires all five state flags to be true and no NewOnlyWhen condition;
            // RequireWorkflow is not considered.
            if (AllowNewDocs && AllowNewOnlyWhen == "" && AllowCheckedInDocs && AllowBeingModifiedDocs && AllowReleasedDocs && AllowObsoleteDocs)
            {
                retVal = true;
            }
            Log.TraceEnd(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }
        // true if all make/buy doc types are allowed
        internal bool AllMakeBuyAllowed()
        {
            Log.TraceStart(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString());
            bool retVal = false;
            // True only when all six make, buy and BOM flags are on; for example, switching only
            // BuyOk off makes it false.
            if (AllowMakeDocs && AllowBuyDocs && AllowNoBomDocs && AllowBomDocs && AllowBomNoExpandDocs && AllowBomGroupDocs)
            {
                retVal = true;
            }
            Log.TraceEnd(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }

        // true if all revisions are allowed
        internal bool AllRevsAllowed()
        {
            Log.TraceStart(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString());
            bool retVal = false;
            // A specific-revision list in use always makes the result false, even if the three
            // revision flags are all on.
            if (AllowSpecificRevs == false)
            {
                // When the advanced revision scheme is on, the pre-release, major and minor flags
                // must all be true. For example, with MinorReleaseOk false this returns false.
                if (SharedCode.RevScheme.AdvRevSchemeEnabled == true)
                {
                    if (AllowPreReleaseRevs && AllowMajorReleaseRevs && AllowMinorReleaseRevs)
                    {
                        retVal = true;
                    }
                }
                else
                {
                    // When the advanced scheme is off, the three revision flags are ignored, so
                    // this returns true even if all three are false.
                    retVal = true;
                }
            }
            Log.TraceEnd(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }

        internal bool AllConfigRevsAllowed()
        {
            Log.TraceStart(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString());
            bool retVal = false;
            // Same decision as AllRevsAllowed, using the config-revision flags instead of the item
            // ones, and reading the same shared AdvRevSchemeEnabled setting.
            if (AllowConfigSpecificReleaseRevs == false)
            {
                if (SharedCode.RevScheme.AdvRevSchemeEnabled == true)
                {
                    if (AllowConfigPreReleaseRevs && AllowConfigMajorReleaseRevs && AllowConfigMinorReleaseRevs)
                    {
                        retVal = true;
                    }
                }
                else
                {
                    retVal = true;
                }
            }
            Log.TraceEnd(this.GetType().FullName, MethodInfo.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }
    }
}
