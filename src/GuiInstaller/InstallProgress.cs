/*
 * Runs the embedded MSI package for the UI and exposes its progress as bindable properties. The
 * constructor copies the package to the temp folder and subscribes to the wrapper's events.
 * Install sets up logging, features and properties, runs the package, then sets IsFinished and
 * raises InstallationFinished. While Install runs, progress callbacks feed the ProgressBar
 * properties, and error or warning messages open dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace GuiInstaller
{
    public class InstallProgress : ObservableObject
    {
        /// <summary>
        /// Keys are FeatureSelection property names taken with nameof, so renaming a property
        /// updates its key; a selected property missing from this map adds no feature.
        /// </summary>
        private static readonly Dictionary<string, MsiApiWrapper.Feature> propertyToFeature;
        private MsiApiWrapper msiApiWrapper;
        private int progressBarValue;
        private FlowDirection progressBarDirection;

        // static constructor used to initialize constants that depend on one another
        static InstallProgress()
        {
            propertyToFeature = new Dictionary<string, MsiApiWrapper.Feature>
            {
                { nameof(FeatureSelection.IsExplorerMarked), MsiApiWrapper.Feature.ExplorerExtension },
                { nameof(FeatureSelection.IsChromeMarked), MsiApiWrapper.Feature.ChromeExtension },
                { nameof(FeatureSelection.IsEdgeMarked), MsiApiWrapper.Feature.EdgeExtension },
                { nameof(FeatureSelection.IsUwpMarked), MsiApiWrapper.Feature.PrinelinUwpApp },
                { nameof(FeatureSelection.IsStartMenuShortcutsMarked), MsiApiWrapper.Feature.GenericShortcuts },
                { nameof(FeatureSelection.IsDesktopShortcutMarked), MsiApiWrapper.Feature.DesktopShortcut },
                { nameof(FeatureSelection.IsBinaryComponentMarked), MsiApiWrapper.Feature.BinaryComponent },
            };
        }

        public event EventHandler? InstallationFinished;

        private int progressBarMaximum = 100;

        public InstallProgress()
        {
            // Read the installer msi from the embedded resource and store it in a temporary folder
            // so that the msi-api can be used to run the installer
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GuiInstaller.VelraTec.msi"))
            {
                // FileMode.Create overwrites a package left by an earlier run; the same temp path
                // is then handed to the wrapper.
                using (var fileStream = new FileStream(Path.Combine(Path.GetTempPath(), "VelraTec.msi"), FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }
            }

            msiApiWrapper = new MsiApiWrapper(Path.Combine(Path.GetTempPath(), "VelraTec.msi"));
            msiApiWrapper.Message += MsiHandler_Message;
            msiApiWrapper.Progress += MsiHandler_Progress;
        }

        public int ProgressBarMaximum
        {
            get { return progressBarMaximum; }
            set
            {
                progressBarMaximum = value;
                RaisePropertyChangedEvent(nameof(ProgressBarMaximum));
            }
        }

        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set
            {
                progressBarValue = value;
                RaisePropertyChangedEvent(nameof(ProgressBarValue));
            }
        }

        public FlowDirection ProgressBarDirection
        {
            get { return progressBarDirection; }
            set
            {
                progressBarDirection = value;
                RaisePropertyChangedEvent(nameof(ProgressBarDirection));
            }
        }

        public bool IsFinished { get; set; }

        /// <summary>
        /// Call once per instance: the wrapper keeps every feature and parameter added, and a
        /// second call would re-add parameter names, which its dictionary rejects with an
        /// exception. Blocks until the installer returns.
        /// </summary>
        public void Install(InstallConfiguration installConfiguration)
        {
            // Each run gets its own log file in the temp folder, named VelraTec plus a
            // yyyyMMdd-HHmmss stamp plus .log.
            var now = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            msiApiWrapper.ConfigureLogging(Path.Combine(Path.GetTempPath(), "VelraTec" + now + ".log"));
            // Updater and PasswordImporter are always installed, whatever the user selected.
            msiApiWrapper.AddFeature(MsiApiWrapper.Feature.Updater);
            msiApiWrapper.AddFeature(MsiApiWrapper.Feature.PasswordImporter);
            ConfigureFeaturesAndParameters(installConfiguration);
            var installResult = msiApiWrapper.Install();
            // Set whatever the return code, so after a failed or cancelled install the window
            // closes without asking.
            IsFinished = true;
            OnInstallationFinished(new InstallationFinishedEventArgs(installResult));
        }

        /// <summary>
        /// Only raises the wrapper's flag; the install stops at the installer's next callback,
        /// after which Install returns and raises InstallationFinished.
        /// </summary>
        public void Cancel()
        {
            msiApiWrapper.CancelInstall();
        }

        private void ConfigureFeaturesAndParameters(InstallConfiguration installConfiguration)
        {
            foreach (var property in installConfiguration.FeatureSelection.GetType().GetProperties())
            {
                // The bool cast runs before the map lookup, so every public property of the
                // selection object must be bool or this throws.
                if ((bool)property.GetValue(installConfiguration.FeatureSelection, null) && propertyToFeature.ContainsKey(property.Name))
                {
                    msiApiWrapper.AddFeature(propertyToFeature[property.Name]);
                }
            }

            msiApiWrapper.AddParameter("TRYENABLESIDELOADINGFORINSTALL", "1");
            msiApiWrapper.AddParameter("INSTALLDIR", installConfiguration.InstallLocation);
            msiApiWrapper.AddParameter("AUTOLOGOFFONCLOSEIE", installConfiguration.IsAutoLogOffMarked ? "1" : "0");
            msiApiWrapper.AddParameter("UNINSTALLSURVEY", "1");
            // Sideloading for the UWP app is requested only when that feature is selected; the
            // install-time variant above is always sent.
            if (installConfiguration.FeatureSelection.IsUwpMarked)
            {
                msiApiWrapper.AddParameter("TRYENABLESIDELOADING", "1");
            }
        }

        private void OnInstallationFinished(EventArgs e)
        {
            InstallationFinished?.Invoke(this, e);
        }

        private void MsiHandler_Progress(object sender, EventArgs e)
        {
            if (e is MsiApiWrapper.ProgressEventArgs progressInfo)
            {
                // Backward phases count the value down from the maximum; flipping the flow
                // direction makes the bar shrink from the other side.
                ProgressBarDirection = progressInfo.IsForwardProgress ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
                ProgressBarMaximum = progressInfo.ProgressBarMaximum;
                ProgressBarValue = progressInfo.ProgressBarValue;
            }
        }

        private void MsiHandler_Message(object sender, EventArgs e)
        {
            if (e is MsiApiWrapper.MessageEventArgs message)
            {
                // Only errors, fatal exits and warnings get a dialog; MessageBox.Show is modal, so
                // the installer callback waits until the user dismisses it.
                if (message.MessageType == MsiApiWrapper.MessageType.Error || message.MessageType == MsiApiWrapper.MessageType.FatalExit)
                {
                    MessageBox.Show(message.Message, @"PrineLin Installer", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (message.MessageType == MsiApiWrapper.MessageType.Warning)
                {
                    MessageBox.Show(message.Message, @"PrineLin Installer", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Carries MsiInstallProduct's raw result: 0 on success, and for example 1602 when the
        /// install was cancelled.
        /// </summary>
        public class InstallationFinishedEventArgs : EventArgs
        {
            public InstallationFinishedEventArgs(uint returnCode)
            {
                InstallerReturnCode = returnCode;
            }

            public uint InstallerReturnCode { get; set; }
        }
    }
}
