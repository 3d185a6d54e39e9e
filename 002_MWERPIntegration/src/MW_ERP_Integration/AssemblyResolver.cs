/*
 * Loads an assembly file by looking for one fixed file name in a list of folders. Subclasses
 * supply the file name, the extension and the folders, and Resolve walks the folders in list
 * order. The first file that loads without error is returned. Failed loads are logged and skipped,
 * and null is returned when nothing loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using static SharedCode;

namespace MW_ERP_Integration
{
    abstract class AssemblyResolver
    {
        public abstract string FileNameNoExt { get; }
        public abstract string FileExt { get; }
        /// <summary>
        /// Folders are searched in list order, so an earlier folder takes priority when several
        /// hold the file.
        /// </summary>
        public abstract List<string> PossibleFolders { get; }
        /// <summary>
        /// Resolves the specified use logging.
        /// </summary>
        /// <param name="useLogging">if set to <c>true</c> [use logging].</param>
        /// <returns></returns>
        public virtual Assembly Resolve(bool useLogging)
        {
            if (useLogging) { Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString()); }
            Assembly output = null;

            //Iterate through possible folders
            foreach (var folder in this.PossibleFolders)
            {
                // After a successful load the remaining folders are still iterated but skipped, so
                // the first loadable copy wins.
                if (output == null)
                {
                    // FileExt is appended directly to FileNameNoExt, so it has to carry its own
                    // leading dot.
                    string filePath = Path.Combine(folder, this.FileNameNoExt + this.FileExt);
                    if (File.Exists(filePath))
                    {
                        if (useLogging) { Log.WriteDebug("Will try to load: " + filePath, this.GetType().FullName, MethodBase.GetCurrentMethod().ToString()); }
                        try
                        {
                            output = Assembly.LoadFrom(filePath);
                        }
                        catch (Exception err)
                        {
                            // A load exception is logged and swallowed, and the loop moves on to
                            // the next folder, so one bad copy does not end the search.
                            output = null;
                            if (useLogging) { Log.WriteError(err, "Unable to Load Assembly: " + filePath, this.GetType().FullName, MethodBase.GetCurrentMethod().ToString()); }
                        }

                    }
                    else
                    {
                        if (useLogging) { Log.WriteDebug("Assembly not found: " + filePath, this.GetType().FullName, MethodBase.GetCurrentMethod().ToString()); }
                    }
                }
            }


            if (useLogging)
            {
                if (output == null) { Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), "Not Resolved"); }
                else { Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), "Resolved"); }
            }
            // Null when no folder holds a loadable file, which includes the case where
            // PossibleFolders is empty.
            return output;
        }


    }
}
