/*
 * Shared test helpers: a log of every Unity message, unique temporary folders, scripted GUI input
 * for editor windows, zip reading, and the test assembly's own path. Type, Repaint and
 * CloseWindows share the GUI.typed, GUI.clicks and GUI.labels state, so tests type values, repaint
 * with clicks, then close the windows to reset that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEditor;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the editor does around the modules: repainting panels and their windows, and a clean scratch folder.</summary>
static class Support
{
    /// <summary>
    /// The static constructor fills this list from Application.logMessageReceived, and tests assert
    /// on the audio and error messages it collects.
    /// </summary>
    public static readonly List<string> Logs = new List<string>();

    static Support()
    {
        Application.logMessageReceived += (message, stack, type) => Logs.Add(message);
    }

    public static string Scratch()
    {
        // A GUID in "N" format is 32 hex digits without hyphens, so each call makes a new folder.
        string path = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static void Type(string label, string value) => GUI.typed[label] = value;

    /// <summary>Repaints the open windows and the panel, applying each click in turn, then once more.</summary>
    public static void Repaint(Action panel, params string[] clicks)
    {
        void Draw()
        {
            try
            {
                foreach (var window in Resources.FindObjectsOfTypeAll(typeof(EditorWindow)))
                    window.GetType().GetMethod("OnGUI").Invoke(window, null);
                panel();
            }
            catch (Exception e)
            {
                // Methods invoked through reflection wrap whatever they throw, so the inner
                // message is logged when there is one; a failing draw is recorded instead of
                // ending the test.
                Logs.Add((e.InnerException ?? e).Message);
            }
        }
        Draw();
        foreach (var click in clicks)
        {
            GUI.clicks.Add(click);
            // Each click gets at most four draws, and the loop stops early once GUI.clicks is
            // empty; a click still pending after that is cleared before the next click.
            for (int i = 0; i < 4 && GUI.clicks.Count > 0; i++) Draw();
            GUI.clicks.Clear();
        }
        GUI.labels.Clear();
        Draw();
    }

    public static void CloseWindows()
    {
        foreach (EditorWindow window in Resources.FindObjectsOfTypeAll(typeof(EditorWindow))) window.Close();
        GUI.typed.Clear();
        EditorUtility.filePanelAnswers.Clear();
    }

    public static string Entry(string zip, string name)
    {
        using (var archive = ZipFile.OpenRead(zip))
        {
            var entry = archive.GetEntry(name);
            // A missing entry returns null instead of throwing.
            if (entry == null) return null;
            using (var reader = new StreamReader(entry.Open())) return reader.ReadToEnd();
        }
    }

    public static string[] Entries(string zip)
    {
        using (var archive = ZipFile.OpenRead(zip)) return archive.Entries.Select(e => e.FullName).ToArray();
    }

    /// <summary>A small .NET assembly to stand for the project's compiled scripts and managed plugins.</summary>
    public static string ManagedDll => typeof(Support).Assembly.Location;
}
