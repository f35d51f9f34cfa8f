/*
 * Connects BlackBerry 10 to the editor's platform module interface. TargetExtension answers the
 * editor's factory calls: it hands out one shared settings editor and one shared build window
 * extension, and a new BB10BuildPostprocessor on every call. BB10BuildPostprocessor passes a
 * finished build to PostProcessBB10Player.PostProcess. To launch, it gives the .bar file name and
 * its folder to BB10Utilities.LaunchBarPackage. Scripts-only builds, devices and plugin copying
 * are not offered.
 */
using System;
using UnityEngine;
using UnityEditor;
using UnityEditor.Modules;

namespace UnityEditor.BB10
{
    class TargetExtension : IPlatformSupportModule
    {
        /// <summary>
        /// This field is static, so every TargetExtension instance and every call share one
        /// settings editor, which is created on the first request.
        /// </summary>
        static BB10SettingsEditorExtension settingsEditor;
        static BB10BuildWindowExtension buildWindow;

        public string TargetName { get { return "BlackBerry"; } }
        public string JamTarget { get { return "BB10EditorExtensions"; } }
        public string[] AssemblyReferencesForUserScripts { get { return new string[] {}; } }

        /// <summary>
        /// Returns null because the module supplies no scripting implementations of its own.
        /// </summary>
        public IScriptingImplementations CreateScriptingImplementations() { return null; }
        public IBuildPostprocessor CreateBuildPostprocessor() { return new BB10BuildPostprocessor(); }
        public ISettingEditorExtension CreateSettingsEditorExtension()
        {
            if(settingsEditor == null)
                settingsEditor = new BB10SettingsEditorExtension();
            return settingsEditor;
        }

        public IPreferenceWindowExtension CreatePreferenceWindowExtension() { return null; }
        public IBuildWindowExtension CreateBuildWindowExtension()
        {
            if(buildWindow == null)
                buildWindow = new BB10BuildWindowExtension();
            return buildWindow;
        }

        /// <summary>
        /// Throws instead of returning null, so any request for a BlackBerry device ends in
        /// NotSupportedException.
        /// </summary>
        public IDevice CreateDevice(string id)  { throw new NotSupportedException(); }

        public void OnActivate() {}
        public void OnDeactivate() {}
        public void OnLoad() {}
        public void OnUnload() {}

        public IPluginImporterExtension CreatePluginImporterExtension() { return null; }
        public IUserAssembliesValidator CreateUserAssembliesValidatorExtension() { return null; }
    }

    class BB10BuildPostprocessor : IBuildPostprocessor
    {
        /// <summary>
        /// installPath names the .bar package itself and is split into file name and folder; for
        /// example, /out/game.bar gives game.bar and /out.
        /// </summary>
        public void LaunchPlayer(BuildLaunchPlayerArgs args)
        {
            BB10Utilities.LaunchBarPackage(
                    FileUtil.UnityGetFileName(args.installPath),
                    FileUtil.UnityGetDirectoryName(args.installPath));
        }
        public void PostProcess(UnityEditor.Modules.BuildPostProcessArgs args)
        {
            PostProcessBB10Player.PostProcess(
                    args.target, args.stagingAreaData, args.stagingArea, args.stagingAreaDataManaged,
                    args.playerPackage, args.installPath, args.companyName, args.productName, args.options);
        }
        public bool SupportsInstallInBuildFolder() { return false; }

        /// <summary>
        /// The build output is always a single file with the bar extension, whatever the target or
        /// options.
        /// </summary>
        public string GetExtension(BuildTarget target, BuildOptions options) { return "bar"; } 

        public void PostProcessScriptsOnly(UnityEditor.Modules.BuildPostProcessArgs args)
        {
            throw new NotSupportedException("Scripts Only build is not supported by this platform");
        }

        public bool SupportsScriptsOnlyBuild() { return false; }
        public string GetScriptLayoutFileFromBuild (BuildOptions options, string installPath, string fileName) {return String.Empty;}

        /// <summary>
        /// Reports no files and a flat layout, so this module lists no plugin files for copying.
        /// </summary>
        public string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure) { shouldRetainStructure = false; return new String[0]; }
    }
}
