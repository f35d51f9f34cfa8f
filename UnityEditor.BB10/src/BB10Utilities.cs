/*
 * Drives the platform's command-line tools for debug tokens, signing registration, bar packaging
 * and signing, installing, launching and log download. The static constructor resolves every tool
 * path before any member is used. Each tool runs through ExecuteSystemProcess, which checks for
 * Java, waits for the process to exit and returns standard output followed by standard error as
 * one string. IsValidResponse then turns that text into pass or fail and logs failures. The device
 * address, password, keystore password and token details are read from and written back to
 * PlayerSettings.BlackBerry, which the settings UI shares.
 */
using ICSharpCode.SharpZipLib.Zip;

using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

namespace UnityEditor.BB10
{
    internal class BB10Utilities
    {
        /// <summary>
        /// Filled from a debug token's manifest by GetDebugTokenDetails. When isValid is false, the
        /// other fields may be unset.
        /// </summary>
        internal struct BarDetails
        {
            public string authorName;
            public string authorId;
            public string packageExpiration;
            public string packageType;
            public bool isValid;
            public string[] devicePINs;
        }

        internal static string packager_exe;
        internal static string deploy_exe;
        internal static string signer_exe;
        internal static string keytool_exe;
        internal static string tokenrequest_exe;
        /// <summary>
        /// Number of attempts each signer call gets in ExecuteCommandWithRetries.
        /// </summary>
        internal static int NUM_RETRIES = 3;
        /// <summary>
        /// Runs before the first use of any static member, so the tool path fields are set before
        /// any command is built.
        /// </summary>
        static BB10Utilities()
        {
            PrepareToolPaths();
        }

        public static BarDetails GetDebugTokenDetails(string path)
        {
            // Lists the token's manifest, running in the token's folder with only the file name as
            // the argument.
            var result = ExecuteSystemProcess(packager_exe, "-listmanifest " + QuoteArgument(Path.GetFileName(path)), Path.GetDirectoryName(path));
            BarDetails details = new BarDetails();
            details.isValid = IsValidResponse(result, true);

            if (details.isValid)
            {
                string[] lines = result.Split('\n');
                // These are what we need
                string[] keys = { "Package-Author", "Package-Type", "Package-Author-Id", "Debug-Token-Expiry-Date", "Debug-Token-Device-Id" };
                // tokens[i] holds the value for keys[i]. The indexes used below follow the key
                // order: author, type, author id, expiry, device ids.
                string[] tokens = new string[keys.Length];
                int retrieved = 0;

                foreach (var line in lines)
                {
                    for (int i = 0; i < keys.Length; ++i)
                    {
                        // A line matches only when the text before its first colon equals the key
                        // exactly. Only the text between the first and second colon is kept, so
                        // any later colon cuts the value short.
                        if (line.Split(':')[0].Equals(keys[i]))
                        {
                            tokens[i] = line.Split(':')[1];
                            ++retrieved;
                            break;
                        }
                    }
                    // Stops scanning once the match count reaches the number of keys.
                    if (retrieved == keys.Length)
                    {
                        break;
                    }
                }

                // Fewer matches than keys marks the token invalid and logs an error, and none of
                // the fields are filled.
                if (retrieved < keys.Length)
                {
                    details.isValid = false;
                    Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenInvalidError").text);
                }

                if (details.isValid)
                {
                    details.authorName = tokens[0].Trim();
                    details.packageType = tokens[1].Trim();
                    details.authorId = tokens[2].Trim();
                    // The value was already cut at its first colon, so a date followed by T and a
                    // time keeps only the date and the hour. Splitting on 'T' then leaves just the
                    // date.
                    details.packageExpiration = tokens[3].Split('T')[0].Trim();
                    details.devicePINs = tokens[4].Split(',');

                    for (int i = 0; i < details.devicePINs.Length; ++i)
                    {
                        // Device ids are decimal in the manifest and become upper-case hex here,
                        // e.g. 255 becomes FF. This matches the hex form that GetDeviceHWPin
                        // returns, so both kinds of pin can be passed to CreateDebugToken.
                        details.devicePINs[i] = long.Parse(details.devicePINs[i]).ToString("X");
                    }
                }
            }
            return details;
        }

        public static bool IsSystemRegistered()
        {
            string regDir = GetRegistrationPath();
            // The current registration needs both of these files in the registration folder.
            // IsSystemLegacyRegistered checks a different set that shares author.p12.
            return (File.Exists(Path.Combine(regDir, "author.p12")) && File.Exists(Path.Combine(regDir, "bbidtoken.csk")));
        }

        public static bool IsSystemLegacyRegistered()
        {
            string regDir = GetRegistrationPath();
            return (File.Exists(Path.Combine(regDir, "author.p12")) && File.Exists(Path.Combine(regDir, "barsigner.csk")) && File.Exists(Path.Combine(regDir, "barsigner.db")));
        }

        public static void ProcessDebugToken(string path)
        {
            // An empty or missing path clears all four stored token settings. An existing file
            // that doesn't read as a valid token leaves the previous settings untouched.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                PlayerSettings.BlackBerry.tokenExpires = string.Empty;
                PlayerSettings.BlackBerry.tokenPath = string.Empty;
                PlayerSettings.BlackBerry.tokenAuthorId = string.Empty;
                PlayerSettings.BlackBerry.tokenAuthor = string.Empty;
            }
            else
            {
                BarDetails details = GetDebugTokenDetails(path);
                if (details.isValid)
                {
                    PlayerSettings.BlackBerry.tokenExpires = details.packageExpiration;
                    PlayerSettings.BlackBerry.tokenAuthorId = details.authorId;
                    PlayerSettings.BlackBerry.tokenAuthor = details.authorName;
                    // The path is stored only after a valid read, together with the details read
                    // from it.
                    PlayerSettings.BlackBerry.tokenPath = path;
                }
            }
        }

        public static string GetDeviceHWPin()
        {
            // Asks the device at the stored address for its info while showing a progress bar,
            // then scans the output for the pin line.
            var result = ExecuteSystemProcess(deploy_exe, string.Format("-listDeviceInfo {0} -password {1} ", QuoteArgument(PlayerSettings.BlackBerry.deviceAddress), QuoteArgument(PlayerSettings.BlackBerry.devicePassword)), string.Empty, true, "Executing blackberry-deploy", "Polling BlackBerry device for information");
            string pinKey = "devicepin::0x";
            var resultLines = result.Split('\n');
            foreach (var line in resultLines)
            {
                if (line.StartsWith(pinKey))
                {
                    // Removing the key, which includes the 0x prefix, leaves the hex digits. Trim
                    // also drops a trailing carriage return.
                    string hwPin = line.Replace(pinKey, string.Empty);
                    if (!string.IsNullOrEmpty(hwPin))
                    {
                        return hwPin.Trim();
                    }
                    // Only the first pin line is examined. An empty one ends the scan and falls
                    // through to the exception.
                    break;
                }
            }
            // Throws instead of returning an empty pin. The full tool output goes into the
            // message.
            throw new UnityException("Unable to retrieve pin from device. Execution output:\n" + result);
        }

        public static bool CreateDebugToken(string debugTokenPath, string[] pinList)
        {
            // The keystore password is required for the token request. Without it nothing runs and
            // false is returned.
            if (string.IsNullOrEmpty(PlayerSettings.BlackBerry.cskPassword))
            {
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPasswordError").text);
                return false;
            }

            StringBuilder pins = new StringBuilder();
            foreach (string pin in pinList)
            {
                // Each pin becomes its own option, e.g. the pins A and B give " -devicepin A
                // -devicepin B".
                pins.Append(" -devicepin ").Append(pin);
            }

            // The same password is passed as both the csk password and the store password. The
            // token file name is relative, because its folder is the working directory.
            var result = ExecuteSystemProcess(tokenrequest_exe, string.Format("-cskpass {0} -storepass {0} {1} {2} ", QuoteArgument(PlayerSettings.BlackBerry.cskPassword), pins, QuoteArgument(Path.GetFileName(debugTokenPath))), Path.GetDirectoryName(debugTokenPath), true, "Creating Debug Token", "Communicating with BlackBerry");
            bool success = IsValidResponse(result, true);
            if (success)
            {
                // Reads the new token back, so the stored author, id, expiry and path match it.
                ProcessDebugToken(debugTokenPath);
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDebugCreateSuccess").text + " " + debugTokenPath);
            }
            return success;
        }

        public static void RenewDebugToken(string debugToken)
        {
            // Reissues the token at the same path for the device ids already inside it. An invalid
            // token does nothing.
            BarDetails details = GetDebugTokenDetails(debugToken);
            if (details.isValid)
            {
                CreateDebugToken(debugToken, details.devicePINs);
            }
        }

        public static void UploadDebugToken()
        {
            // Verify validity of arguments
            if (string.IsNullOrEmpty(PlayerSettings.BlackBerry.deviceAddress) || string.IsNullOrEmpty(PlayerSettings.BlackBerry.devicePassword) ||
                    string.IsNullOrEmpty(PlayerSettings.BlackBerry.tokenPath))
            {
                // The address, password and token path must all be set before the device is
                // contacted.
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryTokenUploadInvalidArgsError").text);
                return;
            }

            // Runs in the token's folder with only its file name, matching how the token was
            // created.
            var result = ExecuteSystemProcess(deploy_exe, string.Format("-installDebugToken {0} -device {1} -password {2}", QuoteArgument(Path.GetFileName(PlayerSettings.BlackBerry.tokenPath)), QuoteArgument(PlayerSettings.BlackBerry.deviceAddress), QuoteArgument(PlayerSettings.BlackBerry.devicePassword)), Path.GetDirectoryName(PlayerSettings.BlackBerry.tokenPath), true, "Uploading Debug Token", "Uploading...");
            bool success = IsValidResponse(result, true);
            if (success)
            {
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDebugUploadSuccess").text);
            }
        }

        public static bool CreateBarPackage(string installName, bool hasIcon, bool devMode, bool hasSquare, bool hasLandscape, bool hasPortrait, string stagingArea)
        {
            // Each optional argument stays empty when its flag is false, which leaves only extra
            // spaces in the command.
            string icon = string.Empty, debugger = string.Empty, square = string.Empty, landscape = string.Empty, portrait = string.Empty;

            if (hasIcon)
            {
                icon = "app_icon.png";
            }
            if (devMode)
            {
                debugger = "-devMode";
            }
            if (hasSquare)
            {
                square = "app_splash_square.png";
            }
            if (hasLandscape)
            {
                landscape = "app_splash_landscape.png";
            }
            if (hasPortrait)
            {
                portrait = "app_splash_portrait.png";
            }

            // Every file name is relative to stagingArea, which is the working directory of the
            // packager.
            var result = ExecuteSystemProcess(packager_exe, string.Format("-package {0} bar-descriptor.xml Release/BlackBerryPlayer {1} -C . Data lib {2} {3} {4} {5}", "\"" + installName + "\"", icon, debugger, square, landscape, portrait), stagingArea);

            return IsValidResponse(result, true);
        }

        public static bool SignBarPackage(string installName, string installDirectory)
        {
            bool success = true;

            if (string.IsNullOrEmpty(PlayerSettings.BlackBerry.cskPassword))
            {
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPasswordError").text);
                return false;
            }

            // Signs the package in place with the keystore password, allowing NUM_RETRIES
            // attempts.
            success = ExecuteCommandWithRetries(signer_exe, string.Format("-storepass {0} {1}", QuoteArgument(PlayerSettings.BlackBerry.cskPassword), QuoteArgument(installName)), installDirectory, NUM_RETRIES);
            return success;
        }

        // The legacy process for signing is slower than the current process as it requires authorship and RDK signing
        // This should only be for legacy systems
        public static bool LegacySignBarPackage(string installName, string installDirectory)
        {
            bool success = true;

            if (string.IsNullOrEmpty(PlayerSettings.BlackBerry.cskPassword))
            {
                success = false;
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCSKPasswordError").text);
            }

            if (success)
            {
                // Two signer passes run, RDK first and then author. Each runs only if everything
                // before it succeeded, and each can use up to NUM_RETRIES attempts.
                success = ExecuteCommandWithRetries(signer_exe, string.Format("-cskpass {0} -storepass {0} {1} RDK", QuoteArgument(PlayerSettings.BlackBerry.cskPassword), QuoteArgument(installName)), installDirectory, NUM_RETRIES);
            }

            if (success)
            {
                success = ExecuteCommandWithRetries(signer_exe, string.Format("-cskpass {0} -storepass {0} {1} author", QuoteArgument(PlayerSettings.BlackBerry.cskPassword), QuoteArgument(installName)), installDirectory, NUM_RETRIES);
            }

            return success;
        }

        /// <summary>
        /// Runs the command until one attempt passes IsValidResponse, and each failed attempt logs
        /// its output. With a retry count of zero or less nothing runs and false is returned.
        /// </summary>
        static public bool ExecuteCommandWithRetries(string cmd, string args, string workingdir, int retries)
        {
            bool success;
            //For some reason the signer tends to fail the first time we call it after a pack operation.  Retry up to three times
            for (int i = 0; i < retries; i++)
            {
                var result = ExecuteSystemProcess(cmd, args, workingdir);
                success = IsValidResponse(result, true);
                if (success)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool InstallBarPackage(string installName, string installDirectory)
        {
            // Installs in dev mode using the stored device address and password. The package name
            // is resolved against installDirectory.
            var result = ExecuteSystemProcess(deploy_exe, string.Format("-installApp -device {0} -password {1} -package {2} -devMode", QuoteArgument(PlayerSettings.BlackBerry.deviceAddress), QuoteArgument(PlayerSettings.BlackBerry.devicePassword), QuoteArgument(installName)), installDirectory);
            return IsValidResponse(result, true);
        }

        public static bool LaunchBarPackage(string installName, string installDirectory)
        {
            // Uses the same device arguments as InstallBarPackage, but launches the package that
            // is already installed.
            var result = ExecuteSystemProcess(deploy_exe, string.Format("-launchApp -device {0} -password {1} -package {2} -devMode", QuoteArgument(PlayerSettings.BlackBerry.deviceAddress), QuoteArgument(PlayerSettings.BlackBerry.devicePassword), QuoteArgument(installName)), installDirectory);
            return IsValidResponse(result, true);
        }

        public static void DownloadLogFile(string destination)
        {
            // The log request passes the bar from the last build location, so a missing build
            // stops early with a warning.
            if (!File.Exists(EditorUserBuildSettings.GetBuildLocation(BuildTarget.BB10)))
            {
                Debug.LogWarning("Cannot fetch log.  This feature requires access to the previously exported bar.  Rebuild the bar and try again.");
                return;
            }
            var result = ExecuteSystemProcess(deploy_exe, string.Format("-getFile ./logs/log \"{0}\" {1} -password {2} \"{3}\"", destination, QuoteArgument(PlayerSettings.BlackBerry.deviceAddress), QuoteArgument(PlayerSettings.BlackBerry.devicePassword), EditorUserBuildSettings.GetBuildLocation(BuildTarget.BB10)), Path.GetDirectoryName(destination), true, "Downloading latest log", "Downloading...");
            bool success = IsValidResponse(result, true);
            if (success)
            {
                Debug.Log("Successfully downloaded latest log file and saved to " + destination);
                // Opens the saved log with the system's default handler for its file type.
                System.Diagnostics.Process.Start(destination);
            }
        }

        public static void UnRegisterSystem()
        {
            // Deletes the two files that IsSystemRegistered checks, so afterwards it reports
            // false.
            File.Delete(Path.Combine(GetRegistrationPath(), "bbidtoken.csk"));
            File.Delete(Path.Combine(GetRegistrationPath(), "author.p12"));
        }

        public static bool RegisterSystem(string bbTokenPath, string companyName)
        {
            if (string.IsNullOrEmpty(bbTokenPath) || string.IsNullOrEmpty(companyName))
            {
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNullArgumentError").text);
                return false;
            }

            // The token is copied into the registration folder first. File.Copy without overwrite
            // throws if a file with that name is already there.
            File.Copy(bbTokenPath, Path.Combine(GetRegistrationPath(), Path.GetFileName(bbTokenPath)));

            // Runs in the token's original folder. The company name is escaped so it stays inside
            // the quoted name value.
            var result = ExecuteSystemProcess(keytool_exe, string.Format("-genkeypair -storepass {0} -dname \"cn={1}\"", QuoteArgument(PlayerSettings.BlackBerry.cskPassword), EscapeArgument(companyName)), Path.GetDirectoryName(bbTokenPath), true, "Creating Developer Certificate", "Communicating with BlackBerry...");
            bool success = IsValidResponse(result, true);
            if (success)
            {
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryRegistrationSuccess").text + ": " + GetRegistrationPath());
            }
            else
            {
                // On failure the files checked by IsSystemRegistered are removed, so the settings
                // UI shows the unregistered buttons again.
                UnRegisterSystem();
            }

            return success;
        }

        public static void BackupRegistration()
        {
            // A cancelled dialog returns an empty string, and then nothing is written.
            string destination = EditorUtility.SaveFilePanel(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySelectBackupDestination").text, GetRegistrationPath(), "backup", "zip");
            if (!string.IsNullOrEmpty(destination))
            {
                FastZip fz = new FastZip();
                // Recursion is off, so only top-level files of the registration folder whose names
                // match this filter are zipped.
                string filter = "bbidtoken.csk$|author.p12$";
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryPath").text + ": " + GetRegistrationPath());
                Debug.Log(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDestination").text + ": " + destination);
                fz.CreateZip(destination, GetRegistrationPath(), false, filter);
            }
        }

        public static void RestoreRegistration()
        {
            string backupFile = EditorUtility.OpenFilePanel(EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySelectBackupFile").text, GetRegistrationPath(), "zip");
            if (File.Exists(backupFile))
            {
                FastZip fz = new FastZip();
                // Extracts every entry into the registration folder. A cancelled dialog gives a
                // path that doesn't exist, so the extraction is skipped.
                fz.ExtractZip(backupFile, GetRegistrationPath(), null);
            }
        }

        private static bool IsValidResponse(string output, bool acceptNoError)
        {
            // The explicit success marker always passes. Otherwise, with acceptNoError, any output
            // without "Error", "error" or "failure" passes, including empty output. Every failing
            // output is logged in full.
            if (output.Contains("result::success"))
            {
                return true;
            }
            else if (acceptNoError && !output.Contains("Error") && !output.Contains("error") && !output.Contains("failure"))
            {
                return true;
            }

            Debug.LogError(output);
            return false;
        }

        public static bool IsValidBBRegFile(string path)
        {
            // The file is valid when its text contains this marker. The using block closes the
            // reader.
            using (TextReader tr = new StreamReader(path))
            {
                return tr.ReadToEnd().Contains("HMAC=");
            }
        }

        public static void ProcessAndUploadBar()
        {
            string barPath = EditorUtility.OpenFilePanel(EditorGUIUtility.TextContent("Select Bar").text, string.Empty, "bar");
            if (string.IsNullOrEmpty(barPath))
            {
                return;
            }

            // Extracts into a fixed temp folder. The folder is deleted first so files from an
            // earlier bar don't mix in.
            string extBar = Path.Combine(Path.GetTempPath(), "extBar");
            if (Directory.Exists(extBar))
            {
                FileUtil.DeleteFileOrDirectory(extBar);
            }
            FastZip fz = new FastZip();
            fz.ExtractZip(barPath, extBar, string.Empty);
            string manifest = Path.Combine(extBar, "META-INF/MANIFEST.MF");
            // We need to adjust the contents of the manifest file
            if (!File.ReadAllText(manifest).Contains(PlayerSettings.BlackBerry.tokenAuthorId))
            {
                // The manifest is rewritten only when it lacks the stored token author id. The
                // first pattern doesn't match the Id line, because there "Author" is followed by
                // "-Id" and not a colon. Each replacement keeps the line breaks around the line it
                // replaces.
                File.WriteAllText(manifest, Regex.Replace(File.ReadAllText(manifest), "\n.*Package-Author:.*\n", "\nPackage-Author: " + PlayerSettings.BlackBerry.tokenAuthor + "\n"));
                File.WriteAllText(manifest, Regex.Replace(File.ReadAllText(manifest), "\n.*Package-Author-Id:.*\n", "\nPackage-Author-Id: " + PlayerSettings.BlackBerry.tokenAuthorId + "\n"));
                // Rezips the edited folder over the chosen bar file, and that same file is then
                // installed.
                fz.CreateZip(barPath, extBar, true, string.Empty);
            }
            InstallBarPackage(Path.GetFileName(barPath), Path.GetDirectoryName(barPath));
        }

        private static void PrepareToolPaths()
        {
            // The tools live in blackberry-tools/bin under the platform's build tools directory.
            // On the Windows editor each tool name gets a .bat suffix.
            string toolsDir = Path.Combine(Path.Combine(BuildPipeline.GetBuildToolsDirectory(BuildTarget.BB10), "blackberry-tools"), "bin");
            packager_exe = "blackberry-nativepackager";
            deploy_exe = "blackberry-deploy";
            signer_exe = "blackberry-signer";
            keytool_exe = "blackberry-keytool";
            tokenrequest_exe = "blackberry-debugtokenrequest";

            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                packager_exe += ".bat";
                deploy_exe += ".bat";
                signer_exe += ".bat";
                keytool_exe += ".bat";
                tokenrequest_exe += ".bat";
            }

            packager_exe = Path.Combine(toolsDir, packager_exe);
            deploy_exe = Path.Combine(toolsDir, deploy_exe);
            signer_exe = Path.Combine(toolsDir, signer_exe);
            keytool_exe = Path.Combine(toolsDir, keytool_exe);
            tokenrequest_exe = Path.Combine(toolsDir, tokenrequest_exe);
        }


        /// <summary>
        /// Runs java -version and looks for the runtime banner in the combined output. Any
        /// exception counts as no Java, and every failure logs a platform-specific message.
        /// </summary>
        private static bool CheckJava()
        {
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "java";
                startInfo.Arguments = "-version";
                startInfo.CreateNoWindow = true;
                UnityEditor.Utils.Program p = new UnityEditor.Utils.Program(startInfo);
                p.Start();
                while (!p.WaitForExit(100)) {};
                // Both streams are read, because the version text can come on either one.
                string result = StringConcat(p.GetStandardOutput());
                result += StringConcat(p.GetErrorOutput());
                p.Dispose();
                if (result.Contains("Runtime Environment"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // continue
            }

            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNeeds32bitJavaError").text);
            }
            else
            {
                Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryNeedsJavaError").text);
            }

            return false;
        }

        private static string ExecuteSystemProcess(string command, string args, string workingdir)
        {
            return ExecuteSystemProcess(command, args, workingdir, false, string.Empty, string.Empty);
        }

        private static string ExecuteSystemProcess(string command, string args, string workingdir, bool displayProgress, string progressTitle, string progressInfo)
        {
            // Java is checked before every tool run, not just once.
            if (!CheckJava())
            {
                // Not empty, as an empty output passes for a tool that ran without errors
                return "Error: Java is needed to run " + Path.GetFileName(command);
            }

            if (displayProgress)
            {
                // The bar stays fixed at 0.25 because the wait loop below reports no progress. It
                // is cleared after the process exits.
                EditorUtility.DisplayProgressBar(progressTitle, progressInfo, 0.25f);
            }

            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = command;
            startInfo.Arguments = args;
            startInfo.WorkingDirectory = workingdir;
            startInfo.CreateNoWindow = true;
            UnityEditor.Utils.Program p = new UnityEditor.Utils.Program(startInfo);
            p.Start();
            while (!p.WaitForExit(100)) {};
            // Standard output comes first, then standard error, with a newline after each line.
            // Callers that split on '\n' may see a trailing '\r' on Windows.
            string result = StringConcat(p.GetStandardOutput());
            result += StringConcat(p.GetErrorOutput());
            p.Dispose();
            if (displayProgress)
            {
                EditorUtility.ClearProgressBar();
            }
            return result;
        }

        // Wraps a value in quotes so it stays a single command line argument
        static string QuoteArgument(string value)
        {
            return "\"" + EscapeArgument(value) + "\"";
        }

        // Escapes quotes and trailing backslashes for use inside a quoted argument
        static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Backslashes before a quote are doubled and the quote is escaped, e.g. a"b becomes
            // a\"b. Trailing backslashes are doubled so that the closing quote added by
            // QuoteArgument is not escaped, e.g. dir\ becomes dir\\.
            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(value, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Puts a newline after every string, including the last one. An empty sequence gives an
        /// empty string.
        /// </summary>
        static string StringConcat( IEnumerable<string> strings )
        {
            StringBuilder builder = new StringBuilder(string.Empty);
            foreach( string s in strings )
                builder.Append(s + Environment.NewLine);

            return builder.ToString( );
        }

        public static string GetRegistrationPath()
        {
            string regPath;
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Windows XP and later Windows versions keep the folder under different profile
                // subpaths. Other editors use Library under HOME.
                if (IsWindowsXP())
                {
                    regPath = Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), "Local Settings/Application Data/Research In Motion/");
                }
                else
                {
                    regPath = Path.Combine(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"), "AppData/Local/Research In Motion/");
                }
            }
            else
            {
                regPath = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Library/Research In Motion/");
            }
            return regPath;
        }

        public static bool IsWindowsXP()
        {
            // XP is Windows NT version 5.1.
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1;
        }
    }
}
