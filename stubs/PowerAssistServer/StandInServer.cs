// Stand-in for the PowerAssist monitoring server and the Wi-Fi dongle: the HTTPS file server itself.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace PowerAssistServer;

/// <summary>
/// GET /a/b answers &lt;data&gt;/a/b.json (404 with an error body when there is none); POST /a/b
/// stores the request body as &lt;data&gt;/a/b.json and answers true, or as a dongle the stored body.
/// The query string is ignored.
/// </summary>
public static class StandInServer
{
    public static WebApplication Build(int port, string dataFolder, bool dongle = false, Action<HttpRequest>? onRequest = null)
    {
        var root = Path.GetFullPath(dataFolder);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = CreateSelfSignedCertificate();
        builder.WebHost.ConfigureKestrel(options => options.ListenLocalhost(port, listen => listen.UseHttps(certificate)));

        var app = builder.Build();
        app.Run(async context =>
        {
            onRequest?.Invoke(context.Request);
            var file = Path.GetFullPath(Path.Combine(root, context.Request.Path.Value!.Trim('/') + ".json"));
            if (!file.StartsWith(root + Path.DirectorySeparatorChar))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            if (HttpMethods.IsPost(context.Request.Method))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                await using (var stored = File.Create(file))
                {
                    await context.Request.Body.CopyToAsync(stored);
                }
                context.Response.ContentType = "application/json";
                if (dongle)
                {
                    await context.Response.SendFileAsync(file);
                }
                else
                {
                    await context.Response.WriteAsync("true");
                }
            }
            else if (File.Exists(file))
            {
                context.Response.ContentType = "application/json";
                await context.Response.SendFileAsync(file);
            }
            else
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonSerializer.Serialize(new
                {
                    ErrorCode = 404,
                    Message = "Not Found",
                    Details = $"No data for {context.Request.Path}"
                }));
            }
        });
        return app;
    }

    private static X509Certificate2 CreateSelfSignedCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        names.AddIpAddress(IPAddress.IPv6Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
    }
}
