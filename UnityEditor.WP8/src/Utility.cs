using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEditorInternal;

namespace UnityEditor.WP8
{
    internal static class Utility
    {
        /// <summary>
        /// The product name with only letters, digits and dots kept.
        /// </summary>
        public static string GetDefaultPackageName(string productName)
        {
            var builder = new StringBuilder();
            foreach (char c in productName)
            {
                if (char.IsLetterOrDigit(c) || c == '.')
                {
                    builder.Append(c);
                }
            }

            return builder.Length == 0 ? "UnityApplication" : builder.ToString();
        }

        /// <summary>
        /// The name of the solution, the project and its root namespace: a valid identifier.
        /// </summary>
        public static string GetVsName(string packageName)
        {
            var builder = new StringBuilder();
            foreach (char c in packageName)
            {
                builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }

            if (char.IsDigit(builder[0]))
            {
                builder.Insert(0, '_');
            }

            return builder.ToString();
        }

        public static string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// Runs a tool to its end; returns its exit code, with its output and error output in output.
        /// </summary>
        public static int RunAndWait(string fileName, string arguments, out string output)
        {
            using (var program = new UnityEditor.Utils.Program(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true }))
            {
                program.Start();
                program.WaitForExit(-1);
                output = string.Join(Environment.NewLine, program.GetStandardOutput().Concat(program.GetErrorOutput()));
                return program.ExitCode;
            }
        }

        /// <summary>
        /// The .NET Framework folder that holds MSBuild.exe, as the registry records it.
        /// </summary>
        public static string GetFrameworkPath()
        {
            string path = RegistryUtil.GetRegistryStringValue32(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\4.0", "MSBuildToolsPath");
            if (path == null)
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Microsoft.NET\Framework\v4.0.30319");
            }

            return path;
        }
    }
}
