using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each case runs the host stand-in in a fresh folder, since the static constructor runs once a process.
public class SubassemblyTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public SubassemblyTests()
    {
        Directory.CreateDirectory(_folder);
        foreach (string file in new[] { "Host.exe", "ProxyDllTemplate.tpl", "RStO12_Tafel_3_Zeile_4_V2019_1.dll" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
    }

    public void Dispose() => Directory.Delete(_folder, true);

    private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

    private string ProxyDll => Path.Combine(_folder, "461ae2126dac470c889c33c12b3adcaf_Proxy.dll");

    private string RunHost(int exitCode = 0)
    {
        var start = new ProcessStartInfo("mono", "Host.exe RStO12_Tafel_3_Zeile_4_V2019_1.dll Subassembly.RStO12_Tafel_3_Zeile_4_V2019_1")
        {
            WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process host = Process.Start(start))
        {
            // Output and error are joined so a failed exit-code assertion shows both.
            string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();
            Assert.True(exitCode == host.ExitCode, output);
            return output;
        }
    }

    [Fact]
    public void FirstUseBuildsTheProxyAndForwardsTheFourCalls()
    {
        string[] lines = RunHost().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

        Assert.True(File.Exists(ProxyDll));
        string tokens = " RStO12_Tafel_3_Zeile_4_V2019_1 461ae2126dac470c889c33c12b3adcaf 13.0.613.0";
        // Stripping the tokens leaves only each call's name, so the lines must carry exactly these
        // trailing tokens.
        Assert.Equal(new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }, Array.ConvertAll(lines, line => line.Replace(tokens, "")));
    }

    [Fact]
    public void TheProxyIsRebuiltOnlyWhenTheTemplateIsNewerAndKeptWithoutOne()
    {
        RunHost();
        // The marker shows up in output only if the proxy is rebuilt from this edited template.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "rebuilt"));
        DateTime built = DateTime.Today;
        File.SetLastWriteTime(ProxyDll, built);

        // Equal write times must not trigger a rebuild.
        File.SetLastWriteTime(Template, built);
        Assert.DoesNotContain("rebuilt", RunHost());
        // One second newer is enough to rebuild.
        File.SetLastWriteTime(Template, built.AddSeconds(1));
        Assert.Contains("rebuilt", RunHost());
        File.Delete(Template);
        // The rebuilt proxy keeps running without a template.
        Assert.Contains("rebuilt", RunHost());
    }

    [Fact]
    public void ATemplateThatDoesNotCompileFailsTheHost()
    {
        File.WriteAllText(Template, "not C#");

        Assert.Contains("Failed to compile assembly from source!", RunHost(1));
    }
}
