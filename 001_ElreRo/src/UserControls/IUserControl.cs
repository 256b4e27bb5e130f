namespace ElreRo.UserControls
{
    /// <summary>
    /// Marks the screens and panels of the main window.
    /// </summary>
    public interface IUserControl
    {
    }
}
