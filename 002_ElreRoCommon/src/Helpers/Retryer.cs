using System;
using System.Threading;

namespace ElreRo.Common.Helpers
{
    /// <summary>
    /// Runs an action up to three times, 100 ms apart; when every try fails the handler gets the
    /// last exception, which is not rethrown.
    /// </summary>
    public static class Retryer
    {
        private const int Tries = 3;

        public static void Retry(Action action, Action<Exception> onFailed) =>
            Retry(() => { action(); return true; }, onFailed);

        public static T Retry<T>(Func<T> action, Action<Exception> onFailed)
        {
            for (var i = 1; ; i++)
            {
                try
                {
                    return action();
                }
                catch (Exception) when (i < Tries)
                {
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    onFailed?.Invoke(ex);
                    return default(T);
                }
            }
        }
    }
}
