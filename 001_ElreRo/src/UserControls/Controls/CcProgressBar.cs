using System.Windows.Controls;

namespace ElreRo.UserControls.Controls
{
    /// <summary>
    /// The program's progress bar: Value runs from 0 to 100.
    /// </summary>
    public class CcProgressBar : ProgressBar
    {
    }
}
