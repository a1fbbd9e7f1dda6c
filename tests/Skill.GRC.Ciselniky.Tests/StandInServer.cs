using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Skill.GRC.Ciselniky.Tests;

/// <summary>
/// Runs the stand-in code-list server (stubs/CiselnikyServer) on a free port of 127.0.0.1 while the
/// tests last.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    /// <summary>The address to give CisApiClient.API_URL, ending in "/" as the client's boxes do.</summary>
    public string Url { get; }

    public StandInServer()
    {
        // Port 0 lets the system pick a free port. The listener is stopped again at once so that
        // the server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}/";

        // Walks up from the test output folder to the first folder that contains "stubs".
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs"))) root = root.Parent;
        // The test build's configuration (for example Debug) picks the matching bin folder of the
        // server, so the server must already be built in that configuration.
        string configuration = typeof(StandInServer).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
        string output = Path.Combine(root.FullName, "stubs", "CiselnikyServer", "bin", configuration, "net10.0");
        _process = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(output, "CiselnikyServer.dll"), "--urls", Url, "--Logging:LogLevel:Default=Warning" },
            WorkingDirectory = output,
        });

        using var http = new HttpClient();
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                // Any HTTP answer, even a 404 for "/", shows that Kestrel is listening, since
                // GetAsync throws only when no answer comes, such as when the connection is
                // refused.
                http.GetAsync(Url).GetAwaiter().GetResult();
                return;
            }
            catch (HttpRequestException) when (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}
