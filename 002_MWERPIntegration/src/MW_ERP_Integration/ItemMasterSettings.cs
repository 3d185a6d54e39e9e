/*
 * Stores the item master export settings: four condition sets plus a list of fields to export.
 * These live in an XML file under the PAR_DIR option folder. Each public property calls LoadMe on
 * first access, so callers never trigger loading themselves. LoadMe fills the conditions and
 * fields from the file, then runs basic checks that decide NotConfigured. SaveMe serializes the
 * same objects back to the file through ToXmlElement and clears NotConfigured when the write
 * succeeds. UpdateDatabase uses the loaded field list to add any missing columns to the item
 * master staging table and then rebuilds its view over those columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using static MW_ERP_Integration.ApplicationShared;
using static SharedCode;

namespace MW_ERP_Integration
{
    internal class ItemMasterSettings
    {
        /// <summary>
        /// Set to true by LoadMe when the file is missing or fails a check; cleared only by a
        /// successful SaveMe.
        /// </summary>
        private bool _notConfigured = false; //internal bool to tell if re-customize prompt needed
        private bool _iLoaded = false; //internal bool to tell if loaded
        private string _parFile = ""; //internal PAR directory for file

        /// <summary>
        /// Each condition set is created with its type up front, so LoadMe only has to fill it from
        /// the matching XML element.
        /// </summary>
        private ItemMasterConditions _conditionsMain = new ItemMasterConditions(ItemMasterConditions.ItemMasterConditionsType.MainTool);
        private ItemMasterConditions _conditionsFlagSynched = new ItemMasterConditions(ItemMasterConditions.ItemMasterConditionsType.ManualFlag_Synched);
        private ItemMasterConditions _conditionsFlagOutOfDate = new ItemMasterConditions(ItemMasterConditions.ItemMasterConditionsType.ManualFlag_OutOfDate);
        private ItemMasterConditions _conditionsFlagNotSynched = new ItemMasterConditions(ItemMasterConditions.ItemMasterConditionsType.ManualFlag_NotSynched);

        private List<ItemMasterFieldToExport> _fields = new List<ItemMasterFieldToExport>();

        #region "Properties"

        /// <summary>
        /// Reading this property forces a load first, so the flag reflects the file's contents
        /// rather than the false default.
        /// </summary>
        internal bool NotConfigured //internal bool to tell if re-customize prompt needed
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _notConfigured;
            }
        }

        internal bool ILoaded //internal bool to tell if loaded
        {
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
        /// The path is built on first use and cached, so the PAR_DIR option is read only once per
        /// instance.
        /// </summary>
        private string ParFile
        {
            get
            {
                if (String.IsNullOrEmpty(_parFile) || String.IsNullOrWhiteSpace(_parFile))
                {
                    Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    string pDir = MyMwPdmApi.GetOption("PAR_DIR");
                    // Combines the PAR_DIR folder, a fixed subfolder and the file name into the
                    // full path of the settings file.
                    _parFile = System.IO.Path.Combine(pDir, "IXTADOR ERP Integration", "ItemMasterOptions.xml");

                    Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _parFile);
                }
                return _parFile;
            }
        }

        /// <summary>
        /// Checks ILoaded, whose own getter already loads when needed, so this LoadMe call only
        /// runs if that load did not set the flag.
        /// </summary>
        internal ItemMasterConditions ConditionsMain
        {
            get
            {
                if (!ILoaded)
                {
                    LoadMe();
                }

                return _conditionsMain;
            }
        }

        internal ItemMasterConditions ConditionsFlagSynched
        {
            get
            {
                if (!ILoaded)
                {
                    LoadMe();
                }

                return _conditionsFlagSynched;
            }
        }

        internal ItemMasterConditions ConditionsFlagOutOfDate
        {
            get
            {
                if (!ILoaded)
                {
                    LoadMe();
                }

                return _conditionsFlagOutOfDate;
            }
        }

        internal ItemMasterConditions ConditionsFlagNotSynched
        {
            get
            {
                if (!ILoaded)
                {
                    LoadMe();
                }

                return _conditionsFlagNotSynched;
            }
        }

        internal List<ItemMasterFieldToExport> Fields
        {
            get
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }
                return _fields;
            }
            // The setter loads first so that a later lazy load cannot run and append the file's
            // fields into the newly assigned list.
            set
            {
                if (!_iLoaded)
                {
                    LoadMe();
                }

                _fields = value;
            }
        }

        #endregion

        #region "Load and Save Methods"

        /// <summary>
        /// Loading clears the loaded flag, reads the file, fills the condition sets and field list,
        /// and then checks the result. The loaded flag is set again at the end even when the file
        /// is missing, so properties do not retry the load on every access.
        /// </summary>
        internal void LoadMe() //Loads the settings from the XML file
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            _iLoaded = false;
            if (System.IO.File.Exists(ParFile))
            {
                XElement xmlDoc = null;
                try
                {
                    // A malformed or unreadable file is logged and treated as having no content,
                    // rather than throwing to the caller.
                    xmlDoc = XElement.Load(ParFile);
                }
                catch (Exception e)
                {
                    xmlDoc = null;
                    Log.WriteError(e, "Unable to load parameter file as XML: " + ParFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }

                if (xmlDoc != null)
                {
                    // Top-level elements are matched by name; any element whose name is not one of
                    // these five cases is ignored.
                    foreach (XElement anElement in xmlDoc.Elements())
                    {
                        switch (anElement.Name.ToString())
                        {
                            case "MainTool":
                                _conditionsMain.LoadFromXmlElement(anElement);
                                break;
                            case "ManualFlag_Synched":
                                _conditionsFlagSynched.LoadFromXmlElement(anElement);
                                break;
                            case "ManualFlag_OutOfDate":
                                _conditionsFlagOutOfDate.LoadFromXmlElement(anElement);
                                break;
                            case "ManualFlag_NotSynched":
                                _conditionsFlagNotSynched.LoadFromXmlElement(anElement);
                                break;
                            case "Fields":
                                // Each child of the Fields element becomes one export field, in
                                // document order, added to the existing list.
                                foreach (XElement aField in anElement.Elements())
                                {
                                    ItemMasterFieldToExport tmpField = new ItemMasterFieldToExport();
                                    tmpField.LoadXmlElement(aField);
                                    _fields.Add(tmpField);
                                }
                                break;
                        }
                    }
                }

                //-------------------------------------------------------------
                //Check settings (this must be basic level only)
                
                //make sure there are fields to export, if not ask to fix it
                if (_fields.Count == 0)
                {
                    _notConfigured = true;
                }

                //check to make sure at least one cell option and one from the rev status record is checked, if not no files will get exported so we need to ask to customize
                else if (!_conditionsMain.AllowNewDocs && !_conditionsMain.AllowCheckedInDocs && !_conditionsMain.AllowBeingModifiedDocs && !_conditionsMain.AllowReleasedDocs && !_conditionsMain.AllowObsoleteDocs)
                {
                    _notConfigured = true;
                }
                else if (!_conditionsMain.AllowMakeDocs && !_conditionsMain.AllowBuyDocs && !_conditionsMain.AllowBomDocs && !_conditionsMain.AllowBomNoExpandDocs && !_conditionsMain.AllowBomGroupDocs && !_conditionsMain.AllowNoBomDocs)
                {
                    _notConfigured = true;
                }

                //needs upper level info checked
                else if (_conditionsMain.AllowSpecificRevs && _conditionsMain.SpecificRevsAllowed == "")
                {
                    _notConfigured = true;
                }
                else if (!_conditionsMain.AllowSpecificRevs && RevScheme.AdvRevSchemeEnabled == true && !_conditionsMain.AllowPreReleaseRevs && !_conditionsMain.AllowMajorReleaseRevs && !_conditionsMain.AllowMinorReleaseRevs)
                {
                    _notConfigured = true;
                }
            }
            else
            {
                SharedCode.Log.WriteError("Item Master Settings file does not exist " + ParFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                _notConfigured = true;
            }
            _iLoaded = true;

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Returns true only when the XML was built and the file was opened and written. On false,
        /// errMsg holds a translated message for the user. It starts empty because it is cleared on
        /// entry.
        /// </summary>
        internal bool SaveMe(ref string errMsg) //Saves the settings to the XML file - returns boolean on success or error message on fail
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool retVal = false;
            errMsg = "";

            // A null result means ToXmlElement caught an exception, which it has already logged.
            var xe = ToXmlElement();
            if (xe != null)
            {      

                string strXmlDec = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

                System.IO.StreamWriter newFile;
                try
                {
                    // The append argument is false, so the existing settings file is overwritten
                    // rather than added to.
                    newFile = new System.IO.StreamWriter(ParFile, false);
                }
                catch (Exception e)
                {

                    Log.WriteError(e, "Unable to open file as writable: " + ParFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    errMsg = MyLocalizer.TranslateThis("Unable to write to file:") + " " + ParFile;
                    newFile = null;
                }

                if (newFile != null)
                {
                    // The XML declaration is written by hand in front of the element text, because
                    // XElement.ToString does not output one.
                    newFile.Write(strXmlDec + System.Environment.NewLine + xe.ToString());
                    newFile.Close();
                    retVal = true;
                }
            }
            else
            {
                errMsg = MyLocalizer.TranslateThis("Unable to convert the options to XML.") + "  " + MyLocalizer.TranslateThis("Please see the log for more details.");
            }

            if (retVal)
            {
                // A successful save clears the flag without re-running LoadMe's checks.
                _notConfigured = false;
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }

        /// <summary>
        /// Builds a root ItemMasterOptions element with four condition children and a Fields child.
        /// It returns null if any conversion throws. LoadMe reads these children back by element
        /// name, so the names produced here must match its cases.
        /// </summary>
        private XElement ToXmlElement()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            XElement retElement = null;

            try
            {
                // Going through the properties rather than the fields makes sure the settings are
                // loaded before they are serialized.
                var xe1 = ConditionsMain.ConvertToXElement();
                var xe2 = ConditionsFlagSynched.ConvertToXElement();
                var xe3 = ConditionsFlagOutOfDate.ConvertToXElement();
                var xe4 = ConditionsFlagNotSynched.ConvertToXElement();

                var xeFields = new XElement("Fields");
                foreach (var aField in Fields)
                {
                    var xf = aField.ToXmlElement();
                    // A field that produces no XML is left out of the saved file.
                    if (xf != null)
                    {
                        xeFields.Add(xf);
                    }
                }

                retElement = new XElement("ItemMasterOptions", xe1, xe2, xe3, xe4, xeFields);
            }
            catch (Exception e)
            {
                Log.WriteError(e, "Unable to convert class to XML Element", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            return retElement;
        }

        #endregion       

        #region "Database Methods"

        /// <summary>
        /// For each export field, adds its column to the staging table if the column is missing. It
        /// then rebuilds the view to select the process id, the part number and every field column.
        /// It stops at the first failure, leaving earlier added columns in place, and the view is
        /// altered only if every field succeeded.
        /// </summary>
        internal bool UpdateDatabase(ref string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool retVal = true;

            // The column list starts with the process id and part number columns, so each field
            // column is appended after a comma.
            var viewFields = new StringBuilder(DBTablesAndFields.FieldItemMasterProcessId + ", " + DBTablesAndFields.FieldItemMasterPartNumber);
            foreach (var aField in Fields)
            {
                var fieldName = aField.GetConvertedFieldName();
                if (!DBConnection.FieldExists(DBTablesAndFields.TableItemMaster, fieldName))
                {
                    // The creation info supplies the column type used in the ALTER TABLE
                    // statement. An empty value means no type is known, and that field fails.
                    var fieldType = aField.GetCreationInfo();
                    if (fieldType != "")
                    {
                        //create the field
                        var strSql = "ALTER TABLE " + DBTablesAndFields.TableItemMaster + " ADD " + fieldName + " " + fieldType;
                        retVal = DBConnection.ExecuteCommand(strSql);
                        if (!retVal)
                        {
                            errMsg = MyLocalizer.TranslateThis("Unable to add field to staging table:") + " " + aField.Table + "." + aField.Field + ". " + MyLocalizer.TranslateThis("Please see the log for more details.");
                        }
                    }
                    else
                    {
                        retVal = false;
                        errMsg = MyLocalizer.TranslateThis("Unable to add field to staging table:") + " " + aField.Table + "." + aField.Field;
                    }
                }

                // The column name is added to the view list even when the column already existed,
                // so the view covers every configured field.
                if (viewFields.ToString() == "")
                {
                    viewFields.Append(fieldName);
                }
                else
                {
                    viewFields.Append(", " + fieldName);
                }

                // Breaking here keeps errMsg describing the field that failed, instead of a later
                // one overwriting it.
                if (!retVal)
                {
                    break;
                }
            }

            if (retVal)
            {
                if (viewFields.ToString() != "")
                {
                    // For example, two fields converted to X and Y give SELECT followed by the
                    // process id column, the part number column, X and Y, FROM the staging table.
                    string strSql = "ALTER VIEW [DBO].[" + DBTablesAndFields.ViewItemMaster + "] AS SELECT " + viewFields.ToString() + " FROM " + DBTablesAndFields.TableItemMaster;
                    retVal = DBConnection.ExecuteCommand(strSql);
                    if (!retVal)
                    {
                        errMsg = MyLocalizer.TranslateThis("Unable to update the necessary database view.") + "  " + MyLocalizer.TranslateThis("Please see the log for more details.");
                    }
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }

        #endregion
    }
}
