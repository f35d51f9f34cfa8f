// Stand-ins of the Windows Phone build tools, of MSBuild for Windows Phone projects and of the
// phone deployment tool. The phone is the folder named by WP8_DEVICE; a file named "locked" in it
// means the phone is pin-locked.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static Program;

static class WindowsPhone
{
    static void CheckAssembly(string path)
    {
        Check(File.Exists(path), "file not found: " + path);
        try { AssemblyName.GetAssemblyName(path); }
        catch (Exception) { throw new ToolException(path + " is not a .NET assembly"); }
    }

    static string Value(string[] args, string name) =>
        args.Where(a => a.StartsWith(name + "=")).Select(a => a.Substring(name.Length + 1).Trim('"')).FirstOrDefault();

    // <assembly> -pdb -verbose -unity-engine=<UnityEngine.dll> <output folder>
    public static int Weaver(string[] args)
    {
        var files = Positional(args);
        Check(files.Count == 2, "usage: <assembly> [-pdb] [-verbose] -unity-engine=<path> <output folder>");
        CheckAssembly(files[0]);
        CheckAssembly(Value(args, "-unity-engine") ?? string.Empty);
        Check(Directory.Exists(files[1]), "output folder not found: " + files[1]);
        // Copies the assembly unchanged into the output folder, while the real serialization
        // weaver rewrites it. The -verbose flag is accepted but has no effect.
        File.Copy(files[0], Path.Combine(files[1], Path.GetFileName(files[0])), true);
        string pdb = Path.ChangeExtension(files[0], ".pdb");
        if (args.Contains("-pdb") && File.Exists(pdb)) File.Copy(pdb, Path.Combine(files[1], Path.GetFileName(pdb)), true);
        return 0;
    }

    // -platform=wp80 <assemblies>
    public static int Converter(string[] args)
    {
        Check(Value(args, "-platform") == "wp80", "unsupported platform: " + Value(args, "-platform"));
        // Only checks that each file is a .NET assembly and converts nothing, while the real
        // converter rewrites the assemblies it is given.
        foreach (var file in Positional(args)) CheckAssembly(file);
        return 0;
    }

    public static int ReferenceRewriter(string[] args)
    {
        CheckAssembly(Value(args, "--target") ?? string.Empty);
        foreach (var folder in (Value(args, "--framework") ?? string.Empty).Split(',').Take(1))
            Check(Directory.Exists(folder), "framework folder not found: " + folder);
        Check(File.Exists(Value(args, "--platform") ?? string.Empty), "platform metadata not found: " + Value(args, "--platform"));
        CheckAssembly(Value(args, "--support") ?? string.Empty);
        return 0;
    }

    public static int MSBuild(string[] args)
    {
        string solution = args.FirstOrDefault(a => !a.StartsWith("/"));
        Check(solution != null && File.Exists(solution), "MSB1009: project file does not exist: " + solution);
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in args.Where(a => a.StartsWith("/p:")).Select(a => a.Substring(3).Split(new[] { '=' }, 2)))
            properties[p[0]] = p[1];
        string configuration = properties["Configuration"], platform = properties["Platform"];
        string text = File.ReadAllText(solution);
        Check(text.Contains(configuration + "|" + platform + " = "), "the solution has no configuration " + configuration + "|" + platform);

        int built = 0;
        foreach (Match m in Regex.Matches(text, "= \"[^\"]+\", \"([^\"]+\\.csproj)\""))
        {
            string project = Path.Combine(Path.GetDirectoryName(solution), m.Groups[1].Value);
            Check(File.Exists(project), "MSB3202: the project file " + project + " was not found");
            // Nothing is compiled: each project only has the files it lists packed into its XAP,
            // unlike MSBuild, which builds the projects.
            BuildProject(project, properties);
            built++;
        }
        Check(built > 0, "the solution has no project");
        return 0;
    }

    static void BuildProject(string project, Dictionary<string, string> properties)
    {
        XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        string dir = Path.GetDirectoryName(project);
        string Expand(string s) => Regex.Replace(s, @"\$\((\w+)\)", m => properties.TryGetValue(m.Groups[1].Value, out var v) ? v : string.Empty);
        bool Holds(XElement e)
        {
            var condition = (string)e.Attribute("Condition");
            if (condition == null) return true;
            // Only '==' comparisons joined by ' Or ' are understood. A part using And, '!=' or a
            // function such as Exists() counts as false here, while MSBuild evaluates them.
            return Regex.Split(Expand(condition), " Or ", RegexOptions.IgnoreCase).Any(part =>
            {
                var sides = part.Split(new[] { "==" }, StringSplitOptions.None).Select(x => x.Trim().Trim('\'').Trim()).ToArray();
                return sides.Length == 2 && string.Equals(sides[0], sides[1], StringComparison.OrdinalIgnoreCase);
            });
        }

        var items = new List<(string include, string exclude)>();
        void Walk(IEnumerable<XElement> elements)
        {
            foreach (var e in elements.Where(Holds))
            {
                string kind = e.Name.LocalName;
                if (kind == "PropertyGroup")
                    foreach (var p in e.Elements().Where(Holds)) if (!properties.ContainsKey(p.Name.LocalName) || p.Attribute("Condition") == null) properties[p.Name.LocalName] = Expand(p.Value);
                if (kind == "ItemGroup")
                    foreach (var item in e.Elements().Where(Holds))
                        items.Add(((string)item.Element(ns + "HintPath") ?? (string)item.Attribute("Include"), (string)item.Attribute("Exclude")));
                if (kind == "Choose")
                {
                    var when = e.Elements(ns + "When").FirstOrDefault(Holds);
                    Walk(when != null ? when.Elements() : e.Elements(ns + "Otherwise").Elements());
                }
            }
        }
        Walk(XDocument.Load(project).Root.Elements());

        var files = new List<(string path, string entry)>();
        foreach (var (include, exclude) in items)
        {
            string pattern = Expand(include).Replace('\\', '/');
            if (pattern.EndsWith("/**"))
            {
                string root = Path.Combine(dir, pattern.Substring(0, pattern.Length - 3));
                string skip = exclude == null ? null : Path.Combine(dir, Expand(exclude).Replace('\\', '/'));
                if (Directory.Exists(root))
                    files.AddRange(Directory.GetFiles(root, "*", SearchOption.AllDirectories).Where(f => f != skip).Select(f => (f, f.Substring(dir.Length + 1))));
                continue;
            }
            string path = Path.Combine(dir, pattern);
            Check(File.Exists(path), "MSB3030: could not find the file " + pattern + " that " + Path.GetFileName(project) + " names");
            files.Add((path, pattern.StartsWith("..") ? Path.GetFileName(pattern) : pattern));
            // A WinRT component's implementation lies beside its .winmd and is packed with it
            string implementation = Path.ChangeExtension(path, ".dll");
            if (path.EndsWith(".winmd") && File.Exists(implementation)) files.Add((implementation, Path.ChangeExtension(files.Last().entry, ".dll")));
        }

        string xap = Path.Combine(dir, Expand(properties["OutputPath"]).Replace('\\', '/'), Expand(properties["XapFilename"]));
        Directory.CreateDirectory(Path.GetDirectoryName(xap));
        File.Delete(xap);
        using (var archive = ZipFile.Open(xap, ZipArchiveMode.Create))
            foreach (var (path, entry) in files.GroupBy(f => f.entry).Select(g => g.First()))
                archive.CreateEntryFromFile(path, entry.Replace('\\', '/'));
        Console.WriteLine(Path.GetFileNameWithoutExtension(project) + " -> " + xap);
    }

    // Exit codes: 1 no phone connected, 2 the phone is pin-locked, 3 other failures
    public static int PlayerRunner(string[] args)
    {
        string device = Environment.GetEnvironmentVariable("WP8_DEVICE");
        if (string.IsNullOrEmpty(device) || !Directory.Exists(device)) return 1;
        if (File.Exists(Path.Combine(device, "locked"))) return 2;
        string xap = args.Length == 1 ? args[0] : string.Empty;
        if (!File.Exists(xap)) { Console.WriteLine("error: package not found: " + xap); return 3; }
        File.Copy(xap, Path.Combine(device, Path.GetFileName(xap)), true);
        Console.WriteLine("Deployed " + Path.GetFileName(xap));
        return 0;
    }
}
