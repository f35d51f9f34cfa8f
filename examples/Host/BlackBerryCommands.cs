/*
 * Runs one BlackBerry command against the loaded UnityEditor.BB10 module, using the settings and
 * build window extensions that the module hands out. The device command creates a folder holding a
 * password and a PIN under ~/.bb10-devices, and settings and buildwindow redraw the panels. The
 * build command applies option overrides to PlayerSettings, stages a project and runs the
 * postprocessor to produce a .bar file, and launch hands an existing .bar to the postprocessor's
 * launcher. Unknown commands throw ArgumentException.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEditor.Modules;
using UnityEngine;

static partial class Program
{
    static int BlackBerry(string command, Options options)
    {
        // Made by the BlackBerry tools' installer on a real machine
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Library/Research In Motion"));
        var module = LoadModule("UnityEditor.BB10");
        var settings = module.CreateSettingsEditorExtension();
        var buildWindow = module.CreateBuildWindowExtension();
        // Draws both panels in one pass, publishing settings first and build options second.
        Action panels = () => { settings.PublishSectionGUI(); buildWindow.ShowPlatformBuildOptions(); };

        switch (command)
        {
            case "device":
                // The stand-in device: a folder with its password and PIN
                string device = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".bb10-devices", options.At(0, "device address"));
                Directory.CreateDirectory(device);
                File.WriteAllText(Path.Combine(device, "password"), options.At(1, "device password"));
                File.WriteAllText(Path.Combine(device, "pin"), options.At(2, "device PIN (hex)"));
                Console.WriteLine("Device " + options.Positional[0] + " is ready in " + device);
                return 0;

            case "settings":
                Repaint(settings.PublishSectionGUI, options);
                return 0;

            case "buildwindow":
                // The --bar path is made absolute and stored as the BB10 build location before the
                // panels are drawn.
                if (options["bar"] != null) EditorUserBuildSettings.SetBuildLocation(BuildTarget.BB10, Path.GetFullPath(options["bar"]));
                Repaint(panels, options);
                return 0;

            case "build":
                // Draws the panels before any setting is read, so the values they set are in place
                // for PostProcess.
                Repaint(panels, options, false);
                string installPath = Path.GetFullPath(options.At(1, "output .bar"));
                Directory.CreateDirectory(Path.GetDirectoryName(installPath));
                // Each option replaces its PlayerSettings value only when given; otherwise the
                // current value stays.
                PlayerSettings.bundleIdentifier = options["id"] ?? PlayerSettings.bundleIdentifier;
                PlayerSettings.bundleVersion = options["version"] ?? PlayerSettings.bundleVersion;
                PlayerSettings.productName = options["product"] ?? PlayerSettings.productName;
                PlayerSettings.companyName = options["company"] ?? PlayerSettings.companyName;
                // The orientation must exactly match a UIOrientation member name, because this
                // Enum.Parse overload is case-sensitive; otherwise it throws.
                if (options["orientation"] != null) PlayerSettings.defaultInterfaceOrientation = (UIOrientation)Enum.Parse(typeof(UIOrientation), options["orientation"]);
                // Staging takes the product name after the overrides above, so --product applies
                // to it.
                string staging = Stage(options.At(0, "project folder"), PlayerSettings.productName);
                // --run adds AutoRunPlayer and --development adds Development; with neither, the
                // options are 0.
                var buildOptions = (options["run"] != null ? BuildOptions.AutoRunPlayer : 0) | (options["development"] != null ? BuildOptions.Development : 0);
                module.CreateBuildPostprocessor().PostProcess(new BuildPostProcessArgs
                {
                    target = BuildTarget.BB10, stagingArea = staging, stagingAreaData = Path.Combine(staging, "Data"),
                    stagingAreaDataManaged = Path.Combine(staging, "Data/Managed"), installPath = installPath,
                    playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.BB10, buildOptions),
                    companyName = PlayerSettings.companyName, productName = PlayerSettings.productName, options = buildOptions
                });
                // The location is recorded even when no package was produced, in which case the
                // exit code is 1.
                EditorUserBuildSettings.SetBuildLocation(BuildTarget.BB10, installPath);
                Console.WriteLine(File.Exists(installPath) ? "Built " + installPath : "No package was built");
                return File.Exists(installPath) ? 0 : 1;

            case "launch":
                Repaint(settings.PublishSectionGUI, options, false);
                // A relative .bar path is made absolute before LaunchPlayer splits it into file
                // name and folder.
                module.CreateBuildPostprocessor().LaunchPlayer(new BuildLaunchPlayerArgs { target = BuildTarget.BB10, installPath = Path.GetFullPath(options.At(0, ".bar")) });
                return 0;
        }
        throw new ArgumentException("unknown bb10 command " + command);
    }
}
