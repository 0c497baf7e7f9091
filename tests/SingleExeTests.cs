/*
 * Runs SingleExe under mono with XDG_DATA_HOME set to a fresh temp folder, so its data folder is
 * created there. Each test then checks the unpacked runtime folder and the packed stub's output.
 * The stub prints the working directory and then the data folder it was passed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class SingleExeTests
{
    private const string Exe = "SingleExe/bin/Debug/net48/SingleExe.exe";
    private readonly string home = Mono.NewFolder();
    private string Data => Path.Combine(home, "QUASAREN CODEX Portable");
    private string Target => Path.Combine(Data, "runtime-r8");

    private string Start()
    {
        var run = Mono.Run(Exe, new Dictionary<string, string> { ["XDG_DATA_HOME"] = home });
        Assert.Equal(0, run.Code);
        return run.Output;
    }

    [Fact]
    public void FirstStartUnpacksThenStartsThePackedProgram()
    {
        string output = Start();

        string packed = Path.Combine(Mono.Root, "stubs/bin/Debug/net48");
        // The runtime folder should hold exactly the stub build's files plus a "ready" marker
        // file.
        string[] expected = Directory.GetFiles(packed).Select(Path.GetFileName).Append("ready").OrderBy(n => n).ToArray();
        Assert.Equal(expected, Directory.GetFiles(Target).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        Assert.Empty(Directory.GetDirectories(Data, "extract-*"));
        Assert.Equal(Target + "\n" + Data + "\n", output);
    }

    [Fact]
    public void LaterStartSkipsUnpackingAndStillStarts()
    {
        Start();
        string deleted = Path.Combine(Target, "QUASAREN CODEX.pdb");
        // The deleted file stays missing after the next start, which shows that the unpacking step
        // was skipped while the program still ran.
        File.Delete(deleted);

        string output = Start();

        Assert.False(File.Exists(deleted));
        Assert.Equal(Target + "\n" + Data + "\n", output);
    }
}
