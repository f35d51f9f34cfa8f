/*
 * Collects a registration token path, a company name and a password typed twice, then registers
 * through BB10Utilities when Ok is pressed. ShowWindow reuses an open instance or creates a
 * fixed-size utility window, and on every call it resets the message and its italic style, which
 * OnGUI passes to its status label. OnGUI re-checks the inputs on every GUI pass and keeps the
 * result in isOkEnabled, which enables or disables the Ok button. Field values persist between
 * passes, and the window closes only on Cancel or a successful registration.
 */
using System.IO;
using UnityEngine;

namespace UnityEditor.BB10
{
    internal class BB10SigningAuthorityWindow : BB10EditorWindow
    {
        public static void ShowWindow()
        {
            // Show existing window instance. If one doesn't exist, make one.
            var windowArray = (BB10SigningAuthorityWindow[])Resources.FindObjectsOfTypeAll(typeof(BB10SigningAuthorityWindow));
            // FindObjectsOfTypeAll returns any loaded instance, so a second call refocuses that
            // window instead of opening a duplicate.
            BB10SigningAuthorityWindow window = windowArray.Length > 0 ? windowArray[0] : ScriptableObject.CreateInstance<BB10SigningAuthorityWindow>();
            window.message = GUIContent.none;
            window.messageStyle = new GUIStyle(GUI.skin.label);
            window.messageStyle.fontStyle = FontStyle.Italic;

            if (windowArray.Length > 0)
            {
                window.Focus();
            }
            else
            {
                window.title = EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySigningWindowTitle").text;
                window.position = new Rect(100, 100, windowWidth, 250);
                // Equal min and max sizes keep the window at exactly windowWidth by 250.
                window.minSize = new Vector2(window.position.width, window.position.height);
                window.maxSize = window.minSize;
                window.ShowUtility();
            }
        }
        
      

        /// <summary>
        /// The password starts from the stored player setting, but cskConfirmPassword starts null,
        /// which IsNullOrEmpty treats as empty, so Ok stays disabled until the password is typed
        /// again.
        /// </summary>
        string cskPassword = PlayerSettings.BlackBerry.cskPassword;
        string bbTokenPath = string.Empty;
        string companyName = string.Empty;
        string cskConfirmPassword;
        GUIContent message;
        GUIStyle messageStyle;
        bool isOkEnabled;

        // Retrieve. Draw GUI
        public void OnGUI()
        {
            // Closing is deferred to the end of OnGUI so both horizontal groups are ended before
            // the window goes away.
            var doneEditing = false;

            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySigningWindowTitle"), EditorStyles.boldLabel);
            GUILayout.Label(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySigningWindowMessage"));
            EditorGUILayout.Space();

            bbTokenPath = ShowBrowseablePropertyInLine(bbTokenPath, "PlayerSettings.BlackBerryBBRegTokenPath", "csk", string.Empty, false, 110.0f);

            r = EditorGUILayout.GetControlRect();
            companyName = EditorGUI.TextField(r, EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCompanyName"), companyName);
            r = EditorGUILayout.GetControlRect();
            cskPassword = EditorGUI.PasswordField(r, EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPassword"), cskPassword);
            r = EditorGUILayout.GetControlRect();
            cskConfirmPassword = EditorGUI.PasswordField(r, EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKConfirmPassword"), cskConfirmPassword);

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // The label is drawn before the checks below run, so a message chosen on this pass
            // only appears on the next repaint.
            GUILayout.Label(message, messageStyle);
            // Determine validity of input data
            if (string.IsNullOrEmpty(bbTokenPath) ||
                string.IsNullOrEmpty(companyName) ||
                string.IsNullOrEmpty(cskPassword) ||
                string.IsNullOrEmpty(cskConfirmPassword))
            {
                // Checks run in order and the first failure wins; for example, a missing token
                // file with mismatched passwords reports the missing file.
                message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryPopulateFieldsError");
                isOkEnabled = false;
            }
            else if (! File.Exists(bbTokenPath))
            {
                message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRegTokenDoesNotExist");
                isOkEnabled = false;
            }
            else if (cskPassword != cskConfirmPassword)
            {
                message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPasswordsDoNotMatchError");
                isOkEnabled = false;
            }
            else if (! isOkEnabled)
            {
                // The message is cleared only when Ok becomes enabled, so an error set by an Ok
                // click stays visible while the inputs remain valid.
                message = GUIContent.none;
                isOkEnabled = true;
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(EditorGUIUtility.TextContent("Cancel"), kButtonWidth))
            {
                doneEditing = true;
            }

            // Display Ok/Register button
            GUI.enabled = isOkEnabled;
            // GUI.enabled greys this button out while isOkEnabled is false, and it is restored to
            // true after the button.
            if (GUILayout.Button(EditorGUIUtility.TextContent("Ok"), kButtonWidth))
            {
                // The password is saved before the token is checked, so it stays stored even if
                // registration then fails.
                PlayerSettings.BlackBerry.cskPassword = cskPassword;

                if (! BB10Utilities.IsValidBBRegFile(bbTokenPath))
                {
                    message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRegTokenDoesNotExist");
                }
                else if (BB10Utilities.RegisterSystem(bbTokenPath, companyName))
                {
                    doneEditing = true;
                }
                else
                {
                    // The window stays open here, and the message directs the user to the console.
                    message = EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCheckConsoleError");
                }
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            if (doneEditing)
            {
                Close();
            }
        }
    }
}
