/*
 * Runs the wp8 commands of the example host against the Windows Phone editor module. It first
 * writes registry entries that point at an SDK folder beside the editor and at a Framework folder,
 * then loads the module. It can list plugin files, build a solution, or deploy one. For a build it
 * feeds each plugin's settings through the module's importer GUI, draws the build window options,
 * stages the project and hands the staging area to the module's postprocessor.
 */
using System;
using System.IO;
using Microsoft.Win32;
using UnityEditor;
using UnityEditor.Modules;
using UnityEngine;

static partial class Program
{
    /// <summary>Points the registry at the stand-in Windows Phone SDK and MSBuild, as their installers would.</summary>
    static void RegisterStandInSdk()
    {
        // The SDK folder sits beside the contents folder: contents at X/Data gives X/WP8SDK.
        string stubs = Path.GetDirectoryName(EditorApplication.applicationContentsPath);
        string sdk = Path.Combine(stubs, "WP8SDK");
        const string key = @"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0";
        using (var k = Registry.LocalMachine.CreateSubKey(key)) k.SetValue("InstallationFolder", sdk);
        // A null value name writes the key's default value.
        using (var k = Registry.LocalMachine.CreateSubKey(key + @"\Framework Reference Assemblies")) k.SetValue(null, Path.Combine(sdk, "Reference Assemblies"));
        using (var k = Registry.LocalMachine.CreateSubKey(key + @"\AssemblyFoldersEx\Windows Phone")) k.SetValue(null, Path.Combine(sdk, "Libraries"));
        using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\4.0")) k.SetValue("MSBuildToolsPath", Path.Combine(EditorApplication.applicationContentsPath, "Framework"));
    }

    static int WindowsPhone(string command, Options options)
    {
        // The registry is written on every wp8 command, before the module is loaded, so that the
        // module finds the SDK.
        RegisterStandInSdk();
        var module = LoadModule("UnityEditor.WP8");
        Console.WriteLine("Scripting backend: " + PlayerSettings.GetScriptingBackend(BuildTargetGroup.WP8));
        var postprocessor = module.CreateBuildPostprocessor();
        // Both options are flags, and only their presence counts. A following argument that does
        // not start with "--" becomes the flag's value, though. So "--source C:/out" swallows the
        // path, and such a flag should come after the positional arguments.
        var buildOptions = (options["development"] != null ? BuildOptions.Development : 0) | (options["source"] != null ? BuildOptions.InstallInBuildFolder : 0);
        string product = options["product"] ?? PlayerSettings.productName;
        // The player package folder is looked up after the options, because it depends on them.
        string playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.WP8Player, buildOptions);

        switch (command)
        {
            case "plugins":
                foreach (var file in postprocessor.FindPluginFilesToCopy(options.At(0, "plugin folder"), out _)) Console.WriteLine(file);
                return 0;

            case "build":
                // The install path is resolved before the current directory moves to the project.
                // A relative install path therefore stays relative to where the host was started.
                string installPath = Path.GetFullPath(options.At(1, "install path"));
                Environment.CurrentDirectory = Path.GetFullPath(options.At(0, "project folder"));
                // --plugin <asset path> --type Label=value ...: the plugin's WP8 settings
                var importers = module.CreatePluginImporterExtension();
                foreach (var plugin in options.All("plugin"))
                {
                    // Each entry looks like "asset path:Label=value,Label=value". Only the first
                    // colon splits, so "Assets/a.dll:A=1,B=x:y" gives the path "Assets/a.dll" and
                    // the settings "A=1,B=x:y".
                    var parts = plugin.Split(new[] { ':' }, 2);
                    // Asset paths must match exactly and are compared after the directory change.
                    var importer = Array.Find(PluginImporter.GetAllImporters(), i => i.assetPath == parts[0]) ?? throw new ArgumentException("no plugin " + parts[0]);
                    foreach (var setting in parts.Length > 1 ? parts[1].Split(',') : new string[0])
                        GUI.typed[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
                    // The values are put into GUI.typed before the settings GUI runs, so it reads
                    // them as typed. Nothing here removes them, so a label set for one plugin
                    // stays set for the later ones unless another entry overwrites it.
                    importers.OnPlatformSettingsGUI(importer);
                }
                module.CreateBuildWindowExtension().ShowPlatformBuildOptions();
                // Stage resolves "." to the project folder set above and empties Temp/StagingArea
                // first.
                string staging = Stage(".", product);
                // A fresh product GUID is made on every build.
                postprocessor.PostProcess(new BuildPostProcessArgs
                {
                    target = BuildTarget.WP8Player, stagingArea = staging, installPath = installPath, playerPackage = playerPackage,
                    companyName = options["company"] ?? PlayerSettings.companyName, productName = product, productGUID = Guid.NewGuid(), options = buildOptions
                });
                // With --source the solution goes under the player package's SourceBuild folder,
                // not the install path.
                Console.WriteLine("Wrote the solution into " + ((buildOptions & BuildOptions.InstallInBuildFolder) != 0 ? Path.Combine(playerPackage, "SourceBuild") : installPath));
                return 0;

            case "run":
                // Run stages and builds nothing; it only launches what is already in the install
                // path.
                postprocessor.LaunchPlayer(new BuildLaunchPlayerArgs
                {
                    target = BuildTarget.WP8Player, installPath = Path.GetFullPath(options.At(0, "install path")),
                    playerPackage = playerPackage, productName = product, options = buildOptions
                });
                Console.WriteLine("Deployed to the device");
                return 0;
        }
        // Main's catch filter lets an ArgumentException through, so this is not printed as
        // "Error:".
        throw new ArgumentException("unknown wp8 command " + command);
    }
}
