// Stand-ins of the outside tools the platform modules run (the BlackBerry SDK's command line
// tools, the Windows Phone build tools, MSBuild and the phone deployment tool). One program plays
// each tool by the name it is started under. They check their arguments and inputs and do the
// file work the modules expect; devices are folders on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

static partial class Program
{
    static int Main(string[] args)
    {
        string tool = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
        try
        {
            switch (tool)
            {
                case "blackberry-nativepackager": return BlackBerry.Packager(args);
                case "blackberry-signer": return BlackBerry.Signer(args);
                case "blackberry-deploy": return BlackBerry.Deploy(args);
                case "blackberry-keytool": return BlackBerry.KeyTool(args);
                case "blackberry-debugtokenrequest": return BlackBerry.DebugTokenRequest(args);
                case "SerializationWeaver": return WindowsPhone.Weaver(args);
                case "AssemblyConverter": return WindowsPhone.Converter(args);
                case "rrw": return WindowsPhone.ReferenceRewriter(args);
                case "MSBuild": return WindowsPhone.MSBuild(args);
                case "WP8PlayerRunner": return WindowsPhone.PlayerRunner(args);
            }
            return Fail("unknown tool " + tool);
        }
        catch (Exception e)
        {
            return Fail(e.Message);
        }
    }

    internal class ToolException : Exception
    {
        public ToolException(string message) : base(message) { }
    }

    internal static int Fail(string message)
    {
        Console.WriteLine("error: " + message);
        return 1;
    }

    internal static void Check(bool condition, string message)
    {
        if (!condition) throw new ToolException(message);
    }

    /// <summary>The value after a flag, or null.</summary>
    internal static string Option(string[] args, string flag)
    {
        int i = Array.IndexOf(args, flag);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    /// <summary>Arguments that are neither flags nor the values of the given flags.</summary>
    internal static List<string> Positional(string[] args, params string[] valueFlags)
    {
        var result = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (valueFlags.Contains(args[i])) i++;
            else if (!args[i].StartsWith("-")) result.Add(args[i]);
        }
        return result;
    }

    internal static string ReadEntry(string zip, string entryName)
    {
        Check(File.Exists(zip), "file not found: " + zip);
        using (var archive = ZipFile.OpenRead(zip))
        {
            var entry = archive.GetEntry(entryName);
            if (entry == null) return null;
            using (var reader = new StreamReader(entry.Open())) return reader.ReadToEnd();
        }
    }

    internal static void WriteEntry(string zip, string entryName, string text)
    {
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Update))
        {
            archive.GetEntry(entryName)?.Delete();
            using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open(), new UTF8Encoding(false))) writer.Write(text);
        }
    }

    /// <summary>The "Key: value" lines of a manifest.</summary>
    internal static Dictionary<string, string> ParseManifest(string manifest)
    {
        var values = new Dictionary<string, string>();
        foreach (var line in (manifest ?? string.Empty).Split('\n'))
        {
            int colon = line.IndexOf(':');
            if (colon > 0) values[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
        }
        return values;
    }

    internal static string Hash(string text) =>
        BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
}
