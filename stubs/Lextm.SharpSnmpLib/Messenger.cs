// Stand-in for the Lextm.SharpSnmpLib package (not served here): SNMP GET requests, handed on to
// net-snmp's snmpget (Debian package snmp). v1 uses a community; v3 a user with the providers'
// authentication and privacy. Like the library, it throws when the agent does not answer.
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging;

public static class Messenger
{
    /// <summary>
    /// Any version but V1 is sent as v2c here, V3 included.
    /// </summary>
    public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
    {
        var arguments = new List<string> { version == VersionCode.V1 ? "-v1" : "-v2c", "-c", community.ToString() };
        return RunSnmpGet(arguments, endpoint, variables, timeout);
    }

    /// <summary>
    /// An SNMP v3 GET as <paramref name="userName"/>: authNoPriv when there is no privacy provider,
    /// noAuthNoPriv when there is no authentication provider either.
    /// </summary>
    public static IList<Variable> GetV3(IPEndPoint endpoint, OctetString userName, IAuthenticationProvider? authentication, IPrivacyProvider? privacy, IList<Variable> variables, int timeout)
    {
        var arguments = new List<string> { "-v3", "-u", userName.ToString() };
        if (authentication == null)
        {
            arguments.AddRange(new[] { "-l", "noAuthNoPriv" });
        }
        else
        {
            arguments.AddRange(new[] { "-l", privacy == null ? "authNoPriv" : "authPriv", "-a", authentication.ProtocolName, "-A", authentication.Phrase.ToString() });
            if (privacy != null)
            {
                arguments.AddRange(new[] { "-x", privacy.ProtocolName, "-X", privacy.Phrase.ToString() });
            }
        }
        return RunSnmpGet(arguments, endpoint, variables, timeout);
    }

    private static IList<Variable> RunSnmpGet(List<string> arguments, IPEndPoint endpoint, IList<Variable> variables, int timeout)
    {
        var start = new ProcessStartInfo("snmpget")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        arguments.AddRange(new[]
        {
            "-m", "", "-On", "-Ox", "-Ot", "-r", "0",
            "-t", (Math.Max(timeout, 1) / 1000.0).ToString(CultureInfo.InvariantCulture),
            $"udp:{endpoint.Address}:{endpoint.Port}"
        });
        arguments.AddRange(variables.Select(v => "." + v.Id));
        arguments.ForEach(start.ArgumentList.Add);

        using var process = Process.Start(start)!;
        var errorTask = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        var error = errorTask.Result;

        var values = Parse(output);
        if (values.Count == 0 && process.ExitCode != 0)
        {
            if (error.Contains("Timeout", StringComparison.OrdinalIgnoreCase))
            {
                // A timeout throws System.TimeoutException here, while the library throws its own
                // Lextm.SharpSnmpLib.Messaging.TimeoutException, so a catch for that type does not
                // see it.
                throw new TimeoutException($"No response from {endpoint} in {timeout} ms");
            }
            // An agent error throws InvalidOperationException here only when no value came back at
            // all; otherwise the missing OIDs turn into NoSuchInstance. The library throws
            // ErrorException for any error status in the reply.
            throw new InvalidOperationException($"SNMP request to {endpoint} failed: {error.Trim()}");
        }

        // An OID the agent lacks (v1 reports it as an error and drops it) is no such instance.
        return variables
            .Select(v => new Variable(v.Id, values.TryGetValue(v.Id.ToString(), out var data) ? data : new NoValue(SnmpType.NoSuchInstance)))
            .ToList();
    }

    private static Dictionary<string, ISnmpData> Parse(string output)
    {
        var values = new Dictionary<string, ISnmpData>();
        string? oid = null;
        var text = new StringBuilder();

        void Flush()
        {
            if (oid != null)
            {
                values[oid] = ToData(text.ToString().Trim());
            }
            oid = null;
            text.Clear();
        }

        foreach (var line in output.Split('\n'))
        {
            var separator = line.IndexOf(" = ", StringComparison.Ordinal);
            if (line.StartsWith('.') && separator > 0)
            {
                Flush();
                oid = line[1..separator];
                text.Append(line[(separator + 3)..]);
            }
            else if (oid != null)
            {
                // Long hex strings go on over several lines.
                text.Append(' ').Append(line);
            }
        }
        Flush();
        return values;
    }

    private static ISnmpData ToData(string text)
    {
        if (text.StartsWith("No Such Object", StringComparison.Ordinal))
        {
            return new NoValue(SnmpType.NoSuchObject);
        }
        if (text.StartsWith("No Such Instance", StringComparison.Ordinal))
        {
            return new NoValue(SnmpType.NoSuchInstance);
        }
        if (text.StartsWith("No more variables", StringComparison.Ordinal))
        {
            return new NoValue(SnmpType.EndOfMibView);
        }
        if (text == "\"\"")
        {
            return new OctetString(string.Empty);
        }

        var colon = text.IndexOf(": ", StringComparison.Ordinal);
        var type = colon < 0 ? text : text[..colon];
        var value = colon < 0 ? string.Empty : text[(colon + 2)..].Trim();
        // IpAddress comes back as an OctetString of its dotted text and Hex-STRING as UTF-8 text,
        // while the library has an IP type and keeps an OctetString's raw bytes. Any type not
        // listed here becomes Null.
        return type switch
        {
            "INTEGER" => new Integer32(int.Parse(value, CultureInfo.InvariantCulture)),
            "Gauge32" => new Gauge32(uint.Parse(value, CultureInfo.InvariantCulture)),
            "Counter32" => new Counter32(uint.Parse(value, CultureInfo.InvariantCulture)),
            "Counter64" => new Counter64(ulong.Parse(value, CultureInfo.InvariantCulture)),
            "Timeticks" => new TimeTicks(uint.Parse(value.Trim('(', ')'), CultureInfo.InvariantCulture)),
            "OID" => new ObjectIdentifier(value),
            "Hex-STRING" => new OctetString(Encoding.UTF8.GetString(Convert.FromHexString(value.Replace(" ", string.Empty)))),
            "STRING" => new OctetString(value.Trim('"')),
            "IpAddress" => new OctetString(value),
            _ => new NoValue(SnmpType.Null)
        };
    }
}
