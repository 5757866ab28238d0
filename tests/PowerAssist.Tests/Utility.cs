using System.Diagnostics;
using System.Text.RegularExpressions;

namespace PowerAssist.Tests;

/// <summary>
/// Runs the PowerAssistUtility program built beside the tests, as a user would start it.
/// </summary>
internal static class Utility
{
    /// <summary>
    /// The output comes back without colours, its lines joined by spaces, since the console wraps
    /// long lines.
    /// </summary>
    public static (int exitCode, string output) Run(params string[] args) => Run(null, args);

    /// <summary>
    /// With <paramref name="stopAfter"/> the program is stopped then, for commands that repeat.
    /// </summary>
    public static (int exitCode, string output) Run(TimeSpan? stopAfter, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PowerAssistUtility.dll"));
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var outputTask = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(stopAfter ?? Timeout.InfiniteTimeSpan))
        {
            process.Kill(true);
        }
        process.WaitForExit();
        var output = outputTask.Result;
        var text = Regex.Replace(output + error.Result, @"\x1b\[[0-9;?]*[A-Za-z]", string.Empty);
        return (process.ExitCode, text.ReplaceLineEndings(" "));
    }
}
