/*
 * Prepares a staged Windows Phone 8 player build and generates a Visual Studio solution from it.
 * PostProcess copies default resources and core managed libraries from the player package into the
 * staging area. It then registers staged DLLs and platform plugins in one LibraryCollection, which
 * every later step iterates. Selected libraries are run through the serialization weaver, moved
 * from Data/Managed to the staging root, rewritten against the SDK by rrw, and converted together
 * by the assembly converter. Registration text files and the solution are written last. The order
 * matters because library references resolve against Data/Managed before the move and against the
 * staging root after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using UnityEditor;
using UnityEditorInternal;
using UnityEditor.Modules;
using UnityEditor.WP8;

using Debug = UnityEngine.Debug;

static class PostProcessWP8Player
{
    /// <summary>
    /// Resolved on first use by the matching getter and then reused on later calls; null means not
    /// yet resolved.
    /// </summary>
    private static string referenceAssembliesPath;
    private static string platformAssemblyPath;
    private static string additionalAssemblyPath;

    public static readonly string[] SupportedArchs = { "ARM", "x86" }; 

    /// <summary>
    /// Asks RegistryUtil for the key with a null value name. When nothing comes back, it falls back
    /// to the SDK folder under Program Files (x86), so the result is never null even if the SDK is
    /// absent; MakeManagedAssembliesWp8Compatible reports that case.
    /// </summary>
    private static string GetReferenceAssembliesPath()
    {
        if (referenceAssembliesPath == null)
        {
            referenceAssembliesPath = RegistryUtil.GetRegistryStringValue32(
                @"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0\Framework Reference Assemblies",
                null);
            if (referenceAssembliesPath == null)
            {
                string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                referenceAssembliesPath = Path.Combine(programFilesX86, @"Reference Assemblies\Microsoft\Framework\WindowsPhone\v8.0");
            }
            // remove any trailing slash so it doesn't conflict with the framework path if it is the same on disk
            if (referenceAssembliesPath.EndsWith(@"\", StringComparison.InvariantCulture))
            {
                // Drops only one trailing backslash, e.g. "C:\Ref\v8.0\" becomes "C:\Ref\v8.0".
                referenceAssembliesPath = referenceAssembliesPath.Substring(0, referenceAssembliesPath.Length - 1);
            }
        }

        return referenceAssembliesPath;
    }

    /// <summary>
    /// Unlike the other two getters, the cached value is a file path: the install folder (registry
    /// value or Program Files fallback) with Windows MetaData\Windows.winmd appended. That is why
    /// the caller checks it with File.Exists.
    /// </summary>
    private static string GetPlatformAssemblyPath()
    {
        if (platformAssemblyPath == null)
        {
            platformAssemblyPath = RegistryUtil.GetRegistryStringValue32(
                @"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0",
                "InstallationFolder");
            if (platformAssemblyPath == null)
            {
                string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                platformAssemblyPath = Path.Combine(programFilesX86, @"Windows Phone Kits\8.0");
            }

            platformAssemblyPath = Path.Combine(platformAssemblyPath, @"Windows MetaData\Windows.winmd");
        }

        return platformAssemblyPath;
    }

    /// <summary>
    /// Same registry-then-Program-Files pattern as GetReferenceAssembliesPath. The result is
    /// appended as an extra entry in the comma-separated framework list passed to rrw.
    /// </summary>
    private static string GetAdditionalAssemblyPath()
    {
        if (additionalAssemblyPath == null)
        {
            additionalAssemblyPath = RegistryUtil.GetRegistryStringValue32(
                @"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0\AssemblyFoldersEx\Windows Phone",
                null);
            if (additionalAssemblyPath == null)
            {
                string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                additionalAssemblyPath = Path.Combine(programFilesX86, @"Microsoft SDKs\Windows Phone\v8.0\Libraries");
            }
            // remove any trailing slash so it doesn't conflict with the framework path if it is the same on disk
            if (additionalAssemblyPath.EndsWith(@"\", StringComparison.InvariantCulture))
            {
                additionalAssemblyPath = additionalAssemblyPath.Substring(0, additionalAssemblyPath.Length - 1);
            }
        }

        return additionalAssemblyPath;
    }

    private static void CreateDirectoryIfMissing(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Recurses on the parent first, so ancestors are created top-down. The empty string returned
    /// by GetDirectoryName for a single-segment relative path ends the recursion. Example:
    /// "ARM\release" recurses to "ARM", then to "", which returns; then root\ARM is created, then
    /// root\ARM\release.
    /// </summary>
    private static void CreateDirectoriesRecursively(string root, string directory)
    {
        if (directory == string.Empty)
        {
            return;
        }

        CreateDirectoriesRecursively(root, Path.GetDirectoryName(directory));
        CreateDirectoryIfMissing(Path.Combine(root, directory));
    }

    /// <summary>
    /// Mirrors only .dll, .winmd and .pdb files from the source tree into the destination, keeping
    /// their relative layout. Other file types are not copied, and files already in the destination
    /// with no source counterpart are left in place.
    /// </summary>
    private static void ReplaceDirectoryEx(string srcDirectory, string dstDirectory)
    {
        CreateDirectoryIfMissing(dstDirectory);

        var files = new List<string>();
        files.AddRange(Directory.GetFiles(srcDirectory, "*.dll", SearchOption.AllDirectories));
        files.AddRange(Directory.GetFiles(srcDirectory, "*.winmd", SearchOption.AllDirectories));
        files.AddRange(Directory.GetFiles(srcDirectory, "*.pdb", SearchOption.AllDirectories));
        foreach (string file in files)
        {
            // Expects every found path to start with srcDirectory plus one separator. Example: src
            // "P\Players" and file "P\Players\ARM\release\a.dll" give "ARM\release\a.dll".
            string fileRelative = file.Substring(srcDirectory.Length + 1);
            CreateDirectoriesRecursively(dstDirectory, Path.GetDirectoryName(fileRelative));

            string src = Path.Combine(srcDirectory, fileRelative);
            string dst = Path.Combine(dstDirectory, fileRelative);
            if (File.Exists(dst))
            {
                FileInfo fi1 = new FileInfo(src);
                FileInfo fi2 = new FileInfo(dst);
                // Equal length and equal last-write time are treated as unchanged, so the copy is
                // skipped. Any difference overwrites the destination.
                if (fi1.Length == fi2.Length && fi1.LastWriteTime == fi2.LastWriteTime)
                {
                    continue;
                }
            }

            File.Copy(src, dst, true);
        }
    }

    /// <summary>
    /// Searches only the top level of the directory, not subfolders.
    /// </summary>
    private static void DeleteMdbFiles(string directory)
    {
        foreach (string mdb in Directory.GetFiles(directory, "*.mdb"))
        {
            File.Delete(mdb);
        }
    }

    /// <summary>
    /// Throws before touching disk if the target is not WP8Player. Each later stage depends on the
    /// previous one: plugins must be registered before weaving, and the move to the root must
    /// happen before rrw and the converter, which look for files under the staging root.
    /// </summary>
    public static void PostProcess(BuildTarget target, BuildOptions options, string installPath, string stagingArea, string playerPackage, string companyName, string productName, Guid productGUID)
    {
        // Decides in CreateVsSolution whether the solution goes to installPath or to a SourceBuild
        // folder inside the player package.
        bool sourceBuild = (options & BuildOptions.InstallInBuildFolder) != 0;

        if (target != BuildTarget.WP8Player)
        {
            throw new System.ArgumentException("Invalid build target.", "target");
        }

        string stagingAreaData = Utility.CombinePath(stagingArea, "Data/Resources");
        // The folder is created only when missing, so an existing Data/Resources keeps its
        // contents.
        if (!Directory.Exists(stagingAreaData))
        {
            FileUtil.CreateOrCleanDirectory(stagingAreaData);
            Thread.Sleep(100);
        }

        // copy default resources
        string defaultResourcesPath = "Data/Resources/unity default resources";
        string src = Utility.CombinePath(playerPackage, defaultResourcesPath);
        string dst = Utility.CombinePath(stagingArea, defaultResourcesPath);
        FileUtil.CopyFileOrDirectory(src, dst);

        string pluginLocation = Utility.CombinePath(playerPackage, "Managed");
        string managedLocation = Utility.CombinePath(stagingArea, "Data/Managed");

        // These two are always overwritten with the package copies, and each one's .pdb is copied
        // alongside when the package has it.
        string[] importantLibs = {"UnityEngine.dll", "WinRTLegacy.dll"};

        foreach (string importantLib in importantLibs)
        {
            string pluginPath = Utility.CombinePath(pluginLocation, importantLib);
            string managedPath = Utility.CombinePath(managedLocation, importantLib);

            File.Copy(pluginPath, managedPath, true);

            // We need debug symbols for these important libs
            var pluginPdbPath = Path.ChangeExtension(pluginPath, ".pdb");
            if (File.Exists(pluginPdbPath))
            {
                var managedPdbPath = Path.ChangeExtension(managedPath, ".pdb");
                File.Copy(pluginPdbPath, managedPdbPath, true);
            }
        }

        string stagingAreaBooLang = Utility.CombinePath(stagingArea, "Data/Managed/Boo.Lang.dll");
        // Replaced only when already staged, so projects that never staged these languages do not
        // gain them.
        if (File.Exists(stagingAreaBooLang))
        {
            string pluginBooLang = Utility.CombinePath(playerPackage, "Managed/Boo.Lang.dll");
            File.Copy(pluginBooLang, stagingAreaBooLang, true);
        }

        string stagingAreaUnityScriptLang = Utility.CombinePath(stagingArea, "Data/Managed/UnityScript.Lang.dll");
        if (File.Exists(stagingAreaUnityScriptLang))
        {
            string pluginUnityScriptLang = Utility.CombinePath(playerPackage, "Managed/UnityScript.Lang.dll");
            File.Copy(pluginUnityScriptLang, stagingAreaUnityScriptLang, true);
        }

        // PRE PROCESS
        LibraryCollection libraries = new LibraryCollection(null);
        GetManagedAssemblies(managedLocation, libraries);
        CopyPlugins(managedLocation, target, libraries);
        PreprocessAssemblies(managedLocation, stagingArea, playerPackage, libraries);

        // mdb files are not needed once assemblies have been preprocessed
        DeleteMdbFiles(managedLocation);

        // move all files from Data/Managed to Data
        MoveDataManagedToRoot(managedLocation, stagingArea);
        // Runs after the move so the StreamingAssets copy lands in the final Data folder, not in
        // Data/Managed.
        CopyStreamingAssets(stagingArea);

        // PROCESS
        MakeManagedAssembliesWp8Compatible(stagingArea, playerPackage, libraries);
        ConvertAssemblies(stagingArea, playerPackage, libraries);

        // POST PROCESS
        CreateRegistryTxtFile(stagingArea, libraries);
        CreateVsSolution(productName, companyName, productGUID, sourceBuild, installPath, playerPackage, stagingArea, libraries);
    }

    /// <summary>
    /// Registers each top-level DLL by file name without extension, e.g. "Assembly-CSharp.dll" as
    /// "Assembly-CSharp"; subfolders are not scanned.
    /// </summary>
    private static void GetManagedAssemblies(string stagingAreaDataManaged, LibraryCollection libraries)
    {
        string[] dlls = Directory.GetFiles(stagingAreaDataManaged, "*.dll");
        foreach (string dll in dlls)
        {
            string name = Path.GetFileNameWithoutExtension(dll);
            libraries.RegisterManagedDll(name, null);
        }
    }

    /// <summary>
    /// Example: for "Foo.dll", ".mdb" gives "Foo.dll.mdb" and any other extension gives "Foo.pdb".
    /// </summary>
    private static string ChangeExtensionDebugSymbols(string path, string extension)
    {
        // mdb extension is ".dll.mdb" so the Path.GetExtension can't be used
        if (string.Equals(extension, ".mdb", StringComparison.InvariantCultureIgnoreCase))
        {
            return path + ".mdb";
        }
        else
        {
            return Path.ChangeExtension(path, ".pdb");
        }
    }

    /// <summary>
    /// Runs two passes. The first deletes staged copies of plugins that are compatible neither with
    /// every platform nor with this target. The second copies this target's plugins to their final
    /// paths and records a PluginData for each; both results are then handed to the collection.
    /// </summary>
    private static void CopyPlugins(string stagingAreaDataManaged, BuildTarget target, LibraryCollection libraries)
    {
        string buildTargetName = BuildPipeline.GetBuildTargetName(target);
        IPluginImporterExtension pluginImporterExtension = ModuleManager.GetPluginImporterExtension(target);

        // remove plugins which are not compatible with this platform
        HashSet<string> removedPlugins = new HashSet<string>();
        foreach (PluginImporter importer in PluginImporter.GetAllImporters())
        {
            if (importer.GetCompatibleWithAnyPlatform() || importer.GetCompatibleWithPlatform(target))
            {
                continue;
            }

            string fileName = Path.GetFileName(importer.assetPath);
            string name = Path.GetFileNameWithoutExtension(fileName);
            // UnityEngine.UI is never deleted here, even when its importer excludes this platform.
            if (string.Equals(name, "UnityEngine.UI", StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            string stagingPath = Path.Combine(stagingAreaDataManaged, fileName);
            // The assembly and both symbol variants are deleted by name, with no check for
            // existence first.
            File.Delete(stagingPath);
            File.Delete(Path.ChangeExtension(stagingPath, ".pdb"));
            File.Delete(stagingPath + ".mdb");
            removedPlugins.Add(name);
        }

        List<PluginData> plugins = new List<PluginData>();
        foreach (PluginImporter importer in PluginImporter.GetImporters(target))
        {
            // Copies from the remapped asset path, not straight from importer.assetPath. The
            // destination comes from the plugin importer extension, so a plugin can land in a
            // subfolder of Data/Managed.
            string pluginPath = ModuleManager.RemapDllLocation(importer.assetPath);
            string finalPluginPath = pluginImporterExtension.CalculateFinalPluginPath(buildTargetName, importer);
            string destinationPath = Path.Combine(stagingAreaDataManaged, finalPluginPath);

            Console.WriteLine("[PostProcess] Move plugin: " + pluginPath + " -> " + destinationPath);

            string destinationDirectory = Path.GetDirectoryName(destinationPath);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            File.Copy(pluginPath, destinationPath, true);

            // Keeps symbols in step with the plugin just copied. A symbol file missing at the
            // source causes any stale one at the destination to be deleted rather than kept with a
            // newer binary.
            foreach (string extension in new[] { ".pdb", ".mdb" })
            {
                string symbolsSourcePath = ChangeExtensionDebugSymbols(pluginPath, extension);
                string symbolsDestinationPath = ChangeExtensionDebugSymbols(destinationPath, extension);
                if (File.Exists(symbolsSourcePath))
                {
                    File.Copy(symbolsSourcePath, symbolsDestinationPath, true);
                }
                else if (File.Exists(symbolsDestinationPath))
                {
                    File.Delete(symbolsDestinationPath);
                }
            }

            string name = Path.GetFileNameWithoutExtension(destinationPath);
            string placeholderPath = importer.GetPlatformData(buildTargetName, Plugin.placeHolderPathTag);
            string cpu = importer.GetPlatformData(buildTargetName, Plugin.cpuTag);
            // Anything that is not detected as a .NET assembly is marked Native. WinMd is decided
            // only by the .winmd extension.
            bool dotNet = InternalEditorUtility.DetectDotNetDll(destinationPath);
            bool winMd = string.Equals(Path.GetExtension(destinationPath), ".winmd", StringComparison.InvariantCultureIgnoreCase);

            bool process;
            // The "don't process" platform setting is inverted: "True" gives process false. Any
            // value the bool converter rejects, including an empty or absent one, leaves
            // processing on.
            try
            {
                process = !(bool)TypeDescriptor.GetConverter(typeof(bool)).ConvertFromString(importer.GetPlatformData(target, Plugin.dontProcessPluginsTag));
            }
            catch
            {
                process = true;
            }

            plugins.Add(new PluginData
            {
                Name = name,
                PlaceholderPath = placeholderPath,
                Cpu = cpu,
                AnySdk = true,
                Native = !dotNet,
                WinMd = winMd,
                Process = process
            });
        }

        libraries.RegisterPlugins(plugins, removedPlugins);
    }

    /// <summary>
    /// Weaves, in place, every library that is AnyCpu and marked Process, except WinRTLegacy. All
    /// runs share one temp folder, which is deleted after the loop.
    /// </summary>
    private static void PreprocessAssemblies(string stagingAreaDataManaged, string stagingArea, string playerPackage, LibraryCollection libraries)
    {
        string tempFolder = Utility.CombinePath(stagingArea, "TempSerializationWeaver");
        string unityEnginePath = Utility.CombinePath(stagingAreaDataManaged, "UnityEngine.dll");
        foreach (Library library in libraries)
        {
            // WinRTLegacy fails when processed with the serialization weaver
            if (string.Equals(library.Name, "WinRTLegacy", StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            if (!library.AnyCpu || !library.Process)
            {
                continue;
            }

            // Reference is resolved against Data/Managed because the move to the staging root has
            // not happened yet.
            string libraryPath = Path.Combine(stagingAreaDataManaged, library.Reference);
            RunSerializationWeaver(playerPackage, tempFolder, libraryPath, unityEnginePath);
        }

        if (Directory.Exists(tempFolder))
        {
            Directory.Delete(tempFolder, true);
        }
    }

    /// <summary>
    /// Runs the converter once for all AnyCpu libraries marked Process, WinRTLegacy included.
    /// Example arguments: -platform=wp80 "S\A.dll" "S\B.dll". A nonzero exit code throws with the
    /// full command line and output.
    /// </summary>
    private static void ConvertAssemblies(string stagingArea, string playerPackage, LibraryCollection libraries)
    {
        string assemblyConverterPath = Utility.CombinePath(playerPackage, "Tools/AssemblyConverter.exe");
        string arguments = "-platform=wp80";

        foreach (Library library in libraries)
        {
            if (!library.AnyCpu || !library.Process)
            {
                continue;
            }

            // Each path is quoted so that spaces in the staging path do not split it.
            arguments += " \"" + Path.Combine(stagingArea, library.Reference) + '"';
        }

        string output;
        int exitCode = Utility.RunAndWait(assemblyConverterPath, arguments, out output);
        if (exitCode != 0)
        {
            throw new Exception(string.Format("Failed to run assembly converter with command line {0}.\n{1}", arguments, output));
        }
        else if (!string.IsNullOrEmpty(output))
        {
            // log assembly converter output when it succeeds - it may include warnings
            Debug.LogError(output);
        }
    }

    /// <summary>
    /// Copies the tree into the staging root and then deletes the source. If Data/Managed is
    /// missing, nothing happens.
    /// </summary>
    private static void MoveDataManagedToRoot(string stagingAreaDataManaged, string stagingArea)
    {
        if (Directory.Exists(stagingAreaDataManaged))
        {
            FileUtil.CopyDirectoryRecursive(stagingAreaDataManaged, stagingArea);
            Directory.Delete(stagingAreaDataManaged, true);
        }
    }

    private static void CopyStreamingAssets(string stagingArea)
    {
        // A relative path, so it resolves against the editor process's current directory.
        if (Directory.Exists("Assets/StreamingAssets"))
        {
            FileUtil.CopyDirectoryRecursiveForPostprocess("Assets/StreamingAssets", Utility.CombinePath(stagingArea, "Data/StreamingAssets"), true);
        }
    }

    /// <summary>
    /// Fails early with an SDK hint if the framework folder or Windows.winmd is missing. It then
    /// runs rrw on every AnyCpu library marked Process, except WinRTLegacy, with the assembly path
    /// now resolved against the staging root.
    /// </summary>
    private static void MakeManagedAssembliesWp8Compatible(string stagingArea, string playerPackage, LibraryCollection libraries)
    {
        string referenceAssembliesPath = GetReferenceAssembliesPath();
        string platformAssemblyPath = GetPlatformAssemblyPath();

        if (!Directory.Exists(referenceAssembliesPath))
        {
            throw new Exception("Framework reference assemblies were not found at \"" + referenceAssembliesPath + "\". Is Windows Phone SDK 8.0 installed?");
        }

        if (!File.Exists(platformAssemblyPath))
        {
            throw new Exception("Windows.winmd metadata file were not found at \"" + platformAssemblyPath + "\". Is Windows Phone SDK 8.0 installed?");
        }

        // This local variable shadows the cached static field, so appending here does not alter
        // the cached path. The result is a comma-separated list: framework, additional libraries,
        // then the package's ARM release player folder.
        referenceAssembliesPath += "," + GetAdditionalAssemblyPath();
        referenceAssembliesPath += "," + Utility.CombinePath(playerPackage, "Players/ARM/release");

        // The interop search path lists the per-architecture ARM and X86 folders of the staging
        // area, separated by a comma.
        string interopAssembliesPath = Utility.CombinePath(stagingArea, "ARM") + ',' + Utility.CombinePath(stagingArea, "X86");
        string partialDllPath = Utility.CombinePath(stagingArea, "WinRTLegacy.dll");

        string winmdAssemblies = MakeWinmdAssembliesString(libraries);

        foreach (Library library in libraries)
        {
            // WinRTLegacy fails when run through rrw
            if (string.Equals(library.Name, "WinRTLegacy", StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            if (!library.AnyCpu || !library.Process)
            {
                continue;
            }

            string assemblyPath = Path.Combine(stagingArea, library.Reference);
            RewriteReferencesForAssembly(playerPackage, assemblyPath, referenceAssembliesPath, interopAssembliesPath, platformAssemblyPath, partialDllPath, winmdAssemblies);
        }
    }

    /// <summary>
    /// Joins the names of WinMd libraries with commas and no trailing separator, e.g. "A,B". With
    /// no WinMd libraries, it returns an empty string.
    /// </summary>
    private static string MakeWinmdAssembliesString(LibraryCollection libraries)
    {
        StringBuilder builder = new StringBuilder();
        foreach (Library library in libraries)
        {
            if (!library.WinMd)
            {
                continue;
            }

            if (builder.Length != 0)
            {
                builder.Append(',');
            }

            builder.Append(library.Name);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Runs rrw on one assembly. The per-call values fill the quoted placeholders, and the
    /// remaining switches are fixed. A nonzero exit code throws; on success, each non-empty output
    /// line is logged as a separate error entry.
    /// </summary>
    private static void RewriteReferencesForAssembly(string playerPackage, string targetPath, string frameworkPath, string additionalReferences, string platformPath, string winRTLegacyPath, string winmdAssemblies)
    {
        Console.WriteLine("[PostProcess] rrw: " + targetPath);

        string rrwPath = Utility.CombinePath(playerPackage, "Tools/rrw/rrw.exe");
        string arguments = string.Format(
            "--target=\"{0}\" --framework=\"{1}\" --additionalreferences=\"{2}\" --platform=\"{3}\" --support=\"{4}\" --supportpartialns=Unity.Partial --winmdrefs=\"{5}\" --system=System --dbg=pdb --alt=System.Net;System.Net.Sockets,System.Net;System.Xml.Serialization;System.ComponentModel,System.Windows;System.Threading,mscorlib",
            targetPath, frameworkPath, additionalReferences, platformPath, winRTLegacyPath, winmdAssemblies);

        string output;
        int exitCode = Utility.RunAndWait(rrwPath, arguments, out output);
        if (exitCode != 0)
        {
            throw new Exception(string.Format("Failed to run reference rewriter with command \"{0}\". [{1}]\n{2}", arguments, targetPath, output));
        }
        else if (!string.IsNullOrEmpty(output))
        {
            string[] lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                Debug.LogError(string.Format("Reference Rewriter: {0}\n", line));
            }
        }
    }

    /// <summary>
    /// AnyCpu libraries, except UnityEngine and WinRTLegacy, go to the native or .NET list
    /// according to Native. Libraries that are not AnyCpu are listed only when Native and are
    /// otherwise skipped. Each list is written only when it is non-empty.
    /// </summary>
    private static void CreateRegistryTxtFile(string stagingArea, LibraryCollection libraries)
    {
        string[] unityLibraryNames = new[] { "UnityEngine", "WinRTLegacy" };
        StringBuilder dotNetLibraries = new StringBuilder();
        StringBuilder nativeLibraries = new StringBuilder();

        // separate .NET and native libraries since they must be registered separately

        foreach (Library library in libraries)
        {
            StringBuilder builder;

            if (library.AnyCpu)
            {
                // skip unity libraries since they must be registered programmatically, not through a file

                if (unityLibraryNames.Any(e => string.Equals(library.Name, e, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                builder = library.Native ? nativeLibraries : dotNetLibraries;
            }
            else
            {
                if (!library.Native) continue;

                builder = nativeLibraries;
            }
                
            string reference = library.ReferencePath;

            // native libraries which are WinMD metadata are rewritten on disk to refer to
            // the interop assemblies so the file extension has changed
            if (library.Native && library.WinMd)
            {
                // Example: "Foo.winmd" is listed as "Foo.dll".
                reference = System.IO.Path.ChangeExtension(reference, ".dll");
            }

            // A newline is added only between entries, so the file has no trailing newline.
            if (builder.Length != 0)
            {
                builder.AppendLine();
            } 

            builder.Append(reference);
        }

        if (dotNetLibraries.Length != 0)
        {
            // The .NET list goes under Data, while the native list goes to the staging root.
            string dotNetAssembliesPath = Path.Combine(stagingArea, @"Data\managedAssemblies.txt");
            File.WriteAllText(dotNetAssembliesPath, dotNetLibraries.ToString());
        }

        if (nativeLibraries.Length != 0)
        {
            string nativeAssembliesPath = Path.Combine(stagingArea, "nativePlugins.txt");
            File.WriteAllText(nativeAssembliesPath, nativeLibraries.ToString());
        }
    }

    /// <summary>
    /// For a normal build, it ensures installPath exists and syncs the package's Players tree into
    /// it. For a source build, the caller's installPath is replaced by
    /// playerPackage\SourceBuild\&lt;vsName&gt;. Either way, the solution is then created at the
    /// resulting path.
    /// </summary>
    private static void CreateVsSolution(string productName, string companyName, Guid productGUID, bool sourceBuild, string installPath, string playerPackage, string stagingArea, LibraryCollection libraries)
    {
        string packageName = Utility.GetDefaultPackageName(productName);
        string vsName = Utility.GetVsName(packageName);

        if (!sourceBuild)
        {
            CreateDirectoryIfMissing(installPath);
            ReplaceDirectoryEx(Utility.CombinePath(playerPackage, "Players"), Utility.CombinePath(installPath, "Players"));
        }
        else 
        {
            installPath = Utility.CombinePath(playerPackage, Utility.CombinePath("SourceBuild", vsName));
            CreateDirectoryIfMissing(installPath);
        }

        VsSolutionUtility.CreateSolution(playerPackage, stagingArea, installPath, vsName, packageName, productName, companyName, productGUID, null, sourceBuild, libraries);
    }

    /// <summary>
    /// The weaver writes its output into tempFolder under the same file name. That output replaces
    /// the original assembly, the old .pdb and .mdb are removed, and the weaver's .pdb is moved in
    /// if it produced one. Afterwards, any symbols present match the woven assembly.
    /// </summary>
    private static void RunSerializationWeaver(string playerPackage, string tempFolder, string assemblyPath, string unityEnginePath)
    {
        CreateDirectoryIfMissing(tempFolder);
        string serializationWeaverPath = Utility.CombinePath(playerPackage, "Tools/SerializationWeaver/SerializationWeaver.exe");
        string arguments = string.Format(
            "\"{0}\" -pdb -verbose -unity-engine={1} \"{2}\"", 
            assemblyPath, unityEnginePath, tempFolder);

        string output;
        int exitCode = Utility.RunAndWait(serializationWeaverPath, arguments, out output);
        if (exitCode != 0)
        {
            throw new Exception(string.Format("Failed to run serialization weaver with command line {2}.[{0}]\n{1}", assemblyPath, output, arguments));
        }

        string resultAssemblyPath = Utility.CombinePath(tempFolder, Path.GetFileName(assemblyPath));
        // The original is deleted first because File.Move fails when the destination already
        // exists.
        File.Delete(assemblyPath);
        File.Move(resultAssemblyPath, assemblyPath);

        var assemblyPdbPath = Path.ChangeExtension(assemblyPath, ".pdb");
        if (File.Exists(assemblyPdbPath))
        {
            File.Delete(assemblyPdbPath);
        }

        string mdbPath = assemblyPath + ".mdb";
        if (File.Exists(mdbPath))
        {
            File.Delete(mdbPath);
        }

        var resultAssemblyPdbPath = Path.ChangeExtension(resultAssemblyPath, ".pdb");
        if (File.Exists(resultAssemblyPdbPath))
        {
            File.Move(resultAssemblyPdbPath, assemblyPdbPath);
        }
    }
}
