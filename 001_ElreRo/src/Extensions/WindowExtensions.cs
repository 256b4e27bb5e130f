/*
 * Centers a window on a screen's working area, converting the center from device pixels into WPF
 * units before placing the window.
 */
using System.Media;
using System.Windows;
using Forms = System.Windows.Forms;

namespace ElreRo.Extensions
{
  public static class WindowExtensions
  {
    public static void Center(this Window window)
    {
      var mainWindowPresentationSource = PresentationSource.FromVisual(window);
      // A window that has no presentation source yet has no matrix and is left where it is.
      var matrix = mainWindowPresentationSource?.CompositionTarget.TransformFromDevice;

      if (!matrix.HasValue)
        return;

      Forms.Screen screen = Forms.Screen.FromRectangle(new System.Drawing.Rectangle());
      var workingArea = screen.WorkingArea;
      // For example, a 1920x1040 working area at 150% scaling has its center at (960, 520) pixels,
      // which becomes (640, 346.7). A window 400 wide then gets Left 440.
      var center = matrix.Value.Transform(new Point(workingArea.Left + workingArea.Width / 2, workingArea.Top + workingArea.Height / 2));
      window.Left = center.X - window.Width / 2;
      window.Top = center.Y - window.Height / 2;
    }
  }
}
