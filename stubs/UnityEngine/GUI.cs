// Stand-in for the Unity engine's immediate-mode GUI. Nothing is drawn: a button returns true when
// the host has clicked its label (and GUI is enabled), a field returns what the host typed for its
// label, and every control drawn is kept as a line of text so the host can show it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent(string.Empty);
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public FontStyle fontStyle;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontStyle = other.fontStyle; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static bool enabled = true;
        public static GUISkin skin = new GUISkin();

        /// <summary>Host side: labels clicked, consumed by the next button drawn with that label.</summary>
        public static readonly List<string> clicks = new List<string>();
        /// <summary>Host side: values typed by field label, consumed by the next field drawn with that label.</summary>
        public static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        /// <summary>The controls drawn since the host last cleared it, a line each in the order drawn.</summary>
        public static readonly List<string> labels = new List<string>();

        public static bool Clicked(string label)
        {
            labels.Add("[" + label + "]" + (enabled ? "" : " (disabled)"));
            return enabled && clicks.Remove(label);
        }

        public static string Field(string label, string value, bool masked = false)
        {
            if (typed.TryGetValue(label, out var v)) { typed.Remove(label); value = v; }
            labels.Add(label + " = " + (masked ? new string('*', (value ?? "").Length) : value));
            return value;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { if (!string.IsNullOrEmpty(text)) GUI.labels.Add(text); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Label(content.text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Label(content.text);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUI.Clicked(content.text);
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }
}
