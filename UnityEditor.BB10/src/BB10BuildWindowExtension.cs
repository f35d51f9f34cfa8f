/*
 * Draws the platform's extra build options in the build window: a build type picker that writes
 * straight to the editor build settings, and a row with two buttons. One button saves the device
 * log to a chosen file, and the other repackages and installs a bar file through BB10Utilities.
 */
using UnityEngine;
using UnityEditor.Modules;

namespace UnityEditor.BB10
{
    internal class BB10BuildWindowExtension : IBuildWindowExtension
    {
        public void ShowPlatformBuildOptions()
        {
            // Debug packages stay unsigned, Release packages are signed
            EditorUserBuildSettings.blackberryBuildType = (BlackBerryBuildType)EditorGUILayout.EnumPopup(EditorGUIUtility.TextContent("BuildSettings.BlackBerryBuildType"), EditorUserBuildSettings.blackberryBuildType);

            GUILayout.BeginHorizontal();
            // A cancelled save dialog returns an empty path, so no download is started.
            // DownloadLogFile also needs a bar at the last build location.
            if (GUILayout.Button(EditorGUIUtility.TextContent("BuildSettings.BlackBerryDownloadLog")))
            {
                string destination = EditorUtility.SaveFilePanel(EditorGUIUtility.TextContent("BuildSettings.BlackBerryDownloadLog").text, string.Empty, "log", "txt");
                if (!string.IsNullOrEmpty(destination))
                {
                    BB10Utilities.DownloadLogFile(destination);
                }
            }
            if (GUILayout.Button(EditorGUIUtility.TextContent("BuildSettings.BlackBerryProcessAndUpload")))
            {
                BB10Utilities.ProcessAndUploadBar();
            }
            GUILayout.EndHorizontal();
        }
    }
}
