using System.Windows.Controls;

namespace ElreRo.UserControls.Controls
{
    /// <summary>
    /// Shows its Source as a still image; AutoStart is kept for callers and starts no animation.
    /// </summary>
    public class GifImage : Image
    {
        public bool AutoStart { get; set; }
    }
}
