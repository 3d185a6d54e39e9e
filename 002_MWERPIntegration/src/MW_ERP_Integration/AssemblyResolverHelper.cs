/*
 * Turns an assembly name string into a loaded assembly. ResolveThis first maps the string to an
 * AsmNames member with GetAsmName. ResolveFromEnum then picks the matching resolver for that
 * member, and the resolver's Resolve searches its folders. Names that match no member, or that map
 * to Undefined, return null without any file lookup. Each step writes trace start and end entries
 * when useLogging is set.
 */
using Dalderio.Addin.Integration;
using System;
using System.Reflection;

namespace MW_ERP_Integration
{
    class AssemblyResolverHelper
    {
        /// <summary>
        /// The member names also serve as the recognised assembly names, because GetAsmName
        /// compares incoming strings with each member's text. Renaming a member therefore changes
        /// which names resolve.
        /// </summary>
        private enum AsmNames
        {
            /// <summary>
            /// Undefined marks "no match"; it has no case in the switch, so it never leads to a
            /// resolver.
            /// </summary>
            Undefined,
            MwPdmApi,
            NLog,
            Dalderio_Addin_Integration,
            GARVAREN,
            GARVAREN_COMMON
        }
        /// <summary>
        /// Resolves from enum.
        /// </summary>
        /// <param name="aName">A name.</param>
        /// <param name="useLogging">if set to <c>true</c> [use logging].</param>
        /// <returns></returns>
        private Assembly ResolveFromEnum(AsmNames aName, bool useLogging)
        {
            if (useLogging) { SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), aName.ToString()); }
            AssemblyResolver resolver = null;
            Assembly output = null;

            // Each call creates a new resolver instance, so no state is kept between lookups. A
            // member without a case leaves resolver null, and the method returns null.
            switch (aName)
            {
                case AsmNames.MwPdmApi:
                    resolver = new DaldeRioPdmApi_AsmResolver();
                    break;
                case AsmNames.NLog:
                    resolver = new NLog_AsmResolver();
                    break;
                case AsmNames.Dalderio_Addin_Integration:
                    resolver = new DalderioAddinIntegration_AsmResolver();
                    break;
                case AsmNames.GARVAREN:
                    resolver = new MW_ERP_Integration.Shared_Code.GarvarenLicensing_AsmResolver();
                    break;
                case AsmNames.GARVAREN_COMMON:
                    resolver = new MW_ERP_Integration.Shared_Code.GarvarenCommon_AsmResolver();
                    break;
            }

            // The resolver's Resolve gets the same useLogging flag, so its folder-by-folder trace
            // nests under this method's trace.
            if (resolver != null) { output = resolver.Resolve(useLogging); }

            if (useLogging)
            {
                if (output == null) { SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), aName.ToString() + "|Not Resolved"); }
                else { SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), aName.ToString() + "|Resolved"); }
            }
            return output;
        }
        /// <summary>
        /// Gets the name of the asm.
        /// </summary>
        /// <param name="asmName">Name of the asm.</param>
        /// <param name="useLogging">if set to <c>true</c> [use logging].</param>
        /// <returns></returns>
        private AsmNames GetAsmName(string asmName, bool useLogging)
        {
            if (useLogging) { SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), asmName); }
            AsmNames output = AsmNames.Undefined;

            // Enum.GetValues lists members in ascending value order, so Undefined is tested first.
            // An input of "undefined" matches it and still resolves to nothing.
            Array aNames = Enum.GetValues(typeof(AsmNames));
            foreach (var aName in aNames)
            {
                // Comparison ignores case, and an underscore in a member name may also stand for a
                // dot. For example, "dalderio.addin.integration" matches
                // Dalderio_Addin_Integration, and "GARVAREN.COMMON" matches GARVAREN_COMMON. Because the
                // input is upper-cased, a null asmName throws here.
                if (aName.ToString().ToUpper() == asmName.ToUpper() ||
                    aName.ToString().Replace("_", ".").ToUpper() == asmName.ToUpper()
                    )
                {
                    output = (AsmNames)aName;
                    // Matching stops at the first member that fits, so output keeps that member.
                    break;
                }
            }
            if (useLogging) { SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), asmName + "|" + output.ToString()); }
            return output;
        }


        /// <summary>
        /// asmName is compared as a whole string. A full display name that carries version or
        /// culture details matches no member and yields null, so callers need to pass the bare
        /// simple name.
        /// </summary>
        internal Assembly ResolveThis(string asmName, bool useLogging)
        {
            if (useLogging) { SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), asmName); }
            Assembly output = null;

            AsmNames aName = GetAsmName(asmName, useLogging);
            // Unrecognised names skip resolution entirely and fall through to the null result.
            if (aName != AsmNames.Undefined) { output = ResolveFromEnum(aName, useLogging); }

            if (useLogging)
            {
                if (output == null) { SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), asmName + "|Not Resolved"); }
                else { SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), asmName + "|Resolved"); }
            }
            return output;
        }

    }

}
