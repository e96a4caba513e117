/*
 * Runs the backend as a separate dotnet process for one test class and gives tests its address.
 * The constructor finds the solution root and picks a free loopback port, then Start launches the
 * backend's built DLL with its sample data and blocks until it answers over HTTP. Stop kills the
 * whole process tree; Dispose, which xUnit calls after the class's tests, calls Stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Bramenex.Api.Client.Proxies;

namespace CyriLio.Tests;

/// <summary>
/// Starts the backend stand-in with its sample data on a free loopback port, for one test class.
/// </summary>
public sealed class BackendFixture : IDisposable
{
    public const string ApiKey = "demo-key";
    public const int SessionId = 4001;
    public const int AppointmentId = 3001;

    private readonly string _root;
    private Process _process;

    public BackendFixture()
    {
        // Walks up from the test binaries until a folder holds CyriLio.sln; the backend's files
        // are found from there.
        _root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(_root, "CyriLio.sln"))) _root = Path.GetDirectoryName(_root);

        // Listening on port 0 lets the OS choose a free port. The listener stops at once so the
        // backend can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Start();
    }

    /// <summary>Starts the backend at Address with the sample data as it ships.</summary>
    public void Start()
    {
        // The first Backend.dll found anywhere under the bin folder is the one run.
        var backend = Directory.GetFiles(Path.Combine(_root, "stubs", "Backend", "bin"), "Backend.dll", SearchOption.AllDirectories).First();
        _process = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { backend, Path.Combine(_root, "stubs", "Backend", "sample-data.json"), "--urls", Address },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        // Standard output is read and dropped, so the redirected pipe keeps being drained while
        // the process runs.
        _process.OutputDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();

        using var http = new HttpClient();
        // Up to 100 attempts 100 ms apart, about ten seconds. Any HTTP response, whatever its
        // status, counts as started; only a failed connection retries.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                http.GetAsync(Address + "/users/me").GetAwaiter().GetResult();
                return;
            }
            catch (HttpRequestException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("the backend stand-in did not start");
    }

    public void Stop()
    {
        _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
    }

    public string Address { get; }

    public SessionProxy SessionProxy(string apiKey = ApiKey) => new SessionProxy(Address, apiKey);

    public void Dispose() => Stop();
}
