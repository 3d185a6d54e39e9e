/*
 * Gives the AssemblyResolver base the file name NLog.dll and one fixed candidate folder under the
 * 32-bit Program Files path, which stays the same wherever Program Files is actually installed.
 */
using MW_ERP_Integration;
using System.Collections.Generic;

namespace Dalderio.Addin.Integration
{
    /// <summary>
    /// Locates NLog.dll in a fixed GARVAREN shared folder.
    /// </summary>
    internal class NLog_AsmResolver : AssemblyResolver
    {
        public override string FileNameNoExt => "NLog";

        public override string FileExt => ".dll";

        public override List<string> PossibleFolders
        {
            get
            {
                List<string> ret = new List<string>();
                ret.Add(@"C:\Program Files (x86)\Common Files\Dalderio\GARVAREN\Shared");
                return ret;
            }
        }
    }
}
