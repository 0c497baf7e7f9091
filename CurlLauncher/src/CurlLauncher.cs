/*
 * Launches the system folder's curl.exe with the caller's arguments plus default limits, and
 * relays its error stream to this program's error output. Main builds the argument list, escapes
 * each argument with Quote and starts the process. It then reads the child's error output one
 * character at a time and splits it into lines at carriage returns and newlines. Lines starting
 * with "curl:" always pass through. Other lines pass at most once every two seconds. The child's
 * exit code becomes the return value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

internal static class CurlLauncher
{
    /// <summary>
    /// Wraps the value in double quotes using the escaping that Windows argument parsing undoes.
    /// Backslashes are counted, not copied straight away, so that their number can be doubled when
    /// a quote follows. For example, a\"b becomes "a\\\"b", and a trailing C:\dir\ becomes
    /// "C:\dir\\" so the closing quote is not escaped.
    /// </summary>
    private static string Quote(string value)
    {
        StringBuilder builder = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char character in value)
        {
            if (character == '\\')
            {
                backslashes++;
            }
            else
            {
                if (character == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }

                builder.Append(character);
                backslashes = 0;
            }
        }

        builder.Append('\\', backslashes * 2);
        return builder.Append('"').ToString();
    }

    /// <summary>
    /// Matches only an exact token or the name=value form, so a default is added only when the
    /// caller has not set that option.
    /// </summary>
    private static bool Has(string[] args, params string[] names)
    {
        foreach (string arg in args)
        {
            foreach (string name in names)
            {
                if (arg == name || arg.StartsWith(name + "=", StringComparison.Ordinal))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static int Main(string[] args)
    {
        try
        {
            List<string> defaults = new List<string>();
            if (!Has(args, "--connect-timeout"))
            {
                defaults.AddRange(new[] { "--connect-timeout", "15" });
            }

            if (!Has(args, "--max-time", "-m"))
            {
                defaults.AddRange(new[] { "--max-time", "120" });
            }

            if (!Has(args, "--speed-time", "-y"))
            {
                defaults.AddRange(new[] { "--speed-time", "30" });
            }

            if (!Has(args, "--speed-limit", "-Y"))
            {
                defaults.AddRange(new[] { "--speed-limit", "1024" });
            }

            defaults.AddRange(new[] { "--no-silent", "--show-error", "--progress-bar" });

            // The defaults go in before a "--" separator, if there is one, so curl still reads
            // them as options and not as URLs.
            List<string> curlArguments = new List<string>(args);
            int separator = curlArguments.IndexOf("--");
            curlArguments.InsertRange(separator < 0 ? curlArguments.Count : separator, defaults);

            List<string> quoted = new List<string>();
            foreach (string argument in curlArguments)
            {
                quoted.Add(Quote(argument));
            }

            string curl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "curl.exe");
            Console.Error.WriteLine("[Download] Iniciando transferencia. Conexao: 15s; limite padrao: 120s; inatividade: 30s.");
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(curl, string.Join(" ", quoted))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                process.Start();

                Stopwatch timer = Stopwatch.StartNew();
                // Starting five seconds in the past lets the first progress line through at once.
                TimeSpan lastReport = TimeSpan.FromSeconds(-5);
                StringBuilder current = new StringBuilder();
                while (true)
                {
                    int ch = process.StandardError.Read();
                    if (ch < 0)
                    {
                        break;
                    }

                    // The progress bar redraws itself with carriage returns, so each redraw counts
                    // as its own line here.
                    if (ch == '\r' || ch == '\n')
                    {
                        string text = current.ToString().Trim();
                        current.Clear();
                        if (text.Length > 0 &&
                            (text.StartsWith("curl:") || timer.Elapsed - lastReport >= TimeSpan.FromSeconds(2)))
                        {
                            Console.Error.WriteLine("[Download] " + text);
                            lastReport = timer.Elapsed;
                        }
                    }
                    else if (current.Length < 4096)
                    {
                        current.Append((char)ch);
                    }
                }

                // Any text left after the stream ends has no line break, so it is printed without
                // the two-second limit.
                if (current.Length > 0)
                {
                    Console.Error.WriteLine("[Download] " + current);
                }

                // End of stream does not mean the process has exited, and ExitCode is readable
                // only after this wait.
                process.WaitForExit();
                Console.Error.WriteLine(process.ExitCode == 0
                    ? "[Download] Transferencia concluida."
                    : "[Download] Falha na transferencia. Codigo: " + process.ExitCode);
                return process.ExitCode;
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("[Download] " + ex.Message);
            return 1;
        }
    }
}
