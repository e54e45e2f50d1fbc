/*
 * Builds the installer window's view model. Its constructor creates an InstallProgress, subscribes
 * to its finish event and wires a command that runs Install on a worker task. When installation
 * ends, the handler reads the return code, switches to the UI thread, reports success,
 * cancellation or failure, and closes the main window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace GuiInstaller
{
    /// <summary>
    /// The main window's DataContext. Creating it unpacks the package through InstallProgress.
    /// </summary>
    public class InstallationContext
    {
        public InstallationContext()
        {
            InstallProgress = new InstallProgress();
            InstallProgress.InstallationFinished += InstallProgress_InstallationFinished;
            // Install blocks until the installer ends, so it runs off the UI thread.
            InstallCommand = new DelegateCommand(() => Task.Run(() => InstallProgress.Install(InstallConfiguration)));
        }

        public InstallProgress InstallProgress { get; }

        public InstallConfiguration InstallConfiguration { get; } = new InstallConfiguration();

        public DelegateCommand InstallCommand { get; }

        private void InstallProgress_InstallationFinished(object sender, EventArgs e)
        {
            // The cast assumes the event is raised with InstallationFinishedEventArgs; other args
            // would throw InvalidCastException.
            var returnCode = ((InstallProgress.InstallationFinishedEventArgs)e).InstallerReturnCode;
            // Install runs on a worker thread, so the message box and Close go through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (returnCode)
                {
                    case (uint)NativeMethods.ERRORCODE.ERROR_SUCCESS:
                        MessageBox.Show("PrineLin was installed successfully.", @"PrineLin Installer", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case (uint)NativeMethods.ERRORCODE.ERROR_INSTALL_USEREXIT:
                        MessageBox.Show("The installation was cancelled.", @"PrineLin Installer", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        break;
                    default:
                        MessageBox.Show("The installation failed with return code " + returnCode + ".", @"PrineLin Installer", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }

                // IsFinished is already set, so Window_Closing lets the window close without asking.
                Application.Current.MainWindow?.Close();
            });
        }
    }
}
