using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Does the host's part and no more: creates the add-in's Application and calls the entry point
/// named on the command line, with the rest of the command line as its arguments, e.g.
/// "HostExample.exe PushBomData 1234 DBWBOM_MAIN.TXT".
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: HostExample <entry point> [arguments]");
            return 1;
        }
        MW_ERP_Integration.Application addIn = new MW_ERP_Integration.Application();
        MethodInfo entry = typeof(MW_ERP_Integration.ApplicationInterface).GetMethod(args[0]);
        if (entry == null)
        {
            Console.WriteLine("No entry point " + args[0]);
            return 1;
        }
        ParameterInfo[] parameters = entry.GetParameters();
        try
        {
            object[] values = parameters.Select((p, i) => Convert.ChangeType(i + 1 < args.Length ? args[i + 1] : "", p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType)).ToArray();
            object result = entry.Invoke(addIn, values);
            Console.WriteLine(args[0] + " returned " + (result ?? "(void)"));
            foreach (ParameterInfo p in parameters.Where(q => q.ParameterType.IsByRef))
            {
                Console.WriteLine(p.Name + " = " + values[p.Position]);
            }
            return 0;
        }
        catch (FormatException)
        {
            Console.WriteLine("Usage: HostExample " + args[0] + string.Concat(parameters.Select(p => " <" + p.Name + ">")));
            return 1;
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine(args[0] + " failed: " + ex.InnerException.Message);
            return 2;
        }
    }
}
