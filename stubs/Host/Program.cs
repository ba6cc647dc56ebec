// Stands in for the host CAD program: loads a subassembly, creates it by its class name and
// calls it as the host does. Failures are not caught.
using System;
using System.Reflection;

internal static class Program
{
    private static void Main(string[] args)
    {
        Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
        object subassembly = Activator.CreateInstance(type, true);
        foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            type.GetMethod(method).Invoke(subassembly, null);
    }
}
