#pragma warning disable 1591
using static SharedCode;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace MW_ERP_Integration
{
    #region "Copy of ResolvingAssemblies Module for you to use. Do not Remove"
    //So I could reference objects in this project, I had to copy the module here, and hook into the events that this
    //module looks at using the call below, the rest of the module you can ignore as you need it, but keep it in there.
    //----------------------------------------------------

    internal static class ResolvingAssemblies
    {
        internal static bool EventsHandled;
        private static AssemblyResolverHelper _asmResolveHelp;
        private static AssemblyResolverHelper AsmResolveHelp
        {
            get
            {
                if (_asmResolveHelp is null)
                {
                    // Hooks the resolve handler on first use of the helper if SetEvents was not
                    // already called.
                    if (!EventsHandled)
                    {
                        ResolvingAssemblies.SetEvents();
                    }

                    _asmResolveHelp = new AssemblyResolverHelper();
                }

                return _asmResolveHelp;
            }
        }

        /// <summary>
        /// Each call adds the handler again, so it should run once; EventsHandled records that it
        /// has.
        /// </summary>
        internal static void SetEvents()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolvingAssemblies.CurrentDomain_AssemblyResolve;
            ResolvingAssemblies.EventsHandled = true;
        }

        //Dont do any logging because if you turned off the log events handler, this would error out because it can never resolve NLOG
        //if we decide to run without it.
        //and then from the calling routine, we would get another assembly resolve event (cycling between this and the calling routine)
        // which would not be fail because it is not handled in this module
        // therefore we omit it here, and rely on the calling routine to log the error
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var assemblyName = args.Name.Split(',')[0];
            bool doLogging = true;
            // Tracing while NLog itself is being resolved would need NLog loaded, raising this
            // event again and cycling, so logging is switched off for it alone.
            if (assemblyName.ToUpper() == "NLOG")
            {
                doLogging = false;
            }

            if (doLogging)
            {
                //log this event
                SharedCode.Log.TraceStart("SharedCode", MethodInfo.GetCurrentMethod().ToString(), assemblyName);
            }

            // doLogging is passed on so the helper also stays silent while NLog is being resolved.
            var assembly = AsmResolveHelp.ResolveThis(asmName: assemblyName, useLogging: doLogging);
            if (doLogging)
            {
                if (assembly is null)
                {
                    SharedCode.Log.TraceEnd("SharedCode", MethodInfo.GetCurrentMethod().ToString(),
                        assemblyName + "|Not Resolved");
                }
                else
                {
                    SharedCode.Log.TraceEnd("SharedCode", MethodInfo.GetCurrentMethod().ToString(),
                        assemblyName + "|Resolved");
                }
            }
            // Returning null lets the runtime go on and raise its normal load failure.
            return assembly;
        }
        #endregion
    }
}
