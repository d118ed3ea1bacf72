/*
 * Runs the built unpacker as a child process on a sample package and checks what it writes to its
 * working folder and prints. Both tests share the Run helper, which gives each run an empty
 * temporary folder so any file found there came from that run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace IJ2Unpack.Tests
{
    public class ProgramTests
    {
        // Runs the built program in a fresh folder with its input redirected, so its final
        // Console.ReadKey throws instead of waiting; returns the folder and what it printed.
        private static (string dir, string output) Run(params string[] args)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // The program's assembly is found in the test's own output folder, next to the copied
            // sample package.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "IJ2Unpack.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using Process p = Process.Start(info);
            // Stderr is drained without waiting, so the child cannot stall on a full stderr pipe
            // while stdout is read.
            p.StandardError.ReadToEndAsync();
            // ReadToEnd returns only once the child closes stdout.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (dir, output);
        }

        [Fact]
        public void UnpacksTheAnimSequencesOfTheSample()
        {
            // A read-only copy, which the program must open for reading alone (root may write it anyway).
            string package = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sample.xxx");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample.xxx"), package);
            File.SetAttributes(package, FileAttributes.ReadOnly);
            var (dir, output) = Run(package);

            Assert.Equal(new[] { "Core", "AnimSequence", "AnimSet", "Walk", "Set01", "Class0", "Run", "../Outside" },
                File.ReadAllLines(Path.Combine(dir, "anim", "names.txt")));
            // Ordinal sorting makes the order fixed: uppercase R and W sort before lowercase n.
            // Only Walk and Run are written, and no file lands outside the folder, although
            // "../Outside" is listed in names.txt.
            Assert.Equal(new[] { "anim/Run.AnimSequence", "anim/Walk.AnimSequence", "anim/names.txt" },
                Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f)).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal("walk frames", File.ReadAllText(Path.Combine(dir, "anim", "Walk.AnimSequence")));
            Assert.Equal("run frames!", File.ReadAllText(Path.Combine(dir, "anim", "Run.AnimSequence")));
            Assert.Contains("../Outside", output);
            Assert.EndsWith("Finished exporting. Press any key to close..." + Environment.NewLine, output);
        }

        [Fact]
        public void CreatesNothingWithoutAnArgument()
        {
            var (dir, _) = Run();

            // Not even the anim folder may exist.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }
    }
}
