/*
 * Stand-in for the PlanSwift takeoff program, the host that loads EstimaDLL: it loads EstimaDLL.dll,
 * finds the method that carries the DllExport mark named XMLStructCompute (what the host's loader looks
 * for) and calls it with the scales and the three XML files given on the command line, then prints
 * what comes back, or what went wrong.
 * Usage: PlanSwift.exe ScaleX ScaleY GroupStructure.xml XMLStruct.xml FolDigitizerData.xml [EstimaDLL.dll]
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PlanSwift
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("Usage: PlanSwift.exe ScaleX ScaleY GroupStructure.xml XMLStruct.xml FolDigitizerData.xml [EstimaDLL.dll]");
                return 2;
            }
            string dll = args.Length > 5 ? args[5] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EstimaDLL.dll");
            MethodInfo export = null;
            foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (object mark in method.GetCustomAttributes(false))
                        if (mark.GetType().Name == "DllExportAttribute" && (string)mark.GetType().GetProperty("ExportName").GetValue(mark) == "XMLStructCompute")
                            export = method;
            if (export == null)
            {
                Console.Error.WriteLine("No export XMLStructCompute in " + dll);
                return 1;
            }
            try
            {
                object result = export.Invoke(null, new object[] {
                    double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture),
                    File.ReadAllText(args[2]), File.ReadAllText(args[3]), File.ReadAllText(args[4]) });
                Console.WriteLine("XMLStructCompute returned: '" + result + "'");
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("XMLStructCompute failed: " + e.InnerException);
                return 1;
            }
        }
    }
}
