namespace GuiInstaller
{
    public partial class App
    {
    }
}
