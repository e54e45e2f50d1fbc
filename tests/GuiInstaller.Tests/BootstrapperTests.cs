/*
 * Runs the built bootstrapper under mono with its temp folder redirected to a fresh directory that
 * holds a one-byte package file. The test then requires exit code 0 within two minutes and an
 * empty directory afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GuiInstaller.Tests
{
    public class BootstrapperTests
    {
        [Fact]
        public void Bootstrapper_RunsInstallerAndCleansUpTempFolder()
        {
            // Climbs five directories from the test output folder, then into the bootstrapper's
            // Debug net48 build.
            var bootstrapper = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/GuiInstallerBootstrapper/bin/Debug/net48/GuiInstallerBootstrapper.exe"));
            var temp = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(temp, "VelraTec.msi"), new byte[] { 1 });
            var startInfo = new ProcessStartInfo("mono", "\"" + bootstrapper + "\"") { RedirectStandardError = true };
            // Mono takes its temp path from TMPDIR, so the bootstrapper works inside the folder
            // checked below.
            startInfo.Environment["TMPDIR"] = temp;

            using (var process = Process.Start(startInfo)!)
            {
                // Draining stderr before waiting keeps the child from blocking on a full pipe.
                process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(120_000));
                Assert.Equal(0, process.ExitCode);
            }

            Assert.Empty(Directory.EnumerateFileSystemEntries(temp));
            Directory.Delete(temp);
        }
    }
}
