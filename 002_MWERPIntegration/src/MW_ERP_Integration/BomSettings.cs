/*
 * Holds the permission flags, filters, shared paths and BOM templates for this integration, kept
 * in an XML file under the PDM PAR_DIR option. Every property getter and setter first calls LoadMe
 * if the file has not been read yet, so the first access of any member fills all fields from disk
 * before a value is returned or replaced. After that, values live only in memory until SaveMe
 * serialises them through ToXmlElement and overwrites the file. LoadMe also decides NotConfigured
 * by requiring at least one template and at least one allowed option in each main group, and the
 * All...Allowed helpers report whether a group of options imposes no restriction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MW_ERP_Integration
{
    /// <summary>
    /// The fields below carry defaults that stay in force for any option the file does not mention.
    /// Each public accessor loads before reading or writing them.
    /// </summary>
    internal class BomSettings
    {
        /// <summary>
        /// Starts false. LoadMe can only set it to true, and only a successful SaveMe sets it back
        /// to false.
        /// </summary>
        private bool _notConfigured = false;
        /// <summary>
        /// Guard for lazy loading, checked by every accessor. LoadMe clears it when it starts and
        /// sets it when it finishes, so a load that throws partway leaves it false and the next
        /// access loads again.
        /// </summary>
        private bool _iLoaded = false;
        /// <summary>
        /// Cache for the parameter file path. It stays empty until the ParFile getter first builds
        /// it.
        /// </summary>
        private string _parFile = "";
        /// <summary>
        /// LoadMe appends templates here in file order. An empty list after a load makes
        /// NotConfigured true.
        /// </summary>
        private List<BomTemplate> _okBoms = new List<BomTemplate>();
        /// <summary>
        /// The state and make/buy flags default to true, so an element missing from the file leaves
        /// that option allowed.
        /// </summary>
        private bool _allowNewDocs = true;
        private bool _allowBeingModifiedDocs = true;
        private bool _allowCheckedInDocs = true;
        private bool _allowReleasedDocs = true;
        private bool _allowObsoleteDocs = true;
        private bool _alloMakeDocs = true;
        private bool _allowBuyDocs = true;
        private bool _allowBomDocs = true;
        private bool _allowNoBomDocs = true;
        private bool _allowBomGroupDocs = true;
        private bool _allowBomNoExpandDocs = true;
        /// <summary>
        /// The three release kinds default to allowed. The specific-revision mode is off by
        /// default, with an empty list.
        /// </summary>
        private bool _allowPreReleaseRevs = true;
        private bool _allowMajorReleaseRevs = true;
        private bool _allowMinorReleaseRevs = true;
        private bool _allowSpecificRevs = false;
        private string _specificRevsAllowed = "";
        /// <summary>
        /// These are the configuration-revision counterparts of the fields above. They have their
        /// own XML group and are checked only by AllConfigRevsAllowed.
        /// </summary>
        private bool _allowConfigPreReleaseRevs = true;
        private bool _allowConfigMajorReleaseRevs = true;
        private bool _allowConfigMinorReleaseRevs = true;
        private bool _allowConfigSpecificReleaseRevs = false;
        private string _specificConfigRevsAllowed = "";
        /// <summary>
        /// Re-export flags, read from and written to the ReExportOptions group.
        /// </summary>
        private bool _reExportSameRevOk = true;
        private bool _reExportSameConfigRevOk = true;
        /// <summary>
        /// Both filters stay empty unless the file gives non-blank text for them.
        /// </summary>
        private string _sqlFilter = "";
        private string _sqlFilterAllowedComponents = "";
        /// <summary>
        /// Defaults to false, unlike the other state options.
        /// </summary>
        private bool _requireWorkflow = false;
        /// <summary>
        /// Empty text means no condition. AllStatesAllowed treats only exactly empty text as
        /// unrestricted.
        /// </summary>
        private string _allowNewOnlyWhen = "";
        /// <summary>
        /// Shared paths, copied verbatim from the SHARED_PATHS group.
        /// </summary>
        private string _localSharedPath = "";
        private string _serverSharedPath = "";
        /// <summary>
        /// Holds field names that passed the document-table existence check during load, with
        /// duplicates dropped and the list sorted afterwards.
        /// </summary>
        private List<String> _customFieldsAdded = new List<string>();

        /// <summary>
        /// Cached result of MainBom. It is null until a flagged template is found and is reset
        /// whenever OkBoms is replaced.
        /// </summary>
        private BomTemplate _mainBom;

        /// <summary>
        /// Returns the first template in OkBoms whose UpdateFlag is set and caches it. Reading
        /// OkBoms here triggers the lazy load, so the scan never sees the empty list from before
        /// the load. If no template has the flag, it returns null; the cache then stays null, so
        /// every read scans the list again.
        /// </summary>
        internal BomTemplate MainBom
        {
            get
            {
                if (_mainBom == null)
                {
                    foreach (BomTemplate item in OkBoms)
                    {
                        if (item.UpdateFlag)
                        {
                            _mainBom = item;
                            // Only the first flagged template counts, and any later template with
                            // UpdateFlag set is ignored.
                            break;
                        }
                    }
                }
                return _mainBom;
            }
        }




        /// <summary>
        /// Has the administrator configured this plug-in?
        /// </summary>
        internal bool NotConfigured
        {
            // The flag only means something after a load, so this getter forces one. A missing
            // file, unreadable XML or a failed check in LoadMe all show up here as true.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _notConfigured;
            }
        }

        /// <summary>
        /// Has the data from the disk been loaded into memory?
        /// </summary>
        internal bool ILoaded
        {
            // Reading this property forces the load, so it returns true whenever LoadMe completes.
            // It cannot test whether a load has happened without causing one.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _iLoaded;
            }
        }

        /// <summary>
        /// The full filespec of the configuration file
        /// </summary>
        private string ParFile
        {
            // Built once from the PAR_DIR option, a fixed subfolder and BomOptions.xml, then
            // cached in _parFile. Empty and whitespace-only values both count as not built yet.
            get
            {
                // Example: with PAR_DIR set to C:\Par the result is C:\Par, then the subfolder,
                // then BomOptions.xml. Path.Combine skips an empty first part, so an empty option
                // gives a path relative to the current directory, which the notes below say
                // differs between processes.
                if (string.IsNullOrEmpty(_parFile) || string.IsNullOrWhiteSpace(_parFile))
                {
                    //Log
                    SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

                    //Get the current dir
                    //Our application binaries are in the parent dir to the parameter file directory.  Job Manager sets the working (current) dir to the .exe folder
                    //On the clients, the plugin .dll is in the same directory as the FWC files.  The current directory is probably the FWC directory when this code is running.
                    //Therefore we cannot use the current directory as the parent path to the parameter files.
                    //I havent found a way to differentiate between the 2 processes in this code (Job Manager vs FWC).

                    //Use the default options directory
                    string ParDir = SharedCode.MyMwPdmApi.GetOption("PAR_DIR");
                    
                    //Load the options
                    _parFile = System.IO.Path.Combine(ParDir, "IXTADOR ERP Integration", "BomOptions.xml");

                    //Log
                    SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), _parFile);
                }

                // LoadMe and SaveMe each read this several times. After the first read the cached
                // path is returned without calling GetOption again.
                return _parFile;
            }
        }

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal List<BomTemplate> OkBoms
        {
            // Returns the stored list itself, so callers that add or remove templates change what
            // SaveMe writes. Such in-place edits do not clear the MainBom cache; only the setter
            // does.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _okBoms;
            }

            // Loads first so that a later lazy load cannot append the file's templates onto the
            // list assigned here.
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                // The caller's list becomes the stored one, and later changes to that list are
                // what SaveMe writes. The cached main template goes with the old list.
                _okBoms = value;
                _mainBom = null;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        /// <summary>
        /// Every accessor below follows the same pattern: load first, then read or write the field.
        /// Loading before a set matters because otherwise LoadMe would run on a later access and
        /// overwrite the new value with the file's. This one is stored as NewOk in the StateOptions
        /// group.
        /// </summary>
        internal bool AllowNewDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowNewDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowNewDocs = value;
            }
        }

        /// <summary>
        /// Stored as BeingModifiedOk in StateOptions. It is one of the five state flags, of which
        /// LoadMe requires at least one to be true.
        /// </summary>
        internal bool AllowBeingModifiedDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowBeingModifiedDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowBeingModifiedDocs = value;
            }
        }

        /// <summary>
        /// Stored as CheckedInOk in StateOptions and counted in both the not-configured check and
        /// AllStatesAllowed.
        /// </summary>
        internal bool AllowCheckedInDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowCheckedInDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowCheckedInDocs = value;
            }
        }

        /// <summary>
        /// Stored as ReleasedOk in StateOptions and counted in both the not-configured check and
        /// AllStatesAllowed.
        /// </summary>
        internal bool AllowReleasedDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowReleasedDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowReleasedDocs = value;
            }
        }

        /// <summary>
        /// Stored as ObsoleteOk in StateOptions and counted in both the not-configured check and
        /// AllStatesAllowed.
        /// </summary>
        internal bool AllowObsoleteDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowObsoleteDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowObsoleteDocs = value;
            }
        }

        /// <summary>
        /// Backed by _alloMakeDocs and stored as MakeOk in the BomOptions group. It is one of six
        /// make/buy flags, of which at least one must be true after a load.
        /// </summary>
        internal bool AllowMakeDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _alloMakeDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _alloMakeDocs = value;
            }
        }

        /// <summary>
        /// Stored as BuyOk in the BomOptions group and counted in AllMakeBuyAllowed.
        /// </summary>
        internal bool AllowBuyDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowBuyDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowBuyDocs = value;
            }
        }

        /// <summary>
        /// Stored as BomOk in the BomOptions group and counted in AllMakeBuyAllowed.
        /// </summary>
        internal bool AllowBomDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowBomDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowBomDocs = value;
            }
        }

        /// <summary>
        /// Stored as NoBomOk in the BomOptions group and counted in AllMakeBuyAllowed.
        /// </summary>
        internal bool AllowNoBomDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowNoBomDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowNoBomDocs = value;
            }
        }

        /// <summary>
        /// Stored as BomGroupOk in the BomOptions group and counted in AllMakeBuyAllowed.
        /// </summary>
        internal bool AllowBomGroupDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowBomGroupDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowBomGroupDocs = value;
            }
        }

        /// <summary>
        /// Stored as BomNoExpandOk in the BomOptions group and counted in AllMakeBuyAllowed.
        /// </summary>
        internal bool AllowBomNoExpandDocs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowBomNoExpandDocs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowBomNoExpandDocs = value;
            }
        }

        /// <summary>
        /// Stored as PreReleaseOk in RevisionOptions. The release flags are only consulted when the
        /// advanced revision scheme is enabled.
        /// </summary>
        internal bool AllowPreReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowPreReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowPreReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as MajorReleaseOk in RevisionOptions. It is ignored by AllRevsAllowed while the
        /// advanced revision scheme is off.
        /// </summary>
        internal bool AllowMajorReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowMajorReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowMajorReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as MinorReleaseOk in RevisionOptions. It is ignored by AllRevsAllowed while the
        /// advanced revision scheme is off.
        /// </summary>
        internal bool AllowMinorReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowMinorReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowMinorReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as UseSpecificRevs. When true, AllRevsAllowed returns false whatever the other
        /// flags hold, and a load with an empty SpecificRevsAllowed marks the settings not
        /// configured.
        /// </summary>
        internal bool AllowSpecificRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowSpecificRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowSpecificRevs = value;
            }
        }

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal string SpecificRevsAllowed
        {
            // Stored as SpecificRevs. LoadMe copies it exactly as read, including empty text. No
            // parsing of the list happens in this class.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _specificRevsAllowed;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _specificRevsAllowed = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        /// <summary>
        /// Stored as ConfigPreReleaseOk in ConfigurationRevisionOptions and consulted only when the
        /// advanced revision scheme is enabled.
        /// </summary>
        internal bool AllowConfigPreReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowConfigPreReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowConfigPreReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as ConfigMajorReleaseOk in ConfigurationRevisionOptions.
        /// </summary>
        internal bool AllowConfigMajorReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowConfigMajorReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowConfigMajorReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as ConfigMinorReleaseOk in ConfigurationRevisionOptions.
        /// </summary>
        internal bool AllowConfigMinorReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowConfigMinorReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowConfigMinorReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as ConfigUseSpecificRevs. Setting it makes AllConfigRevsAllowed false. LoadMe has
        /// no check pairing it with an empty configuration revision list, unlike the part revision
        /// mode.
        /// </summary>
        internal bool AllowConfigSpecificReleaseRevs
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowConfigSpecificReleaseRevs;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowConfigSpecificReleaseRevs = value;
            }
        }

        /// <summary>
        /// Stored as ConfigSpecificRevs and copied verbatim on load, empty text included.
        /// </summary>
        internal string SpecificConfigRevsAllowed
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _specificConfigRevsAllowed;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _specificConfigRevsAllowed = value;
            }
        }

        /// <summary>
        /// Stored as ReExportRevsOk in ReExportOptions. No load-time check involves it.
        /// </summary>
        internal bool ReExportSameRevOk
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _reExportSameRevOk;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _reExportSameRevOk = value;
            }
        }

        /// <summary>
        /// Stored as ReExportConfigRevsOk in ReExportOptions. No load-time check involves it.
        /// </summary>
        internal bool ReExportSameConfigRevOk
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _reExportSameConfigRevOk;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _reExportSameConfigRevOk = value;
            }
        }

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal string SqlFilter
        {
            // A top-level SqlFilter element holding raw text that is written back unchanged. Its
            // syntax is not checked here.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _sqlFilter;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _sqlFilter = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal string SqlFilterAllowedComponents
        {
            // A top-level SqlFilterAllowedComponents element. Blank text in the file leaves it
            // empty.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _sqlFilterAllowedComponents;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _sqlFilterAllowedComponents = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        /// <summary>
        /// Read from and written to the StateOptions group. It is not part of AllStatesAllowed or
        /// the not-configured checks.
        /// </summary>
        internal bool RequireWorkflow
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _requireWorkflow;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _requireWorkflow = value;
            }
        }

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal string AllowNewOnlyWhen
        {
            // Stored as NewOnlyWhen in StateOptions. Any non-empty value, even whitespace set
            // through here, makes AllStatesAllowed return false.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _allowNewOnlyWhen;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _allowNewOnlyWhen = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal string LocalSharedPath
        {
            // Stored as LOCAL_PATH under SHARED_PATHS and written back verbatim.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _localSharedPath;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _localSharedPath = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal string ServerSharedPath
        {
            // Stored as SERVER_PATH under SHARED_PATHS and written back verbatim.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _serverSharedPath;
            }
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _serverSharedPath = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.

        //Avoiding an exception when the settings are edited in the GUI
#pragma warning disable CS8603 // Possible null reference return.
        internal List<string> CustomFieldsAdded
        {
            // Returns the live list. Names added through it skip the document-table check and the
            // sort, which only LoadMe applies, so SaveMe writes them in whatever order they were
            // added.
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _customFieldsAdded;
            }
            // Loads first so that a later load cannot add the file's field names into the list
            // assigned here.
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                _customFieldsAdded = value;
            }
        }
#pragma warning restore CS8603 // Possible null reference return.



        /// <summary>
        /// Load the saved settings into memory
        /// </summary>
        private void LoadMe()
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // Not yet loaded
            _iLoaded = false;

            //Get the current dir
            //Our application binaries are in the parent dir to the parameter file directory.  Job Manager sets the working (current) dir to the .exe folder
            //On the clients, the plugin .dll is in the same directory as the FWC files.  The current directory is probably the FWC directory when this code is running.
            //Therefore we cannot use the current directory as the parent path to the parameter files.
            //I havent found a way to differentiate between the 2 processes in this code (Job Manager vs FWC).

            //Use the default options directory
            string ParDir = SharedCode.MyMwPdmApi.GetOption("PAR_DIR");

            // Check for the file
            if (System.IO.File.Exists(ParFile))
            {
                //Read the whole XML file
                XElement MyXml = null;
                // Only the parse is guarded. A malformed file is logged and treated like an empty
                // one, so the defaults stay and the checks below still run, where the empty
                // template list sets NotConfigured.
                try
                {
                    MyXml = XElement.Load(ParFile);
                }
                catch (Exception Ex)
                {
                    MyXml = null;
                    SharedCode.Log.WriteError(Ex, "Unable to load parameter file as XML: " + ParFile, GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }

                //Valid XML?
                if (MyXml != null)
                {
                    //Loop through all the top elements
                    IEnumerable<XElement> TopElements = MyXml.Elements();
                    // Top-level children are matched by exact, case-sensitive name, and unknown
                    // names fall through untouched. The root element's own name is never checked:
                    // ToXmlElement writes a root called BomOptions with a child group also called
                    // BomOptions, and only that child reaches the BomOptions case.
                    foreach (XElement Element in TopElements)
                    {
                        switch (Element.Name.ToString())
                        {

                            #region State Options
                            // Inside each group, an option absent from the file keeps its field
                            // default, and an option that appears more than once takes its last
                            // value.
                            case "StateOptions":
                                {
                                    //Loop through all the StateOptions
                                    IEnumerable<XElement> StateOptions = Element.Elements();
                                    foreach (XElement StateOption in StateOptions)
                                    {
                                        switch (StateOption.Name.ToString())
                                        {
                                            case "NewOk":
                                                {
                                                    // Flags are converted from element text by
                                                    // StringMeansTrue. ToXmlElement writes them as 1 or
                                                    // 0.
                                                    _allowNewDocs = SharedCode.General_Library.StringMeansTrue(StateOption.Value);
                                                    break;
                                                }

                                            case "BeingModifiedOk":
                                                {
                                                    _allowBeingModifiedDocs = SharedCode.General_Library.StringMeansTrue(StateOption.Value);
                                                    break;
                                                }

                                            case "CheckedInOk":
                                                {
                                                    _allowCheckedInDocs = SharedCode.General_Library.StringMeansTrue(StateOption.Value);
                                                    break;
                                                }

                                            case "ReleasedOk":
                                                {
                                                    _allowReleasedDocs = SharedCode.General_Library.StringMeansTrue(StateOption.Value);
                                                    break;
                                                }

                                            case "ObsoleteOk":
                                                {
                                                    _allowObsoleteDocs = SharedCode.General_Library.StringMeansTrue(StateOption.Value);
                                                    break;
                                                }

                                            // Read from the StateOptions group, which is where
                                            // ToXmlElement writes it.
                                            case "RequireWorkflow":
                                                {
                                                    _requireWorkflow = SharedCode.General_Library.StringMeansTrue(StateOption.Value);
                                                    break;
                                                }

                                            case "NewOnlyWhen":
                                                {
                                                    // Blank or whitespace text is ignored and the empty
                                                    // default stays. An element that ToXmlElement wrote
                                                    // empty therefore loads back as no condition.
                                                    if (!string.IsNullOrEmpty(StateOption.Value) && !string.IsNullOrWhiteSpace(StateOption.Value))
                                                    {
                                                        _allowNewOnlyWhen = StateOption.Value;
                                                    }

                                                    break;
                                                }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region Bom Options
                            // This is the group named BomOptions inside the root, holding the six
                            // make/buy flags.
                            case "BomOptions":
                                {
                                    //Loop through all the BomOptions
                                    IEnumerable<XElement> BomOptions = Element.Elements();
                                    foreach (XElement BomOption in BomOptions)
                                    {
                                        switch (BomOption.Name.ToString())
                                        {
                                            case "MakeOk":
                                                {
                                                    // Assigns _alloMakeDocs, the field behind
                                                    // AllowMakeDocs.
                                                    _alloMakeDocs = SharedCode.General_Library.StringMeansTrue(BomOption.Value);
                                                    break;
                                                }

                                            case "BuyOk":
                                                {
                                                    _allowBuyDocs = SharedCode.General_Library.StringMeansTrue(BomOption.Value);
                                                    break;
                                                }

                                            case "BomOk":
                                                {
                                                    _allowBomDocs = SharedCode.General_Library.StringMeansTrue(BomOption.Value);
                                                    break;
                                                }

                                            case "NoBomOk":
                                                {
                                                    _allowNoBomDocs = SharedCode.General_Library.StringMeansTrue(BomOption.Value);
                                                    break;
                                                }

                                            case "BomGroupOk":
                                                {
                                                    _allowBomGroupDocs = SharedCode.General_Library.StringMeansTrue(BomOption.Value);
                                                    break;
                                                }

                                            case "BomNoExpandOk":
                                                {
                                                    _allowBomNoExpandDocs = SharedCode.General_Library.StringMeansTrue(BomOption.Value);
                                                    break;
                                                }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region Revisions Options
                            // Revision flags for parts. Unknown child names are skipped.
                            case "RevisionOptions":
                                {
                                    //Loop through all the RevisionOptions
                                    foreach (XElement RevOption in Element.Elements())
                                    {
                                        switch (RevOption.Name.ToString())
                                        {
                                            case "PreReleaseOk":
                                                {
                                                    _allowPreReleaseRevs = SharedCode.General_Library.StringMeansTrue(RevOption.Value);
                                                    break;
                                                }

                                            case "MajorReleaseOk":
                                                {
                                                    _allowMajorReleaseRevs = SharedCode.General_Library.StringMeansTrue(RevOption.Value);
                                                    break;
                                                }

                                            case "MinorReleaseOk":
                                                {
                                                    _allowMinorReleaseRevs = SharedCode.General_Library.StringMeansTrue(RevOption.Value);
                                                    break;
                                                }

                                            case "UseSpecificRevs":
                                                {
                                                    _allowSpecificRevs = SharedCode.General_Library.StringMeansTrue(RevOption.Value);
                                                    break;
                                                }

                                            case "SpecificRevs":
                                                {
                                                    // Copied as-is, including empty or whitespace text.
                                                    // The exactly-empty case is what the not-configured
                                                    // check below looks for.
                                                    _specificRevsAllowed = RevOption.Value;
                                                    break;
                                                }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region Configuration Revision Options
                            // Configuration revision flags, parsed the same way as RevisionOptions
                            // but into separate fields.
                            case "ConfigurationRevisionOptions":
                                {
                                    //Loop through all the RevisionOptions
                                    foreach (XElement ConfigRevOption in Element.Elements())
                                    {
                                        switch (ConfigRevOption.Name.ToString())
                                        {
                                            case "ConfigPreReleaseOk":
                                                {
                                                    _allowConfigPreReleaseRevs = SharedCode.General_Library.StringMeansTrue(ConfigRevOption.Value);
                                                    break;
                                                }

                                            case "ConfigMajorReleaseOk":
                                                {
                                                    _allowConfigMajorReleaseRevs = SharedCode.General_Library.StringMeansTrue(ConfigRevOption.Value);
                                                    break;
                                                }

                                            case "ConfigMinorReleaseOk":
                                                {
                                                    _allowConfigMinorReleaseRevs = SharedCode.General_Library.StringMeansTrue(ConfigRevOption.Value);
                                                    break;
                                                }

                                            case "ConfigUseSpecificRevs":
                                                {
                                                    _allowConfigSpecificReleaseRevs = SharedCode.General_Library.StringMeansTrue(ConfigRevOption.Value);
                                                    break;
                                                }

                                            case "ConfigSpecificRevs":
                                                {
                                                    // Copied verbatim, like SpecificRevs.
                                                    _specificConfigRevsAllowed = ConfigRevOption.Value;
                                                    break;
                                                }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region Re-Export Options
                            // Only the two re-export flags are recognised in this group.
                            case "ReExportOptions":
                                {
                                    //Loop through all the RevisionOptions
                                    foreach (XElement reExportOption in Element.Elements())
                                    {
                                        switch (reExportOption.Name.ToString())
                                        {
                                            case "ReExportRevsOk":
                                                {
                                                    _reExportSameRevOk = SharedCode.General_Library.StringMeansTrue(reExportOption.Value);
                                                    break;
                                                }

                                            case "ReExportConfigRevsOk":
                                                {
                                                    _reExportSameConfigRevOk = SharedCode.General_Library.StringMeansTrue(reExportOption.Value);
                                                    break;
                                                }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            #region OkBoms
                            // Every child becomes a BomTemplate built from that element, whatever
                            // the child's name. The list is appended to, not replaced, so a second
                            // OkBoms element adds more templates.
                            case "OkBoms":
                                {
                                    //Loop through all the BomOptions
                                    foreach (XElement bom in Element.Elements())
                                    {
                                        BomTemplate temp = new BomTemplate(bom);
                                        // File order is kept, which decides which template MainBom
                                        // picks when several have UpdateFlag set.
                                        _okBoms.Add(temp);
                                    }

                                    break;
                                }
                            #endregion

                            #region SQL Filter
                            // A top-level element, not inside a group. Blank text leaves the
                            // default empty filter.
                            case "SqlFilter":
                                {
                                    if (!string.IsNullOrEmpty(Element.Value) && !string.IsNullOrWhiteSpace(Element.Value))
                                    {
                                        _sqlFilter = Element.Value;
                                    }

                                    break;
                                }
                            #endregion

                            #region SQL Filter Allowed Additional Files
                            case "SqlFilterAllowedComponents":
                                {
                                    if (!string.IsNullOrEmpty(Element.Value) && !string.IsNullOrWhiteSpace(Element.Value))
                                    {
                                        _sqlFilterAllowedComponents = Element.Value;
                                    }

                                    break;
                                }
                            #endregion

                            #region Shared Paths
                            // Both paths are copied verbatim, empty values included.
                            case "SHARED_PATHS":
                                {
                                    //Loop through the options
                                    foreach (XElement Option in Element.Elements())
                                    {
                                        switch (Option.Name.ToString())
                                        {
                                            case "LOCAL_PATH":
                                                {
                                                    _localSharedPath = Option.Value;
                                                    break;
                                                }

                                            case "SERVER_PATH":
                                                {
                                                    _serverSharedPath = Option.Value;
                                                    break;
                                                }
                                        }
                                    }

                                    break;
                                }
                            #endregion

                            // Each child's text is taken as a field name, whatever the child
                            // element is called. The load calls
                            // SharedCode.DBConnection.FieldExists once per listed field, and any
                            // name it rejects is dropped silently.
                            case "CUSTOM_TOP_LEVEL_FIELDS":
                                {
                                    //Loop through the top level boms
                                    foreach (XElement Option in Element.Elements())
                                    {
                                        string FieldName = Option.Value;

                                        //Make sure the field exists
                                        if (SharedCode.DBConnection.FieldExists(SharedCode.Localizer.DocTable, FieldName))
                                        {
                                            //Add the field
                                            if (!_customFieldsAdded.Contains(FieldName))
                                            {
                                                // Repeated names are kept once. The list is sorted
                                                // after the whole file is read.
                                                _customFieldsAdded.Add(FieldName);
                                            }
                                        }
                                    }
                                    break;
                                }

                        }
                    }
                }

                // Check for not-configured right away
                if (_okBoms.Count == 0)
                {
                    // The checks run in order and stop at the first match, and each can only set
                    // the flag to true. Example: a file with one template, all five state flags at
                    // 0 and everything else at default fails the second test and marks the
                    // settings not configured.
                    _notConfigured = true;
                }
                else if (_allowNewDocs == false && _allowCheckedInDocs == false &&
                _allowBeingModifiedDocs == false && _allowReleasedDocs == false && _allowObsoleteDocs == false)
                {
                    // Reached only when a template exists but every document state is disallowed.
                    _notConfigured = true;
                }
                else if (_alloMakeDocs == false && _allowBuyDocs == false && _allowBomDocs == false && _allowBomNoExpandDocs == false &&
                _allowBomGroupDocs == false && _allowNoBomDocs == false)
                {
                    // Reached when all six make/buy flags are false, leaving no document kind
                    // allowed.
                    _notConfigured = true;
                }
                else if (_allowSpecificRevs == true && _specificRevsAllowed == "")
                {
                    // The comparison is with exactly empty text, so whitespace-only specific
                    // revisions pass this test.
                    _notConfigured = true;
                }
                else if (_allowSpecificRevs == false && SharedCode.RevScheme.AdvRevSchemeEnabled == true && _allowPreReleaseRevs == false && _allowMajorReleaseRevs == false &&
                _allowMinorReleaseRevs == false)
                {
                    // With specific revisions off and the advanced revision scheme on, at least
                    // one release flag must be true. With the scheme off, the release flags are
                    // not required. Configuration revision flags are not checked here.
                    _notConfigured = true;
                }
            }
            else
            {
                // A missing file sets NotConfigured and logs an error. The defaults remain and the
                // load still counts as done, so it is not retried on the next access.
                _notConfigured = true;
                SharedCode.Log.WriteError("Bom Settings file does not exist " + ParFile, GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            //Sort the custom additions
            if (_customFieldsAdded.Count > 0)
            {
                // Sorted with the default string comparison, so SaveMe writes the names in that
                // order.
                _customFieldsAdded.Sort();
            }
            //Loaded
            _iLoaded = true;

            //Close the log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Save the settings. Return False if we cannot open or write the file
        /// </summary>
        internal bool SaveMe(ref string errMsg)
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // Returns false with errMsg set when the options cannot be turned into XML or the file
            // cannot be opened for writing. errMsg is cleared first, so a success leaves it empty.
            bool functionReturnValue = false;
            errMsg = "";
            XElement MyXml;

            // First, convert the member variables to XML Element
            MyXml = ToXmlElement();
            // ToXmlElement reads through the properties, so SaveMe on a fresh instance loads the
            // file first and writes its values back alongside any changes.
            if (MyXml is not null)
            {
                //String version
                string MyXmlHeader = @"<?xml version=""1.0"" encoding=""UTF-8""?>";

                //Write it to the par file
                System.IO.StreamWriter XmlStream = null;
                try
                {
                    // Append is false, so the whole file is replaced. StreamWriter's default
                    // encoding is UTF-8, which matches the declaration written in front because
                    // XElement.ToString leaves the declaration out.
                    XmlStream = new System.IO.StreamWriter(ParFile, false);
                }
                catch (Exception Ex)
                {
                    SharedCode.Log.WriteError(Ex, "Unable to open file as writable: " + ParFile, GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                    XmlStream = null;
                    // The message shown to the user is translated. The exception itself goes only
                    // to the log.
                    errMsg = ApplicationShared.MyLocalizer.TranslateThis("Unable to write to file:") + " " + ParFile;
                }

                if (XmlStream is not null)
                {
                    // Writes the declaration line, a newline and the indented element text in a
                    // single call, then closes the file.
                    XmlStream.Write(MyXmlHeader + Environment.NewLine + MyXml.ToString());
                    XmlStream.Close();

                    //Saved
                    functionReturnValue = true;
                }
            }
            else
            {
                // This branch is reached when ToXmlElement has caught an exception and returned
                // null.
                SharedCode.Log.WriteError("Unable to convert the options to XML", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                errMsg = ApplicationShared.MyLocalizer.TranslateThis("Unable to convert the options to XML.") + "  " + ApplicationShared.MyLocalizer.TranslateThis("Please see the log for more details.");
            }

            // Not-Configured
            if (functionReturnValue)
            {
                // A successful write clears NotConfigured even when the saved values would fail
                // LoadMe's checks, such as an empty template list, because those checks run only
                // during a load.
                _notConfigured = false;
            }

            //Close the log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());

            // The result is also traced as text in the log entry above.
            return functionReturnValue;
        }

        /// <summary>
        /// Convert the member variables to XML Element
        /// </summary>
        private XElement ToXmlElement()
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            //Return var
            XElement ReturnVar = null;
            // Any exception while building is logged and null is returned, which SaveMe reports as
            // a conversion failure. For example, a string property set to null makes the
            // XElement.Value setter throw here.
            try
            {
                // Create all the new elements
                XElement eNewOk = new("NewOk");
                XElement eNewOnlyWhen = new("NewOnlyWhen");

                XElement eBeingModifiedOk = new("BeingModifiedOk");
                XElement eCheckedInOk = new("CheckedInOk");
                XElement eReleasedOk = new("ReleasedOk");
                XElement eObsoleteOk = new("ObsoleteOk");
                XElement eRequireWorkflow = new("RequireWorkflow");

                XElement eMakeOk = new("MakeOk");
                XElement eBuyOk = new("BuyOk");
                XElement eBomOk = new("BomOk");
                XElement eNoBomOk = new("NoBomOk");
                XElement eBomGroupOk = new("BomGroupOk");
                XElement eBomNoExpandOk = new("BomNoExpandOk");

                XElement ePreReleaseOk = new("PreReleaseOk");
                XElement eMajorReleaseok = new("MajorReleaseOk");
                XElement eMinorReleaseOk = new("MinorReleaseOk");
                XElement eUseSpecificRevsOk = new("UseSpecificRevs");
                XElement eSpecificRevsOk = new("SpecificRevs");

                XElement eConfigPreReleaseOk = new("ConfigPreReleaseOk");
                XElement eConfigMajorReleaseok = new("ConfigMajorReleaseOk");
                XElement eConfigMinorReleaseOk = new("ConfigMinorReleaseOk");
                XElement eConfigUseSpecificRevsOk = new("ConfigUseSpecificRevs");
                XElement eConfigSpecificRevsOk = new("ConfigSpecificRevs");

                XElement eReExportRevsOk = new("ReExportRevsOk");
                XElement eReExportConfigRevsOk = new("ReExportConfigRevsOk");

                XElement eSqlFilter = new("SqlFilter");
                XElement eSqlFilterAllowedComponents = new("SqlFilterAllowedComponents");

                XElement eOkBoms = new("OkBoms");

                XElement eLocalPath = new("LOCAL_PATH");
                XElement eServerPath = new("SERVER_PATH");

                XElement eAddedFields = new("CUSTOM_TOP_LEVEL_FIELDS");

                // Add the values
                eNewOk.Value = Convert.ToInt32(AllowNewDocs).ToString();
                // Booleans go through Convert.ToInt32, so true is written as 1 and false as 0.
                // Strings are written as element text, and XElement escapes characters such as <
                // and &.
                eNewOnlyWhen.Value = AllowNewOnlyWhen;

                eBeingModifiedOk.Value = Convert.ToInt32(AllowBeingModifiedDocs).ToString();
                eCheckedInOk.Value = Convert.ToInt32(AllowCheckedInDocs).ToString();
                eReleasedOk.Value = Convert.ToInt32(AllowReleasedDocs).ToString();
                eObsoleteOk.Value = Convert.ToInt32(AllowObsoleteDocs).ToString();
                eRequireWorkflow.Value = Convert.ToInt32(RequireWorkflow).ToString();

                eMakeOk.Value = Convert.ToInt32(AllowMakeDocs).ToString();
                eBuyOk.Value = Convert.ToInt32(AllowBuyDocs).ToString();
                eBomOk.Value = Convert.ToInt32(AllowBomDocs).ToString();
                eNoBomOk.Value = Convert.ToInt32(AllowNoBomDocs).ToString();
                eBomGroupOk.Value = Convert.ToInt32(AllowBomGroupDocs).ToString();
                eBomNoExpandOk.Value = Convert.ToInt32(AllowBomNoExpandDocs).ToString();

                ePreReleaseOk.Value = Convert.ToInt32(AllowPreReleaseRevs).ToString();
                eMajorReleaseok.Value = Convert.ToInt32(AllowMajorReleaseRevs).ToString();
                eMinorReleaseOk.Value = Convert.ToInt32(AllowMinorReleaseRevs).ToString();
                eUseSpecificRevsOk.Value = Convert.ToInt32(AllowSpecificRevs).ToString();
                eSpecificRevsOk.Value = SpecificRevsAllowed;

                eConfigPreReleaseOk.Value = Convert.ToInt32(AllowConfigPreReleaseRevs).ToString();
                eConfigMajorReleaseok.Value = Convert.ToInt32(AllowConfigMajorReleaseRevs).ToString();
                eConfigMinorReleaseOk.Value = Convert.ToInt32(AllowConfigMinorReleaseRevs).ToString();
                eConfigUseSpecificRevsOk.Value = Convert.ToInt32(AllowConfigSpecificReleaseRevs).ToString();
                eConfigSpecificRevsOk.Value = SpecificConfigRevsAllowed;

                eReExportRevsOk.Value = Convert.ToInt32(ReExportSameRevOk).ToString();
                eReExportConfigRevsOk.Value = Convert.ToInt32(ReExportSameConfigRevOk).ToString();

                eSqlFilter.Value = SqlFilter;
                eSqlFilterAllowedComponents.Value = SqlFilterAllowedComponents;

                //Convert and add each valid bom
                foreach (BomTemplate temp in OkBoms)
                {
                    // Each template serialises itself, and the list order is kept, so the same
                    // template is first after a reload.
                    XElement tempXml = temp.ToXmlElement();
                    eOkBoms.Add(tempXml);
                }

                //Local Paths
                eLocalPath.Value = LocalSharedPath;

                //serverpaths
                eServerPath.Value = ServerSharedPath;

                //Custom fields
                foreach (String MyField in CustomFieldsAdded)
                {
                    // Each name becomes a Field child. LoadMe reads these children by their text
                    // and ignores their element names.
                    XElement eField = new("Field");
                    eField.Value = MyField;

                    eAddedFields.Add(eField);
                }

                // Group them
                XElement eStateOptions = new("StateOptions", eNewOk, eNewOnlyWhen, eBeingModifiedOk, eCheckedInOk, eReleasedOk, eObsoleteOk, eRequireWorkflow);
                // Group and option names must match the case labels in LoadMe exactly, or the
                // values are silently ignored on the next load and revert to defaults.
                XElement eBomOptions = new("BomOptions", eMakeOk, eBuyOk, eBomOk, eNoBomOk, eBomGroupOk, eBomNoExpandOk);
                XElement eRevisionOptions = new("RevisionOptions", ePreReleaseOk, eMajorReleaseok, eMinorReleaseOk, eUseSpecificRevsOk, eSpecificRevsOk);
                XElement eConfigurationOptions = new("ConfigurationRevisionOptions", eConfigPreReleaseOk, eConfigMajorReleaseok, eConfigMinorReleaseOk, eConfigUseSpecificRevsOk, eConfigSpecificRevsOk);
                XElement eReExportOptions = new("ReExportOptions", eReExportRevsOk, eReExportConfigRevsOk);
                XElement eSharedPaths = new("SHARED_PATHS", eLocalPath, eServerPath);

                // Give the entire set of options
                ReturnVar = new XElement("BomOptions", eStateOptions, eBomOptions, eRevisionOptions, eConfigurationOptions, eReExportOptions, eSqlFilter, eSqlFilterAllowedComponents, eOkBoms, eSharedPaths, eAddedFields);
            }
            catch (Exception ex)
            {
                // The partial tree is discarded, and ReturnVar stays null.
                SharedCode.Log.WriteError(ex, "Unable to convert class to XML Element", GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            //Close the log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            //Finish
            return ReturnVar;
        }

        /// <summary>
        /// True only when all five state flags are on and AllowNewOnlyWhen is exactly empty.
        /// Example: all flags true with NewOnlyWhen set to any text gives false. RequireWorkflow
        /// plays no part.
        /// </summary>
        internal bool AllStatesAllowed()
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            //Return value
            bool functionReturnValue = false;
            // Each property read here can trigger the lazy load on a fresh instance.
            if (AllowNewDocs && AllowNewOnlyWhen == "" && AllowCheckedInDocs && AllowBeingModifiedDocs && AllowReleasedDocs && AllowObsoleteDocs)
            {
                functionReturnValue = true;
            }

            //Log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());

            //Finish
            return functionReturnValue;
        }

        /// <summary>
        /// True only when all six make/buy flags are on. A single false flag makes it false.
        /// </summary>
        internal bool AllMakeBuyAllowed()
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            //Return value
            bool functionReturnValue = false;
            if (AllowMakeDocs && AllowBuyDocs && AllowNoBomDocs && AllowBomDocs && AllowBomNoExpandDocs && AllowBomGroupDocs)
            {
                functionReturnValue = true;
            }

            //Log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());

            //Finish
            return functionReturnValue;
        }

        /// <summary>
        /// Example: specific revisions off and the advanced scheme off gives true whatever the
        /// three release flags hold. With the scheme on and MinorRelease off it gives false. With
        /// specific revisions on it always gives false.
        /// </summary>
        internal bool AllRevsAllowed()
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            //Return value
            bool functionReturnValue = false;
            if (AllowSpecificRevs == false)
            {
                // The scheme setting is read on each call, not stored with these options.
                if (SharedCode.RevScheme.AdvRevSchemeEnabled == true)
                {
                    if (AllowPreReleaseRevs && AllowMajorReleaseRevs && AllowMinorReleaseRevs)
                    {
                        functionReturnValue = true;
                    }
                }
                else
                {
                    functionReturnValue = true;
                }
            }

            //Log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());

            //Finish
            return functionReturnValue;
        }

        /// <summary>
        /// Same rule as AllRevsAllowed, applied to the configuration revision fields. Example:
        /// ConfigUseSpecificRevs true gives false, while the scheme off with config specific
        /// revisions off gives true.
        /// </summary>
        internal bool AllConfigRevsAllowed()
        {
            //Log
            SharedCode.Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            //Return value
            bool functionReturnValue = false;
            if (AllowConfigSpecificReleaseRevs == false)
            {
                if (SharedCode.RevScheme.AdvRevSchemeEnabled == true)
                {
                    // All three configuration release kinds must be allowed for the answer to be
                    // true.
                    if (AllowConfigPreReleaseRevs && AllowConfigMajorReleaseRevs && AllowConfigMinorReleaseRevs)
                    {
                        functionReturnValue = true;
                    }
                }
                else
                {
                    functionReturnValue = true;
                }
            }

            //Log
            SharedCode.Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), functionReturnValue.ToString());

            //Finish
            return functionReturnValue;
        }

    }
}
