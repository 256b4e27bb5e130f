using System.Windows;
using System.Windows.Media.Animation;

namespace ElreRo.Classes
{
    public static class Animator
    {
        /// <summary>
        /// Animates a Margin (a Thickness) from From to To over Duration.
        /// </summary>
        public class MarginAnimation : ThicknessAnimation
        {
            protected override Freezable CreateInstanceCore() => new MarginAnimation();
        }
    }
}
