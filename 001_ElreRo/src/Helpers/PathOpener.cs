/*
 * Opens Windows Explorer with a given path selected, but ignores a repeat request for the same
 * path made within two seconds of the last one.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace ElreRo.Helpers
{
  class PathOpener
  {
    private const int _reopenDelaySeconds = 2;
    private static PathOpener _fileOpener;

    public static PathOpener Instance
    {
      get
      {
        if (_fileOpener == null)
        {
          _fileOpener = new PathOpener();
        }
        return _fileOpener;
      }
    }

    public void Open(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return;
      }

      if (CanOpen(path))
      {
        _lastOpenDate = DateTime.Now;
        _lastOpened = path;

        // The /select, switch makes Explorer open the containing folder with the item highlighted,
        // and the quotes keep paths with spaces intact.
        Process.Start("explorer.exe", "/select," + $"\"{path}\"");
      }
    }

    private string _lastOpened = "";
    private DateTime _lastOpenDate = DateTime.MinValue;
    private PathOpener() { }

    private bool CanOpen(string path)
    {
      if (!path.Equals(_lastOpened, StringComparison.InvariantCulture))
      {
        return true;
      }
      // The gap must exceed the delay, so a repeat at 1.5 s or exactly 2 s is dropped while one at
      // 2.5 s opens again. A different path always opens at once.
      if ((DateTime.Now - _lastOpenDate).TotalSeconds > _reopenDelaySeconds)
      {
        return true;
      }
      return false;
    }
  }
}
