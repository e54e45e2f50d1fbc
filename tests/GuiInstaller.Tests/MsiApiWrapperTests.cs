/*
 * Drives MsiApiWrapper against a package path in a per-test temp folder. Each test builds its
 * wrapper through NewWrapper, adds features or parameters, and subscribes to Progress or Message.
 * It then checks the code Install returns together with the log text or the recorded events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace GuiInstaller.Tests
{
    /// <summary>
    /// The installer's handler is process-wide, so every test that installs stays in this class,
    /// which xunit runs one test at a time.
    /// </summary>
    public class MsiApiWrapperTests : IDisposable
    {
        /// <summary>
        /// msi.dll hands back each earlier handler, so earlier wrappers, which hold those
        /// delegates, are kept alive.
        /// </summary>
        private static readonly List<MsiApiWrapper> wrappers = new List<MsiApiWrapper>();
        /// <summary>
        /// xunit makes a new instance for each test, so every test gets its own folder, and Dispose
        /// removes that folder with its contents.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Install_HandsFeaturesAndQuotedParametersToInstaller()
        {
            var wrapper = NewWrapper(PackagePath());
            var log = Path.Combine(folder, "install.log");
            wrapper.ConfigureLogging(log);
            wrapper.AddFeature(MsiApiWrapper.Feature.Updater);
            wrapper.AddFeature(MsiApiWrapper.Feature.PasswordImporter);
            wrapper.AddFeature(MsiApiWrapper.Feature.ChromeExtension);
            wrapper.AddParameter("INSTALLDIR", @"C:\Program Files\PrineLin");
            wrapper.AddParameter("UNINSTALLSURVEY", "say \"yes\"");

            Assert.Equal(0u, wrapper.Install());
            // ADDLOCAL joins the features with commas in the order they were added. Values are
            // wrapped in quotes and inner quotes are doubled, so say "yes" becomes "say ""yes""".
            Assert.Contains(
                "Command line: ADDLOCAL=Updater,PasswordImporter,ChromeExtension INSTALLDIR=\"C:\\Program Files\\PrineLin\" UNINSTALLSURVEY=\"say \"\"yes\"\"\"\n",
                File.ReadAllText(log));
        }

        [Fact]
        public void Install_ProgressRestartsEachPhaseAndEndsAtAnnouncedMaximum()
        {
            var wrapper = NewWrapper(PackagePath());
            wrapper.AddFeature(MsiApiWrapper.Feature.Updater);
            wrapper.AddFeature(MsiApiWrapper.Feature.DesktopShortcut);
            // Each event is stored as (maximum, value, forward) so that positions in the sequence
            // can be checked by index.
            var progress = new List<(int Maximum, int Value, bool IsForward)>();
            wrapper.Progress += (sender, e) =>
            {
                var status = (MsiApiWrapper.ProgressEventArgs)e;
                progress.Add((status.ProgressBarMaximum, status.ProgressBarValue, status.IsForwardProgress));
            };

            Assert.Equal(0u, wrapper.Install());
            Assert.Equal((2, 0, true), progress[0]);
            // The second phase's Reset starts the bar again from zero.
            Assert.Equal((2, 0, true), progress[3]);
            // The last event, ^1, must report value 2, equal to the maximum of 2 announced at the
            // start.
            Assert.Equal((2, 2, true), progress[^1]);
        }

        [Fact]
        public void Install_MissingPackage_RaisesErrorMessageAndReturnsFailure()
        {
            var package = Path.Combine(folder, "missing.msi");
            var wrapper = NewWrapper(package);
            var messages = new List<MsiApiWrapper.MessageEventArgs>();
            wrapper.Message += (sender, e) => messages.Add((MsiApiWrapper.MessageEventArgs)e);

            // 1619 is the Windows Installer code for a package that cannot be opened. The path was
            // never created, so opening it fails.
            Assert.Equal(1619u, wrapper.Install());
            // Assert.Single fails on zero or several messages, so exactly one Error message must
            // be raised.
            var message = Assert.Single(messages);
            Assert.Equal(MsiApiWrapper.MessageType.Error, message.MessageType);
            Assert.Equal("This installation package could not be opened: " + package, message.Message);
        }

        [Fact]
        public void CancelInstall_DuringInstall_ReturnsUserExit()
        {
            var wrapper = NewWrapper(PackagePath());
            wrapper.AddFeature(MsiApiWrapper.Feature.Updater);
            wrapper.AddFeature(MsiApiWrapper.Feature.PasswordImporter);
            // The first progress callback requests cancellation while Install is still running, so
            // Install returns 1602, the user-exit code.
            wrapper.Progress += (sender, e) => wrapper.CancelInstall();

            Assert.Equal(1602u, wrapper.Install());
        }

        private static MsiApiWrapper NewWrapper(string package)
        {
            var wrapper = new MsiApiWrapper(package);
            wrappers.Add(wrapper);
            return wrapper;
        }

        private string PackagePath()
        {
            var package = Path.Combine(folder, "VelraTec.msi");
            // Writes an empty file, replacing any earlier one, so the package path exists before
            // Install runs.
            File.WriteAllBytes(package, Array.Empty<byte>());
            return package;
        }
    }
}
