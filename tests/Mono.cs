/*
 * Starts a built program under mono with extra environment variables and returns its exit code,
 * stdout and stderr. Paths to programs are resolved against the repository root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>Starts a built program with mono, as a user does, and collects what it printed.</summary>
internal static class Mono
{
    /// <summary>
    /// Four levels up from the test build folder, such as
    /// tests/bin/&lt;config&gt;/&lt;framework&gt;/, is the repository root.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static (int Code, string Output, string Error) Run(string exe, IDictionary<string, string> environment, params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(Root, exe));
        foreach (string arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        foreach (KeyValuePair<string, string> pair in environment)
        {
            // These entries override or add to the inherited environment; the rest of it is kept.
            start.Environment[pair.Key] = pair.Value;
        }

        using (Process process = Process.Start(start))
        {
            // stderr is read in the background while stdout is drained, so a child that fills one
            // pipe cannot block while the other is being read.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }
    }
}
