/*
 * Draws the publishing section of the player settings for the device platform: the device address
 * and password, signing registration, the debug token and the permission toggles. On each GUI pass
 * every control reads its value from PlayerSettings.BlackBerry and writes the result straight
 * back. The buttons hand work to BB10Utilities or open the register and unregister windows.
 * Registration state is worked out once per pass from files on disk, and it decides which buttons
 * are shown and which are enabled.
 */
using UnityEngine;
using UnityEditor.Modules;

namespace UnityEditor.BB10
{
    internal class BB10SettingsEditorExtension : ISettingEditorExtension
    {
        public void PublishSectionGUI()
        {
            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevice"), EditorStyles.boldLabel);
            PlayerSettings.BlackBerry.deviceAddress = EditorGUILayout.TextField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDeviceAddress"), PlayerSettings.BlackBerry.deviceAddress);
            PlayerSettings.BlackBerry.devicePassword = EditorGUILayout.PasswordField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevicePassword"), PlayerSettings.BlackBerry.devicePassword);

            // Signing registration
            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySigning"), EditorStyles.boldLabel);
            // Either the current file set or the legacy file set counts as registered. This value
            // switches between the two button groups and gates token creation further down.
            bool registered = BB10Utilities.IsSystemRegistered() || BB10Utilities.IsSystemLegacyRegistered();
            GUILayout.BeginHorizontal();
            if (registered)
            {
                // The keystore password is only asked for once registered. Signing and token
                // requests read it from the settings later.
                PlayerSettings.BlackBerry.cskPassword = EditorGUILayout.PasswordField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPassword"), PlayerSettings.BlackBerry.cskPassword);
                if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUnRegister")))
                {
                    BB10UnregisterWarningWindow.ShowWindow();
                }
                if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryBackup")))
                {
                    BB10Utilities.BackupRegistration();
                }
            }
            else
            {
                if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRegister")))
                {
                    BB10SigningAuthorityWindow.ShowWindow();
                }
                if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRestore")))
                {
                    BB10Utilities.RestoreRegistration();
                }
            }
            GUILayout.EndHorizontal();

            // Debug token
            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDebugToken"), EditorStyles.boldLabel);
            // The path field returns the typed or browsed path. Only a change is passed to
            // ProcessDebugToken, which stores the path only for a valid token and clears all
            // details for a path that doesn't name an existing file.
            string tokenPath = BB10EditorWindow.ShowBrowseablePropertyInLine(PlayerSettings.BlackBerry.tokenPath, "PlayerSettings.BlackBerryDebugTokenPath", "bar", string.Empty, false, 110.0f);
            if (tokenPath != PlayerSettings.BlackBerry.tokenPath)
            {
                BB10Utilities.ProcessDebugToken(tokenPath);
            }
            // Read after the processing above, so the details and buttons below reflect a change
            // made in this same pass.
            bool hasToken = !string.IsNullOrEmpty(PlayerSettings.BlackBerry.tokenPath);
            if (hasToken)
            {
                EditorGUILayout.LabelField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenAuthor"), new GUIContent(PlayerSettings.BlackBerry.tokenAuthor));
                EditorGUILayout.LabelField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenAuthorId"), new GUIContent(PlayerSettings.BlackBerry.tokenAuthorId));
                EditorGUILayout.LabelField(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenExpires"), new GUIContent(PlayerSettings.BlackBerry.tokenExpires));
            }

            GUILayout.BeginHorizontal();
            // Creating a token needs registration, renewing needs registration and a stored token,
            // and uploading needs only a stored token.
            GUI.enabled = registered;
            if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCreateToken")))
            {
                string path = EditorUtility.SaveFilePanel(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCreateToken").text, string.Empty, "debugtoken", "bar");
                if (!string.IsNullOrEmpty(path))
                {
                    // GetDeviceHWPin throws when the device reports no pin, so in that case no
                    // token request is made.
                    BB10Utilities.CreateDebugToken(path, new[] { BB10Utilities.GetDeviceHWPin() });
                }
            }
            GUI.enabled = registered && hasToken;
            if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRenewToken")))
            {
                BB10Utilities.RenewDebugToken(PlayerSettings.BlackBerry.tokenPath);
            }
            GUI.enabled = hasToken;
            if (GUILayout.Button(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryUploadToken")))
            {
                BB10Utilities.UploadDebugToken();
            }
            // Reset so that the permission toggles below are not left disabled.
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            // Permissions written into the bar descriptor
            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryPermissions"), EditorStyles.boldLabel);
            // Each toggle shows the current permission and writes its value back on every pass.
            PlayerSettings.BlackBerry.SetSharedPermissions(EditorGUILayout.Toggle(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySharedPermissions"), PlayerSettings.BlackBerry.HasSharedPermissions()));
            PlayerSettings.BlackBerry.SetCameraPermissions(EditorGUILayout.Toggle(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCameraPermissions"), PlayerSettings.BlackBerry.HasCameraPermissions()));
            PlayerSettings.BlackBerry.SetGPSPermissions(EditorGUILayout.Toggle(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryGPSPermissions"), PlayerSettings.BlackBerry.HasGPSPermissions()));
            PlayerSettings.BlackBerry.SetIdentificationPermissions(EditorGUILayout.Toggle(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryIdentificationPermissions"), PlayerSettings.BlackBerry.HasIdentificationPermissions()));
            PlayerSettings.BlackBerry.SetMicrophonePermissions(EditorGUILayout.Toggle(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryMicrophonePermissions"), PlayerSettings.BlackBerry.HasMicrophonePermissions()));
            PlayerSettings.BlackBerry.SetGamepadSupport(EditorGUILayout.Toggle(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryGamepadSupport"), PlayerSettings.BlackBerry.HasGamepadSupport()));
        }
    }
}
