using MW_ERP_Integration;
using System.Collections.Generic;

namespace Dalderio.Addin.Integration
{
    /// <summary>
    /// Locates Dalderio.Addin.Integration.dll in the folder stored as PATH under the same registry
    /// key used for the CADLINK install check.
    /// </summary>
    internal class DalderioAddinIntegration_AsmResolver : AssemblyResolver
    {
        public override string FileNameNoExt => "Dalderio.Addin.Integration";

        public override string FileExt => ".dll";

        public override List<string> PossibleFolders
        {
            get
            {
                List<string> ret = new List<string>();

                var installFolder = SharedCode.General_Library.ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElbeRia Software", "PATH");

                // A missing value reads as "", leaving the list empty rather than adding a blank
                // folder.
                if (installFolder != "")
                {
                    ret.Add(installFolder);
                }

                return ret;
            }
        }
    }
}
