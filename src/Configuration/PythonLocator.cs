/*
 * Finds a Python 3 interpreter, trying first a bundled executable under the application base
 * directory and then three command names from StringTable in order. A candidate is accepted only
 * if running it with version arguments exits with code 0 and prints a version with major number 3
 * or more. LocatePython returns the first accepted candidate, or null.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using App.Localization;

namespace Configuration
{
    internal sealed partial class PythonLocator
    {
        public string? LocatePython()
        {
            string bundledPath = Path.Combine(AppContext.BaseDirectory, StringTable.PythonCommand(), StringTable.PythonExecutableName());
            if (File.Exists(bundledPath) && IsUsable(bundledPath))
            {
                return bundledPath;
            }

            foreach (string candidate in new[] { StringTable.PyLauncherCommand(), StringTable.Python3Command(), StringTable.PythonCommand() })
            {
                if (IsCandidateUsable(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        public static bool IsSupportedVersion(string versionText)
        {
            // Example: "Python 3.11.4" gives major 3 and passes; "Python 2.7.18" gives 2 and
            // fails. The name from MajorGroupName must equal the regex's named group, or every
            // check fails.
            Match match = VersionRegex().Match(versionText);
            return match.Success
                && int.TryParse(match.Groups[StringTable.MajorGroupName()].Value, out int major)
                && major >= 3;
        }

        private static bool IsCandidateUsable(string command)
        {
            return IsUsable(command);
        }

        private static bool IsUsable(string path)
        {
            try
            {
                // Only a candidate whose file name equals the launcher command gets the launcher's
                // version arguments; a full path is first reduced to its file name.
                string arguments = string.Equals(Path.GetFileName(path), StringTable.PyLauncherCommand(), StringComparison.OrdinalIgnoreCase)
                    ? StringTable.PyLauncherVersionArguments()
                    : StringTable.PythonVersionArguments();

                using Process? process = Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                });

                if (process is null)
                {
                    return false;
                }

                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit(5000);
                // Stdout and stderr are joined so a version printed on either stream matches. If
                // the five-second wait ends before exit, reading ExitCode throws and the catch
                // reports the candidate as unusable.
                return process.ExitCode == 0 && IsSupportedVersion(output + StringTable.OutputSeparator() + error);
            }
            catch
            {
                return false;
            }
        }

        private static readonly Regex VersionRegexInstance = new("Python\\s+(?<major>\\d+)\\.(?<minor>\\d+)", RegexOptions.IgnoreCase);

        private static Regex VersionRegex() => VersionRegexInstance;
    }
}
