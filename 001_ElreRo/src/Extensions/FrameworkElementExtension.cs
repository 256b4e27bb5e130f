using System.Windows;
using System.Windows.Controls;

namespace ElreRo.Extensions
{
  public static class FrameworkElementExtension
  {
    /// <summary>
    /// True when any part of the element lies inside the container, so partly visible elements
    /// count.
    /// </summary>
    public static bool IsUserVisibleInContainer(this FrameworkElement element, FrameworkElement container)
    {
      if (!element.IsVisible)
        return false;

      try
      {
        var bounds = element.TransformToAncestor(container).TransformBounds(
          new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
        var rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
        return rect.IntersectsWith(bounds);
      }
      catch
      {
        // If the transform throws, the element counts as visible.
        return true;
      }
    }
  }
}
