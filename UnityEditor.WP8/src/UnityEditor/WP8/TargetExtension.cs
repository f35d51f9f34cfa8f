/*
 * Connects Windows Phone 8 to the editor's platform module interface and carries out its build
 * steps. TargetExtension sets the WP8 scripting backend when the module loads and caches one
 * plugin importer extension and one build window extension per instance. It also returns a new
 * BuildPostprocessor on every request. The postprocessor passes staging to PostProcessWP8Player
 * and chooses which plugin files to copy. To launch, it builds the generated Visual Studio
 * solution with MSBuild and deploys the resulting .xap with the player package's runner tool.
 * Build and deploy failures are raised as exceptions that carry the tool output.
 */
using UnityEditor.Modules;
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEditor.WP8
{
    internal sealed class TargetExtension : IPlatformSupportModule
    {
        /// <summary>
        /// These are instance fields, not static ones, so each TargetExtension creates its own
        /// extensions on first request.
        /// </summary>
        WP8PluginImporterExtension pluginImporterExtension;
        WP8BuildWindowExtension buildWindow;

        public string JamTarget { get { return "WP8EditorExtensions"; } }

        public string TargetName { get { return "WP8"; } }
        public string[] AssemblyReferencesForUserScripts { get { return new string[] {}; } }
        public IScriptingImplementations CreateScriptingImplementations() { return null; }

        public IBuildPostprocessor CreateBuildPostprocessor()
        {
            return new BuildPostprocessor();
        }

        public ISettingEditorExtension CreateSettingsEditorExtension()
        {
            return null;
        }

        public IPreferenceWindowExtension CreatePreferenceWindowExtension()
        {
            return null;
        }

        public IDevice CreateDevice(string id)
        {
            throw new System.NotSupportedException();
        }

        public void OnActivate() {}
        public void OnDeactivate() {}

        public void OnLoad()
        {
            // Runs on every module load and gives WinRTDotNET as the value for the WP8 group's
            // ScriptingBackend property.
            PlayerSettings.InitializePropertyEnum("ScriptingBackend", ScriptingImplementation.WinRTDotNET, BuildTargetGroup.WP8);
        }

        public void OnUnload() {}

        public IPluginImporterExtension CreatePluginImporterExtension()
        {
            // Creates the extension only on the first call; later calls return the same object.
            return pluginImporterExtension ?? (pluginImporterExtension = new WP8PluginImporterExtension());
        }

        public IBuildWindowExtension CreateBuildWindowExtension()
        {
            return buildWindow ?? (buildWindow = new WP8BuildWindowExtension());
        }

        public IUserAssembliesValidator CreateUserAssembliesValidatorExtension()
        {
            return null;
        }
    }

    internal sealed class BuildPostprocessor : IBuildPostprocessor
    {
        public void LaunchPlayer(BuildLaunchPlayerArgs args)
        {
            // Only WP8Player builds can be launched; any other target throws before a tool runs.
            if (args.target != BuildTarget.WP8Player)
            {
                throw new System.ArgumentException("Invalid build target.", "target");
            }

            // The product name keeps only letters, digits and dots, and GetVsName then turns dots
            // into underscores; for example, "My Game.2" gives "MyGame.2" and then "MyGame_2", and
            // a leading digit gets an underscore prefix.
            string packageName = Utility.GetDefaultPackageName(args.productName);
            string vsName = Utility.GetVsName(packageName);
            // Development builds compile with the Release configuration and all others with
            // Master; the platform is always ARM.
            bool debug = (args.options & BuildOptions.Development) != 0;
            // installPath is converted to a Windows path because it becomes part of the MSBuild
            // solution argument.
            string xap = Build(FileUtil.NiceWinPath(args.installPath), vsName, debug ? "Release" : "Master", "ARM");
            Run(args.playerPackage, xap);
        }

        public void PostProcess(BuildPostProcessArgs args)
        {
            PostProcessWP8Player.PostProcess(args.target, args.options, args.installPath, args.stagingArea, args.playerPackage, args.companyName, args.productName, args.productGUID);
        }

        public bool SupportsInstallInBuildFolder()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty extension because the output is a folder holding the Visual Studio
        /// solution, not a single file.
        /// </summary>
        public string GetExtension(BuildTarget target, BuildOptions options)
        {
            return string.Empty;
        }

        public void PostProcessScriptsOnly(BuildPostProcessArgs args)
        {
            throw new System.NotSupportedException("Scripts Only build is not supported by this platform");
        }

        public bool SupportsScriptsOnlyBuild()
        {
            return false;
        }

        public string GetScriptLayoutFileFromBuild(BuildOptions options, string installPath, string fileName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Collects the top-level dlls of the plugin folder and every dll under its WP8 subfolder,
        /// each with any .mdb or .pdb beside it, keyed case-insensitively by file name. WP8 files
        /// are added after the top-level ones, so a WP8 dll replaces a top-level dll of the same
        /// name together with that dll's symbol files.
        /// </summary>
        public string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure)
        {
            shouldRetainStructure = false;

            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (Directory.Exists(basePluginFolder))
            {
                List<string> dlls = new List<string>(Directory.GetFiles(basePluginFolder, "*.dll", SearchOption.TopDirectoryOnly));

                // platform specific
                string directoryPluginWp8 = Path.Combine(basePluginFolder, "WP8");
                string[] dllsPluginWp8 = null;
                if (Directory.Exists(directoryPluginWp8))
                {
                    dllsPluginWp8 = Directory.GetFiles(directoryPluginWp8, "*.dll", SearchOption.AllDirectories);
                    dlls.AddRange(dllsPluginWp8);
                }

                foreach (string path in dlls)
                {
                    string pathMdb = Path.ChangeExtension(path, ".mdb");
                    string pathPdb = Path.ChangeExtension(path, ".pdb");
                    string name = Path.GetFileName(path);
                    string nameMdb = Path.GetFileName(pathMdb);
                    string namePdb = Path.GetFileName(pathPdb);

                    // remove any top level plugin that are overridden by platfrom specific plugins with the same name
                    if (result.Remove(name))
                    {
                        result.Remove(nameMdb);
                        result.Remove(namePdb);
                    }

                    // The removal above has freed the name, so a later entry in dlls with the same
                    // file name wins.
                    result.Add(name, path);
                    if (File.Exists(pathMdb)) 
                    {
                        result.Add(nameMdb, pathMdb);
                    }
                    if (File.Exists(pathPdb))
                    {
                        result.Add(namePdb, pathPdb);
                    }
                }

                // check for winmd metadata for interop assemblies
                if (dllsPluginWp8 != null)
                {
                    // Only WP8 dlls get a matching .winmd added, and only when no entry of that
                    // name exists yet, so the first one found is kept.
                    foreach (string path in dllsPluginWp8)
                    {
                        string pathWinmd = Path.ChangeExtension(path, ".winmd");
                        if (File.Exists(pathWinmd))
                        {
                            string nameWinmd = Path.GetFileName(pathWinmd);
                            if (!result.ContainsKey(nameWinmd))
                            {
                                result.Add(nameWinmd, pathWinmd);
                            }
                        }
                    }
                }
            }

            // Returns only the full paths; the name keys served just to remove duplicates.
            string[] strResult = new string[result.Values.Count];
            result.Values.CopyTo(strResult, 0);

            return strResult;
        }

        private static string Build(string installPath, string vsName, string configuration, string platform)
        {
            // MSBuild.exe is looked up in the framework folder recorded in the registry, or in the
            // Windows v4.0.30319 folder when that value is missing.
            string msbuildPath = Path.Combine(Utility.GetFrameworkPath(), "MSBuild.exe");
            // Builds installPath\vsName.sln on all CPUs; for example, Master and ARM give
            // /p:Configuration=Master /p:Platform=ARM.
            string arguments = string.Format(
                "\"{0}\\{1}.sln\" /nologo /maxcpucount /p:Configuration={2} /p:Platform={3} /clp:Verbosity=minimal",
                installPath, vsName, configuration, platform);
            string output;
            int exitCode = Utility.RunAndWait(msbuildPath, arguments, out output);
            // A nonzero exit code throws with the joined standard and error output, so launching
            // stops before deployment.
            if (exitCode != 0)
            {
                throw new Exception("Failed to build Visual Studio project. Output:\n" + output);
            }
            // Returns the expected package path; for vsName Game, Master and ARM this is
            // installPath\Game\Bin\ARM\Master\Game_Master_ARM.xap.
            return Path.Combine(installPath, string.Format(@"{0}\Bin\{2}\{1}\{0}_{1}_{2}.xap", vsName, configuration, platform));
        }

        private static void Run(string playerPackage, string xap)
        {
            string wp8PlayerRunnerPath = Path.Combine(playerPackage, @"Tools\WP8PlayerRunner.exe");
            string arguments = string.Format("\"{0}\"", xap);
            string output;
            int exitCode = Utility.RunAndWait(wp8PlayerRunnerPath, arguments, out output);
            // Runner exit code 1 means no connected device and 2 means a pin-locked device; any
            // other nonzero code reports the tool's output instead.
            switch (exitCode)
            {
                case 0:
                    break;
                case 1:
                    throw new Exception("Deployment failed because no Windows Phone 8 device is connected.");
                case 2:
                    throw new Exception("Deployment failed because Windows Phone 8 device is pin locked.");
                default:
                    throw new Exception("Deployment failed. Output:\n" + output);
            }
        }
    }
}
