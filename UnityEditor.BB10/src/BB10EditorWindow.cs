/*
 * Base editor window for the platform's dialogs, with a shared button width and a static helper
 * that draws a labelled path field with a Browse button. The helper is also used outside windows,
 * for example by the settings editor.
 */
using UnityEngine;

namespace UnityEditor.BB10
{
    internal class BB10EditorWindow : EditorWindow
    {
        protected const float windowWidth = 450.0f;
        protected static readonly GUILayoutOption kButtonWidth = GUILayout.Width(80.0f);
        protected Rect r;

        // Label, path field and a Browse button that asks for the file. Returns the path.
        internal static string ShowBrowseablePropertyInLine(string path, string label, string extension, string directory, bool save, float labelWidth)
        {
            GUILayout.BeginHorizontal();
            path = EditorGUILayout.TextField(EditorGUIUtility.TextContent(label), path);
            if (GUILayout.Button(EditorGUIUtility.TextContent("Browse"), kButtonWidth))
            {
                string title = EditorGUIUtility.TextContent(label).text;
                // The save flag picks a save dialog or an open dialog. Cancelling either one
                // returns an empty string, which keeps the path already typed in the field.
                string picked = save ? EditorUtility.SaveFilePanel(title, directory, string.Empty, extension)
                                     : EditorUtility.OpenFilePanel(title, directory, extension);
                if (!string.IsNullOrEmpty(picked))
                {
                    path = picked;
                }
            }
            GUILayout.EndHorizontal();
            return path;
        }
    }
}
