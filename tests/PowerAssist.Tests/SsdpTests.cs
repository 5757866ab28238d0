using System.Diagnostics;

namespace PowerAssist.Tests;

/// <summary>
/// The SSDP search, each run inside a network namespace of its own (stubs/SsdpResponder/netns-run.sh),
/// with a stand-in dongle on 10.201.0.2 when one is asked for.
/// </summary>
public class SsdpTests
{
    private const string DongleTarget = "urn:velvevio-org:powerassistdongle:1.0";

    private static string SearchInNamespace(string? responderTarget)
    {
        var bin = AppContext.BaseDirectory;
        var ready = Path.GetTempFileName();
        var responder = responderTarget == null
            ? string.Empty
            : $"dotnet '{bin}SsdpResponder.dll' 10.201.0.2 '{responderTarget}' > '{ready}' & for i in $(seq 100); do grep -q responder '{ready}' && break; sleep 0.1; done; ";
        var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { Path.Combine(SnmpAgent.RepositoryRoot, "stubs/SsdpResponder/netns-run.sh"), "bash", "-c", $"{responder}dotnet '{bin}PowerAssistExample.dll' ssdp" })
        {
            start.ArgumentList.Add(argument);
        }
        using var process = Process.Start(start)!;
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill and stall the process.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // A nonzero exit fails the test with everything the run printed.
        Assert.True(process.ExitCode == 0, output + error.Result);
        // The output must contain the marker, because IndexOf otherwise returns -1 and the slice
        // throws.
        return output[output.IndexOf("SearchForDevices:", StringComparison.Ordinal)..];
    }

    [Fact]
    public void TheDongleIsFoundByItsAddress()
    {
        var found = SearchInNamespace(DongleTarget);

        Assert.Contains("\"10.201.0.2\"", found);
        Assert.DoesNotContain("10.201.0.1", found);
    }

    [Fact]
    public void AReplyForAnotherTargetIsIgnored()
    {
        Assert.DoesNotContain("10.201.0.2", SearchInNamespace("urn:schemas-upnp-org:device:MediaServer:1"));
    }

    [Fact]
    public void WithoutADongleNothingIsFound()
    {
        // Line endings are removed so an empty list printed across lines still matches.
        Assert.Contains("SearchForDevices: []", SearchInNamespace(null).ReplaceLineEndings(""));
    }
}
