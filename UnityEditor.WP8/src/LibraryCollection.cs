using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An assembly or plugin of the build, as the build tools, the project and the registry files see it.
/// </summary>
internal class Library
{
    public string Name { get; set; }

    /// <summary>File name in the staging area, for the tools that process the library.</summary>
    public string Reference { get; set; }

    /// <summary>Path from the project folder, for hint paths, content and the registry files.</summary>
    public string ReferencePath { get; set; }

    public bool Native { get; set; }
    public bool WinMd { get; set; }
    public bool Player { get; set; }
    public bool AnyCpu { get; set; } = true;
    public bool Process { get; set; } = true;
}

/// <summary>
/// The WP8 settings of a plugin, read by the build.
/// </summary>
internal class PluginData
{
    public string Name { get; set; }
    public string PlaceholderPath { get; set; }
    public string Cpu { get; set; }
    public bool AnySdk { get; set; }
    public bool Native { get; set; }
    public bool WinMd { get; set; }
    public bool Process { get; set; }
}

internal class LibraryCollection : IEnumerable<Library>
{
    private readonly List<Library> libraries = new List<Library>();

    /// <summary>
    /// Initializes a new instance of the <see cref="LibraryCollection"/> class.
    /// </summary>
    /// <param name="playerLibraries">Libraries of the player itself, if any.</param>
    public LibraryCollection(IEnumerable<Library> playerLibraries)
    {
        if (playerLibraries != null)
        {
            this.libraries.AddRange(playerLibraries);
        }
    }

    /// <summary>
    /// Registers a managed assembly of the staging area.
    /// </summary>
    /// <param name="name">The assembly name.</param>
    /// <param name="referencePath">Its path from the project folder; null for the file beside the project.</param>
    public void RegisterManagedDll(string name, string referencePath)
    {
        this.Replace(new Library { Name = name, Reference = name + ".dll", ReferencePath = referencePath ?? name + ".dll" });
    }

    /// <summary>
    /// Registers the plugins copied for this platform, and forgets those removed from it. Of plugins
    /// of one name, the last copied is the one staged; CPU-specific plugins are referenced from the
    /// project's Plugins\$(Platform) folder.
    /// </summary>
    public void RegisterPlugins(IEnumerable<PluginData> plugins, ICollection<string> removedPlugins)
    {
        this.libraries.RemoveAll(l => removedPlugins.Contains(l.Name));
        foreach (var group in plugins.GroupBy(p => p.Name, StringComparer.InvariantCultureIgnoreCase))
        {
            var plugin = group.Last();
            bool anyCpu = group.All(p => string.IsNullOrEmpty(p.Cpu) || string.Equals(p.Cpu, "AnyCPU", StringComparison.InvariantCultureIgnoreCase));
            string fileName = plugin.Name + (plugin.WinMd ? ".winmd" : ".dll");
            this.Replace(new Library
            {
                Name = plugin.Name,
                Reference = fileName,
                ReferencePath = anyCpu ? fileName : @"Plugins\$(Platform)\" + fileName,
                Native = plugin.Native,
                WinMd = plugin.WinMd,
                AnyCpu = anyCpu,
                Process = plugin.Process && !plugin.Native
            });
        }
    }

    private void Replace(Library library)
    {
        this.libraries.RemoveAll(l => string.Equals(l.Name, library.Name, StringComparison.InvariantCultureIgnoreCase));
        this.libraries.Add(library);
    }

    public IEnumerator<Library> GetEnumerator()
    {
        return this.libraries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}
