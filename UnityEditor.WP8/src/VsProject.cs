using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// The VsProject class represents a project to be built by Visual Studio.
/// </summary>
internal class VsProject
{
    internal const string namespaceURI = "http://schemas.microsoft.com/developer/msbuild/2003";

    private readonly LibraryCollection libraries;

    private XmlDocument document;

    /// <summary>
    /// Initializes a new instance of the <see cref="VsProject"/> class.
    /// </summary>
    /// <param name="guid">The GUID to represent the project with.</param>
    /// <param name="name">The name of the project.</param>
    /// <param name="sourceBuild">If true, the project is prepared for Unity's source code builds.</param>
    /// <param name="libraries">The libraries to use.</param>
    public VsProject(Guid guid, string name, bool sourceBuild, LibraryCollection libraries)
    {
        this.Guid = guid;
        this.Name = name;
        this.SourceBuild = sourceBuild;
        this.libraries = libraries;
    }

    /// <summary>
    /// Gets or sets the GUID of the project.
    /// </summary>
    public Guid Guid { get; set; }

    /// <summary>
    /// Gets the string representation of the project's GUID.
    /// </summary>
    public string GuidString
    {
        get { return this.Guid.ToString("B").ToUpperInvariant(); }
    }

    /// <summary>
    /// Gets or sets the name of the project.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the project is prepared for Unity's source code builds.
    /// </summary>
    public bool SourceBuild { get; set; }

    /// <summary>
    /// Saves the project to the specified file.
    /// </summary>
    /// <param name="fileName">The name of the file to save the project to.</param>
    public void Save(string fileName)
    {
        if (!File.Exists(fileName))
        {
            this.document = new XmlDocument();
            this.document.AppendChild(this.document.CreateXmlDeclaration("1.0", "utf-8", null));
            this.document.AppendChild(this.GetProjectElement());
            document.Save(fileName);
            this.document = null;
        }

        this.SaveUser(fileName + ".user");
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <returns>An element with the proper namespace.</returns>
    private XmlElement GetElement(string name)
    {
        return this.document.CreateElement(name, namespaceURI);
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace, containing the specified value.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <param name="value">The text to place within the element.</param>
    /// <returns>An element with the proper namespace.</returns>
    private XmlElement GetElement(string name, string value)
    {
        var element = this.document.CreateElement(name, namespaceURI);
        element.AppendChild(this.document.CreateTextNode(value));
        return element;
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace, containing the specified value.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <param name="nodes">The nodes to place within the element.</param>
    /// <returns>An element with the proper namespace.</returns>
    private XmlElement GetElement(string name, params XmlElement[] nodes)
    {
        var element = this.document.CreateElement(name, namespaceURI);
        foreach (var node in nodes)
        {
            element.AppendChild(node);
        }

        return element;
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace with the specified XmlAttribute.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <param name="attribute">The attribute to add to the element.</param>
    /// <returns>An element with the proper namespace and attribute.</returns>
    private XmlElement GetElement(string name, XmlAttribute attribute)
    {
        var element = this.document.CreateElement(name, namespaceURI);
        element.Attributes.Append(attribute);
        return element;
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace with the specified XmlAttribute and text within.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <param name="attribute">The attribute to add to the element.</param>
    /// <param name="value">The text to place within the element.</param>
    /// <returns>An element with the proper namespace and attribute.</returns>
    private XmlElement GetElement(string name, XmlAttribute attribute, string value)
    {
        var element = this.document.CreateElement(name, namespaceURI);
        element.Attributes.Append(attribute);
        element.AppendChild(this.document.CreateTextNode(value));
        return element;
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace, with the specified XmlAttribute, containing the specified value.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <param name="attribute">The attribute to place into the element.</param>
    /// <param name="node">The node to place within the element.</param>
    /// <returns>An element with the proper namespace.</returns>
    private XmlElement GetElement(string name, XmlAttribute attribute, XmlElement node)
    {
        var element = this.document.CreateElement(name, namespaceURI);
        element.Attributes.Append(attribute);
        element.AppendChild(node);
        return element;
    }

    /// <summary>
    /// Gets a new XmlElement at the proper namespace, with the specified XmlAttribute, containing the specified value.
    /// </summary>
    /// <param name="name">The name of the element to create.</param>
    /// <param name="attribute">The attribute to place into the element.</param>
    /// <param name="nodes">The nodes to place within the element.</param>
    /// <returns>An element with the proper namespace.</returns>
    private XmlElement GetElement(string name, XmlAttribute attribute, params XmlElement[] nodes)
    {
        var element = this.document.CreateElement(name, namespaceURI);
        element.Attributes.Append(attribute);
        foreach (var node in nodes)
        {
            element.AppendChild(node);
        }

        return element;
    }

    /// <summary>
    /// Gets a new XmlAttribute with the specified name and value.
    /// </summary>
    /// <param name="name">The name of the attribute to create.</param>
    /// <param name="value">The value of the attribute.</param>
    /// <returns>An attribute with the specified name and value.</returns>
    private XmlAttribute GetAttribute(string name, string value)
    {
        var attribute = this.document.CreateAttribute(name);
        attribute.Value = value;
        return attribute;
    }

    /// <summary>
    /// Gets the main project element to be used as the root of the project file.
    /// </summary>
    /// <returns>The project element to be used in the root.</returns>
    private XmlElement GetProjectElement()
    {
        var element = this.GetElement("Project");
        element.Attributes.Append(this.GetAttribute("ToolsVersion", "4.0"));
        element.Attributes.Append(this.GetAttribute("DefaultTargets", "Build"));

        element.AppendChild(this.GetDefaultPropertyGroup());

        element.AppendChild(this.GetPropertyGroup("Debug", "ARM"));
        element.AppendChild(this.GetPropertyGroup("Master", "ARM"));
        element.AppendChild(this.GetPropertyGroup("Release", "ARM"));
        element.AppendChild(this.GetPropertyGroup("Debug", "x86"));
        element.AppendChild(this.GetPropertyGroup("Master", "x86"));
        element.AppendChild(this.GetPropertyGroup("Release", "x86"));

        element.AppendChild(this.GetCompileItemGroup());
        element.AppendChild(this.GetXamlItemGroup());
        element.AppendChild(this.GetManifestItemGroup());
        foreach (var content in this.GetContent())
        {
            element.AppendChild(content);
        }

        foreach (var reference in this.GetReferences())
        {
            element.AppendChild(reference);
        }

        element.AppendChild(this.GetResourcesItemGroup());

        element.AppendChild(this.GetElement("Import", this.GetAttribute("Project", @"$(MSBuildExtensionsPath)\Microsoft\$(TargetFrameworkIdentifier)\$(TargetFrameworkVersion)\Microsoft.$(TargetFrameworkIdentifier).$(TargetFrameworkVersion).Overrides.targets")));
        element.AppendChild(this.GetElement("Import", this.GetAttribute("Project", @"$(MSBuildExtensionsPath)\Microsoft\$(TargetFrameworkIdentifier)\$(TargetFrameworkVersion)\Microsoft.$(TargetFrameworkIdentifier).CSharp.targets")));
        element.AppendChild(this.GetElement("ProjectExtensions"));

        return element;
    }

    #region Global Property Groups

    private XmlElement GetDefaultPropertyGroup()
    {
        var element = this.GetElement("PropertyGroup");
        element.AppendChild(this.GetElement("Configuration", this.GetAttribute("Condition", @" '$(Configuration)' == '' "), "Master"));
        element.AppendChild(this.GetElement("Platform", this.GetAttribute("Condition", @" '$(Platform)' == '' "), "ARM"));
        element.AppendChild(this.GetElement("ProductVersion", "10.0.20506"));
        element.AppendChild(this.GetElement("SchemaVersion", "2.0"));
        element.AppendChild(this.GetElement("ProjectGuid", this.GuidString));
        element.AppendChild(this.GetElement("ProjectTypeGuids", "{C089C8C0-30E0-4E22-80C0-CE093F111A43};{fae04ec0-301f-11d3-bf4b-00c04f79efbc}"));
        element.AppendChild(this.GetElement("OutputType", "Library"));
        element.AppendChild(this.GetElement("AppDesignerFolder", "Properties"));
        element.AppendChild(this.GetElement("RootNamespace", this.Name));
        element.AppendChild(this.GetElement("AssemblyName", this.Name));
        element.AppendChild(this.GetElement("TargetFrameworkIdentifier", "WindowsPhone"));
        element.AppendChild(this.GetElement("TargetFrameworkVersion", "v8.0"));
        element.AppendChild(this.GetElement("SilverlightVersion", "$(TargetFrameworkVersion)"));
        element.AppendChild(this.GetElement("SilverlightApplication", "true"));
        element.AppendChild(this.GetElement("SupportedCultures"));
        element.AppendChild(this.GetElement("XapOutputs", "true"));
        element.AppendChild(this.GetElement("GenerateSilverlightManifest", "true"));
        element.AppendChild(this.GetElement("XapFilename", string.Format(@"{0}_$(Configuration)_$(Platform).xap", this.Name)));
        element.AppendChild(this.GetElement("SilverlightManifestTemplate", @"Properties\AppManifest.xml"));
        element.AppendChild(this.GetElement("SilverlightAppEntry", string.Format(@"{0}.App", this.Name)));
        element.AppendChild(this.GetElement("ValidateXaml", "true"));
        element.AppendChild(this.GetElement("MinimumVisualStudioVersion", "11.0"));
        element.AppendChild(this.GetElement("ThrowErrorsInValidation", "true"));
		element.AppendChild(this.GetElement("UnityDevelopmentPlayer", "true"));
        return element;
    }

    private XmlElement GetPropertyGroup(string configuration, string platform)
    {
        var element = this.GetElement(
                "PropertyGroup",
                this.GetAttribute("Condition", string.Format(" '$(Configuration)|$(Platform)' == '{0}|{1}' ", configuration, platform)));
        var development = configuration == "Debug";
        if (development)
        {
            element.AppendChild(this.GetElement("DebugSymbols", "true"));
        }

        element.AppendChild(this.GetElement("DebugType", development ? "full" : "pdbonly"));
        element.AppendChild(this.GetElement("Optimize", development ? "false" : "true"));
        element.AppendChild(this.GetElement("OutputPath", string.Format(@"Bin\{0}\{1}", platform, configuration)));
        element.AppendChild(this.GetElement("DefineConstants", string.Format("{0}TRACE;SILVERLIGHT;WINDOWS_PHONE", development ? "DEBUG;" : string.Empty)));
        element.AppendChild(this.GetElement("NoStdLib", "true"));
        element.AppendChild(this.GetElement("NoConfig", "true"));
        element.AppendChild(this.GetElement("ErrorReport", "prompt"));
        element.AppendChild(this.GetElement("WarningLevel", "4"));
        return element;
    }

    #endregion // Global Property Groups

    #region Project Files

    private XmlElement GetCompileItemGroup()
    {
        var element = this.GetElement("ItemGroup");
        element.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"App.xaml.cs"), this.GetElement("DependentUpon", "App.xaml")));
        element.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"LocalizedStrings.cs")));
        element.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"MainPage.xaml.cs"), this.GetElement("DependentUpon", "MainPage.xaml")));
        element.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"Properties\AssemblyInfo.cs")));
        element.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"Resources\AppResources.Designer.cs"), this.GetElement("AutoGen", "True"), this.GetElement("DesignTime", "True"), this.GetElement("DependentUpon", @"AppResources.resx")));
        return element;
    }

    private XmlElement GetXamlItemGroup()
    {
        var element = this.GetElement("ItemGroup");
        element.AppendChild(this.GetElement("ApplicationDefinition", this.GetAttribute("Include", "App.xaml"), this.GetElement("SubType", "Designer"), this.GetElement("Generator", "MSBuild:Compile")));
        element.AppendChild(this.GetElement("Page", this.GetAttribute("Include", @"MainPage.xaml"), this.GetElement("SubType", "Designer"), this.GetElement("Generator", "MSBuild:Compile")));
        return element;
    }

    private XmlElement GetManifestItemGroup()
    {
        var element = this.GetElement("ItemGroup");
        element.AppendChild(this.GetElement("None", this.GetAttribute("Include", @"Properties\AppManifest.xml")));
        element.AppendChild(this.GetElement("None", this.GetAttribute("Include", @"Properties\WMAppManifest.xml"), this.GetElement("SubType", "Designer")));
        return element;
    }

    private IEnumerable<XmlElement> GetContent()
    {
        var contentElements = new List<XmlElement>();
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"SplashScreenImage.jpg")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\AlignmentGrid.png")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\ApplicationIcon.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\FlipCycleTileLarge.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\FlipCycleTileMedium.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\FlipCycleTileSmall.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\IconicTileMediumLarge.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\IconicTileSmall.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));

        bool addedNativePlugins = false;
        foreach (var library in this.libraries)
        {
            if (!library.Native || library.Player)
            {
                // Managed and Windows Runtime component DLLs are added
                // later by GetReferences.
                continue;
            }

            if (!addedNativePlugins)
            {
                contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Plugins\$(Platform)\nativePlugins.txt"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
                addedNativePlugins = true;
            }

			contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", library.ReferencePath), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        }

        var itemGroup = this.GetElement("ItemGroup", contentElements.ToArray());
        yield return itemGroup;

        var choose = this.GetElement("Choose");
        var when = choose.AppendChild(this.GetElement("When", this.GetAttribute("Condition", " '$(Configuration)' == 'Debug' Or '$(Configuration)' == 'Release' ")));
        when.AppendChild(this.GetElement("ItemGroup", this.GetElement("Content", this.GetAttribute("Include", @"Data\**"), this.GetElement("CopyToOutputDirectory", "PreserveNewest"))));

        var dataContent = this.GetElement("Content", this.GetAttribute("Include", @"Data\**"), this.GetElement("CopyToOutputDirectory", "PreserveNewest"));
        dataContent.Attributes.Append(this.GetAttribute("Exclude", @"Data\PlayerConnectionConfigFile"));
        choose.AppendChild(this.GetElement("Otherwise", this.GetElement("ItemGroup", dataContent)));

        yield return choose;
    }

    private IEnumerable<XmlElement> GetReferences()
    {
        var defaultItemGroup = this.GetElement("ItemGroup");
        var developmentItemGroup = this.GetElement("ItemGroup");
        var masterItemGroup = this.GetElement("ItemGroup");
		foreach (var library in this.libraries)
		{
			if (library.Native && !library.WinMd)
			{
				continue;
			}

			var path = library.ReferencePath;
			if (!this.SourceBuild && path.Contains("$(Configuration)"))
			{
				developmentItemGroup.AppendChild(this.GetElement("Reference", this.GetAttribute("Include", library.Name), this.GetElement("HintPath", path.Replace("$(Configuration)", "Release"))));
				masterItemGroup.AppendChild(this.GetElement("Reference", this.GetAttribute("Include", library.Name), this.GetElement("HintPath", path)));
			}
			else if (this.SourceBuild && library.Native && library.WinMd)
			{
				defaultItemGroup.AppendChild(this.GetElement("_ExplicitReference", this.GetAttribute("Include", path)));
			}
			else
			{
				defaultItemGroup.AppendChild(this.GetElement("Reference", this.GetAttribute("Include", library.Name), this.GetElement("HintPath", path)));
			}
		}

        if (defaultItemGroup.HasChildNodes)
        {
            yield return defaultItemGroup;
        }

		if (developmentItemGroup.HasChildNodes)
		{
			var choose = this.GetElement("Choose");
			choose.AppendChild(this.GetElement("When", this.GetAttribute("Condition", " '$(Configuration)' == 'Debug' Or '$(Configuration)' == 'Release' "), developmentItemGroup));
			choose.AppendChild(this.GetElement("Otherwise", masterItemGroup));
			yield return choose;
		}
    }

    private XmlElement GetResourcesItemGroup()
    {
        return this.GetElement("ItemGroup", this.GetElement("EmbeddedResource", this.GetAttribute("Include", @"Resources\AppResources.resx"), this.GetElement("Generator", "PublicResXFileCodeGenerator"), this.GetElement("LastGenOutput", "AppResources.Designer.cs")));
    }
    #endregion // Project Files

    #region User File

    /// <summary>
    /// Saves the project's user file to the specified file.
    /// </summary>
    /// <param name="fileName">The name of the file to save the project's user file to.</param>
    public void SaveUser(string fileName)
    {
        if (!File.Exists(fileName))
        {
            this.document = new XmlDocument();
            this.document.AppendChild(this.document.CreateXmlDeclaration("1.0", "utf-8", null));
            this.document.AppendChild(this.GetUserProjectElement());
            document.Save(fileName);
            this.document = null;
        }
    }

    /// <summary>
    /// Gets the main project element to be used as the root of the project's user file.
    /// </summary>
    /// <returns>The project element to be used in the root.</returns>
    private XmlElement GetUserProjectElement()
    {
        return this.GetElement(
                "Project",
                this.GetAttribute("ToolsVersion", "4.0"),
                this.GetUserPropertyGroup("Debug", "ARM"),
                this.GetUserPropertyGroup("Master", "ARM"),
                this.GetUserPropertyGroup("Release", "ARM"),
                this.GetUserPropertyGroup("Debug", "x86"),
                this.GetUserPropertyGroup("Master", "x86"),
                this.GetUserPropertyGroup("Release", "x86"),
                this.GetElement(
                        "ProjectExtensions",
                        this.GetElement(
                                "VisualStudio",
                                this.GetElement(
                                        "FlavorProperties",
                                        this.GetAttribute("GUID", "{C089C8C0-30E0-4E22-80C0-CE093F111A43}"),
                                        this.GetElement(
                                                "SilverlightMobileCSProjectFlavor",
                                                this.GetElement("FullDeploy", "False"),
                                                this.GetElement("DebuggerType", this.SourceBuild ? "Native" : "Managed"),
                                                this.GetElement("DebuggerAgentType", this.SourceBuild ? "Native" : "Managed"),
                                                this.GetElement("Tombstone", "False"))))));
    }

    private XmlElement GetUserPropertyGroup(string configuration, string platform)
    {
        return this.GetElement(
                "PropertyGroup",
                this.GetAttribute("Condition", string.Format("'$(Configuration)|$(Platform)' == '{0}|{1}'", configuration, platform)),
                this.GetElement("CurrentDeployCmdId", "256"),
                this.GetElement("CurrentDeployID", "30F105C9-681E-420b-A277-7C086EAD8A4E"));
    }
    #endregion // User File
}
