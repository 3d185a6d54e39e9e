/*
 * Reads a BOM parameter file from the PAR_DIR directory and turns it into the column layout for an
 * Excel BOM. The constructor parses the file at once. Lines in the COLUMNS section map names to
 * column letters, and the OPTIONS section can set FORMAT. The parsed names are laid out by column
 * number into a comma-joined header, renamed with DOC_/REV_ prefixes when they match document or
 * revision fields, and checked for the required UID, ID, QTY and BOM_POSITION columns. Callers
 * read BomFileOk and BomFileError first, then the column numbers, column maps and derived table
 * and view names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MW_ERP_Integration.BOM
{
    /// <summary>
    /// Holds everything parsed from one parameter file; every value except the lazily derived names
    /// is fixed by the time the constructor returns.
    /// </summary>
    public class BomParameters
    {
        /// <summary>
        /// Starts true and is only ever set to false, by a missing file, a read exception, the
        /// hide-headers option or a failed validation; bomFileError holds the message for that
        /// failure.
        /// </summary>
        private bool bomFileOK = true;
        private string bomFileError = "";
        private string parFileName;

        /// <summary>
        /// Used when the OPTIONS section has no FORMAT line; validation accepts only XLSX, XLS or
        /// XLSM, compared case-insensitively.
        /// </summary>
        private string bomFormat = "XLSX";

        /// <summary>
        /// Column numbers are 1-based header positions; 0 means the column was not found, and the
        /// validation step relies on that.
        /// </summary>
        private int uidColNumber = 0;

        private int idColNumber = 0;

        private string idColName = "";

        private int bomPosColNumber = 0;

        private int qtyColNumber = 0;

        private bool bomIsHidingHeaders = false;

        /// <summary>
        /// Keyed by header position and includes empty positions with an empty name, so it covers
        /// every column up to the last named one.
        /// </summary>
        private Dictionary<Int32, string> columns = new Dictionary<Int32, string>();

        /// <summary>
        /// Positions whose header is blank; any entry here makes the file fail validation.
        /// </summary>
        private List<long> emptyColumns = new List<long>();

        /// <summary>
        /// Only the named columns, renumbered consecutively from 1 without gaps, holding the
        /// renamed header (for example DOC_ or REV_ prefixed).
        /// </summary>
        private Dictionary<Int32, string> notEmtpyColumns = new Dictionary<Int32, string>();

        /// <summary>
        /// Upper-cased renamed headers that count as quantity-like: TOTAL_QTY, ITEM_COUNT or the
        /// DOC_ form of the unit-of-measure field.
        /// </summary>
        private List<string> extraQtyColumns = new List<string>();

        /// <summary>
        /// Comma-joined header names in column order with blanks for unnamed columns, before any
        /// renaming; trailing commas are removed.
        /// </summary>
        private string colHeaderLine = "";

        private string tableName;

        private string comparisonTableName;

        private string _vwName;
        private string _compareVwName;

        /// <summary>
        /// Parsing runs immediately, so a new instance is already loaded and validated; check
        /// BomFileOk before using the other values.
        /// </summary>
        public BomParameters(string bomParFile)
        {
            parFileName = bomParFile;
            LoadBomFile();
        }

        public string ParFileName
        {
            get { return parFileName; }
        }

        public string TableName
        {
            get
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    // Derived once from the parameter file name without its extension, with
                    // special characters replaced and upper-cased; later reads return the cached
                    // value.
                    tableName = SharedCode.General_Library.ReplaceSpecialCharacters(SharedCode.General_Library.GetFileNameNoExt(this.ParFileName)).ToUpper();
                }
                return tableName;
            }
        }
        public string ComparisonTableName
        {
            get
            {
                if (string.IsNullOrEmpty(comparisonTableName))
                {
                    // For a TableName of BOM1 this gives BOM1_COMPARE.
                    comparisonTableName = this.TableName + "_COMPARE";
                }
                return comparisonTableName;
            }
        }
        public string ViewName
        {
            get
            {
                if (string.IsNullOrEmpty(_vwName))
                {
                    // For a TableName of BOM1 this gives VW_BOM1.
                    _vwName = "VW_" + this.TableName;
                }
                return _vwName;
            }
        }
        public string CompareViewName
        {
            get
            {
                if (string.IsNullOrEmpty(_compareVwName))
                {
                    // Built from the comparison table name, so a TableName of BOM1 gives
                    // VW_BOM1_COMPARE.
                    _compareVwName = "VW_" + this.ComparisonTableName;
                }
                return _compareVwName;
            }
        }
        public bool BomFileOk
        {
            get { return bomFileOK; }
        }
        public string BomFileError
        {
            get { return bomFileError; }
        }
        public string BomFormat
        {
            get { return bomFormat; }
        }
        public int UidColNumber
        {
            get { return uidColNumber; }
        }

        public int IdColNumber
        {
            get { return idColNumber; }
        }
        public string IdColName
        {
            get { return idColName; }
        }
        public int BomPosColNumber
        {
            get { return bomPosColNumber; }
        }
        public int QtyColNumber
        {
            get { return qtyColNumber; }
        }
        public bool BomIsHidingHeaders
        {
            get { return bomIsHidingHeaders; }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes by a caller affect this instance.
        /// </summary>
        public Dictionary<Int32, string> Columns
        {
            get { return columns; }
        }
        public List<long> EmptyColumns
        {
            get { return emptyColumns; }
        }
        public Dictionary<Int32, string> NotEmtpyColumns
        {
            get { return notEmtpyColumns; }
        }
        public List<string> ExtraQtyColumns
        {
            get { return extraQtyColumns; }
        }
        public string ColHeaderLine
        {
            get { return colHeaderLine; }
        }
        /// <summary>
        /// Parses the sections into readColumns, then builds the header line, the column maps and
        /// the key column numbers from it, and finally validates. Only the first failed check sets
        /// the error text.
        /// </summary>
        void LoadBomFile()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), this.ParFileName);
            // The file name is resolved against the PAR_DIR option, so ParFileName is a name
            // relative to that directory.
            string parFilePath = Path.Combine(SharedCode.MyMwPdmApi.GetOption("PAR_DIR"), this.ParFileName);
            if (File.Exists(parFilePath))
            {
                // Column number to raw name as written in the file; it stays local and only
                // reaches the public maps through the header line built below.
                Dictionary<Int32, string> readColumns = new Dictionary<Int32, string>();
                try
                {
                    // Exactly one section is active at a time; lines seen before the first COLUMNS
                    // or OPTIONS keyword are ignored.
                    bool isColumnHeashing = false;
                    bool isOptions = false;
                    using (StreamReader sr = new StreamReader(parFilePath))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line.Length > 0)
                            {
                                //tab characters are a pest. Replaces with spaces
                                line = line.Replace("\t", " ");
                                line = line.Trim();
                                // Collapses runs of spaces so tokens split cleanly on a single
                                // space; for example "QTY    C" becomes "QTY C". The line is
                                // already trimmed, so a double space can never start at index 0.
                                while (line.IndexOf("  ") > 0)
                                {
                                    line = line.Replace("  ", " ");
                                }
                                SharedCode.Log.WriteDebug("line2:" + line);
                                if (line.Length > 0)
                                {
                                    // Lines starting with a semicolon are comments and skipped in
                                    // every section.
                                    if (!(line.StartsWith(";")))
                                    {
                                        SharedCode.Log.WriteDebug("line valid");
                                        if (isOptions)
                                        {
                                            SharedCode.Log.WriteDebug("in options");
                                            // Only two-or-more-word lines are treated as options,
                                            // and only FORMAT is recognised; its value is taken as
                                            // written and checked later.
                                            string[] optionLine = line.Split(' ');
                                            if (optionLine.Count() > 1)
                                            {
                                                string optionParameter = optionLine[0];
                                                switch (optionParameter.ToUpper())
                                                {
                                                    case "FORMAT":
                                                        bomFormat = optionLine[1];
                                                        break;
                                                }

                                            }
                                            // The break leaves the read loop, so no lines after
                                            // HIDE_COLUMN_HEADERS are read, and the flag later
                                            // makes the whole file fail.
                                            if (line.Trim().ToUpper() == "HIDE_COLUMN_HEADERS")
                                            {
                                                this.bomIsHidingHeaders = true;

                                                break;
                                            }

                                        }
                                        else if (isColumnHeashing && line.ToUpper() != "OPTIONS")
                                        {
                                            SharedCode.Log.WriteDebug("in columns");
                                            string[] columnLine = line.Split(' ');
                                            int linearryId = 1;
                                            foreach (string linearry in columnLine)
                                            {
                                                SharedCode.Log.WriteDebug("linearry(" + linearryId.ToString() + "):" + linearry);
                                                linearryId++;
                                            }
                                            // Two forms are accepted: "NAME C" takes the name from
                                            // token 0 and the letter from token 1, while "X AS
                                            // NAME C" takes them from tokens 2 and 3. A one-word
                                            // line in this section throws on columnLine[1] and is
                                            // reported by the catch below.
                                            int fieldNameId = 0;
                                            int fieldColumnId = 1;
                                            if (columnLine[1].ToUpper() == "AS")
                                            {
                                                fieldNameId = 2;
                                                fieldColumnId = 3;
                                            }
                                            string columnName = columnLine[fieldNameId];
                                            string columnNumberLetter = columnLine[fieldColumnId];
                                            int columnNumber = SharedCode.General_Library.GetExcelColumnNumberFromLetter(columnNumberLetter);
                                            
                                            // Two lines for the same column letter make Add throw,
                                            // which the catch turns into the unreadable-file
                                            // error.
                                            readColumns.Add(columnNumber, columnName);
                                        }
                                        // Section keywords are single words. This check runs after
                                        // the current section has handled the line; the columns
                                        // section passes over the OPTIONS keyword.
                                        if (line.IndexOf(" ")<0)
                                        {
                                            if (line.ToUpper() =="OPTIONS")
                                            {
                                                isColumnHeashing = false;
                                                isOptions = true;
                                                SharedCode.Log.WriteDebug("going into options");
                                            }
                                            else if (line.ToUpper()=="COLUMNS")
                                            {
                                                isOptions = false;
                                                isColumnHeashing = true;
                                                SharedCode.Log.WriteDebug("going into columns");
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    // After a read failure the code still goes on to build headers from whatever
                    // was read. Validation can replace this message, but bomFileOK stays false.
                    bomFileOK = false;
                    bomFileError = ApplicationShared.MyLocalizer.TranslateThis("Unable to read BOM parameter file");
                    SharedCode.Log.WriteError(ex, "Unable to read BOM paramter file: " + this.ParFileName, this.GetType().FullName,System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }
                // Building and validating the headers only happens when headers are shown; the
                // hide option is rejected outright in the else branch.
                if (!this.BomIsHidingHeaders)
                {
                    // Only column numbers 1 to 26 are laid out; a name read for any other number
                    // never reaches the header line.
                    StringBuilder colHeader = new StringBuilder("");
                    //sort the columns collection and place all blanks
                    for (int col = 1; col < 27; col++)
                    {
                        if (readColumns.ContainsKey(col))
                        {
                            // For names read at columns 1 and 3, column 1 gives "A1", column 2
                            // adds "," and column 3 adds ",C3", giving "A1,,C3" plus trailing
                            // commas for 4 to 26.
                            if (colHeader.ToString() == "")
                            {
                                colHeader.Append(readColumns[col]);
                            }
                            else
                            {
                                colHeader.Append("," + readColumns[col]);
                            }
                        }
                        else
                        {
                            colHeader.Append(",");
                        }
                    }
                    // Trailing blanks are removed, so only gaps before the last named column
                    // remain as empty cells.
                    colHeaderLine = colHeader.ToString().TrimEnd(',');

                    string[] columnHeaders = colHeaderLine.Split(',');
                    int columnnumber = 1;
                    int notEmptyColNumber = 1;
                    foreach (string headercell in columnHeaders)
                    {
                        string headercol = headercell;
                        // A blank cell keeps its position in columns with an empty name and is
                        // recorded in emptyColumns, but it gets no entry in notEmtpyColumns.
                        if (string.IsNullOrEmpty(headercell)|| string.IsNullOrWhiteSpace(headercell))
                        {
                            emptyColumns.Add(columnnumber);
                            headercol = "";
                        }
                        else
                        {
                            // QTY and BOM position names are kept as written. Other names have
                            // hyphens turned into underscores and are renamed. The UID field gets
                            // a DOC_ prefix and sets uidColNumber, and the ID field becomes ID.
                            // Otherwise a DOC_ prefix is added if the field exists in the document
                            // table, then REV_ if it exists in the revision table, and the name is
                            // left alone if neither holds.
                            if ((headercol.ToUpper() != "QTY") && (headercol.ToUpper() != "BOM_POSITION") && (headercol.ToUpper() != "BOM POSITION"))
                            {
                                headercol = headercol.Replace("-","_");
                                if (headercol.ToUpper() == SharedCode.Localizer.UidField.ToUpper())
                                {
                                    uidColNumber = columnnumber;
                                    headercol = "DOC_" + headercol.ToUpper() + ""; 
                                }
                                else if (headercol.ToUpper() == SharedCode.Localizer.IdField.ToUpper())
                                {
                                    headercol = "ID";
                                }
                                else if (SharedCode.DBConnection.FieldExists(SharedCode.Localizer.DocTable, headercol))
                                {
                                    headercol = "DOC_" + headercol.ToUpper();
                                }
                                else if (SharedCode.DBConnection.FieldExists(SharedCode.Localizer.RevTable, headercol))
                                {
                                    headercol = "REV_" + headercol.ToUpper();
                                }
                            }
                            // These checks run on the renamed header, so for example a UID column
                            // renamed to DOC_ can never match QTY.
                            if (headercol.ToUpper() == "QTY")
                            {
                                qtyColNumber = columnnumber;
                            }
                            if ((headercol.ToUpper() == "BOM_POSITION") || (headercol.ToUpper() == "BOM POSITION"))
                            {
                                bomPosColNumber = columnnumber;
                            }
                            // The unit-of-measure test compares against the DOC_ form, so it only
                            // matches if that field was renamed through the UID or document-table
                            // branch.
                            if ((headercol.ToUpper() == "TOTAL_QTY") || (headercol.ToUpper() == "ITEM_COUNT") || (headercol.ToUpper() == "DOC_" + SharedCode.Localizer.UmField.ToUpper()))
                            {
                                this.ExtraQtyColumns.Add(headercol.ToUpper());
                            }
                            // notEmptyColNumber only advances for named cells, which keeps this
                            // map gap-free.
                            this.notEmtpyColumns.Add(notEmptyColNumber, headercol);
                            notEmptyColNumber++;
                        }
                        columns.Add(columnnumber, headercol);
                        // Matches the ID-field rename and also a column already named ID, so with
                        // several such columns the last one wins.
                        if (headercol.ToUpper()== "ID")
                        {
                            idColName = headercol;
                            idColNumber = columnnumber;
                        }
                        columnnumber++;
                    }
                    //validation
                    if (this.UidColNumber == 0)
                    {
                        // Checks run in a fixed order (UID, ID, QTY, BOM_POSITION, format, empty
                        // columns) and only the first failure is reported. None of them sets
                        // bomFileOK back to true after an earlier read failure.
                        bomFileOK = false;
                        bomFileError = ApplicationShared.MyLocalizer.TranslateThis("Necessary Field Misssing from BOM:") + " " + SharedCode.Localizer.UidField;
                    }
                    else if (this.IdColNumber == 0)
                    {
                        bomFileOK = false;
                        bomFileError = ApplicationShared.MyLocalizer.TranslateThis("Necessary Field Misssing from BOM:") + " " + SharedCode.Localizer.IdField;
                    }
                    else if (this.QtyColNumber == 0)
                    {
                        bomFileOK = false;
                        bomFileError = ApplicationShared.MyLocalizer.TranslateThis("Necessary Field Misssing from BOM:") + " QTY";
                    }
                    else if (this.BomPosColNumber == 0)
                    {
                        bomFileOK = false;
                        bomFileError = ApplicationShared.MyLocalizer.TranslateThis("Necessary Field Misssing from BOM:") + " BOM_POSITION";
                    }
                    else if ((this.BomFormat.ToUpper() != "XLSX") && (this.BomFormat.ToUpper() != "XLS") && (this.BomFormat.ToUpper() != "XLSM"))
                    {
                        // The format is compared upper-cased, so a value such as xlsx in the file
                        // passes.
                        bomFileOK = false;
                        bomFileError = ApplicationShared.MyLocalizer.TranslateThis("The BOM Format must be an Excel format (xls, xlsx or xlsm).");
                    }
                    else if (emptyColumns.Count > 0)
                    {
                        // A gap anywhere before the last named column fails here, even when all
                        // required columns were found.
                        bomFileOK = false;
                        bomFileError = ApplicationShared.MyLocalizer.TranslateThis("The BOM cannot contain empty columns.");
                    }
                }
                else
                {
                    // Hiding headers is always rejected, and the column maps stay empty in this
                    // case.
                    bomFileOK = false;
                    bomFileError = ApplicationShared.MyLocalizer.TranslateThis("Unable to create the Excel BOM.") + " " + ApplicationShared.MyLocalizer.TranslateThis("BOM option to hide headers is not allowed."); 
                }
            }
            else
            {
                // A missing file leaves every column value at its default, and TableName and
                // related names still work because they depend only on the file name.
                bomFileOK = false;
                bomFileError = ApplicationShared.MyLocalizer.TranslateThis("BOM parameter file does not exist");
                SharedCode.Log.WriteError("Unable to read BOM paramter file: " + this.ParFileName, this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }
            // The trace end records the final ok flag together with the file name, whichever
            // branch set it.
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), this.bomFileOK.ToString() + "|" + this.ParFileName);
        }
    }
}
