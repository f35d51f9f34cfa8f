// Stand-in for the Unity editor's platform-module interfaces and the module manager that loads a
// module and hands out its extensions. Members are those the modules and the example host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEditor.Modules
{
    /// <summary>
    /// These four interfaces are empty here, while Unity's versions declare members that the editor
    /// calls.
    /// </summary>
    public interface IScriptingImplementations { }
    public interface IPreferenceWindowExtension { }
    public interface IDevice { }
    public interface IUserAssembliesValidator { }

    /// <summary>Draws the platform's part of the player settings.</summary>
    public interface ISettingEditorExtension
    {
        void PublishSectionGUI();
    }

    /// <summary>Draws the platform's options in the build window.</summary>
    public interface IBuildWindowExtension
    {
        void ShowPlatformBuildOptions();
    }

    public interface IPluginImporterExtension
    {
        /// <summary>Draws the platform's settings of one plugin.</summary>
        void OnPlatformSettingsGUI(PluginImporter importer);
        string CalculateFinalPluginPath(string buildTargetName, PluginImporter importer);
    }

    public class BuildPostProcessArgs
    {
        public BuildTarget target;
        public string stagingAreaData, stagingArea, stagingAreaDataManaged, playerPackage, installPath, companyName, productName;
        public Guid productGUID;
        public BuildOptions options;
    }

    public class BuildLaunchPlayerArgs
    {
        public BuildTarget target;
        public string playerPackage, installPath, productName;
        public BuildOptions options;
    }

    public interface IBuildPostprocessor
    {
        void LaunchPlayer(BuildLaunchPlayerArgs args);
        void PostProcess(BuildPostProcessArgs args);
        bool SupportsInstallInBuildFolder();
        string GetExtension(BuildTarget target, BuildOptions options);
        void PostProcessScriptsOnly(BuildPostProcessArgs args);
        bool SupportsScriptsOnlyBuild();
        string GetScriptLayoutFileFromBuild(BuildOptions options, string installPath, string fileName);
        string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure);
    }

    public interface IPlatformSupportModule
    {
        string TargetName { get; }
        string JamTarget { get; }
        string[] AssemblyReferencesForUserScripts { get; }
        IScriptingImplementations CreateScriptingImplementations();
        IBuildPostprocessor CreateBuildPostprocessor();
        ISettingEditorExtension CreateSettingsEditorExtension();
        IPreferenceWindowExtension CreatePreferenceWindowExtension();
        IBuildWindowExtension CreateBuildWindowExtension();
        IDevice CreateDevice(string id);
        void OnActivate();
        void OnDeactivate();
        void OnLoad();
        void OnUnload();
        IPluginImporterExtension CreatePluginImporterExtension();
        IUserAssembliesValidator CreateUserAssembliesValidatorExtension();
    }

    public static class ModuleManager
    {
        static readonly List<IPlatformSupportModule> modules = new List<IPlatformSupportModule>();

        /// <summary>Creates the module that an editor extension assembly holds and loads it, as the editor does at start.</summary>
        public static IPlatformSupportModule LoadModule(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => typeof(IPlatformSupportModule).IsAssignableFrom(t) && !t.IsAbstract);
            var module = (IPlatformSupportModule)Activator.CreateInstance(type, true);
            modules.RemoveAll(m => m.TargetName == module.TargetName);
            modules.Add(module);
            module.OnLoad();
            return module;
        }

        public static IPluginImporterExtension GetPluginImporterExtension(BuildTarget target) =>
            modules.FirstOrDefault(m => m.TargetName == BuildPipeline.GetBuildTargetName(target))?.CreatePluginImporterExtension();

        public static string RemapDllLocation(string dllPath) => dllPath;
    }
}
