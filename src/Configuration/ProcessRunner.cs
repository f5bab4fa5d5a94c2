/*
 * Runs a Python entry script as a child process. It writes the tool parameters as indented JSON to
 * a request file, starts the interpreter with the script and request paths as arguments, and
 * collects stdout, then stderr, into a ProcessResult. A missing script or a run past the timeout
 * gives a failed result with exit code -1 instead of an exception, but failure to start the
 * process throws.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using App.Dialogs;
using App.Localization;

namespace Configuration
{
    internal sealed class ProcessRunner
    {
        /// <summary>
        /// Two minutes; the timeout message shows it in whole seconds, 120000 / 1000 = 120.
        /// </summary>
        private const int TimeoutMilliseconds = 120000;

        private static readonly JsonSerializerOptions SerializerOptions = new() { WriteIndented = true };

        public ProcessResult Execute(string pythonPath, string workingDirectory, string scriptName, string requestPath, ToolParameters parameters)
        {
            string scriptPath = Path.Combine(workingDirectory, scriptName);
            if (!File.Exists(scriptPath))
            {
                return new ProcessResult
                {
                    Success = false,
                    ExitCode = -1,
                    OutputLines = [StringTable.ScriptNotFoundPrefix() + scriptPath]
                };
            }

            // This file is written before the process starts because the parameters reach the
            // script only through it. An existing file is overwritten, and the UTF-8 text has no
            // byte-order mark.
            File.WriteAllText(requestPath, JsonSerializer.Serialize(parameters.ToDictionary(), SerializerOptions), new UTF8Encoding(false));

            ProcessStartInfo startInfo = new() { FileName = pythonPath };
            // When the interpreter is the launcher command, the arguments begin with the launcher
            // prefix instead of a quote. Both forms end with the request path followed by a quote.
            startInfo.Arguments = pythonPath == StringTable.PyLauncherCommand()
                ? $"{StringTable.PyLauncherArgumentPrefix()}{scriptPath}{StringTable.ArgumentSeparator()}{requestPath}{StringTable.QuoteText()}"
                : $"{StringTable.QuoteText()}{scriptPath}{StringTable.ArgumentSeparator()}{requestPath}{StringTable.QuoteText()}";
            startInfo.WorkingDirectory = workingDirectory;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.Environment[StringTable.EnvironmentName1()] = StringTable.EnvironmentValue1();
            startInfo.Environment[StringTable.EnvironmentName2()] = StringTable.EnvironmentValue2();

            using Process process = Process.Start(startInfo) ?? throw new InvalidOperationException(StringTable.ProcessStartFailed());

            // Both pipes are drained asynchronously before the wait, so a child that fills one
            // pipe buffer cannot stall while this thread waits for it to exit.
            Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
            Task<string> errorTask = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(TimeoutMilliseconds))
            {
                // Kills the whole process tree; partial output is discarded and only the timeout
                // message is returned.
                KillProcess(process);
                return new ProcessResult
                {
                    Success = false,
                    ExitCode = -1,
                    OutputLines = [$"{StringTable.TimeoutMessagePrefix()}{TimeoutMilliseconds / 1000}{StringTable.TimeoutMessageSuffix()}"]
                };
            }

            process.WaitForExit();
            string output = outputTask.GetAwaiter().GetResult();
            string error = errorTask.GetAwaiter().GetResult();

            List<string> lines = new();
            if (!string.IsNullOrWhiteSpace(output))
            {
                // All stdout lines come before all stderr lines rather than interleaved. Blank
                // lines are dropped, since CR and LF each cause a split.
                lines.AddRange(output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                lines.AddRange(error.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }

            return new ProcessResult
            {
                Success = process.ExitCode == 0,
                ExitCode = process.ExitCode,
                OutputLines = lines
            };
        }

        /// <summary>
        /// Errors from a process that exits between the HasExited check and Kill, or that cannot be
        /// killed, are swallowed so the timeout result is still returned.
        /// </summary>
        private static void KillProcess(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
