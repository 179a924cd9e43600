using System;
using System.IO;
using Xunit;

namespace Calrorio.Tests
{
    // Where the build puts the programs Calrorio starts, found as the program finds them (the WPF pages that
    // compute the paths do not load under Mono): WelveZa.exe beside Calrorio.exe (ScreensaverManager),
    // ..\RenteVel\RenteVel.exe (the settings page's and the wizard's reset), and RenteVel's way back to the program
    // (its Program.ResolveProgramPath, build layout).
    public class StartPathTests
    {
        [Fact]
        public void BuildPutsWelveZaAndRenteVelWhereTheProgramLooks()
        {
            // This test runs from tests/Calrorio.Tests/bin/<configuration>/, the program from 002_Calrorio/bin/<configuration>/.
            string testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string appDir = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", "002_Calrorio", "bin", Path.GetFileName(testDir)));
            string program = Path.Combine(appDir, "Calrorio.exe");
            Assert.True(File.Exists(program));
            Assert.True(File.Exists(Path.Combine(appDir, "WelveZa.exe")));

            string launcher = Path.GetFullPath(Path.Combine(appDir, @"..\RenteVel\RenteVel.exe".Replace('\\', Path.DirectorySeparatorChar)));
            Assert.True(File.Exists(launcher));
            Assert.Equal(program, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(launcher), "..", "..", "..", "002_Calrorio", "bin", "Debug", "Calrorio.exe")));
        }
    }
}
