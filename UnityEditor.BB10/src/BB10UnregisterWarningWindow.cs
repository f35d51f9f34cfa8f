/*
 * Shows a fixed-size warning window with Cancel and UnRegister buttons, and either button closes
 * it. ShowWindow focuses an existing instance instead of creating another, and the UnRegister
 * button calls BB10Utilities.UnRegisterSystem before closing.
 */
using UnityEngine;

namespace UnityEditor.BB10
{
    internal class BB10UnregisterWarningWindow : BB10EditorWindow
    {
        public static void ShowWindow()
        {
            // Show existing window instance. If one doesn't exist, make one.
            var windowArray = (BB10UnregisterWarningWindow[])Resources.FindObjectsOfTypeAll(typeof(BB10UnregisterWarningWindow));
            var window = windowArray.Length > 0 ? windowArray[0] : ScriptableObject.CreateInstance<BB10UnregisterWarningWindow>();

            if (windowArray.Length > 0)
            {
                window.Focus();
            }
            else
            {
                window.title = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegisterWindowTitle").text;
                // Matching min and max sizes fix the window at windowWidth by 130.
                window.position = new Rect(100, 100, windowWidth, 130);
                window.minSize = new Vector2(window.position.width, window.position.height);
                window.maxSize = window.minSize;
                window.ShowUtility();
            }
        }

        // Retrieve. Draw GUI
        public void OnGUI()
        {
            bool doneEditing = false;

            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegisterWarning"));

            // Flexible space pushes the button row to the bottom of the window, below the warning
            // text.
            GUILayout.FlexibleSpace();

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Display Cancel button
            if (GUILayout.Button(EditorGUIUtility.TextContent("Cancel"), kButtonWidth))
            {
                doneEditing = true;
            }

            // Display UnRegister button
            if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegister"), kButtonWidth))
            {
                // The result is not checked, so the window closes whether or not unregistering
                // succeeds.
                BB10Utilities.UnRegisterSystem();
                doneEditing = true;
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            if (doneEditing)
            {
                // Close runs after EndHorizontal so the layout group is finished first.
                Close();
            }
        }
    }
}
