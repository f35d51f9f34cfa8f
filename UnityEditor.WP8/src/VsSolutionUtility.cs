/*
 * Lays out a Visual Studio solution from a staged build. Staged files are copied into the project
 * folder, with architecture folders moved under Plugins. nativePlugins.txt is written once per
 * supported architecture with $(Platform) filled in. Template files are copied with their
 * placeholders replaced unless the file already exists, and VsSolution writes the solution last.
 */
using System;
using System.IO;

internal static class VsSolutionUtility
{
    /// <summary>
    /// Writes the Visual Studio solution into installPath: the staged files and the project
    /// templates go into the project folder beside the .csproj, CPU-specific plugins into its
    /// Plugins\&lt;platform&gt; folders.
    /// </summary>
    /// <param name="templateDirectory">Where the project templates are; null for the player package's.</param>
    public static void CreateSolution(string playerPackage, string stagingArea, string installPath, string vsName, string packageName, string productName, string companyName, Guid productGUID, string templateDirectory, bool sourceBuild, LibraryCollection libraries)
    {
        string projectDirectory = Path.Combine(installPath, vsName);
        Directory.CreateDirectory(projectDirectory);

        foreach (string file in Directory.GetFiles(stagingArea, "*", SearchOption.AllDirectories))
        {
            // This path is relative to stagingArea with leading separators removed; the staging
            // root's own nativePlugins.txt is skipped because it is rewritten per architecture
            // below.
            string relative = file.Substring(stagingArea.Length).TrimStart('/', '\\');
            if (relative == "nativePlugins.txt")
            {
                continue;
            }

            foreach (string arch in PostProcessWP8Player.SupportedArchs)
            {
                // A top-level folder named after a supported architecture, compared
                // case-insensitively, moves under Plugins; for example, ARM\Foo.dll becomes
                // Plugins\ARM\Foo.dll.
                if (relative.StartsWith(arch + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    relative = Path.Combine("Plugins", Path.Combine(arch, relative.Substring(arch.Length + 1)));
                }
            }

            // Staged files overwrite existing ones, while templates never do.
            CopyFile(file, Path.Combine(projectDirectory, relative));
        }

        string nativePlugins = Path.Combine(stagingArea, "nativePlugins.txt");
        if (File.Exists(nativePlugins))
        {
            string text = File.ReadAllText(nativePlugins);
            foreach (string arch in PostProcessWP8Player.SupportedArchs)
            {
                string destination = Path.Combine(projectDirectory, Path.Combine("Plugins", Path.Combine(arch, "nativePlugins.txt")));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                // Each copy gets its own architecture in place of $(Platform); for example,
                // Plugins\$(Platform)\x.dll becomes Plugins\ARM\x.dll in the ARM copy.
                File.WriteAllText(destination, text.Replace("$(Platform)", arch));
            }
        }

        string templates = templateDirectory ?? Path.Combine(playerPackage, "Templates");
        foreach (string file in Directory.GetFiles(templates, "*", SearchOption.AllDirectories))
        {
            string destination = Path.Combine(projectDirectory, file.Substring(templates.Length).TrimStart('/', '\\'));
            // A file that is already in the project is left as it is, so later runs keep any
            // earlier or edited copy.
            if (File.Exists(destination))
            {
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            string extension = Path.GetExtension(file);
            // png and jpg files are copied byte for byte; every other template file is read as
            // text so its placeholders can be replaced.
            if (extension == ".png" || extension == ".jpg")
            {
                File.Copy(file, destination);
                continue;
            }

            // $ProductGuid$ takes the braced B format of the GUID.
            File.WriteAllText(destination, File.ReadAllText(file)
                .Replace("$RootNamespace$", vsName)
                .Replace("$PackageName$", packageName)
                .Replace("$ProductName$", productName)
                .Replace("$CompanyName$", companyName)
                .Replace("$ProductGuid$", productGUID.ToString("B")));
        }

        // The solution is saved after every project file has been written.
        new VsSolution(productGUID, vsName, sourceBuild, libraries).Save(installPath);
    }

    private static void CopyFile(string source, string destination)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(destination));
        File.Copy(source, destination, true);
    }
}
