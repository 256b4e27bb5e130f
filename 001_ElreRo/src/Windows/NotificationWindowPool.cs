/*
 * Limits how many notification windows are on screen for each notification status by reusing
 * existing windows instead of opening more. Open looks up the window set and cap for the message's
 * status. OpenSpecific then either loads the new message into the oldest window in that set or
 * creates, registers and shows a new window. Both status-keyed maps live on the single shared
 * instance.
 */
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Windows
{
  internal class NotificationWindowPool
  {

    /// <summary>
    /// Created lazily on first access to Instance.
    /// </summary>
    private static NotificationWindowPool _instance;
    public static NotificationWindowPool Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new NotificationWindowPool();
        }

        return _instance;
      }
    }

    private object _lock = new object();
    /// <summary>
    /// Cap per status: WebBlocked and ArwBlocked allow four windows and every other listed status
    /// allows one, so a second Info message reuses the first Info window.
    /// </summary>
    private Dictionary<NotificationStatus, int> _maxMap = new Dictionary<NotificationStatus, int>() { { NotificationStatus.None, 1 }, { NotificationStatus.Warning, 1}, { NotificationStatus.Info, 1 }, { NotificationStatus.Success, 1 }, { NotificationStatus.WebBlocked, 4 }, { NotificationStatus.UpdateAvailable, 1 }, { NotificationStatus.ArwBlocked, 4 } };
    /// <summary>
    /// Used as a set, with each window as both key and value; this code adds entries but never
    /// removes them.
    /// </summary>
    private Dictionary<NotificationStatus, ConcurrentDictionary<NotificationWindow, NotificationWindow>> _winMap = new Dictionary<NotificationStatus, ConcurrentDictionary<NotificationWindow, NotificationWindow>>()
    {
      { NotificationStatus.None, new ConcurrentDictionary<NotificationWindow, NotificationWindow>() },
      { NotificationStatus.Warning, new ConcurrentDictionary<NotificationWindow, NotificationWindow>() },
      { NotificationStatus.Info, new ConcurrentDictionary<NotificationWindow, NotificationWindow>() },
      { NotificationStatus.Success,new ConcurrentDictionary<NotificationWindow, NotificationWindow>() },
      { NotificationStatus.WebBlocked,new ConcurrentDictionary<NotificationWindow, NotificationWindow>() },
      { NotificationStatus.UpdateAvailable, new ConcurrentDictionary<NotificationWindow, NotificationWindow>()},
      { NotificationStatus.ArwBlocked,new ConcurrentDictionary<NotificationWindow, NotificationWindow>() }
    };

    public NotificationWindow Open(NotificationMsg notificationMsg)
    {
      // A status missing from either map makes the dictionary indexer throw KeyNotFoundException.
      return OpenSpecific(notificationMsg, _winMap[notificationMsg.NotificationStatus], _maxMap[notificationMsg.NotificationStatus]);
    }

    private NotificationWindow OpenSpecific(NotificationMsg notificationMsg, ConcurrentDictionary<NotificationWindow, NotificationWindow> map, int max)
    {
      // Reuse starts once the set holds max windows: with max 4, four windows are created and the
      // fifth call reuses the oldest.
      if (map.Count >= max)
      {
        var win2Close = GetOldestSpecific(map);
        if (win2Close != null)
        {
          // The window is hidden before Init so the new message loads while it is off screen, and
          // then it is shown again.
          win2Close.HideWin();
          win2Close.Init(notificationMsg);
          win2Close.Show();
          return win2Close;
        }
      }

      // Reached when the set is under its cap or when no oldest window was found.
      var newWindow = new NotificationWindow(notificationMsg);
      map.TryAdd(newWindow, newWindow);
      newWindow.Show();
      return newWindow;
    }

    private NotificationWindow GetOldestSpecific(IDictionary<NotificationWindow, NotificationWindow> map)
    {
      // The map is never empty here, because this is called only when Count >= max and every cap
      // is at least 1. When creation times tie, the first match in enumeration order is returned.
      var minTime = map.Values.Min(i => i.CreationTime);
      return map.Values.FirstOrDefault(i => i.CreationTime == minTime);
    }
  }
}
