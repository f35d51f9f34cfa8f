/*
 * Writes a Visual Studio solution file and, through the VsProject it owns, the project and user
 * files under a given directory. Save creates the directory and writes the .sln only if it is
 * absent. It then creates a subfolder named after the project and passes the .csproj path to
 * VsProject.Save. SaveSolution builds the solution text by hand as CRLF-separated sections. When
 * SourceBuild is set, it adds a second project entry whose GUID GetProjectGuid reads from a
 * vcxproj file, falling back to Guid.Empty if the read fails.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using UnityEditor;
using UnityEngine;

/// <summary>
/// The VsSolution class represents the solution to be built from a VsProject instance.
/// </summary>
internal class VsSolution
{
    /// <summary>
    /// Created once in the constructor; its Name sets every file and folder name, and its
    /// GuidString and SourceBuild decide the solution contents.
    /// </summary>
    private readonly VsProject project;

    /// <summary>
    /// Initializes a new instance of the <see cref="VsSolution"/> class.
    /// </summary>
    /// <param name="guid">The GUID to represent the solution with.</param>
    /// <param name="name">The name of the solution.</param>
    /// <param name="sourceBuild">If true, the solution is prepared for Unity's source code builds.</param>
    /// <param name="libraries">The libraries to use.</param>
    public VsSolution(Guid guid, string name, bool sourceBuild, LibraryCollection libraries)
    {
        this.project = new VsProject(guid, name, sourceBuild, libraries);
    }

    /// <summary>
    /// The VsProject instance this VsSolution owns.
    /// </summary>
    public VsProject Project
    {
        get { return this.project; }
    }

    /// <summary>
    /// Saves the VsSolution to the specified directory.
    /// </summary>
    /// <param name="directoryName">The directory to save into.</param>
    public void Save(string directoryName)
    {
        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        // With directoryName "Out" and Name "Game" this gives Out\Game.sln; an existing solution
        // is left untouched, so later changes to SaveSolution do not reach it.
        string solutionFileName = Path.Combine(directoryName, this.project.Name + ".sln");
        if (!File.Exists(solutionFileName))
        {
            SaveSolution(solutionFileName);
        }

        // Gives Out\Game\Game.csproj, which matches the relative path "{0}\{0}.csproj" written
        // into the solution, so the two must change together.
        string projectDirectoryName = Path.Combine(directoryName, this.project.Name);
        if (!Directory.Exists(projectDirectoryName))
        {
            Directory.CreateDirectory(projectDirectoryName);
        }

        string projectFileName = Path.Combine(projectDirectoryName, this.project.Name + ".csproj");
        // VsProject.Save also skips an existing .csproj, but it still writes Game.csproj.user if
        // that file is missing.
        this.project.Save(projectFileName);
    }

    /// <summary>
    /// Generates the solution file.
    /// </summary>
    /// <param name="fileName">The name of the solution.</param>
    private void SaveSolution(string fileName)
    {
        // Passing false truncates the file rather than appending, and Encoding.UTF8 writes a byte
        // order mark before the text.
        using (var stream = new StreamWriter(fileName, false, Encoding.UTF8))
        {
            var guid = this.project.GuidString;
            // Stays null unless SourceBuild is set, and is read only inside the two SourceBuild
            // branches.
            string playerGuid = null;
            // Doubled braces in the format string produce literal braces, and {0} fills both the
            // project name and the folder part of the path.
            stream.Write(
                    "\r\nMicrosoft Visual Studio Solution File, Format Version 12.00" +
                    "\r\n# Visual Studio 2012" +
                    string.Format("\r\nProject(\"{{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}}\") = \"{0}\", \"{0}\\{0}.csproj\", \"{1}\"", this.project.Name, guid) +
                    "\r\nEndProject");
            if (this.project.SourceBuild)
            {
                try
                {
                    // Resolved against the editor's contents folder, while the entry written below
                    // uses a path relative to the solution; both are meant to name the same
                    // vcxproj.
                    var path = Path.Combine(
                            EditorApplication.applicationContentsPath,
                            @"..\..\..\Projects\WP8\JamGen\_workspace.vs2010_\WP8Support.vcxproj");
                    // Formats with "B" and upper case, the same form as GuidString, so the project
                    // entry and its configuration lines below use matching text.
                    playerGuid = GetProjectGuid(path).ToString("B").ToUpperInvariant();
                }
                catch (Exception ex)
                {
                    // Catches any failure, such as a missing file, a missing GUID node or
                    // malformed GUID text, so the solution is still written.
                    Debug.LogWarning("Failed to get WP8Support project GUID: " + ex.Message);
                    playerGuid = Guid.Empty.ToString("B").ToUpperInvariant();
                }

                stream.Write(
                        string.Format("\r\nProject(\"{{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}}\") = \"WP8Support\", \"..\\..\\..\\..\\Projects\\WP8\\JamGen\\_workspace.vs2010_\\WP8Support.vcxproj\", \"{0}\"", playerGuid) +
                        "\r\nEndProject");
            }

            // Maps each of the six solution configurations to the same project configuration and
            // marks each one to build and deploy.
            stream.Write(
                    "\r\nGlobal" +
                    "\r\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution" +
                    "\r\n\t\tDebug|ARM = Debug|ARM" +
                    "\r\n\t\tDebug|x86 = Debug|x86" +
                    "\r\n\t\tMaster|ARM = Master|ARM" +
                    "\r\n\t\tMaster|x86 = Master|x86" +
                    "\r\n\t\tRelease|ARM = Release|ARM" +
                    "\r\n\t\tRelease|x86 = Release|x86" +
                    "\r\n\tEndGlobalSection" +
                    "\r\n\tGlobalSection(ProjectConfigurationPlatforms) = postSolution" +
                    "\r\n\t\t" + guid + ".Debug|ARM.ActiveCfg = Debug|ARM" +
                    "\r\n\t\t" + guid + ".Debug|ARM.Build.0 = Debug|ARM" +
                    "\r\n\t\t" + guid + ".Debug|ARM.Deploy.0 = Debug|ARM" +
                    "\r\n\t\t" + guid + ".Debug|x86.ActiveCfg = Debug|x86" +
                    "\r\n\t\t" + guid + ".Debug|x86.Build.0 = Debug|x86" +
                    "\r\n\t\t" + guid + ".Debug|x86.Deploy.0 = Debug|x86" +
                    "\r\n\t\t" + guid + ".Master|ARM.ActiveCfg = Master|ARM" +
                    "\r\n\t\t" + guid + ".Master|ARM.Build.0 = Master|ARM" +
                    "\r\n\t\t" + guid + ".Master|ARM.Deploy.0 = Master|ARM" +
                    "\r\n\t\t" + guid + ".Master|x86.ActiveCfg = Master|x86" +
                    "\r\n\t\t" + guid + ".Master|x86.Build.0 = Master|x86" +
                    "\r\n\t\t" + guid + ".Master|x86.Deploy.0 = Master|x86" +
                    "\r\n\t\t" + guid + ".Release|ARM.ActiveCfg = Release|ARM" +
                    "\r\n\t\t" + guid + ".Release|ARM.Build.0 = Release|ARM" +
                    "\r\n\t\t" + guid + ".Release|ARM.Deploy.0 = Release|ARM" +
                    "\r\n\t\t" + guid + ".Release|x86.ActiveCfg = Release|x86" +
                    "\r\n\t\t" + guid + ".Release|x86.Build.0 = Release|x86" +
                    "\r\n\t\t" + guid + ".Release|x86.Deploy.0 = Release|x86");
            if (this.project.SourceBuild)
            {
                // The native project maps the x86 solution platform to Win32 and gets no Deploy
                // lines.
                stream.Write(
                        "\r\n\t\t" + playerGuid + ".Debug|ARM.ActiveCfg = Debug|ARM" +
                        "\r\n\t\t" + playerGuid + ".Debug|ARM.Build.0 = Debug|ARM" +
                        "\r\n\t\t" + playerGuid + ".Debug|x86.ActiveCfg = Debug|Win32" +
                        "\r\n\t\t" + playerGuid + ".Debug|x86.Build.0 = Debug|Win32" +
                        "\r\n\t\t" + playerGuid + ".Master|ARM.ActiveCfg = Master|ARM" +
                        "\r\n\t\t" + playerGuid + ".Master|ARM.Build.0 = Master|ARM" +
                        "\r\n\t\t" + playerGuid + ".Master|x86.ActiveCfg = Master|Win32" +
                        "\r\n\t\t" + playerGuid + ".Master|x86.Build.0 = Master|Win32" +
                        "\r\n\t\t" + playerGuid + ".Release|ARM.ActiveCfg = Release|ARM" +
                        "\r\n\t\t" + playerGuid + ".Release|ARM.Build.0 = Release|ARM" +
                        "\r\n\t\t" + playerGuid + ".Release|x86.ActiveCfg = Release|Win32" +
                        "\r\n\t\t" + playerGuid + ".Release|x86.Build.0 = Release|Win32");
            }

            // Closes the ProjectConfigurationPlatforms section opened above, so it must come after
            // the optional native-project lines.
            stream.Write(
                    "\r\n\tEndGlobalSection" +
                    "\r\n\tGlobalSection(SolutionProperties) = preSolution" +
                    "\r\n\t\tHideSolutionNode = FALSE" +
                    "\r\n\tEndGlobalSection" +
                    "\r\nEndGlobal" +
                    "\r\n");
        }
    }
    
    /// <summary>
    /// Gets the project GUID from the specified vcxproj file.
    /// </summary>
    /// <param name="fileName">The name of the file to read from.</param>
    /// <returns>The GUID of the project.</returns>
    private static Guid GetProjectGuid(string fileName)
    {
        var document = new XmlDocument();
        document.Load(fileName);
        var ns = new XmlNamespaceManager(document.NameTable);
        // The vcxproj elements live in the MSBuild default namespace, and XPath cannot match them
        // without a bound prefix, hence "ns".
        ns.AddNamespace("ns", VsProject.namespaceURI);
        var node = document.SelectSingleNode("/ns:Project/ns:PropertyGroup[@Label='Globals']/ns:ProjectGUID/text()", ns);
        // If the path matches nothing, node is null and this throws; new Guid throws on malformed
        // text. SaveSolution catches both cases.
        var guidText = node.Value;
        var projectGuid = new Guid(guidText);
        return projectGuid;
    }
}
