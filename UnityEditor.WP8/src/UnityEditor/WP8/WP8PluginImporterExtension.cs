/*
 * Reads and interprets a plugin's WP8 platform data. The inspector GUI reads and writes its
 * placeholder path, its CPU and its don't-process flag. The final path puts CPU-specific plugins
 * into a folder named after the CPU.
 */
using System.IO;
using UnityEditor.Modules;
using UnityEditorInternal;

namespace UnityEditor.WP8
{
    internal sealed class WP8PluginImporterExtension : IPluginImporterExtension
    {
        /// <summary>
        /// The member names are stored as text in the platform data and read back by name, so
        /// renaming a member changes the stored and compared strings.
        /// </summary>
        private enum Cpu
        {
            AnyCPU,
            ARM,
            X86
        }

        /// <summary>
        /// The WP8 settings of one plugin that the build reads.
        /// </summary>
        public void OnPlatformSettingsGUI(PluginImporter importer)
        {
            // Platform data is keyed by the WP8Player build target name.
            string platform = BuildPipeline.GetBuildTargetName(BuildTarget.WP8Player);

            string placeholder = importer.GetPlatformData(platform, Plugin.placeHolderPathTag);
            importer.SetPlatformData(platform, Plugin.placeHolderPathTag, EditorGUILayout.TextField(EditorGUIUtility.TextContent("Placeholder"), placeholder));

            string cpuText = importer.GetPlatformData(platform, Plugin.cpuTag);
            // Empty or missing CPU data counts as AnyCPU, and parsing ignores case; text that
            // names no member makes Enum.Parse throw.
            Cpu cpu = string.IsNullOrEmpty(cpuText) ? Cpu.AnyCPU : (Cpu)System.Enum.Parse(typeof(Cpu), cpuText, true);
            importer.SetPlatformData(platform, Plugin.cpuTag, EditorGUILayout.EnumPopup(EditorGUIUtility.TextContent("CPU"), cpu).ToString());

            // The flag is stored as the string form of a bool, so only the exact text True counts
            // as set.
            bool dontProcess = importer.GetPlatformData(platform, Plugin.dontProcessPluginsTag) == true.ToString();
            importer.SetPlatformData(platform, Plugin.dontProcessPluginsTag, EditorGUILayout.Toggle(EditorGUIUtility.TextContent("Don't process"), dontProcess).ToString());
        }

        /// <summary>
        /// CPU-specific plugins go into their CPU folder; the others beside the managed assemblies.
        /// </summary>
        public string CalculateFinalPluginPath(string buildTargetName, PluginImporter importer)
        {
            string fileName = Path.GetFileName(importer.assetPath);
            string cpu = importer.GetPlatformData(buildTargetName, Plugin.cpuTag);
            if (string.IsNullOrEmpty(cpu) || cpu == Cpu.AnyCPU.ToString())
            {
                return fileName;
            }

            // For example, ARM and Foo.dll give ARM/Foo.dll, joined with the platform's separator.
            return Path.Combine(cpu, fileName);
        }
    }
}
