using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// The server stand-in (stubs/Server) started on a free loopback port, with HSD_SERVER pointing at it.
public sealed class ServerRun : IDisposable
{
    readonly Process process;
    public readonly string Url;
    public readonly StringWriter Output = new StringWriter();

    public ServerRun(params string[] args)
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Url = "http://127.0.0.1:" + port;
        var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        var dll = Path.Combine(root, "stubs/Server/bin/Debug/net10.0/Server.dll");
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        psi.ArgumentList.Add(dll);
        psi.ArgumentList.Add(port.ToString());
        psi.ArgumentList.Add("--tables");
        psi.ArgumentList.Add(Path.Combine(root, "data/tables"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        process = Process.Start(psi);
        var ready = new ManualResetEventSlim();
        process.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (Output) Output.WriteLine(e.Data); if (e.Data.Contains("listening")) ready.Set(); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.WriteLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!ready.Wait(TimeSpan.FromSeconds(30))) throw new Exception("the server stand-in did not start: " + Output);
        Environment.SetEnvironmentVariable("HSD_SERVER", Url);
    }

    public string Log { get { lock (Output) return Output.ToString(); } }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HSD_SERVER", null);
        try { process.Kill(true); } catch (InvalidOperationException) { }
        process.Dispose();
    }
}
