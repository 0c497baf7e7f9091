using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class CurlLauncherTests
{
    private const string Exe = "CurlLauncher/bin/Debug/net48/CurlLauncher.exe";
    private readonly string folder = Mono.NewFolder();

    private (int Code, string Output, string Error) Curl(string path, string[] args) =>
        Mono.Run(Exe, new Dictionary<string, string> { ["PATH"] = path }, args);

    private (int Code, string Output, string Error) Curl(params string[] args) =>
        Curl(Path.Combine(Mono.Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"), args);

    private string Source(string text)
    {
        string path = Path.Combine(folder, "source.txt");
        File.WriteAllText(path, text);
        return new Uri(path).AbsoluteUri;
    }

    [Fact]
    public void DownloadsToAQuotedFileName()
    {
        // The name holds a space and a double quote, so the download only lands here if the
        // launcher keeps the output path as one argument.
        string output = Path.Combine(folder, "out \"put.txt");

        var run = Curl("-o", output, Source("payload bytes"));

        Assert.Equal(0, run.Code);
        Assert.Equal("payload bytes", File.ReadAllText(output));
        Assert.StartsWith("[Download] Iniciando transferencia", run.Error);
        Assert.EndsWith("[Download] Transferencia concluida.", run.Error.TrimEnd());
    }

    [Fact]
    public void DefaultsGoBeforeTheSeparatorUnlessTheCallerSetThem()
    {
        string code = Path.Combine(folder, "code.c");

        // With --libcurl, curl writes C code for the options it used. This shows the launcher's
        // connect and low-speed defaults were added, while the caller's -m 7 (7000 ms) replaced
        // the 120000 ms default.
        var run = Curl("--libcurl", code, "-m", "7", "-o", Path.Combine(folder, "out"), "--", Source("x"));

        Assert.Equal(0, run.Code);
        string generated = File.ReadAllText(code);
        Assert.Contains("CURLOPT_CONNECTTIMEOUT_MS, 15000L", generated);
        Assert.Contains("CURLOPT_LOW_SPEED_TIME, 30L", generated);
        Assert.Contains("CURLOPT_LOW_SPEED_LIMIT, 1024L", generated);
        Assert.Contains("CURLOPT_TIMEOUT_MS, 7000L", generated);
        Assert.DoesNotContain("120000L", generated);
    }

    [Fact]
    public void FailedTransferRelaysCurlsErrorAndCode()
    {
        var run = Curl("-o", Path.Combine(folder, "out"), new Uri(Path.Combine(folder, "missing")).AbsoluteUri);

        Assert.Equal(37, run.Code);
        Assert.Contains("\n[Download] curl: (37)", run.Error);
        Assert.Contains("\n[Download] Falha na transferencia. Codigo: 37\n", run.Error);
    }

    [Fact]
    public void MissingCurlEndsWithTheReason()
    {
        // PATH holds only the empty temp folder, so no curl.exe can be found.
        var run = Curl(folder, new[] { Source("x") });

        Assert.Equal(1, run.Code);
        // TrimEnd drops the final newline so Split does not add an empty last line.
        string[] lines = run.Error.TrimEnd().Split('\n');
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("[Download] ", lines[1]);
        Assert.Contains("curl.exe", lines[1]);
    }
}
