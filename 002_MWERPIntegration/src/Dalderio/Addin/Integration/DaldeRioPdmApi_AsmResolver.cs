using MW_ERP_Integration;
using System.Collections.Generic;

namespace Dalderio.Addin.Integration
{
    /// <summary>
    /// Locates MwPDMApi.dll in the Dalderio shared folder at a fixed path.
    /// </summary>
    internal class DaldeRioPdmApi_AsmResolver : AssemblyResolver
    {
        public override string FileNameNoExt => "MwPDMApi";

        public override string FileExt => ".dll";

        public override List<string> PossibleFolders
        {
            get
            {
                List<string> ret = new List<string>();
                // This path is fixed and does not follow GetDaldeRioSharedFolder when Program
                // Files is elsewhere.
                ret.Add(@"C:\Program Files (x86)\Common Files\Dalderio\Shared");
                return ret;
            }
        }
    }
}
