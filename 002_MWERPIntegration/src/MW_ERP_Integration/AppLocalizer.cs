/*
 * Translates message keys into localized text read from a key=value file picked by the current
 * language of SharedCode.MyMwPdmApi. The file path is built from the PAR_DIR option and cached
 * once it resolves. On the first TranslateThis call the whole file is loaded into a dictionary
 * keyed by uppercased key. Later misses rescan the file and cache any match. When no text is
 * found, the original message is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MW_ERP_Integration
{    
    class AppLocalizer
    {
        /// <summary>
        /// Set before LoadAll runs, so the file is bulk-loaded at most once per instance, even if
        /// that load throws.
        /// </summary>
        private bool fileRead = false;
        private const string englishFile = "ENGLISH.MSG";
        private const string frenchFile = "FRENCH.MSG";
        private const string germanFile = "GERMAN.MSG";
        private const string spanishFile = "SPANISH.MSG";
        private const string italianFile = "ITALIAN.MSG";
        private string _fileToUse;
        /// <summary>
        /// Resolves again on every access while _fileToUse is still empty. For a language code
        /// outside the five cases, such as "PT", it stays null, File.Exists(null) is false, and no
        /// file is ever read.
        /// </summary>
        private string FileToUse
        {
            get
            {
                if (String.IsNullOrEmpty(_fileToUse) || String.IsNullOrWhiteSpace(_fileToUse))
                {
                    string folder = SharedCode.MyMwPdmApi.GetOption("PAR_DIR");
                    string methDir = System.IO.Path.Combine(folder, "IXTADOR ERP Integration");
                    switch (SharedCode.MyMwPdmApi.Lang)
                    {
                        case "EN":
                            _fileToUse = System.IO.Path.Combine(methDir, englishFile);
                            break;
                        case "ES":
                            _fileToUse = System.IO.Path.Combine(methDir, spanishFile);
                            break;
                        case "FR":
                            _fileToUse = System.IO.Path.Combine(methDir, frenchFile);
                            break;
                        case "IT":
                            _fileToUse = System.IO.Path.Combine(methDir, italianFile);
                            break;
                        case "DE":
                            _fileToUse = System.IO.Path.Combine(methDir, germanFile);
                            break;
                        default:
                            break;
                    }
                }
                return _fileToUse;
            }
        }
        private Dictionary<string, string> _allValues;
        /// <summary>
        /// Holds translations keyed by the uppercased key text. It is created on first access, so
        /// callers never see null.
        /// </summary>
        private Dictionary<string, string> AllValues
        {
            get 
            {
                if (_allValues == null)
                {
                    _allValues = new Dictionary<string, string>();
                }
                return _allValues;
            }
        }
        /// <summary>
        /// Parses each line: tabs become spaces, the line is trimmed, then split at the first '='.
        /// For "HELLO = Bonjour" the key is "HELLO " and the value is " Bonjour", because the
        /// spaces around '=' are kept. When a key appears twice, the first entry wins.
        /// </summary>
        private void LoadAll()
        {
            if (File.Exists(FileToUse))
            {
                using (var sr = new StreamReader(FileToUse, System.Text.Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        string curLine = sr.ReadLine();
                        if (curLine.Length > 0)
                        {
                            curLine = curLine.Replace("\t", " ");
                            curLine = curLine.Trim();
                            if (curLine.Length > 0)
                            {
                                int splitIdx = curLine.IndexOf("=");
                                // Skips lines with no '=' (-1), a leading '=' (empty key) or a
                                // trailing '=' (empty value). A stored value is therefore never
                                // empty.
                                if (splitIdx > 0 && splitIdx < curLine.Length - 1)
                                {
                                    string curKey = curLine.Substring(0, splitIdx);
                                    string curVal = curLine.Substring(splitIdx + 1);                                    
                                    if (!(AllValues.ContainsKey(curKey.ToUpper())))
                                    {
                                        AllValues.Add(curKey.ToUpper(), curVal);
                                    }                                   
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Lookup is case-insensitive because both stored keys and the message are uppercased.
        /// Cache hits return at once. Misses fall through to a full file scan.
        /// </summary>
        internal string TranslateThis(string message)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), message);
            string retVal = "";
            if (fileRead == false)
            {
                fileRead = true;
                LoadAll();
            }
            if (AllValues.ContainsKey(message.ToUpper()))
            {
                retVal = AllValues[message.ToUpper()];
            }
            else 
            {
                // After LoadAll, a scan can only match an entry whose key differs from an earlier
                // duplicate, or one added to the file after loading. The scan stops at the first
                // match.
                if (System.IO.File.Exists(FileToUse))
                {
                    using (var sr = new StreamReader(FileToUse, System.Text.Encoding.UTF8))
                    {
                        while (!sr.EndOfStream)
                        {
                            string curLine = sr.ReadLine();
                            if (curLine.Length > 0)
                            {
                                curLine = curLine.Replace("\t", " ");
                                curLine = curLine.Trim();
                                if (curLine.Length > 0)
                                {                                
                                    int splitIdx = curLine.IndexOf("=");
                                    if (splitIdx > 0 && splitIdx < curLine.Length - 1)
                                    {
                                        string curKey = curLine.Substring(0, splitIdx);
                                        string curVal = curLine.Substring(splitIdx + 1);
                                        if (curKey.ToUpper() == message.ToUpper())
                                        {
                                            retVal = curVal;
                                            // Cannot collide, since ContainsKey returned false for
                                            // this key above.
                                            AllValues.Add(message.ToUpper(), retVal);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        sr.Close();
                    } 
                } 
                else
                {
                    SharedCode.Log.WriteDebug("File not found: " + FileToUse, this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }                
            }
            // An empty result can only mean "not found", because lines with an empty value are
            // never stored. The message then translates to itself, so "Save" stays "Save".
            if (retVal == "")
            {
                SharedCode.Log.WriteDebug("Message not found: " + message, this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
                retVal = message;
            }
            // Logs the input and result joined by '|', e.g. "Save|Enregistrer".
            SharedCode.Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), message + "|" + retVal);
            return retVal;
        }
    }
}
