using System;
using System.IO;

namespace GuiInstaller
{
    /// <summary>
    /// What the user picks on the installer page, handed to InstallProgress.Install.
    /// </summary>
    public class InstallConfiguration
    {
        public FeatureSelection FeatureSelection { get; } = new FeatureSelection();

        /// <summary>
        /// Sent as INSTALLDIR.
        /// </summary>
        public string InstallLocation { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PrineLin");

        public bool IsAutoLogOffMarked { get; set; }
    }
}
