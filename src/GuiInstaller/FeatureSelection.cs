namespace GuiInstaller
{
    /// <summary>
    /// The features marked on the installer page. InstallProgress reads every public property as a
    /// bool, so no property of another type may be added here.
    /// </summary>
    public class FeatureSelection
    {
        public bool IsExplorerMarked { get; set; }

        public bool IsChromeMarked { get; set; }

        public bool IsEdgeMarked { get; set; }

        public bool IsUwpMarked { get; set; }

        public bool IsStartMenuShortcutsMarked { get; set; }

        public bool IsDesktopShortcutMarked { get; set; }

        public bool IsBinaryComponentMarked { get; set; }
    }
}
