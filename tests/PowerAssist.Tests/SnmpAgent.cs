/*
 * Starts the stub SNMP agent through bash on a fixed loopback port and waits until it answers
 * before a test class uses it. The constructor probes up to 50 times, 100 ms apart, and carries on
 * without error if the agent never answers. Dispose ends the whole process tree.
 */
using System.Diagnostics;

namespace PowerAssist.Tests;

/// <summary>
/// The stand-in SNMP UPS agent (stubs/snmpd) on a loopback port, for the life of a test class.
/// </summary>
public sealed class SnmpAgent : IDisposable
{
    public const int Port = 11171;

    private readonly Process _process;

    public SnmpAgent()
    {
        var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(RepositoryRoot, "stubs/snmpd/run-agent.sh"));
        start.ArgumentList.Add(Port.ToString());
        _process = Process.Start(start)!;
        // Both redirected streams are drained asynchronously so the agent cannot block on a full
        // pipe.
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        for (var i = 0; i < 50 && !Answers(); i++)
        {
            Thread.Sleep(100);
        }
    }

    public static string RepositoryRoot
    {
        get
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            // The walk upward needs PowerAssist.slnx in some folder above the test binaries.
            while (!File.Exists(Path.Combine(folder.FullName, "PowerAssist.slnx")))
            {
                folder = folder.Parent!;
            }
            return folder.FullName;
        }
    }

    /// <summary>
    /// Changes a writable value of the agent (community "private").
    /// </summary>
    public static void Set(string oid, string type, string value)
        => Process.Start("snmpset", $"-m \"\" -v1 -c private udp:127.0.0.1:{Port} {oid} {type} {value}")!.WaitForExit();

    private static bool Answers()
    {
        // With -r 0 and -t 0.2 each probe is a single 0.2 s attempt, and a zero exit code means
        // the agent replied.
        var get = Process.Start(new ProcessStartInfo("snmpget", $"-m \"\" -v1 -c public -t 0.2 -r 0 udp:127.0.0.1:{Port} .1.3.6.1.2.1.33.1.1.1.0")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        get.WaitForExit();
        return get.ExitCode == 0;
    }

    public void Dispose()
    {
        // Kill(true) ends bash and the agent it started, not just the shell.
        _process.Kill(true);
        _process.WaitForExit();
    }
}
