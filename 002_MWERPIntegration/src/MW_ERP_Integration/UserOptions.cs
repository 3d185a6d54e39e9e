using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using static SharedCode;

namespace MW_ERP_Integration
{
    /// <summary>
    /// The user's own logging choices, kept per user in UserOptions.xml beside the window positions
    /// (application data folder, GARVAREN\MWERPIntegration). Loaded when created, written by SaveMe;
    /// ApplicationShared.ApplicationChecksAtStartup applies them to the logger. Without a file, debug
    /// and trace logging is off and info and warning logging is on.
    /// </summary>
    public class UserOptions
    {
        private readonly string optionsFile;

        public bool LogDebugAndTrace { get; set; } = false;
        public bool LogWarningsAndInfo { get; set; } = true;

        public UserOptions() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARVAREN", "MWERPIntegration", "UserOptions.xml"))
        {
        }

        internal UserOptions(string file)
        {
            optionsFile = file;
            LoadMe();
        }

        /// <summary>
        /// An unreadable file is logged and leaves the defaults; an element left out keeps its
        /// default.
        /// </summary>
        private void LoadMe()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), optionsFile);
            if (File.Exists(optionsFile))
            {
                try
                {
                    XElement xmlDoc = XElement.Load(optionsFile);
                    foreach (XElement anElement in xmlDoc.Elements())
                    {
                        switch (anElement.Name.ToString())
                        {
                            case "LogDebugAndTrace":
                                LogDebugAndTrace = General_Library.StringMeansTrue(anElement.Value.Trim());
                                break;
                            case "LogWarningsAndInfo":
                                LogWarningsAndInfo = General_Library.StringMeansTrue(anElement.Value.Trim());
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteError(e, "Unable to load the user options file as XML: " + optionsFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), LogDebugAndTrace.ToString() + "|" + LogWarningsAndInfo.ToString());
        }

        /// <summary>
        /// Returns false, with a translated errMsg, when the file cannot be written.
        /// </summary>
        internal bool SaveMe(ref string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), optionsFile);
            bool retVal = false;
            errMsg = "";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(optionsFile));
                XElement xe = new XElement("UserOptions",
                    new XElement("LogDebugAndTrace", Convert.ToInt32(LogDebugAndTrace).ToString()),
                    new XElement("LogWarningsAndInfo", Convert.ToInt32(LogWarningsAndInfo).ToString()));
                xe.Save(optionsFile);
                retVal = true;
            }
            catch (Exception e)
            {
                Log.WriteError(e, "Unable to write the user options file: " + optionsFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                errMsg = ApplicationShared.MyLocalizer.TranslateThis("Unable to write to file:") + " " + optionsFile;
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }
    }
}
