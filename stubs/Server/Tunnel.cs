// Stand-in for the HTTPS side of the servers: the app's https:// requests reach this port as their
// proxy (HTTPS_PROXY), which answers CONNECT, ends the TLS with the stand-in's own certificate
// ("CN=ixnolor stand-in", made at start) and hands the request to the plain HTTP server.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public static class Tunnel
{
    public static void Start(int iPort, int iHttpPort)
    {
        X509Certificate2 cert = MakeCertificate();
        TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
        listener.Start();
        Console.WriteLine("https (CONNECT) on 127.0.0.1:" + iPort);
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, cert, iHttpPort));
            }
        });
    }

    private static async Task Serve(TcpClient client, X509Certificate2 cert, int iHttpPort)
    {
        using (client)
        {
            try
            {
                NetworkStream ns = client.GetStream();
                string sHead = await ReadHead(ns);
                if (!sHead.StartsWith("CONNECT "))
                {
                    await ns.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n"));
                    return;
                }
                Console.WriteLine(sHead.Split('\r')[0]);
                await ns.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                using (SslStream ssl = new SslStream(ns))
                using (TcpClient http = new TcpClient())
                {
                    await ssl.AuthenticateAsServerAsync(cert);
                    await http.ConnectAsync(IPAddress.Loopback, iHttpPort);
                    NetworkStream hs = http.GetStream();
                    await Task.WhenAny(ssl.CopyToAsync(hs), hs.CopyToAsync(ssl));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is System.Security.Authentication.AuthenticationException)
            {
            }
        }
    }

    private static async Task<string> ReadHead(NetworkStream ns)
    {
        StringBuilder sb = new StringBuilder();
        byte[] b = new byte[1];
        while (!sb.ToString().EndsWith("\r\n\r\n") && await ns.ReadAsync(b, 0, 1) == 1)
        {
            sb.Append((char)b[0]);
        }
        return sb.ToString();
    }

    private static X509Certificate2 MakeCertificate()
    {
        using (RSA rsa = RSA.Create(2048))
        {
            CertificateRequest req = new CertificateRequest("CN=ixnolor stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using (X509Certificate2 c = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
            {
                return X509CertificateLoader.LoadPkcs12(c.Export(X509ContentType.Pfx), null);
            }
        }
    }
}
