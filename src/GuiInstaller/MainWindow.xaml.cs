/*
 * Hosts the installer pages in a frame whose content gets the window's DataContext, shows a splash
 * screen during initialization, and asks before closing unless the installation has finished;
 * confirming cancels a running install.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GuiInstaller
{
    public partial class MainWindow
    {
        private SplashScreen splash = new SplashScreen("SplashScreen_small.png");

        public MainWindow()
        {
            // With autoClose false the splash stays up until one of the Close calls below.
            splash.Show(false);

            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                MessageBox.Show("Initialization of installer failed: " + e.Message + ", source: " + e.Source);
                splash.Close(TimeSpan.Zero);
                // Closes the splash immediately and rethrows, so startup still fails after the
                // message.
                throw;
            }

            splash.Close(TimeSpan.FromMilliseconds(100));
        }

        private void installerFrame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            UpdateFrameDataContext(sender);
        }

        private void installerFrame_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateFrameDataContext(sender);
        }

        /// <summary>
        /// Page content does not inherit the frame's DataContext across navigation, so it is copied
        /// after each load and each context change.
        /// </summary>
        private void UpdateFrameDataContext(object sender)
        {
            if (installerFrame.Content is FrameworkElement content)
            {
                content.DataContext = installerFrame.DataContext;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var installationContext = DataContext as InstallationContext;
            if (installationContext != null && installationContext.InstallProgress.IsFinished)
            {
                return;
            }

            var answer = MessageBox.Show("Are you sure you want to exit PrineLin Installer?", @"PrineLin", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Any answer other than Yes keeps the window open.
            if (answer == MessageBoxResult.No || answer == MessageBoxResult.Cancel || answer == MessageBoxResult.None)
            {
                e.Cancel = true;
                return;
            }

            if (answer == MessageBoxResult.Yes || answer == MessageBoxResult.OK)
            {
                installationContext?.InstallProgress?.Cancel();
            }
        }
    }
}
