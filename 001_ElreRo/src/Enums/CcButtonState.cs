namespace ElreRo.Enums
{
    /// <summary>
    /// Mouse state of a CcButton; each has its own background and text style.
    /// </summary>
    public enum CcButtonState
    {
        MouseExited,
        MouseOver,
        MouseDown,
        Disabled
    }
}
