// Stands in for the host CAD program's proxy template, which the subassembly compiles into its proxy dll.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Say(string method)
        {
            System.Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw() { Say("Draw"); }
        public void GetLogicalNames() { Say("GetLogicalNames"); }
        public void GetInputParameters() { Say("GetInputParameters"); }
        public void GetOutputParameters() { Say("GetOutputParameters"); }
    }
}
