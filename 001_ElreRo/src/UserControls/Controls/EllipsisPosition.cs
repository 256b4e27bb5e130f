namespace ElreRo.UserControls.Controls
{
    /// <summary>
    /// Where TextBlockTrimmer cuts a text that does not fit.
    /// </summary>
    public enum EllipsisPosition
    {
        Start,
        Middle,
        End
    }
}
