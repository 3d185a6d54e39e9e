// Stand-in for the PDM host program's API object (assembly MwPDMApi), written from the add-in's
// calls. The host is not rebuilt: its options, look-ups, language, user and database connection
// info come from a plain KEY=VALUE settings file that the MWPDMAPI_SETTINGS environment variable
// names (see stubs/MwPDMApi/sample.settings); the browser and working-set calls do only what a
// stand-in can.
using System;
using System.Collections.Generic;
using System.IO;

namespace MwPDMApi
{
    public class PdmApi
    {
        public const string SettingsVariable = "MWPDMAPI_SETTINGS";

        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the settings file named by MWPDMAPI_SETTINGS; with no file every value is empty.
        /// Lines starting with # are comments.
        /// </summary>
        public PdmApi()
        {
            string file = Environment.GetEnvironmentVariable(SettingsVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#"))
                {
                    settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        private string Setting(string key)
        {
            return settings.TryGetValue(key, out string value) ? value : "";
        }

        /// <summary>
        /// The host's option, from OPTION.&lt;name&gt;; never null.
        /// </summary>
        public string GetOption(string option)
        {
            return Setting("OPTION." + option);
        }

        /// <summary>
        /// The host's localized name for a key, from LOOKUP.&lt;key&gt;; empty when not set.
        /// </summary>
        public string LookUp(string key)
        {
            return Setting("LOOKUP." + key);
        }

        public string Lang => Setting("LANG");

        public string MyUserName => Setting("USER_NAME");

        public string MyUserId => Setting("USER_ID");

        public string MyDbwarmGroup => Setting("DBWARM_GROUP");

        public void GetDatabaseConnectionInfo(out string server, out string database, out string user, out string password)
        {
            server = Setting("DB_SERVER");
            database = Setting("DB_DATABASE");
            user = Setting("DB_USER");
            password = Setting("DB_PASSWORD");
        }

        /// <summary>
        /// The host groups linked documents; the stand-in knows no links, so a document's group is
        /// the document alone.
        /// </summary>
        public IEnumerable<long> GetLinkedGroup(long docUid, bool includeSelfOnly)
        {
            return new List<long> { docUid };
        }

        /// <summary>
        /// The host redraws its document browser; the stand-in has no browser.
        /// </summary>
        public void RefreshBrowser()
        {
            Console.WriteLine("PDM host stand-in: browser refresh requested");
        }

        /// <summary>
        /// The host opens a working set of the documents; the stand-in lists them.
        /// </summary>
        public void CreateWorkingSet(List<long> docUids)
        {
            Console.WriteLine("PDM host stand-in: working set of " + string.Join(",", docUids));
        }

        /// <summary>
        /// The host shows its file dialog; the stand-in has none, so no file is chosen.
        /// </summary>
        public string SelectAFile(string dir, string filter, string title)
        {
            return "";
        }
    }
}
