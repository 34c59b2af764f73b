// Part of a stand-in for the mail server for tests and local runs, not a mail service. The SMTP
// protocol, STARTTLS and AUTH are the SmtpServer package's; this file makes the certificate and
// keeps the messages.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Net;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn;

public sealed class MailStandIn : IDisposable
{
    private readonly CancellationTokenSource _stop;
    private readonly Task _running;

    public int Port { get; }

    private MailStandIn(CancellationTokenSource stop, Task running, int port)
    {
        _stop = stop;
        _running = running;
        Port = port;
    }

    /// <summary>
    /// Listens on 127.0.0.1:port (0 takes a free one) with STARTTLS on a certificate made now for
    /// 127.0.0.1 and localhost, written as PEM to certificateFile for the clients to trust.
    /// </summary>
    public static MailStandIn Start(int port, string mailFolder, string certificateFile)
    {
        Directory.CreateDirectory(mailFolder);
        var certificate = MakeCertificate();
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(certificateFile)));
        File.WriteAllText(certificateFile, certificate.ExportCertificatePem());

        var options = new SmtpServerOptionsBuilder().ServerName("localhost")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(certificate))
            .Build();
        var listeners = new EndpointListenerFactory();
        var started = new TaskCompletionSource<int>();
        listeners.EndpointStarted += (_, e) => started.TrySetResult(((IPEndPoint)e.LocalEndPoint).Port);
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(listeners);
        services.Add(new DelegatingUserAuthenticator((user, password) => true));
        services.Add(new FolderStore(mailFolder));
        var stop = new CancellationTokenSource();
        var running = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
        if (Task.WhenAny(started.Task, running).Result != started.Task) running.GetAwaiter().GetResult();
        return new MailStandIn(stop, running, started.Task.Result);
    }

    private static X509Certificate2 MakeCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
    }

    public void Dispose()
    {
        _stop.Cancel();
        try { _running.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
    }

    /// <summary>Writes each message, whole as received, to its own .eml file.</summary>
    private sealed class FolderStore(string folder) : MessageStore
    {
        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            string name = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.eml");
            await File.WriteAllBytesAsync(name + ".part", buffer.ToArray(), cancellationToken);
            File.Move(name + ".part", name);
            return SmtpResponse.Ok;
        }
    }
}
