/*
 * Locates a proxy assembly beside this one, rebuilding it from a text template with CodeDom when
 * it is missing or older than the template, then loads it and binds four of its methods by
 * reflection. All of this runs once, in the static constructor, before the class is first used.
 * Afterwards each public method forwards to one shared proxy instance. The order matters: the dll
 * must exist before InitializeMethods loads it, and the fields must be set before any forwarding
 * call.
 */
namespace Subassembly
{
    using System;
    using System.IO;
    using System.Linq;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Windows.Forms;

    internal class RStO12_Tafel_3_Zeile_4_V2019_1 
    {
        /// <summary>
        /// Static, so every instance of this class drives the same proxy object.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        static RStO12_Tafel_3_Zeile_4_V2019_1()
        {
            //1. Get current path of this assembly
            string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The proxy is looked for in this assembly's folder, while the template is looked for
            // next to the host executable.
            string proxyDllFilePath = Path.Combine(currentPath, "461ae2126dac470c889c33c12b3adcaf_Proxy.dll");

            //2. Auto generate proxy dll if not exist
            string proxyDllTemplateFilePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"ProxyDllTemplate.tpl");
            bool needRegenerateProxyDll = false;
            // A rebuild happens when the dll is absent, or when the template exists and was
            // written later. If the template is absent, an existing dll is kept as it is.
            if (!File.Exists(proxyDllFilePath))
            {
                needRegenerateProxyDll = true;
            }
            else
            {
                if (File.Exists(proxyDllTemplateFilePath))
                {
                    DateTime dllWriteTime = File.GetLastWriteTime(proxyDllFilePath);
                    DateTime templateWriteTime = File.GetLastWriteTime(proxyDllTemplateFilePath);
                    // For example, a template saved five minutes after the dll gives dllWriteTime
                    // < templateWriteTime, so the proxy is rebuilt.
                    if (dllWriteTime < templateWriteTime)
                        needRegenerateProxyDll = true;
                }
            }

            if (true == needRegenerateProxyDll)
            {
                // If neither the dll nor the template exists, this read throws, and the exception
                // leaves the static constructor.
                string allCodeStrings = File.ReadAllText(proxyDllTemplateFilePath);
                // Replace substitutes every occurrence of each placeholder in the template text.
                allCodeStrings = allCodeStrings.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_3_Zeile_4_V2019_1");
                allCodeStrings = allCodeStrings.Replace("%XamlFileName_Proxy%", "461ae2126dac470c889c33c12b3adcaf");
                allCodeStrings = allCodeStrings.Replace("%Version_Proxy%", "13.0.613.0");

                string[] assemblies = {"System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};

                //Delete old dll file
                if (File.Exists(proxyDllFilePath))
                    File.Delete(proxyDllFilePath);
                CompileCodes(allCodeStrings, assemblies, proxyDllFilePath);
            }

            //3. Initialize methods
            InitializeMethods(proxyDllFilePath);
        }

        // Initialize methods
        private static void InitializeMethods(string dllFile)
        {
            // Any failure throws out of the static constructor, with its cause inside.
            try
            {
                Assembly assm = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, which leads to the
                // catch.
                Type type = assm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_3_Zeile_4_V2019_1", true);
                // Each method is looked up once by name here and reused by every later forwarding
                // call.
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (System.Exception e)
            {
                throw new System.ApplicationException("Failed to load proxy dll!", e);
            }
        }

        // Compile code string into the given output dll file.
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information, and setting GenerateExecutable to
            // false makes the output a library.
            CompilerParameters param = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            param.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider cpr = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults cr = cpr.CompileAssemblyFromSource(param, sourceCodes);
                if (cr.Errors.HasErrors)
                {
                    // The message puts every compiler error on its own line after the heading.
                    throw new System.ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, cr.Errors.Cast<CompilerError>()));
                }
            }
        }

        public void Draw()
        {
            // Invoked with no arguments and the return value discarded. An exception thrown inside
            // the proxy arrives wrapped in a TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
