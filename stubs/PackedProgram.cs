/*
 * Stand-in for the program that SingleExe packs, which is not in this repository. It prints its
 * working directory and the data folder that SingleExe passes in QUASAREN_PORTABLE_HOME.
 */
using System;
using System.IO;

internal static class PackedProgram
{
    private static void Main()
    {
        Console.WriteLine(Directory.GetCurrentDirectory());
        Console.WriteLine(Environment.GetEnvironmentVariable("QUASAREN_PORTABLE_HOME"));
    }
}
