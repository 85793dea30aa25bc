// A small stand-in for Windows PowerShell's hosting API (System.Management.Automation), which Mono
// lacks. It holds only what the MBBkp programs call, and hands each script on to real PowerShell:
// the `pwsh` found on PATH (the dotnet tool PowerShell 7.6.10).
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace System.Management.Automation
{
    /// <summary>One object of a pipeline's output; here, one line that pwsh wrote.</summary>
    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }

        public override string ToString()
        {
            return BaseObject?.ToString() ?? "";
        }
    }

    /// <summary>A terminating error of the script, as Invoke throws it.</summary>
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    /// <summary>Each pipeline runs in a pwsh process of its own; the runspace holds no state.</summary>
    public class Runspace
    {
        public void Open()
        {
        }

        public void Close()
        {
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }
    }

    public class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>A command given as script text (both programs pass isScript: true).</summary>
    public class Command
    {
        public Command(string command, bool isScript)
        {
            CommandText = command;
        }

        public string CommandText { get; }

        public Collection<CommandParameter> Parameters { get; } = new Collection<CommandParameter>();
    }

    public class Pipeline : IDisposable
    {
        public Collection<Command> Commands { get; } = new Collection<Command>();

        /// <summary>
        /// Runs each command's script text as a .ps1 file in pwsh with its parameters as -Name value,
        /// and returns the lines written. A terminating error (pwsh exits non-zero) throws with
        /// pwsh's error text; non-terminating errors don't stop the run.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var output = new Collection<PSObject>();
            foreach (Command command in Commands)
            {
                string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ps1");
                File.WriteAllText(script, command.CommandText);
                try
                {
                    var arguments = new StringBuilder("-NoProfile -NonInteractive -File " + Quote(script));
                    foreach (CommandParameter parameter in command.Parameters)
                    {
                        arguments.Append(" -" + parameter.Name + " " + Quote(Convert.ToString(parameter.Value)));
                    }
                    var start = new ProcessStartInfo("pwsh", arguments.ToString())
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    };
                    start.EnvironmentVariables["NO_COLOR"] = "1";
                    using (Process pwsh = Process.Start(start))
                    {
                        var errors = pwsh.StandardError.ReadToEndAsync();
                        string line;
                        while ((line = pwsh.StandardOutput.ReadLine()) != null)
                        {
                            output.Add(new PSObject(line));
                        }
                        pwsh.WaitForExit();
                        if (pwsh.ExitCode != 0)
                        {
                            throw new RuntimeException(errors.Result);
                        }
                    }
                }
                finally
                {
                    File.Delete(script);
                }
            }
            return output;
        }

        public void Dispose()
        {
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }
    }
}
