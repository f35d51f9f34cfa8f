// Stand-ins of the BlackBerry SDK's command line tools. The registration is kept in the folder the
// module names ($HOME/Library/Research In Motion); a device is the folder
// $HOME/.bb10-devices/<address> holding its password, its PIN, its debug token and installed apps.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static Program;

static class BlackBerry
{
    static string Registration => Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Library/Research In Motion");
    static string Author => Path.Combine(Registration, "author.p12");

    static int Success(string output = null)
    {
        if (output != null) Console.WriteLine(output);
        Console.WriteLine("result::success");
        return 0;
    }

    // author.p12 holds the author's name, id and the hash of the store password
    static (string name, string id) CheckAuthor(string password)
    {
        var key = ParseManifest(File.ReadAllText(Author));
        Check(key["Store-Password"] == Hash(password ?? string.Empty), "the store password is wrong");
        return (key["Author"], key["Author-Id"]);
    }

    static void CheckRegistered(bool legacy)
    {
        string[] files = legacy ? new[] { "author.p12", "barsigner.csk", "barsigner.db" } : new[] { "author.p12", "bbidtoken.csk" };
        foreach (var f in files) Check(File.Exists(Path.Combine(Registration, f)), "not registered: " + f + " is missing from " + Registration);
    }

    public static int KeyTool(string[] args)
    {
        Check(args.Contains("-genkeypair"), "usage: -genkeypair -storepass <password> -dname cn=<name>");
        Check(File.Exists(Path.Combine(Registration, "bbidtoken.csk")), "bbidtoken.csk is missing from " + Registration);
        string password = Option(args, "-storepass"), dname = Option(args, "-dname") ?? string.Empty;
        Check(!string.IsNullOrEmpty(password), "a store password is needed");
        Check(dname.StartsWith("cn=") && dname.Length > 3, "a name is needed as cn=<name>");
        string name = dname.Substring(3);
        // The author key is written as plain text lines, not as the PKCS#12 keystore that the .p12
        // extension names. No key pair is made: it holds only the name, an id taken from the
        // name's hash, and the password's hash.
        File.WriteAllText(Author, "Author: " + name + "\nAuthor-Id: " + Hash(name).Substring(0, 20) + "\nStore-Password: " + Hash(password) + "\n");
        return Success("Created the author key for " + name);
    }

    public static int DebugTokenRequest(string[] args)
    {
        CheckRegistered(false);
        var author = CheckAuthor(Option(args, "-cskpass"));
        CheckAuthor(Option(args, "-storepass"));
        var pins = args.Select((a, i) => a == "-devicepin" ? args[i + 1] : null).Where(p => p != null).ToList();
        Check(pins.Count > 0, "at least one -devicepin is needed");
        string token = Positional(args, "-cskpass", "-storepass", "-devicepin").LastOrDefault();
        Check(token != null && token.EndsWith(".bar"), "a debug token file name ending in .bar is needed");
        var ids = pins.Select(p => long.Parse(p.Replace("0x", string.Empty), NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture));
        File.Delete(token);
        using (ZipFile.Open(token, ZipArchiveMode.Create)) { }
        WriteEntry(token, "META-INF/MANIFEST.MF",
            "Archive-Manifest-Version: 1.5\nPackage-Type: debug-token\nPackage-Author: " + author.name + "\nPackage-Author-Id: " + author.id +
            "\nPackage-Name: debug.token\nPackage-Version: 0.0.0.1\nDebug-Token-Expiry-Date: " + DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") +
            "\nDebug-Token-Device-Id: " + string.Join(",", ids) + "\n");
        return Success("Created debug token " + token);
    }

    public static int Packager(string[] args)
    {
        string list = Option(args, "-listmanifest");
        if (list != null)
        {
            string text = ReadEntry(list, "META-INF/MANIFEST.MF");
            Check(text != null, list + " has no manifest");
            Console.Write(text);
            return 0;
        }

        string bar = Option(args, "-package");
        Check(bar != null, "usage: -package <bar> bar-descriptor.xml <files> [-C <dir>] [-devMode] | -listmanifest <bar>");
        bool devMode = args.Contains("-devMode");
        string baseDir = ".";
        var files = new System.Collections.Generic.List<(string path, string entry)>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-package") { i++; continue; }
            if (args[i] == "-C") { baseDir = args[++i]; continue; }
            if (args[i].StartsWith("-")) continue;
            string path = Path.Combine(baseDir, args[i]);
            if (Directory.Exists(path))
                files.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories).Select(f => (f, f.Substring(baseDir.Length).TrimStart('/'))));
            else
            {
                Check(File.Exists(path), "file not found: " + args[i]);
                files.Add((path, args[i]));
            }
        }

        var descriptorFile = files.FirstOrDefault(f => f.entry == "bar-descriptor.xml").path;
        Check(descriptorFile != null, "bar-descriptor.xml must be packaged");
        XNamespace ns = "http://www.BB10.com/schemas/application/1.0";
        var qnx = XDocument.Load(descriptorFile).Root;
        string Value(string name) => qnx.Element(ns + name)?.Value ?? string.Empty;
        Check(Value("id") != string.Empty, "the descriptor has no id");
        foreach (var image in qnx.Descendants(ns + "image").Select(e => e.Value).Where(v => v != string.Empty))
            Check(files.Any(f => f.entry == image), "the descriptor's image " + image + " is not packaged");
        Check(files.Any(f => f.entry == Value("filename")), "the entry point " + Value("filename") + " is not packaged");

        string buildId = Value("buildId") == string.Empty ? "0" : Value("buildId");
        var manifest = new StringBuilder("Archive-Manifest-Version: 1.5\nPackage-Type: application\n");
        manifest.Append("Package-Author: " + Value("author") + "\nPackage-Author-Id: " + Value("authorId") + "\n");
        manifest.Append("Package-Name: " + Value("id") + "\nPackage-Version: " + Value("versionNumber") + "." + buildId + "\n");
        manifest.Append("Application-Name: " + Value("name") + "\nApplication-Id: " + Value("id") + "\nEntry-Point: " + Value("filename") + "\n");
        manifest.Append("Application-Permissions: " + string.Join(",", qnx.Elements(ns + "permission").Select(e => e.Value)) + "\n");
        if (devMode) manifest.Append("Application-Development-Mode: true\n");

        File.Delete(bar);
        using (var archive = ZipFile.Open(bar, ZipArchiveMode.Create))
            foreach (var f in files) archive.CreateEntryFromFile(f.path, f.entry.Replace('\\', '/'));
        WriteEntry(bar, "META-INF/MANIFEST.MF", manifest.ToString());
        return Success("Packaged " + bar);
    }

    public static int Signer(string[] args)
    {
        var positional = Positional(args, "-storepass", "-cskpass");
        bool legacy = positional.Count == 2;
        CheckRegistered(legacy);
        var author = CheckAuthor(Option(args, "-storepass"));
        if (legacy) CheckAuthor(Option(args, "-cskpass"));
        string bar = positional[0];
        string manifest = ReadEntry(bar, "META-INF/MANIFEST.MF");
        Check(manifest != null, bar + " is not a bar package");
        string signature = legacy && positional[1] == "RDK" ? "META-INF/RDK.SF" : "META-INF/AUTHOR.SF";
        WriteEntry(bar, signature, "Signed-By: " + author.name + "\nManifest-Digest: " + Hash(manifest) + "\n");
        return Success("Signed " + bar);
    }

    public static int Deploy(string[] args)
    {
        var positional = Positional(args, "-device", "-password", "-package", "-installDebugToken", "-listDeviceInfo");
        string address = Option(args, "-device") ?? Option(args, "-listDeviceInfo") ?? (args.Contains("-getFile") ? positional[2] : null);
        Check(!string.IsNullOrEmpty(address), "no device address given");
        string device = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".bb10-devices", address);
        Check(Directory.Exists(device), "cannot connect to the device at " + address);
        Check(File.ReadAllText(Path.Combine(device, "password")).Trim() == Option(args, "-password"), "the device password is wrong");
        string token = Path.Combine(device, "debugtoken.bar");
        string pin = File.ReadAllText(Path.Combine(device, "pin")).Trim();

        if (args.Contains("-listDeviceInfo"))
        {
            Console.WriteLine("devicepin::0x" + pin);
            return Success();
        }

        if (args.Contains("-installDebugToken"))
        {
            string file = Option(args, "-installDebugToken");
            var details = ParseManifest(ReadEntry(file, "META-INF/MANIFEST.MF"));
            Check(details.TryGetValue("Package-Type", out var type) && type == "debug-token", file + " is not a debug token");
            Check(details["Debug-Token-Device-Id"].Split(',').Contains(long.Parse(pin, NumberStyles.HexNumber).ToString()), file + " is not for this device");
            File.Copy(file, token, true);
            return Success("Installed the debug token of " + details["Package-Author"]);
        }

        string bar = Option(args, "-package") ?? positional.LastOrDefault();
        var manifest = ParseManifest(ReadEntry(bar, "META-INF/MANIFEST.MF"));
        Check(manifest.ContainsKey("Package-Name"), bar + " is not a bar package");
        string app = Path.Combine(device, "apps", manifest["Package-Name"]);

        if (args.Contains("-installApp"))
        {
            if (ReadEntry(bar, "META-INF/AUTHOR.SF") == null)
            {
                Check(File.Exists(token), "an unsigned package needs a debug token on the device");
                var details = ParseManifest(ReadEntry(token, "META-INF/MANIFEST.MF"));
                Check(details["Package-Author-Id"] == manifest["Package-Author-Id"], "the package author id does not match the debug token on the device");
            }
            Directory.CreateDirectory(app);
            File.Copy(bar, Path.Combine(app, "app.bar"), true);
            return Success("Installed " + manifest["Package-Name"]);
        }

        Check(File.Exists(Path.Combine(app, "app.bar")), manifest["Package-Name"] + " is not installed");
        string log = Path.Combine(app, "logs/log");
        if (args.Contains("-launchApp"))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.AppendAllText(log, DateTime.Now.ToString("s") + " launched " + manifest["Application-Name"] + " " + manifest["Package-Version"] + "\n");
            return Success("Launched " + manifest["Package-Name"]);
        }

        Check(args.Contains("-getFile"), "usage: -installApp | -launchApp | -getFile | -listDeviceInfo | -installDebugToken");
        Check(File.Exists(log), "file not found on the device: " + positional[0]);
        File.Copy(log, positional[1], true);
        return Success();
    }
}
