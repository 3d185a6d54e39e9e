/*
 * Small string, path, registry and environment helpers that keep no state between calls. Each
 * method is wrapped in a pair of SharedCode.Log trace calls: one logs the input on entry and the
 * other logs "input|result" on exit. The path helpers split only on backslashes and dots.
 * SeparateFullFileName feeds the file part from GetFileNameFromFullFileName into GetFileNameNoExt
 * and GetFileExtension. SubFoldersMatch compares two paths through GetOnlySubFolders.
 * GetDaldeRioSharedFolder is built on GetProgramFilesx86Dir, and IsApplicationInstalled either
 * tests one registry value or scans the machine's uninstall list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Xml.Linq;

namespace Dalderio.Addin.Integration
{
    internal class GeneralLibrary
    {
        /// <summary>
        /// Returns everything up to and including the last backslash, so "C:\a\b.txt" gives
        /// "C:\a\". A string with no backslash gives an empty result. Forward slashes are not
        /// treated as separators.
        /// </summary>
        internal string GetDirectoryFromFullFileName(string fullFileName)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fullFileName);

            string ret = "";
            int i = fullFileName.LastIndexOf(@"\");
            if (i >= 0)
            {
                ret = fullFileName.Substring(0, i);
                // The separator is put back, so a non-empty result always ends in a backslash and
                // a file name can be appended straight to it.
                ret += @"\";
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fullFileName + @"|" + ret);

            return ret;

        }

        /// <summary>
        /// Returns the text after the last backslash, so "C:\a\b.txt" gives "b.txt". A path ending
        /// in a backslash gives an empty string, and so does a bare name with no backslash: "b.txt"
        /// yields "" rather than itself.
        /// </summary>
        internal String GetFileNameFromFullFileName(String fullFileName)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fullFileName);

            string ret = "";
            int i = fullFileName.LastIndexOf(@"\");
            // The second test rules out a trailing backslash, where Substring(i + 1) would have
            // nothing to return.
            if (i >= 0 && i < fullFileName.Length - 1)
            {
                ret = fullFileName.Substring(i + 1);
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fullFileName + @"|" + ret);

            return ret;

        }



        /// <summary>
        /// Cuts at the last dot, so "a.b.txt" gives "a.b"; a name with no dot is given back whole.
        /// </summary>
        internal String GetFileNameNoExt(String fileName)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fileName);

            string ret = fileName;
            int i = fileName.LastIndexOf(".");
            if (i >= 0)
            {
                ret = fileName.Substring(0, i);
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fileName + @"|" + ret);

            return ret;

        }

        /// <summary>
        /// Returns the extension with its dot, cut at the last dot, so "a.b.txt" gives ".txt". A
        /// name with no dot, or one ending in a dot such as "a.", gives an empty string.
        /// SeparateFullFileName passes only the file part, so a dot in a folder name cannot be
        /// taken as the extension there.
        /// </summary>
        internal String GetFileExtension(String fileName)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fileName);

            string ret = "";
            int i = fileName.LastIndexOf(".");
            if (i >= 0 && i < fileName.Length - 1)
            {
                ret = fileName.Substring(i);
                if (ret.Substring(0, 1) != ".")
                {
                    ret = "." + ret;
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fileName + @"|" + ret);

            return ret;

        }



        /// <summary>
        /// Fills all three ref outputs from one path: "C:\a\b.c.txt" gives "C:\a\", "b.c" and
        /// ".txt". The name step needs a backslash, so a bare "b.txt" gives an empty directory, an
        /// empty name and an empty extension.
        /// </summary>
        internal void SeparateFullFileName(String fullFileName, ref String fileDir, ref String fileNameNoExt, ref String fileExt)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fullFileName);

            fileDir = GetDirectoryFromFullFileName(fullFileName);
            string fileName = GetFileNameFromFullFileName(fullFileName);
            fileNameNoExt = GetFileNameNoExt(fileName);
            fileExt = GetFileExtension(fileName);

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fullFileName + @"|" + fileDir + @"|" + fileNameNoExt + @"|" + fileExt);

        }

        /// <summary>
        /// Builds a local-time stamp made of year, month and day, then an underscore, then hour,
        /// minute and second, with hours on the 24-hour clock. Every part except the year is padded
        /// to two digits. For example, 9:05:03 gives "090503" after the underscore, so stamps of
        /// equal length sort correctly as text.
        /// </summary>
        internal String GetDateAndTimeString()
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString());

            String ret = "";

            // DateTime.Now is read once, so every part comes from the same instant.
            DateTime now = DateTime.Now;
            String myYear = now.Year.ToString();
            String myMonth = now.Month.ToString();
            String myDay = now.Day.ToString();
            String myHour = now.Hour.ToString();
            String myMinute = now.Minute.ToString();
            String mySecond = now.Second.ToString();

            // Month, day, hour, minute and second never exceed two digits, so each loop adds at
            // most one zero.
            while (myMonth.Length < 2)
            {
                myMonth = "0" + myMonth;
            }
            while (myDay.Length < 2)
            {
                myDay = "0" + myDay;
            }
            while (myHour.Length < 2)
            {
                myHour = "0" + myHour;
            }
            while (myMinute.Length < 2)
            {
                myMinute = "0" + myMinute;
            }
            while (mySecond.Length < 2)
            {
                mySecond = "0" + mySecond;
            }

            ret = myYear + myMonth + myDay + "_" + myHour + myMinute + mySecond;

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                ret);

            return ret;
        }

        /// <summary>
        /// Turns a spreadsheet column name into its 1-based number by reading it as base 26 with
        /// A=1. Each letter's value is added to 26 times the running total. For "AB", A gives 1,
        /// then B gives 1*26+2 = 28. Input is uppercased first, so "ab" also gives 28, and an empty
        /// string gives 0.
        /// </summary>
        internal int GetExcelColumnNumberFromLetter(string ColumnLetter)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(), ColumnLetter);

            string upperColumnLetter = ColumnLetter.ToUpper();

            int ret = 0;

            if (upperColumnLetter.Length > 0)
            {
                int Curr = 0;

                foreach (char c in upperColumnLetter)
                {
                    decimal i = Convert.ToInt32(c);
                    // The character code is taken as a number; 'A' is 65, so subtracting 64 maps A
                    // to 1 and Z to 26.
                    int l = (int)(i - 64);
                    ret = Curr + l;
                    // Curr holds the total shifted up one base-26 place, ready for the next
                    // letter. After the last letter it is not used again.
                    Curr = ret * 26;
                }

            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                ColumnLetter + @"|" + ret.ToString());

            return ret;

        }

        /// <summary>
        /// Keeps ASCII digits and the letters A to Z in their original case and turns every other
        /// character, spaces and accented letters included, into an underscore. For example, "a-B
        /// 1" gives "a_B_1". The output always has the same length as the input.
        /// </summary>
        internal String ReplaceSpecialCharacters(String origVal)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                origVal);

            StringBuilder sbFinal = new StringBuilder("");

            for (int p = 0; p < origVal.Length; p++)
            {
                String c = origVal.Substring(p, 1);
                String newChar;
                // The switch tests the uppercased character so lower-case letters hit the A to Z
                // cases, but the appended value is the original c, which keeps its case.
                switch (c.ToUpper())
                {
                    case "0": { newChar = c; break; }
                    case "1": { newChar = c; break; }
                    case "2": { newChar = c; break; }
                    case "3": { newChar = c; break; }
                    case "4": { newChar = c; break; }
                    case "5": { newChar = c; break; }
                    case "6": { newChar = c; break; }
                    case "7": { newChar = c; break; }
                    case "8": { newChar = c; break; }
                    case "9": { newChar = c; break; }
                    case "A": { newChar = c; break; }
                    case "B": { newChar = c; break; }
                    case "C": { newChar = c; break; }
                    case "D": { newChar = c; break; }
                    case "E": { newChar = c; break; }
                    case "F": { newChar = c; break; }
                    case "G": { newChar = c; break; }
                    case "H": { newChar = c; break; }
                    case "I": { newChar = c; break; }
                    case "J": { newChar = c; break; }
                    case "K": { newChar = c; break; }
                    case "L": { newChar = c; break; }
                    case "M": { newChar = c; break; }
                    case "N": { newChar = c; break; }
                    case "O": { newChar = c; break; }
                    case "P": { newChar = c; break; }
                    case "Q": { newChar = c; break; }
                    case "R": { newChar = c; break; }
                    case "S": { newChar = c; break; }
                    case "T": { newChar = c; break; }
                    case "U": { newChar = c; break; }
                    case "V": { newChar = c; break; }
                    case "W": { newChar = c; break; }
                    case "X": { newChar = c; break; }
                    case "Y": { newChar = c; break; }
                    case "Z": { newChar = c; break; }
                    default: { newChar = "_"; break; }
                }
                sbFinal.Append(newChar);
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                origVal + @"|" + sbFinal.ToString());

            return sbFinal.ToString();

        }

        /// <summary>
        /// Finds the first item equal to valueToFind, ignoring case, and returns the item right
        /// after it: with ["A","b","C"] and "B" the result is "C". No match, or a match on the last
        /// item, gives an empty string. With duplicates only the first match counts.
        /// </summary>
        internal String GetNextValueInList(String valueToFind, List<String> ListToSearch)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                valueToFind + @"|list count: " + ListToSearch.Count.ToString());

            String ret = "";

            bool found = false;

            foreach (string item in ListToSearch)
            {
                // found is set on the matching item and only acted on at the next one, which is
                // why the match itself is never returned.
                if (found)
                {
                    ret = item;
                    break;
                }
                else if (item.ToUpper() == valueToFind.ToUpper())
                {
                    found = true;
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                valueToFind + @"|" + ret);

            return ret;
        }

        /// <summary>
        /// True only for "1", "TRUE", "YES", "T", "Y" or "X" in any letter case. The text is not
        /// trimmed, so " yes" with a leading space gives false, as does any other value.
        /// </summary>
        internal bool StringMeansTrue(String stringToTest)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                stringToTest);

            bool ret = false;

            switch (stringToTest.ToUpper())
            {
                case "1": { ret = true; break; }
                case "TRUE": { ret = true; break; }
                case "YES": { ret = true; break; }
                case "T": { ret = true; break; }
                case "Y": { ret = true; break; }
                case "X": { ret = true; break; }
                default: { ret = false; break; }
            }

            SharedCode.Log.TraceEnd(
                GetType().FullName,
                 System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                 stringToTest + "|" + ret.ToString());

            return ret;
        }

        /// <summary>
        /// Counts the characters of myString that equal myChar exactly, with case mattering:
        /// "a.b.c" and '.' give 2, and an empty string gives 0.
        /// </summary>
        internal long CountCharacter(String myString, char myChar)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                myString + "|" + myChar.ToString());

            long counter = 0;
            int cur = 0;

            while (cur < myString.Length)
            {
                char testChar = System.Convert.ToChar(myString.Substring(cur, 1));
                if (testChar == myChar)
                {
                    counter = counter + 1;
                }
                cur = cur + 1;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                myString + "|" + myChar.ToString() + "|" + counter.ToString());

            return counter;
        }

        internal bool IsEven(long i)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                i.ToString());

            bool ret = false;

            // The remainder is 0 for even numbers of either sign. A negative odd value such as -3
            // leaves -1, which also gives false.
            if (i % 2 == 0)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                i.ToString() + "|" + ret.ToString());

            return ret;
        }

        /// <summary>
        /// Accepts a format only if formatting the current time with it succeeds and yields
        /// non-empty text; null, empty or whitespace-only formats are rejected at once. Unknown
        /// characters in a custom format are copied through, so most longer strings pass. A single
        /// character that is not a standard format specifier throws and is rejected.
        /// </summary>
        internal bool IsValidDateTimeFormat(string dtFormat)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                dtFormat);

            bool ret = true;

            if (!String.IsNullOrEmpty(dtFormat) && !String.IsNullOrWhiteSpace(dtFormat))
            {
                DateTime testDateTime = System.DateTime.Now;
                bool exception = false;
                string testStr = "";

                try
                {
                    testStr = testDateTime.ToString(dtFormat);
                }
                catch (Exception)
                {
                    exception = true;
                    testStr = "";
                }

                if (!exception && testStr != "")
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                dtFormat + @"|" + ret.ToString());


            return ret;
        }

        /// <summary>
        /// Picks the 32-bit Program Files folder. A 64-bit process (pointer size 8), or a 32-bit
        /// process under WOW64 where PROCESSOR_ARCHITEW6432 is set, reads ProgramFiles(x86).
        /// Otherwise the system is 32-bit and ProgramFiles is already that folder.
        /// </summary>
        internal string GetProgramFilesx86Dir()
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString());

            string ret = "";
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                ret = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                ret = Environment.GetEnvironmentVariable("ProgramFiles");
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                ret);

            return ret;
        }

        internal string GetDaldeRioSharedFolder()
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // The Common Files path is built on the detected folder, so it follows the machine's
            // actual Program Files location.
            string ret = Path.Combine(GetProgramFilesx86Dir(), "Common Files", "Dalderio", "Shared");

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                ret);

            return ret;
        }

        /// <summary>
        /// Reports whether an application looks installed. One name, compared ignoring case, is
        /// judged only by whether a registry PATH value is non-blank. Every other name is matched
        /// against the DisplayName of each entry under the machine's Uninstall key.
        /// </summary>
        internal bool IsApplicationInstalled(string appName)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                appName);

            bool found = false;

            if (appName.ToUpper() == "CADLINK")
            {
                //We have to check differently for this because the registry key was put in by a different program (so the check is unreliable)

                string versionPath = SharedCode.General_Library.ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElbeRia Software", "PATH");

                if ((String.IsNullOrEmpty(versionPath)) || (String.IsNullOrWhiteSpace(versionPath)))
                {
                    //not found
                }
                else
                {
                    found = true;
                }

            }
            else
            {

                try
                {

                    // Registry.LocalMachine opens the process's own registry view, so a 32-bit
                    // process on 64-bit Windows searches the redirected 32-bit Uninstall list.
                    string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                    using (Microsoft.Win32.RegistryKey parentkey =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName))
                    {
                        foreach (string subkeyName in parentkey.GetSubKeyNames())
                        {
                            // A subkey that cannot be opened returns null and is passed over.
                            using (Microsoft.Win32.RegistryKey apps = parentkey.OpenSubKey(subkeyName))
                            {
                                var aValue = apps?.GetValue("DisplayName");
                                if (aValue != null)
                                {
                                    String checkValue = aValue.ToString();
                                    if (!String.IsNullOrEmpty(checkValue) && !String.IsNullOrWhiteSpace(checkValue))
                                    {
                                        // The match is a trimmed, case-insensitive prefix test, so
                                        // "Foo" matches both "Foo Suite 2" and "Foobar". The first
                                        // hit ends the loop.
                                        if (checkValue.ToUpper().Trim().StartsWith(appName.ToUpper().Trim()))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    SharedCode.Log.WriteError(ex,
                        "Excpetion reading registry",
                        GetType().FullName,
                        System.Reflection.MethodBase.GetCurrentMethod().ToString());
                    // Any failure is logged and reported as not installed, including a missing
                    // Uninstall key that leaves parentkey null.
                    found = false;
                }

            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                appName + "|" + found.ToString());

            return found;

        }

        /// <summary>
        /// Reads one value by a full key path, such as one starting with HKEY_LOCAL_MACHINE, and
        /// returns it as text. A missing value name returns the "" default. A missing key makes
        /// Registry.GetValue return null, so ToString throws; that error and any other is logged
        /// and also gives "".
        /// </summary>
        internal String ReadRegistryValue(String key, String valueName)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                 System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                 key + "|" + valueName);

            string ret = "";

            try
            {
                ret = Microsoft.Win32.Registry.GetValue(key, valueName, "").ToString();
            }
            catch (Exception ex)
            {
                ret = "";
                SharedCode.Log.WriteError(ex,
                    "Exception reading registry " + key + "   " + valueName,
                    GetType().FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().ToString());
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                 System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                 key + "|" + valueName + "|" + ret);

            return ret;

        }

        /// <summary>
        /// Strips the server or drive from a path and returns the rest from the next backslash on.
        /// "\\srv\data\proj" loses its first two characters, then everything before the next
        /// backslash, giving "\data\proj"; "D:\data\proj" gives the same. Blank input, or no
        /// backslash after the first segment, gives "".
        /// </summary>
        internal string GetOnlySubFolders(string fileDir)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fileDir);

            string ret = "";

            if (!String.IsNullOrEmpty(fileDir) && !String.IsNullOrWhiteSpace(fileDir))
            {
                string wipedServerName = fileDir;

                // When the path starts with a backslash, as a UNC path does, the first two
                // characters are dropped so the server name becomes the first segment.
                if (fileDir.StartsWith(@"\") && fileDir.Length > 2)
                {
                    wipedServerName = fileDir.Substring(2);
                }

                var slashIdx = wipedServerName.IndexOf(@"\");

                if (slashIdx > 0 && slashIdx < wipedServerName.Length)
                {
                    ret = wipedServerName.Substring(slashIdx);
                }

            }

            SharedCode.Log.TraceEnd(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                fileDir + "|" + ret);


            return ret;

        }

        /// <summary>
        /// Compares two folders by their part below the server or drive, ignoring letter case and a
        /// trailing backslash, so "\\srv1\data\proj" and "D:\data\proj\" match. Two inputs with no
        /// folder part, such as "C:" and "", both reduce to "" and also count as a match.
        /// </summary>
        internal bool SubFoldersMatch(string folder1, string folder2)
        {
            SharedCode.Log.TraceStart(GetType().FullName,
                System.Reflection.MethodBase.GetCurrentMethod().ToString(),
                folder1 + "|" + folder2);

            bool ret = false;

            string f1Sub = GetOnlySubFolders(folder1);
            string f2Sub = GetOnlySubFolders(folder2);

            // The backslash is added only to a non-empty part, so an empty result stays "" and is
            // not turned into "\".
            if (f1Sub != "")
            {
                if (!f1Sub.EndsWith(@"\"))
                {
                    f1Sub = f1Sub + @"\";
                }
            }

            if (f2Sub != "")
            {
                if (!f2Sub.EndsWith(@"\"))
                {
                    f2Sub = f2Sub + @"\";
                }
            }

            if (f1Sub.ToUpper() == f2Sub.ToUpper())
            {
                ret = true;
            }

            SharedCode.Log.TraceEnd(GetType().FullName,
               System.Reflection.MethodBase.GetCurrentMethod().ToString(),
               folder1 + "|" + folder2 + "|" + ret.ToString());


            return ret;

        }


    }
}
