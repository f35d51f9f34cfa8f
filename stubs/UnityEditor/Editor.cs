// Stand-in for the Unity editor's API that the platform modules call: build settings, player
// settings, files, dialogs (printed, never blocking), file panels answered by the host, the
// project's plugins and the editor's GUI helpers (nothing is drawn: see UnityEngine's GUI.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public enum BuildTarget { StandaloneWindows = 5, StandaloneLinux = 17, BB10 = 28, WP8Player = 26 }
    public enum BuildTargetGroup { Standalone = 1, BlackBerry = 16, WP8 = 15 }
    public enum ScriptingImplementation { Mono2x, WinRTDotNET }
    public enum UIOrientation { Portrait, PortraitUpsideDown, LandscapeRight, LandscapeLeft, AutoRotation }
    public enum BlackBerryBuildType { Debug, Release }

    [Flags]
    public enum BuildOptions { None = 0, Development = 1, AutoRunPlayer = 4, InstallInBuildFolder = 64 }

    public static class PlayerSettings
    {
        public static string bundleIdentifier = "com.Company.ProductName";
        public static string bundleVersion = "1.0";
        public static string productName = "ProductName";
        public static string companyName = "DefaultCompany";
        public static UIOrientation defaultInterfaceOrientation = UIOrientation.AutoRotation;
        public static bool allowedAutorotateToPortrait = true, allowedAutorotateToPortraitUpsideDown = true,
            allowedAutorotateToLandscapeLeft = true, allowedAutorotateToLandscapeRight = true;

        /// <summary>A licence check: this stand-in holds no licence, so it is always false.</summary>
        public static bool advancedLicense => false;

        static readonly Dictionary<(string, BuildTargetGroup), object> properties = new Dictionary<(string, BuildTargetGroup), object>();

        /// <summary>Sets a platform property unless it already has a value.</summary>
        public static void InitializePropertyEnum(string name, object value, BuildTargetGroup group)
        {
            if (!properties.ContainsKey((name, group))) properties[(name, group)] = value;
        }

        public static ScriptingImplementation GetScriptingBackend(BuildTargetGroup group) =>
            properties.TryGetValue(("ScriptingBackend", group), out var v) ? (ScriptingImplementation)v : ScriptingImplementation.Mono2x;

        public static class BlackBerry
        {
            public static string deviceAddress = string.Empty, devicePassword = string.Empty, cskPassword = string.Empty;
            public static string tokenPath = string.Empty, tokenAuthor = string.Empty, tokenAuthorId = string.Empty, tokenExpires = string.Empty;
            static bool shared, camera, gps, identification, microphone, gamepad;

            public static bool HasSharedPermissions() => shared;
            public static bool HasCameraPermissions() => camera;
            public static bool HasGPSPermissions() => gps;
            public static bool HasIdentificationPermissions() => identification;
            public static bool HasMicrophonePermissions() => microphone;
            public static bool HasGamepadSupport() => gamepad;
            public static void SetSharedPermissions(bool enable) { shared = enable; }
            public static void SetCameraPermissions(bool enable) { camera = enable; }
            public static void SetGPSPermissions(bool enable) { gps = enable; }
            public static void SetIdentificationPermissions(bool enable) { identification = enable; }
            public static void SetMicrophonePermissions(bool enable) { microphone = enable; }
            public static void SetGamepadSupport(bool enable) { gamepad = enable; }
        }
    }

    public static class EditorUserBuildSettings
    {
        public static BlackBerryBuildType blackberryBuildType = BlackBerryBuildType.Debug;
        static readonly Dictionary<BuildTarget, string> locations = new Dictionary<BuildTarget, string>();
        public static string GetBuildLocation(BuildTarget target) => locations.TryGetValue(target, out var l) ? l : string.Empty;
        public static void SetBuildLocation(BuildTarget target, string location) { locations[target] = location; }
    }

    public static class EditorApplication
    {
        /// <summary>The stand-in editor's data folder: UNITY_EDITOR_CONTENTS, else stubs/out of the checkout this stand-in was built in.</summary>
        public static string applicationContentsPath = Environment.GetEnvironmentVariable("UNITY_EDITOR_CONTENTS") ?? FindContents();

        static string FindContents()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs/out"))) return Path.Combine(dir.FullName, "stubs/out");
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    public static class BuildPipeline
    {
        public static string GetBuildTargetName(BuildTarget target) =>
            target == BuildTarget.BB10 ? "BlackBerry" : target == BuildTarget.WP8Player ? "WP8" : target.ToString();

        /// <summary>
        /// The options are ignored and every target but BB10 maps to WP8Support, while Unity gives
        /// each platform its own playback engine folder.
        /// </summary>
        public static string GetPlaybackEngineDirectory(BuildTarget target, BuildOptions options) =>
            Path.Combine(EditorApplication.applicationContentsPath, "PlaybackEngines", target == BuildTarget.BB10 ? "BB10Player" : "WP8Support");

        public static string GetBuildToolsDirectory(BuildTarget target) => Path.Combine(GetPlaybackEngineDirectory(target, BuildOptions.None), "Tools");
    }

    public static class FileUtil
    {
        public static string UnityGetFileName(string path) => Path.GetFileName(path);
        public static string UnityGetDirectoryName(string path) => Path.GetDirectoryName(path);
        public static string CombinePaths(params string[] parts) => Path.Combine(parts);
        public static string NiceWinPath(string path) => path.Replace('/', '\\');

        public static void DeleteFileOrDirectory(string path)
        {
            if (File.Exists(path)) File.Delete(path);
            else if (Directory.Exists(path)) Directory.Delete(path, true);
        }

        public static void CopyFileOrDirectory(string source, string destination)
        {
            if (Directory.Exists(source)) CopyDirectoryRecursive(source, destination, true);
            else File.Copy(source, destination, true);
        }

        public static void UnityFileCopy(string source, string destination, bool overwrite = false) => File.Copy(source, destination, overwrite);

        public static void CopyDirectoryRecursive(string source, string destination, bool overwrite = false, bool ignoreMeta = false)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                if (ignoreMeta && file.EndsWith(".meta")) continue;
                var target = Path.Combine(destination, file.Substring(source.Length).TrimStart('/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, overwrite);
            }
        }

        public static void CopyDirectoryRecursiveForPostprocess(string source, string destination, bool overwrite) =>
            CopyDirectoryRecursive(source, destination, overwrite, true);

        public static void CreateOrCleanDirectory(string path)
        {
            DeleteFileOrDirectory(path);
            Directory.CreateDirectory(path);
        }
    }

    public static class EditorUtility
    {
        /// <summary>Host side: the paths the user picks in the next file panels, in order; none left means cancelled.</summary>
        public static readonly Queue<string> filePanelAnswers = new Queue<string>();

        public static bool DisplayDialog(string title, string message, string ok)
        {
            Debug.Log("[dialog] " + title + ": " + message);
            return true;
        }

        public static bool DisplayCancelableProgressBar(string title, string info, float progress)
        {
            Console.WriteLine("[progress] " + title + ": " + info);
            // Never reports a cancel, while Unity returns true when the user presses the bar's
            // Cancel button.
            return false;
        }

        public static void DisplayProgressBar(string title, string info, float progress) => DisplayCancelableProgressBar(title, info, progress);
        public static void ClearProgressBar() { }
        /// <summary>
        /// The directory, default name and extension are ignored; as in Unity, a cancelled panel
        /// gives an empty string.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Answer(title);
        public static string OpenFilePanel(string title, string directory, string extension) => Answer(title);

        static string Answer(string title)
        {
            var path = filePanelAnswers.Count > 0 ? filePanelAnswers.Dequeue() : string.Empty;
            Console.WriteLine("[file panel] " + title + ": " + (path == string.Empty ? "cancelled" : path));
            return path;
        }
    }

    public static class EditorGUIUtility
    {
        /// <summary>The editor's string table is not rebuilt: the key itself is the text.</summary>
        public static GUIContent TextContent(string name) => new GUIContent(name);
    }

    public static class EditorStyles
    {
        public static GUIStyle boldLabel = new GUIStyle { fontStyle = FontStyle.Bold };
    }

    public static class EditorGUI
    {
        public static string TextField(Rect position, GUIContent label, string text) => GUI.Field(label.text, text);
        public static string PasswordField(Rect position, GUIContent label, string password) => GUI.Field(label.text, password, true);
    }

    public static class EditorGUILayout
    {
        public static void Space() { }
        /// <summary>
        /// A fixed rectangle at the origin, while Unity reserves the next rectangle of the current
        /// layout.
        /// </summary>
        public static Rect GetControlRect() => new Rect(0, 0, 100, 18);
        public static void LabelField(GUIContent label, GUIContent value) => GUILayout.Label(label.text + ": " + value.text);
        public static string TextField(GUIContent label, string text) => GUI.Field(label.text, text);
        public static string PasswordField(GUIContent label, string password) => GUI.Field(label.text, password, true);
        public static bool Toggle(GUIContent label, bool value) => bool.Parse(GUI.Field(label.text, value.ToString()));
        public static Enum EnumPopup(GUIContent label, Enum selected) => (Enum)Enum.Parse(selected.GetType(), GUI.Field(label.text, selected.ToString()), true);
    }

    public class EditorWindow : ScriptableObject
    {
        public string title;
        public Rect position;
        public Vector2 minSize, maxSize;
        /// <summary>
        /// Only prints the title, while Unity opens a utility window.
        /// </summary>
        public void ShowUtility() => Console.WriteLine("[window] " + title);
        public void Focus() { }
        public void Close() => DestroyImmediate(this);
    }

    /// <summary>The project's plugins: files in a Plugins folder under Assets. One directly in Plugins suits every
    /// platform; one in Plugins/&lt;platform name&gt; suits that platform only, as the editor's default settings are.</summary>
    public class PluginImporter
    {
        static readonly Dictionary<string, PluginImporter> importers = new Dictionary<string, PluginImporter>();
        readonly Dictionary<string, string> platformData = new Dictionary<string, string>();
        public string assetPath { get; private set; }

        string PlatformFolder
        {
            get
            {
                var parts = assetPath.Split('/');
                int i = Array.LastIndexOf(parts, "Plugins");
                return i + 2 < parts.Length ? parts[i + 1] : null;
            }
        }

        public bool GetCompatibleWithAnyPlatform() => PlatformFolder == null;
        public bool GetCompatibleWithPlatform(BuildTarget target) => PlatformFolder == BuildPipeline.GetBuildTargetName(target);
        public string GetPlatformData(string platformName, string key) => platformData.TryGetValue(platformName + "/" + key, out var v) ? v : string.Empty;
        public string GetPlatformData(BuildTarget target, string key) => GetPlatformData(BuildPipeline.GetBuildTargetName(target), key);
        public void SetPlatformData(string platformName, string key, string value) { platformData[platformName + "/" + key] = value; }

        public static PluginImporter[] GetAllImporters()
        {
            if (!Directory.Exists("Assets")) return new PluginImporter[0];
            return Directory.GetFiles("Assets", "*", SearchOption.AllDirectories)
                .Select(f => f.Replace('\\', '/'))
                .Where(f => f.Contains("/Plugins/") && !f.EndsWith(".meta") && !f.EndsWith(".mdb") && !f.EndsWith(".pdb"))
                .Select(f => importers.TryGetValue(f, out var i) ? i : importers[f] = new PluginImporter { assetPath = f })
                // A platform folder's plugins come after the top-level ones, so one of the same name overrides them
                .OrderBy(i => i.PlatformFolder != null).ThenBy(i => i.assetPath, StringComparer.Ordinal)
                .ToArray();
        }

        public static PluginImporter[] GetImporters(BuildTarget target) =>
            GetAllImporters().Where(i => i.GetCompatibleWithAnyPlatform() || i.GetCompatibleWithPlatform(target)).ToArray();
    }
}

namespace UnityEditorInternal
{
    public static class InternalEditorUtility
    {
        public static bool DetectDotNetDll(string path)
        {
            try { System.Reflection.AssemblyName.GetAssemblyName(path); return true; }
            catch (Exception) { return false; }
        }
    }

    public static class Plugin
    {
        public const string placeHolderPathTag = "PlaceholderPath", cpuTag = "CPU", dontProcessPluginsTag = "DontProcess";
    }

    public static class RegistryUtil
    {
        /// <summary>Reads a value under HKEY_LOCAL_MACHINE; on Mono the registry is kept in files on this machine.</summary>
        public static string GetRegistryStringValue32(string subKey, string valueName)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey))
                return key?.GetValue(valueName) as string;
        }
    }
}

namespace UnityEditor.Utils
{
    /// <summary>Runs a process and collects its output lines.</summary>
    public class Program : IDisposable
    {
        readonly System.Diagnostics.Process process = new System.Diagnostics.Process();
        readonly List<string> output = new List<string>(), errors = new List<string>();

        public Program(System.Diagnostics.ProcessStartInfo startInfo)
        {
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = startInfo.RedirectStandardError = true;
            process.StartInfo = startInfo;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
        }

        public void Start()
        {
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public bool WaitForExit(int milliseconds)
        {
            if (!process.WaitForExit(milliseconds)) return false;
            process.WaitForExit();
            return true;
        }

        public int ExitCode => process.ExitCode;
        public string[] GetStandardOutput() { lock (output) return output.ToArray(); }
        public string[] GetErrorOutput() { lock (errors) return errors.ToArray(); }
        public void Dispose() => process.Dispose();
    }
}
