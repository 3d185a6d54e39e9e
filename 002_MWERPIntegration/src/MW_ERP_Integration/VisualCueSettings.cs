/*
 * Holds the image and column name for six visual-cue states, three for IM and three for BOM, each
 * matched against a state name from ApplicationShared. It reads and rewrites a comma-separated
 * definition file in the IMG folder under the SCHEMA_DIR option. Every internal property loads
 * that file the first time it is used, so values come from disk unless they are set afterwards.
 * SaveVisualCues reads the file again, swaps the image term on lines whose state has an image,
 * removes or adds lines as needed, and writes the whole file back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MW_ERP_Integration
{
    class VisualCueSettings
    {
        #region class attributes
        /// <summary>
        /// Both paths are computed on first access and cached; an empty or whitespace-only value is
        /// computed again on the next read.
        /// </summary>
        private string _imgDir;
        private string _vcFile;
        private const string VcFileName = "DBWVisualCuesDef.txt";
        #endregion

        #region class properties
        /// <summary>
        /// Joins the SCHEMA_DIR option with "IMG", so "D:\Schema" gives "D:\Schema\IMG". If the
        /// option comes back empty, Path.Combine returns just "IMG", which is a relative path.
        /// </summary>
        private string ImgDir
        {
            get
            {
                if (string.IsNullOrEmpty( _imgDir ) || string.IsNullOrWhiteSpace( _imgDir ))
                {
                    string schemaDir = SharedCode.MyMwPdmApi.GetOption( "SCHEMA_DIR" );
                    _imgDir = System.IO.Path.Combine( schemaDir, "IMG" );
                }
                return _imgDir;
            }
        }
        /// <summary>
        /// Reading this also resolves ImgDir, so the option lookup happens on the first access to
        /// either path.
        /// </summary>
        private string VcFile
        {
            get
            {
                if (string.IsNullOrEmpty( _vcFile ) || string.IsNullOrWhiteSpace( _vcFile ))
                {
                    _vcFile = System.IO.Path.Combine( ImgDir, VcFileName );
                }
                return _vcFile;
            }
        }
        /// <summary>
        /// LoadAllVCImages sets this to true at its end whether or not the file existed or could be
        /// opened. A missing file is therefore not retried, and the defaults below stay in place.
        /// </summary>
        private bool iLoaded = false;

        internal string ImColumnName
        {
            get { if (!iLoaded) { LoadAllVCImages(); } return _imColumnName; }
        }
        internal string BomColumnName
        {
            get { if (!iLoaded) { LoadAllVCImages(); } return _bomColumnName; }
        }
        internal string ImSynchedImage
        {
            get { if (!iLoaded) { LoadAllVCImages(); } return _imSynchedImage; }
            // The setters also load first; otherwise a value set before any read would be
            // overwritten by the lazy load that the next read triggers.
            set { if (!iLoaded) { LoadAllVCImages(); } _imSynchedImage = value; }
        }
        internal string ImOutOfDateImage
        {
            get { if (!iLoaded) {LoadAllVCImages();} return _imOutOfDateImage; }
            set { if (!iLoaded) {LoadAllVCImages();} _imOutOfDateImage = value; }
        }
        internal string ImNotSynchedImage
        {
            get { if (!iLoaded) {LoadAllVCImages();} return _imNotSynchedImage; }
            set { if (!iLoaded) {LoadAllVCImages();} _imNotSynchedImage = value; }
        }
        internal string BomSynchedImage
        {
            get { if (!iLoaded) {LoadAllVCImages();} return _bomSynchedImage; }
            set { if (!iLoaded) {LoadAllVCImages();} _bomSynchedImage = value; }
        }
        internal string BomOutOfDateImage
        {
            get { if (!iLoaded) {LoadAllVCImages();} return _bomOutOfDateImage; }
            set { if (!iLoaded) {LoadAllVCImages();} _bomOutOfDateImage = value; }
        }
        internal string BomNotSynchedImage
        {
            get { if (!iLoaded) {LoadAllVCImages();} return _bomNotSynchedImage; }
            set { if (!iLoaded) {LoadAllVCImages();} _bomNotSynchedImage = value; }
        }
        #endregion

        #region object member attributes
        /// <summary>
        /// These defaults apply when the file has no usable line for a state. An empty image means
        /// none is set, and SaveVisualCues then leaves that state's line as it is and adds nothing.
        /// </summary>
        private string _imColumnName = "IM";
        private string _bomColumnName = "BOM";
        private string _imSynchedImage = "";
        private string _imOutOfDateImage = "";
        private string _imNotSynchedImage = "";
        private string _bomSynchedImage = "";
        private string _bomOutOfDateImage = "";
        private string _bomNotSynchedImage = "";
        #endregion
       
        #region methods

        #region load
        private void LoadAllVCImages()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            iLoaded = false;
            bool missingImSynch = false;
            bool missingBomSynch = false;
            // A missing file is only logged at debug level; the defaults stay and the load still
            // counts as done.
            if (File.Exists(VcFile))
            {
                StreamReader sr = null;
                // If the file cannot be opened, the error is logged and reading is skipped; it is
                // still marked as loaded.
                try { sr = new StreamReader(VcFile,Encoding.ASCII);}
                catch (Exception ex)
                {
                    SharedCode.Log.WriteError(ex,$"Unable to read Visual Cues file: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());
                    sr = null;
                }

                if (sr != null)
                {
                    while (!sr.EndOfStream)
                    {
                        string theLine = sr.ReadLine();
                        if (theLine.Length > 0)
                        {
                            // Tabs become spaces before trimming, so a tab-only line is treated as
                            // blank and a tab-indented comment is still recognized.
                            theLine = theLine.Replace("\t", " ");
                            theLine = theLine.Trim();
                            if (theLine.Length > 0)
                            {
                                if (!theLine.StartsWith(";"))
                                {
                                    SharedCode.Log.WriteDebug($"Checking line: {theLine}", GetType().FullName,MethodBase.GetCurrentMethod().ToString());
                                    #region process
                                    string[] theTerms = theLine.Split(',');
                                    // Lines with fewer than four terms are ignored; "a,b,c" splits
                                    // into three and is skipped.
                                    if (theTerms.Count() > 3)
                                    {
                                        string imgFile = theTerms[2];
                                        imgFile = imgFile.Trim( '"' );
                                        imgFile = System.IO.Path.Combine( ImgDir, imgFile );
                                        // A line counts only if its image exists in ImgDir;
                                        // otherwise the state keeps its earlier value. The full
                                        // path is stored, not the name as written in the file.
                                        if (File.Exists(imgFile))
                                        {
                                            string pfield = theTerms[1];
                                            pfield = pfield.Trim('"');
                                            string css = theTerms[theTerms.Count() - 1];
                                            css = css.Trim('"');
                                            // Both sides are upper-cased, so state names match
                                            // regardless of case. If several lines match one
                                            // state, the last one wins. Every match also sets its
                                            // group's column name, so ImColumnName and
                                            // BomColumnName come from the last matching line of
                                            // each group.
                                            if (pfield.ToUpper() == ApplicationShared.SynchedImThisRev.ToUpper())
                                            {
                                                _imSynchedImage = imgFile;
                                                _imColumnName = css;
                                            }
                                            else if (pfield.ToUpper() == ApplicationShared.SynchedImPreviousRev.ToUpper())
                                            {
                                                _imOutOfDateImage = imgFile;
                                                _imColumnName = css;
                                            }
                                            else if (pfield.ToUpper() == ApplicationShared.SynchedImNever.ToUpper())
                                            {
                                                missingImSynch = true;
                                                _imNotSynchedImage = imgFile;
                                                _imColumnName = css;
                                            }
                                            else if (pfield.ToUpper() == ApplicationShared.SynchedBomThisRev.ToUpper())
                                            {
                                                _bomSynchedImage = imgFile;
                                                _bomColumnName = css;
                                            }
                                            else if (pfield.ToUpper() == ApplicationShared.SynchedBomPreviousRev.ToUpper())
                                            {
                                                _bomOutOfDateImage = imgFile;
                                                _bomColumnName = css;
                                            }
                                            else if (pfield.ToUpper() == ApplicationShared.SynchedBomNever.ToUpper())
                                            {
                                                missingBomSynch = true;
                                                _bomNotSynchedImage = imgFile;
                                                _bomColumnName = css;
                                            }
                                        }
                                    }
                                    #endregion
                                } //if not a comment line
                            } //if there is data on the line
                        } //if a non-empty line
                    } //while reading the file
                    sr.Close();
                }
            }
            else
            {
                SharedCode.Log.WriteDebug($"Visual Cues file not found: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());
            }

            iLoaded = true;
            SharedCode.Log.TraceEnd(GetType().FullName,MethodBase.GetCurrentMethod().ToString());
        } 
        #endregion

        #region save
        /// <summary>
        /// Rewrites the file in place and returns true only when the file was found and read, made
        /// writable if needed, and opened for writing. A failure to restore the read-only flag is
        /// only logged and does not change the result. Unlike loading, a missing file counts as a
        /// failure here.
        /// </summary>
        internal bool SaveVisualCues()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool retVal = true;

            if (File.Exists(VcFile))
            {
                StreamReader sr = null;
                try { sr = new StreamReader(VcFile,Encoding.ASCII);}
                catch (Exception ex) 
                { 
                    sr = null;
                    retVal = false;
                    SharedCode.Log.WriteError(ex,$"Unable to read definition file: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());
                }

                if (sr != null)
                {
                    StringBuilder updatedFile = new StringBuilder("");
                    string quoteMark = '"'.ToString();

                    // The six flags record which states already have a line in the output, so the
                    // later add steps supply only the missing ones.
                    bool imSynching = false;
                    bool imExpired = false;
                    bool imNever = false;
                    bool bomSynching = false;
                    bool bomExpired = false;
                    bool bomNever = false;

                    // Holds the column name of the previous data line; the empty start means no
                    // block has ended yet.
                    string cssName = "";

                    while (!sr.EndOfStream)
                    {
                        string theLine = sr.ReadLine();
                        // Lines are kept exactly as read, including tabs and spacing; only
                        // replaced lines come from the trimmed, tab-replaced text.
                        string outLine = theLine;
                        bool writeLine = true;
                        if (theLine.Length > 0)
                        {
                            theLine = theLine.Replace("\t", " ");
                            theLine = theLine.Trim();
                            if (theLine.Length > 0)
                            {
                                if (!theLine.StartsWith(";"))
                                {
                                    #region preserve this line
                                    string[] theTerms = theLine.Split(',');
                                    if (theTerms.Count() > 3)
                                    {
                                        string pfield = theTerms[1];
                                        pfield = pfield.Trim('"');
                                        string css = theTerms[theTerms.Count() - 1];
                                        css = css.Trim('"');
                                        // This-rev and previous-rev lines are rewritten only when
                                        // an image is set. With an empty image the line stays as
                                        // read and its flag stays false, and because the add steps
                                        // also require an image, nothing is added for it either.
                                        if (pfield.ToUpper() == ApplicationShared.SynchedImThisRev.ToUpper() &&  ImSynchedImage != "")
                                        {
                                            imSynching = true;
                                            outLine = ReplaceVisualCueImage( theLine, ImSynchedImage );
                                        }
                                        else if (pfield.ToUpper() == ApplicationShared.SynchedImPreviousRev.ToUpper() &&  ImOutOfDateImage != "")
                                        {
                                            imExpired = true;
                                            outLine = ReplaceVisualCueImage( theLine, ImOutOfDateImage );
                                        }
                                        else if (pfield.ToUpper() == ApplicationShared.SynchedImNever.ToUpper())
                                        {
                                            // For a never state the flag is set whatever the image
                                            // is: empty keeps the line as read, "-" drops it, and
                                            // any other value replaces its image. Because the flag
                                            // is set and the add steps also skip "-", a dropped
                                            // line is not added back.
                                            imNever = true;
                                            if (ImNotSynchedImage == "") { }
                                            else if (ImNotSynchedImage == "-") { writeLine = false; }
                                            else { outLine = ReplaceVisualCueImage( theLine, ImNotSynchedImage ); }
                                        }
                                        else if (pfield.ToUpper() == ApplicationShared.SynchedBomThisRev.ToUpper() &&  BomSynchedImage != "")
                                        {
                                            bomSynching = true;
                                            outLine = ReplaceVisualCueImage( theLine, BomSynchedImage );
                                        }
                                        else if (pfield.ToUpper() == ApplicationShared.SynchedBomPreviousRev.ToUpper() &&   BomOutOfDateImage != "")
                                        {
                                            bomExpired = true;
                                            outLine = ReplaceVisualCueImage( theLine, BomOutOfDateImage );
                                        }
                                        else if (pfield.ToUpper() == ApplicationShared.SynchedBomNever.ToUpper())
                                        {
                                            bomNever = true;
                                            if (BomNotSynchedImage == "") { }
                                            else if (BomNotSynchedImage == "-") { writeLine = false; }
                                            else { outLine = ReplaceVisualCueImage( theLine, BomNotSynchedImage ); }
                                        }
                                        // A change of column marks the end of the block named by
                                        // cssName. Missing entries for that block are appended
                                        // before the current line is written, so they land at the
                                        // end of the previous block. For example, with two IM
                                        // lines and then a BOM line, at the BOM line cssName is
                                        // "IM", so any missing IM entries go between the second IM
                                        // line and the BOM line. Comment lines and short lines
                                        // leave cssName unchanged.
                                        if (css.ToUpper() != cssName.ToUpper()) 
                                        {
                                            // A block is recognized only by the column names from
                                            // the loaded file (or their "IM"/"BOM" defaults),
                                            // compared without regard to case.
                                            if (cssName.ToUpper() == ImColumnName.ToUpper())
                                            {
                                                #region IM block into the end of the block
                                                if (!imSynching && ImSynchedImage != "")
                                                {
                                                    string imsFile = SharedCode.General_Library.GetFileNameFromFullFileName( ImSynchedImage );
                                                    // An added line holds a quoted "@SQLERP" tag, the
                                                    // state name, the image name returned by
                                                    // GetFileNameFromFullFileName, four zeros and the
                                                    // column name. Setting the flag afterwards stops the
                                                    // end-of-file step from adding it a second time.
                                                    string imNewLine = @"""@SQLERP1"",""" + ApplicationShared.SynchedImThisRev + @""",""" + imsFile + @""",0,0,0,0,""" + ImColumnName + @"""";
                                                    updatedFile.Append( imNewLine + Environment.NewLine ); 
                                                    imSynching = true;
                                                }
                                                if (!imExpired && ImOutOfDateImage!="")
                                                {
                                                    string iheFile = SharedCode.General_Library.GetFileNameFromFullFileName( ImOutOfDateImage );
                                                    string iheNewLine = @"""@SQLERP2"",""" + ApplicationShared.SynchedImPreviousRev + @""",""" + iheFile + @""",0,0,0,0,""" + ImColumnName + @"""";
                                                    updatedFile.Append( iheNewLine + Environment.NewLine ); 
                                                    imExpired = true;
                                                }
                                                if (!imNever && ImNotSynchedImage != "" && ImNotSynchedImage != "-")
                                                {
                                                    string inaFile = SharedCode.General_Library.GetFileNameFromFullFileName( ImNotSynchedImage );
                                                    string inaNewLine = @"""@SQLERP3"",""" + ApplicationShared.SynchedImNever + @""",""" + inaFile + @""",0,0,0,0,""" + ImColumnName + @"""";
                                                    updatedFile.Append( inaNewLine + Environment.NewLine ); 
                                                    imNever = true;
                                                }
                                                #endregion
                                            }
                                            else if (cssName.ToUpper() == BomColumnName.ToUpper())
                                            {
                                                #region add BOM block into the end of the block
                                                if (!bomSynching && BomSynchedImage != "")
                                                {
                                                    string bSFile = SharedCode.General_Library.GetFileNameFromFullFileName( BomSynchedImage );
                                                    string bSNewLine = @"""@SQLERP4"",""" + ApplicationShared.SynchedBomThisRev + @""",""" + bSFile + @""",0,0,0,0,""" + BomColumnName + @"""";
                                                    updatedFile.Append( bSNewLine + Environment.NewLine ); 
                                                    bomSynching = true;
                                                }
                                                if (!bomExpired && BomOutOfDateImage!="")
                                                {
                                                    string bhFile = SharedCode.General_Library.GetFileNameFromFullFileName( BomOutOfDateImage );
                                                    string bhNewLine = @"""@SQLERP5"",""" + ApplicationShared.SynchedBomPreviousRev + @""",""" + bhFile + @""",0,0,0,0,""" + BomColumnName + @"""";
                                                    updatedFile.Append( bhNewLine + Environment.NewLine ); 
                                                    bomExpired = true;
                                                }
                                                if (!bomNever && BomNotSynchedImage != "" && BomNotSynchedImage != "-")
                                                {
                                                    string bNFile = SharedCode.General_Library.GetFileNameFromFullFileName( BomNotSynchedImage );
                                                    string bnaNewLine = @"""@SQLERP6"",""" + ApplicationShared.SynchedBomNever + @""",""" + bNFile + @""",0,0,0,0,""" + BomColumnName + @"""";
                                                    updatedFile.Append( bnaNewLine + Environment.NewLine ); 
                                                    bomNever = true;
                                                }
                                                #endregion
                                                
                                            }
                                        }
                                        // Updated for every line with four or more terms, whether
                                        // or not it matched a state, and only after the block-end
                                        // check has used the old value.
                                        cssName = css;
                                    }
                                    #endregion
                                } //if not a comment line
                            } //if there is data on the line
                        }
                        // Lines dropped for a "-" never state are the only ones that are not
                        // written.
                        if (writeLine)
                        {
                            updatedFile.Append( outLine + Environment.NewLine );
                        }
                    } //while reading the file
                    sr.Close();

                    #region add anything at the end
                    //if we got to the end of the file without adding missing settings
                    if (!imSynching && ImSynchedImage != "")
                    {
                        // Anything still missing is appended at the end, IM states first and then
                        // BOM. This covers the last block in the file, which never sees a column
                        // change, and states that had no line at all.
                        string imsFile = SharedCode.General_Library.GetFileNameFromFullFileName( ImSynchedImage );
                        string imNewLine = @"""@SQLERP1"",""" + ApplicationShared.SynchedImThisRev + @""",""" + imsFile + @""",0,0,0,0,""" + ImColumnName + @"""";
                        updatedFile.Append( imNewLine + Environment.NewLine );                        
                    }
                    if (!imExpired && ImOutOfDateImage!="")
                    {
                        string iheFile = SharedCode.General_Library.GetFileNameFromFullFileName( ImOutOfDateImage );
                        string iheNewLine = @"""@SQLERP2"",""" + ApplicationShared.SynchedImPreviousRev + @""",""" + iheFile + @""",0,0,0,0,""" + ImColumnName + @"""";
                        updatedFile.Append( iheNewLine + Environment.NewLine );                        
                    }
                    if (!imNever && ImNotSynchedImage != "" && ImNotSynchedImage != "-")
                    {
                        string inaFile = SharedCode.General_Library.GetFileNameFromFullFileName( ImNotSynchedImage );
                        string inaNewLine = @"""@SQLERP3"",""" + ApplicationShared.SynchedImNever + @""",""" + inaFile + @""",0,0,0,0,""" + ImColumnName + @"""";
                        updatedFile.Append( inaNewLine + Environment.NewLine );                        
                    }

                    if (!bomSynching && BomSynchedImage != "")
                    {
                        string bSFile = SharedCode.General_Library.GetFileNameFromFullFileName( BomSynchedImage );
                        string bSNewLine = @"""@SQLERP4"",""" + ApplicationShared.SynchedBomThisRev + @""",""" + bSFile + @""",0,0,0,0,""" + BomColumnName + @"""";
                        updatedFile.Append( bSNewLine + Environment.NewLine );                        
                    }
                    if (!bomExpired && BomOutOfDateImage!="")
                    {
                        string bhFile = SharedCode.General_Library.GetFileNameFromFullFileName( BomOutOfDateImage );
                        string bhNewLine = @"""@SQLERP5"",""" + ApplicationShared.SynchedBomPreviousRev + @""",""" + bhFile + @""",0,0,0,0,""" + BomColumnName + @"""";
                        updatedFile.Append( bhNewLine + Environment.NewLine );                        
                    }
                    if (!bomNever && BomNotSynchedImage != "" && BomNotSynchedImage != "-")
                    {
                        string bNFile = SharedCode.General_Library.GetFileNameFromFullFileName( BomNotSynchedImage );
                        string bnaNewLine = @"""@SQLERP6"",""" + ApplicationShared.SynchedBomNever + @""",""" + bNFile + @""",0,0,0,0,""" + BomColumnName + @"""";
                        updatedFile.Append( bnaNewLine + Environment.NewLine );      
                    }
                    #endregion

                    // An empty result still goes through the write below and leaves an empty file.
                    if (string.IsNullOrEmpty( updatedFile.ToString() ))
                    {
                        updatedFile.Append( "" );
                    }
                    FileInfo fInfo = new FileInfo(VcFile);
                    // The read-only state is remembered so the flag can be restored after writing.
                    bool bWasRO = fInfo.IsReadOnly;
                    if (bWasRO)
                    {
                        // If the flag cannot be cleared, retVal becomes false and the write below
                        // is skipped.
                        try { fInfo.IsReadOnly = false; }
                        catch (Exception ex) 
                        {
                            retVal = false;
                            SharedCode.Log.WriteError(ex,$"Unable to update visual cues - unable to make file writable: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());                           
                        }
                    }
                    if (retVal)
                    {
                        StreamWriter sw = null;
                        // false overwrites the file rather than appending; it is written as ASCII,
                        // as it was read.
                        try { sw = new StreamWriter(VcFile,false,Encoding.ASCII); }
                        catch (Exception ex) 
                        {
                            retVal = false;
                            sw = null;
                            SharedCode.Log.WriteError(ex,$"Unable to update visual cues - unable to open file as writable: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());
                        }

                        if (sw != null)
                        {
                            sw.Write(updatedFile.ToString());
                            sw.Close();
                            if (bWasRO)
                            {
                                // A failure here is only logged, and the result stays true because
                                // the file was written.
                                try { fInfo.IsReadOnly = true; }
                                catch (Exception ex) 
                                {
                                    SharedCode.Log.WriteError(ex,$"Unable to reset read only flag: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());                           
                                }
                            }
                        }
                    } 
                }
            }
            else
            {
                // The definition file is not created when it is missing; saving needs an existing
                // file to rewrite.
                retVal = false;
                SharedCode.Log.WriteError($"Unable to update visual cues - unable to locate definition file: {VcFile}",GetType().FullName,MethodBase.GetCurrentMethod().ToString());
            }
            
            
            SharedCode.Log.TraceEnd(GetType().FullName,MethodBase.GetCurrentMethod().ToString(),retVal.ToString());
            return retVal;
        }
        private string ReplaceVisualCueImage(string line, string fullFile)
        { 
            SharedCode.Log.TraceStart(GetType().FullName,MethodBase.GetCurrentMethod().ToString(),line + "|" + fullFile);
            string[] terms = line.Split( ',' );
            string fileName = SharedCode.General_Library.GetFileNameFromFullFileName( fullFile );
            string quoteMark = '"'.ToString();
            StringBuilder buildLine = new StringBuilder();
            // ix counts terms from 1, so ix == 3 is index 2, the same term LoadAllVCImages reads
            // as the image; ix == 1 lets the first term go in without a leading comma.
            int ix = 1;
            foreach (string term in terms)
            {
                string outTerm = term;
                if (ix == 3)
                {
                    outTerm = quoteMark + fileName + quoteMark;
                }
                if (ix == 1)
                {
                    buildLine.Append( outTerm );
                }
                else
                {
                    buildLine.Append( "," + outTerm );
                }
                ix++;
            }
            SharedCode.Log.TraceEnd(GetType().FullName,MethodBase.GetCurrentMethod().ToString(),line + "|" + fullFile + "|" + buildLine?.ToString());
            return buildLine.ToString();
        }
        #endregion
        
        #endregion
    }
}
