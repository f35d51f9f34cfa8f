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

        string[] platformFolders = { "ARM", "X86" };
        foreach (string file in Directory.GetFiles(stagingArea, "*", SearchOption.AllDirectories))
        {
            string relative = file.Substring(stagingArea.Length).TrimStart('/', '\\');
            if (relative == "nativePlugins.txt")
            {
                continue;
            }

            foreach (string folder in platformFolders)
            {
                if (relative.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    relative = Path.Combine("Plugins", Path.Combine(PlatformOf(folder), relative.Substring(folder.Length + 1)));
                }
            }

            CopyFile(file, Path.Combine(projectDirectory, relative));
        }

        string nativePlugins = Path.Combine(stagingArea, "nativePlugins.txt");
        if (File.Exists(nativePlugins))
        {
            foreach (string folder in platformFolders)
            {
                string platform = PlatformOf(folder);
                string destination = Path.Combine(projectDirectory, Path.Combine("Plugins", Path.Combine(platform, "nativePlugins.txt")));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.WriteAllText(destination, File.ReadAllText(nativePlugins).Replace("$(Platform)", platform));
            }
        }

        string templates = templateDirectory ?? Path.Combine(playerPackage, "Templates");
        foreach (string file in Directory.GetFiles(templates, "*", SearchOption.AllDirectories))
        {
            string destination = Path.Combine(projectDirectory, file.Substring(templates.Length).TrimStart('/', '\\'));
            if (File.Exists(destination))
            {
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            string extension = Path.GetExtension(file);
            if (extension == ".png" || extension == ".jpg")
            {
                File.Copy(file, destination);
                continue;
            }

            File.WriteAllText(destination, File.ReadAllText(file)
                .Replace("$RootNamespace$", vsName)
                .Replace("$PackageName$", packageName)
                .Replace("$ProductName$", productName)
                .Replace("$CompanyName$", companyName)
                .Replace("$ProductGuid$", productGUID.ToString("B")));
        }

        new VsSolution(productGUID, vsName, sourceBuild, libraries).Save(installPath);
    }

    // The solution's platform for a staging area CPU folder
    private static string PlatformOf(string folder)
    {
        return folder == "X86" ? "x86" : folder;
    }

    private static void CopyFile(string source, string destination)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(destination));
        File.Copy(source, destination, true);
    }
}
