// The example host: it does the editor's and the engine's part for each of the three parts, on the
// user's input from the command line. See the README for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Modules;
using UnityEngine;

static partial class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Host bb10|wp8|game <command> [arguments] (see the README)");
            return 2;
        }
        var options = new Options(args.Skip(2));
        try
        {
            switch (args[0])
            {
                case "bb10": return BlackBerry(args[1], options);
                case "wp8": return WindowsPhone(args[1], options);
                case "game": return Game(args[1], options);
            }
        }
        catch (Exception e) when (!(e is ArgumentException))
        {
            Console.WriteLine("Error: " + e.Message);
            return 1;
        }
        Console.WriteLine("unknown part " + args[0]);
        return 2;
    }

    /// <summary>Positional arguments, and "--name value" options that may repeat.</summary>
    class Options
    {
        public readonly List<string> Positional = new List<string>();
        readonly List<(string name, string value)> named = new List<(string, string)>();

        public Options(IEnumerable<string> args)
        {
            var list = args.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].StartsWith("--")) Positional.Add(list[i]);
                else if (i + 1 < list.Count && !list[i + 1].StartsWith("--")) named.Add((list[i].Substring(2), list[++i]));
                else named.Add((list[i].Substring(2), "true"));
            }
        }

        public string this[string name] => named.LastOrDefault(n => n.name == name).value;
        public IEnumerable<string> All(string name) => named.Where(n => n.name == name).Select(n => n.value);
        public string At(int index, string what) => index < Positional.Count ? Positional[index] : throw new ArgumentException("missing " + what);
    }

    static IPlatformSupportModule LoadModule(string assemblyName) => ModuleManager.LoadModule(Assembly.Load(assemblyName));

    /// <summary>Repaints a panel and the windows it opens as the editor would, applying the user's typed values,
    /// clicks (one at a time) and file panel answers, then shows what the last repaint drew.</summary>
    static void Repaint(Action panel, Options options, bool show = true)
    {
        foreach (var typed in options.All("type"))
        {
            int eq = typed.IndexOf('=');
            GUI.typed[typed.Substring(0, eq)] = typed.Substring(eq + 1);
        }
        foreach (var file in options.All("file")) EditorUtility.filePanelAnswers.Enqueue(Path.GetFullPath(file));
        Draw(panel);
        foreach (var click in options.All("click"))
        {
            GUI.clicks.Add(click);
            for (int i = 0; i < 4 && GUI.clicks.Count > 0; i++) Draw(panel);
            if (GUI.clicks.Remove(click)) Console.WriteLine("(nothing to click, or disabled: " + click + ")");
        }
        Draw(panel);
        if (show) foreach (var label in GUI.labels) Console.WriteLine("  | " + label);
    }

    static void Draw(Action panel)
    {
        GUI.labels.Clear();
        try
        {
            // Open windows first: they are in front of the panel
            foreach (var window in Resources.FindObjectsOfTypeAll(typeof(EditorWindow)))
            {
                GUI.labels.Add("[window] " + ((EditorWindow)window).title);
                window.GetType().GetMethod("OnGUI").Invoke(window, null);
            }
            panel();
        }
        catch (Exception e)
        {
            e = e is TargetInvocationException ? e.InnerException : e;
            Debug.LogError(e.GetType().Name + ": " + e.Message);
        }
    }

    /// <summary>Stages the project as the editor does before a build: its compiled scripts and managed plugins in Data/Managed.</summary>
    static string Stage(string project, string product)
    {
        Environment.CurrentDirectory = Path.GetFullPath(project);
        string staging = Path.GetFullPath("Temp/StagingArea");
        FileUtil.DeleteFileOrDirectory(staging);
        string managed = Path.Combine(staging, "Data/Managed");
        Directory.CreateDirectory(managed);
        File.WriteAllText(Path.Combine(staging, "Data/mainData"), product);
        var assemblies = Directory.Exists("Library/ScriptAssemblies") ? Directory.GetFiles("Library/ScriptAssemblies", "*.dll") : new string[0];
        foreach (var dll in assemblies.Concat(PluginImporter.GetAllImporters().Select(i => i.assetPath)
            .Where(p => p.EndsWith(".dll") && UnityEditorInternal.InternalEditorUtility.DetectDotNetDll(p))))
            File.Copy(dll, Path.Combine(managed, Path.GetFileName(dll)), true);
        return staging;
    }
}
