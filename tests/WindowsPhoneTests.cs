/*
 * Exercises the Windows Phone 8 module's build postprocessor, launcher and plugin importer
 * extension against a throwaway project, then checks the files, messages and failures they
 * produce. A static constructor copies the SDK that ships beside the editor into one shared
 * scratch folder and points the registry at it. Each test gets fresh project, output and phone
 * folders, a set of managed and native plugin files, importer settings typed through the GUI
 * helpers, and a captured console. Build stages the project's .NET assemblies and post-processes
 * them into the output folder. Run launches the result with the WP8_DEVICE folder as the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using UnityEditor;
using UnityEditor.Modules;
using UnityEditor.WP8;
using UnityEditorInternal;
using Xunit;
using static Support;

public class WindowsPhoneTests : IDisposable
{
    // The SDK's paths are read once per editor session, so one copy serves every test
    static readonly string sdk = Scratch();
    readonly IPlatformSupportModule module;
    /// <summary>
    /// These folders are created for each test and deleted in Dispose; the shared sdk folder is
    /// not.
    /// </summary>
    readonly string project = Scratch(), output = Scratch(), phone = Scratch();
    /// <summary>
    /// The constructor redirects the console here so tests can search the tools' messages.
    /// </summary>
    readonly StringWriter console = new StringWriter();
    readonly TextWriter realConsole = Console.Out;

    static WindowsPhoneTests()
    {
        FileUtil.CopyDirectoryRecursive(Path.Combine(Path.GetDirectoryName(EditorApplication.applicationContentsPath), "WP8SDK"), sdk);
        // The HKLM keys for Windows Phone SDK 8.0 point at the copied SDK, and the MSBuild 4.0
        // tools path points at the editor's Framework folder.
        const string key = @"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0";
        using (var k = Registry.LocalMachine.CreateSubKey(key)) k.SetValue("InstallationFolder", sdk);
        using (var k = Registry.LocalMachine.CreateSubKey(key + @"\Framework Reference Assemblies")) k.SetValue(null, Path.Combine(sdk, "Reference Assemblies"));
        using (var k = Registry.LocalMachine.CreateSubKey(key + @"\AssemblyFoldersEx\Windows Phone")) k.SetValue(null, Path.Combine(sdk, "Libraries"));
        using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\4.0")) k.SetValue("MSBuildToolsPath", Path.Combine(EditorApplication.applicationContentsPath, "Framework"));
    }

    public WindowsPhoneTests()
    {
        module = ModuleManager.LoadModule(typeof(TargetExtension).Assembly);
        // Managed plugins are copies of the test assembly, so they are real .NET files; native
        // ones hold plain text, which keeps them out of the staging copy in Build.
        Plugin("Library/ScriptAssemblies/Assembly-CSharp.dll", true);
        Plugin("Assets/Plugins/Zed.dll", true);
        Plugin("Assets/Plugins/WP8/Zed.dll", true);
        Plugin("Assets/Plugins/WP8/Native.dll", false);
        Plugin("Assets/Plugins/WP8/Comp.winmd", false);
        // There is one Cpu.dll in each CPU folder, and the settings below mark one ARM and one
        // X86.
        Plugin("Assets/Plugins/WP8/ARM/Cpu.dll", true);
        Plugin("Assets/Plugins/WP8/X86/Cpu.dll", true);
        Plugin("Assets/Plugins/Android/Droid.dll", true);
        // This is set before the Settings calls, whose importer lookup compares project-relative
        // asset paths.
        Environment.CurrentDirectory = project;
        Settings("Assets/Plugins/WP8/ARM/Cpu.dll", "CPU", "ARM");
        Settings("Assets/Plugins/WP8/X86/Cpu.dll", "CPU", "X86");
        Settings("Assets/Plugins/WP8/Zed.dll", "Don't process", "False");
        Console.SetOut(console);
    }

    public void Dispose()
    {
        Console.SetOut(realConsole);
        // The process leaves the project folder first so that the folder can be deleted.
        Environment.CurrentDirectory = Path.GetTempPath();
        foreach (var folder in new[] { project, output, phone }) Directory.Delete(folder, true);
    }

    void Plugin(string path, bool managed)
    {
        string full = Path.Combine(project, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        if (managed) File.Copy(ManagedDll, full);
        else File.WriteAllText(full, "native");
    }

    void Settings(string plugin, string label, string value)
    {
        Type(label, value);
        // Type stores the value under the label first; the extension then draws its settings for
        // the one importer with this asset path, and Single throws if there isn't exactly one.
        module.CreatePluginImporterExtension().OnPlatformSettingsGUI(PluginImporter.GetAllImporters().Single(i => i.assetPath == plugin));
    }

    string Build(BuildOptions options = BuildOptions.None)
    {
        string staging = Path.Combine(project, "Temp/StagingArea"), managed = Path.Combine(staging, "Data/Managed");
        // The staging area is rebuilt on every call, so a second Build starts clean.
        FileUtil.DeleteFileOrDirectory(staging);
        Directory.CreateDirectory(managed);
        File.WriteAllText(Path.Combine(staging, "Data/mainData"), "scene");
        // Every .NET dll anywhere in the project is copied flat into Data/Managed, Droid.dll
        // included; the two Cpu.dll copies share a name, so the later one overwrites the earlier.
        foreach (var dll in Directory.GetFiles(project, "*.dll", SearchOption.AllDirectories).Where(InternalEditorUtility.DetectDotNetDll))
            File.Copy(dll, Path.Combine(managed, Path.GetFileName(dll)), true);
        module.CreateBuildPostprocessor().PostProcess(new BuildPostProcessArgs
        {
            target = BuildTarget.WP8Player, stagingArea = staging, installPath = output, options = options, productName = "My Game", companyName = "Example",
            playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.WP8Player, options), productGUID = Guid.NewGuid()
        });
        // The tests expect the product name "My Game" to yield a MyGame folder under the output.
        return Path.Combine(output, "MyGame");
    }

    void Run(BuildOptions options = BuildOptions.None) => module.CreateBuildPostprocessor().LaunchPlayer(new BuildLaunchPlayerArgs
    {
        target = BuildTarget.WP8Player, installPath = output, productName = "My Game", options = options,
        playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.WP8Player, options)
    });

    [Fact]
    public void BuildWritesTheSolutionAndEveryFileItsProjectNames()
    {
        string folder = Build();
        Assert.True(File.Exists(Path.Combine(output, "MyGame.sln")));
        Assert.True(File.Exists(Path.Combine(folder, "MyGame.csproj.user")));
        var csproj = XDocument.Load(Path.Combine(folder, "MyGame.csproj"));
        // Gathers every Include attribute outside Reference elements plus every HintPath, dropping
        // absent values and wildcard patterns, so each path left should be a real file.
        var named = csproj.Descendants().Where(e => e.Name.LocalName != "Reference").Select(e => (string)e.Attribute("Include"))
            .Concat(csproj.Descendants().Where(e => e.Name.LocalName == "HintPath").Select(e => e.Value))
            .Where(p => p != null && !p.Contains("**")).ToList();
        Assert.Contains(@"Plugins\$(Platform)\Cpu.dll", named);
        // Each path is checked for both ARM and x86, with backslashes turned into slashes before
        // the lookup.
        foreach (var path in named.SelectMany(p => new[] { p.Replace("$(Platform)", "ARM"), p.Replace("$(Platform)", "x86") }))
            Assert.True(File.Exists(Path.Combine(folder, path.Replace('\\', '/'))), path);
        Assert.Equal(new[] { "Assembly-CSharp.dll", "Zed.dll" }, File.ReadAllLines(Path.Combine(folder, "Data/managedAssemblies.txt")));
        // Comp.winmd is expected to be listed as Comp.dll among the ARM native plugins.
        Assert.Equal(new[] { "Comp.dll", "Native.dll" }, File.ReadAllLines(Path.Combine(folder, "Plugins/ARM/nativePlugins.txt")));
        Assert.False(File.Exists(Path.Combine(folder, "Droid.dll")));
        Assert.Contains("Title=\"My Game\"", File.ReadAllText(Path.Combine(folder, "Properties/WMAppManifest.xml")));
        // Each processed assembly must appear in the console after the prefix "rrw: " with its
        // staging path.
        foreach (var processed in new[] { "UnityEngine", "Assembly-CSharp", "Zed" })
            Assert.Contains("rrw: " + Path.Combine(project, "Temp/StagingArea", processed + ".dll"), console.ToString());
        // Carriage returns are stripped so the check for WinRTLegacy.dll at the end of a line also
        // works on CRLF output.
        Assert.DoesNotContain("WinRTLegacy.dll\n", console.ToString().Replace("\r", ""));
    }

    [Fact]
    public void SourceBuildGoesBesideThePlayerPackage()
    {
        // With InstallInBuildFolder, the solution is expected under SourceBuild in the WP8
        // playback engine directory instead of the output folder.
        Build(BuildOptions.InstallInBuildFolder);
        string sln = Path.Combine(BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.WP8Player, 0), "SourceBuild/MyGame/MyGame.sln");
        Assert.Contains("WP8Support", File.ReadAllText(sln));
    }

    [Fact]
    public void BuildStopsWithoutTheSdk()
    {
        string references = Path.Combine(sdk, "Reference Assemblies");
        // The reference assemblies are moved aside and put back in finally, because every test
        // shares sdk.
        Directory.Move(references, references + ".gone");
        try
        {
            var e = Assert.Throws<Exception>(() => Build());
            Assert.Contains("Is Windows Phone SDK 8.0 installed?", e.Message);
        }
        finally
        {
            Directory.Move(references + ".gone", references);
        }
    }

    [Fact]
    public void PluginNotMarkedToProcessSkipsTheTools()
    {
        Settings("Assets/Plugins/WP8/Zed.dll", "Don't process", "True");
        Build();
        Assert.DoesNotContain("StagingArea/Zed.dll", console.ToString());
    }

    [Fact]
    public void RunBuildsTheXapAndDeploysIt()
    {
        Build();
        // WP8_DEVICE names the folder used as the connected phone, and the packages are expected
        // to land there.
        Environment.SetEnvironmentVariable("WP8_DEVICE", phone);
        Run();
        // The plain run is expected to leave a Master package and the development run a Release
        // one.
        Run(BuildOptions.Development);
        var entries = Entries(Path.Combine(phone, "MyGame_Master_ARM.xap"));
        Assert.Contains("Data/mainData", entries);
        Assert.Contains("Assembly-CSharp.dll", entries);
        Assert.Contains("Plugins/ARM/Cpu.dll", entries);
        Assert.True(File.Exists(Path.Combine(phone, "MyGame_Release_ARM.xap")));
    }

    [Theory]
    [InlineData("none", "no Windows Phone 8 device is connected")]
    [InlineData("locked", "device is pin locked")]
    [InlineData("missing file", "Failed to build Visual Studio project")]
    [InlineData("other xap name", "Deployment failed. Output:")]
    public void RunReportsWhyItFailed(string problem, string message)
    {
        string folder = Build();
        // Each case breaks one thing: "none" names a folder that doesn't exist, "locked" adds a
        // file named locked to the device folder, "missing file" deletes the Native.dll that the
        // project names, and "other xap name" renames the project's output so the expected package
        // never appears.
        Environment.SetEnvironmentVariable("WP8_DEVICE", problem == "none" ? Path.Combine(phone, "absent") : phone);
        if (problem == "locked") File.WriteAllText(Path.Combine(phone, "locked"), string.Empty);
        if (problem == "missing file") File.Delete(Path.Combine(folder, "Native.dll"));
        string csproj = Path.Combine(folder, "MyGame.csproj");
        if (problem == "other xap name") File.WriteAllText(csproj, File.ReadAllText(csproj).Replace("MyGame_$(Configuration)", "Other_$(Configuration)"));
        Assert.Contains(message, Assert.Throws<Exception>(() => Run()).Message);
    }

    [Fact]
    public void PluginFilesToCopyPreferWp8OnesWithTheirSymbols()
    {
        string plugins = Path.Combine(project, "Assets/Plugins");
        File.WriteAllText(Path.Combine(plugins, "Zed.pdb"), "symbols");
        File.WriteAllText(Path.Combine(plugins, "WP8/Zed.mdb"), "symbols");
        File.WriteAllText(Path.Combine(plugins, "WP8/Native.winmd"), "metadata");
        // Cutting the plugins path's length plus one separator makes each path relative; the paths
        // are then given forward slashes and sorted so the comparison doesn't depend on order.
        var files = module.CreateBuildPostprocessor().FindPluginFilesToCopy(plugins, out bool retain)
            .Select(f => f.Substring(plugins.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        Assert.False(retain);
        // Only these four non-Cpu files are expected, so the top-level Zed.dll and Zed.pdb,
        // Droid.dll and Comp.winmd are all left out.
        Assert.Equal(new[] { "WP8/Native.dll", "WP8/Native.winmd", "WP8/Zed.dll", "WP8/Zed.mdb" }, files.Where(f => !f.EndsWith("Cpu.dll")));
        Assert.Single(files, f => f.EndsWith("Cpu.dll"));
    }

    [Fact]
    public void ImporterExtensionPlacesCpuSpecificPlugins()
    {
        var extension = module.CreatePluginImporterExtension();
        var importers = PluginImporter.GetAllImporters();
        // A CPU-specific plugin keeps its CPU folder in the final path, while a plain WP8 plugin
        // lands at the root.
        Assert.Equal(Path.Combine("ARM", "Cpu.dll"), extension.CalculateFinalPluginPath("WP8", importers.Single(i => i.assetPath.EndsWith("ARM/Cpu.dll"))));
        Assert.Equal("Zed.dll", extension.CalculateFinalPluginPath("WP8", importers.Single(i => i.assetPath == "Assets/Plugins/WP8/Zed.dll")));
        Assert.Equal(ScriptingImplementation.WinRTDotNET, PlayerSettings.GetScriptingBackend(BuildTargetGroup.WP8));
    }

    [Fact]
    public void LibrariesFollowThePluginsThatReplaceThem()
    {
        var libraries = new LibraryCollection(null);
        libraries.RegisterManagedDll("Game", null);
        libraries.RegisterManagedDll("Droid", null);
        libraries.RegisterManagedDll("Cpu", null);
        // Two CPU variants of Cpu give it a platform-dependent reference path and clear AnyCpu,
        // and the exclusion set removes Droid; Game has no plugin data and keeps both AnyCpu and
        // Process.
        libraries.RegisterPlugins(new List<PluginData>
        {
            new PluginData { Name = "Cpu", Cpu = "ARM", Process = true },
            new PluginData { Name = "Cpu", Cpu = "X86", Process = true },
            new PluginData { Name = "Native", Cpu = "AnyCPU", Native = true, Process = true },
            new PluginData { Name = "Comp", Native = true, WinMd = true, Process = true }
        }, new HashSet<string> { "Droid" });
        var byName = libraries.ToDictionary(l => l.Name);
        Assert.False(byName.ContainsKey("Droid"));
        Assert.Equal(@"Plugins\$(Platform)\Cpu.dll", byName["Cpu"].ReferencePath);
        Assert.False(byName["Cpu"].AnyCpu);
        Assert.False(byName["Native"].Process);
        Assert.Equal("Comp.winmd", byName["Comp"].ReferencePath);
        Assert.True(byName["Game"].AnyCpu && byName["Game"].Process);
    }
}
