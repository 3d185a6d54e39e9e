/*
 * Provides the name, extension and single search folder that the AssemblyResolver base reads when
 * it locates this library.
 */
using System.Collections.Generic;

namespace MW_ERP_Integration.Shared_Code
{
    /// <summary>
    /// Resolves GARVAREN.Common.dll from a fixed shared folder for the AssemblyResolver base.
    /// </summary>
    class GarvarenCommon_AsmResolver : AssemblyResolver
    {
        #region overridden properties
        public override string FileNameNoExt
        {
            get { return "GARVAREN.Common"; }
        }
        public override string FileExt
        {
            get { return ".dll"; }
        }
        /// <summary>
        /// A new one-entry list is built on every read, so a caller that changes it does not affect
        /// later reads.
        /// </summary>
        public override List<string> PossibleFolders
        {
            get
            {
                List<string> retVal = new List<string>();
                retVal.Add(@"C:\Program Files (x86)\Common Files\Dalderio\GARVAREN\Shared");
                return retVal;
            }
        }
        #endregion
    }
}
